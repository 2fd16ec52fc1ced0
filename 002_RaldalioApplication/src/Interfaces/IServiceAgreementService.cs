using Raldalio.Application.DTOs.Agreements;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Agreement Builder — the services hub's Templates and Submissions panels,
/// the template screen with its sections, and the clause library it edits.
/// </summary>
public interface IServiceAgreementService
{
    /// <summary>The hub's counts row.</summary>
    Task<SaHubCountsDto> GetCountsAsync(CancellationToken cancellationToken = default);

    // ── Templates ───────────────────────────────────────────────────────────

    Task<List<SaTemplateListDto>> GetTemplatesAsync(bool archived,
        CancellationToken cancellationToken = default);

    /// <summary>The full detail record, or <b>null</b> if the template does
    /// not exist. <paramref name="versionId"/> names a version to view —
    /// the live one when absent. Preview fills come from
    /// <paramref name="previewClientId"/>'s own record when one is chosen.</summary>
    Task<SaTemplateDetailDto?> GetTemplateAsync(int templateId,
        int? versionId = null, int? previewClientId = null,
        CancellationToken cancellationToken = default);

    /// <summary>The preview picker's choices for a template, filtered by
    /// <paramref name="search"/> server-side.</summary>
    Task<List<SaPreviewChoiceDto>> GetPreviewChoicesAsync(int templateId, string search,
        CancellationToken cancellationToken = default);

    /// <summary>Create a new template, returning its id.</summary>
    Task<int> CreateTemplateAsync(SaCreateTemplateRequest request, int actorId,
        CancellationToken cancellationToken = default);

    /// <summary>Opens a draft of the template for editing.</summary>
    Task<int> StartDraftAsync(int templateId, int actorId,
        CancellationToken cancellationToken = default);

    /// <summary>Publish the template's pending draft.</summary>
    Task<bool> PublishDraftAsync(int templateId,
        SaPublishRequest request, int actorId,
        CancellationToken cancellationToken = default);

    /// <summary>Discard the template's pending draft.</summary>
    Task<bool> DiscardDraftAsync(int templateId,
        int actorId,
        CancellationToken cancellationToken = default);

    /// <summary>Archive or reactivate.</summary>
    Task<bool> SetTemplateArchivedAsync(int templateId, bool archived,
        int actorId, CancellationToken cancellationToken = default);

    // ── Sections ────────────────────────────────────────────────────────────

    /// <summary>Add a section to a template, returning its id.</summary>
    Task<int?> AddSectionAsync(int templateId, SaAddSectionRequest request,
        int actorId, CancellationToken cancellationToken = default);

    /// <summary>Remove a section from a template.</summary>
    Task<bool> RemoveSectionAsync(int templateId, int sectionId,
        int actorId, CancellationToken cancellationToken = default);

    /// <summary>Put a template's sections in a new order.</summary>
    Task<bool> ReorderSectionsAsync(int templateId, SaReorderRequest request,
        int actorId, CancellationToken cancellationToken = default);

    /// <summary>Set a section's heading.</summary>
    Task<bool> SetSectionHeadingAsync(int templateId, int sectionId,
        SaSectionHeadingRequest request, int actorId,
        CancellationToken cancellationToken = default);

    /// <summary>Set whether and how a section prints.</summary>
    Task<bool> SetSectionPrintAsync(int templateId, int sectionId,
        SaSectionPrintRequest request, int actorId,
        CancellationToken cancellationToken = default);

    /// <summary>Set what a section prints on.</summary>
    Task<bool> SetSectionPrintsOnAsync(int templateId, int sectionId,
        SaSectionPrintsOnRequest request, int actorId,
        CancellationToken cancellationToken = default);

    /// <summary>Copy a template, returning the new template's id.</summary>
    Task<int?> CopyTemplateAsync(int templateId, SaCopyTemplateRequest request,
        int actorId, CancellationToken cancellationToken = default);

    /// <summary>Save a template's details; returns a message for the
    /// screen.</summary>
    Task<string> SetTemplateDetailsAsync(int templateId,
        SaTemplateDetailsRequest request, int actorId,
        CancellationToken cancellationToken = default);

    // ── Clauses ─────────────────────────────────────────────────────────────

    Task<List<SaClauseListDto>> GetClausesAsync(bool archived,
        CancellationToken cancellationToken = default);

    /// <summary>The full detail record, or <b>null</b> if the clause does
    /// not exist. Fills come from <paramref name="previewClientId"/>'s own
    /// record.</summary>
    Task<SaClauseDetailDto?> GetClauseAsync(int clauseId,
        int? previewClientId = null,
        CancellationToken cancellationToken = default);

    /// <summary>Create a clause, returning its id.</summary>
    Task<int> CreateClauseAsync(SaClauseSaveRequest request, int actorId,
        CancellationToken cancellationToken = default);

    /// <summary>Save a clause. Returns false on a clause that does not
    /// exist.</summary>
    Task<bool> SaveClauseAsync(int clauseId, SaClauseSaveRequest request,
        int actorId, CancellationToken cancellationToken = default);

    /// <summary>Archive or reactivate a clause — never deleted, so a template
    /// already pointing at it keeps a name to show.</summary>
    Task<bool> SetClauseArchivedAsync(int clauseId, bool archived,
        int actorId, CancellationToken cancellationToken = default);

    // ── Placeholders ───────────────────────────────────────────────────────────

    /// <summary>Every placeholder, each with its preview against
    /// <paramref name="previewClientId"/>'s record.</summary>
    Task<List<SaPlaceholderDto>> GetPlaceholdersAsync(int? previewClientId = null,
        CancellationToken cancellationToken = default);

    // ── Submissions ──────────────────────────────────────────────────────────────

    /// <summary><paramref name="unsentOnly" /> limits the list to documents
    /// not yet sent to NASC.</summary>
    Task<List<SaSubmissionRowDto>> GetSubmissionsAsync(bool unsentOnly,
        CancellationToken cancellationToken = default);

    /// <summary>The submission detail view, or <b>null</b> if the document
    /// does not exist.</summary>
    Task<SaSubmissionDetailDto?> GetSubmissionAsync(int documentId,
        CancellationToken cancellationToken = default);

    /// <summary>Record a submission as sent to NASC and send the notification
    /// mail.</summary>
    Task<SaSendResultDto> SendToNascAsync(int documentId,
        SaSendRequest request, int actorId,
        CancellationToken cancellationToken = default);

    /// <summary>Sent by mistake: clear the sent state so the row reads unsent
    /// again. False if the document does not exist.</summary>
    Task<bool> ReopenSubmissionAsync(int documentId, int actorId,
        CancellationToken cancellationToken = default);

    /// <summary>The wording the notification mail is built from.</summary>
    Task<SaMailWordingDto> GetMailWordingAsync(CancellationToken cancellationToken = default);

    /// <summary>Save the notification mail's wording, returning the saved
    /// wording and a message for the screen.</summary>
    Task<(SaMailWordingDto Wording, string Message)> SaveMailWordingAsync(
        SaMailWordingRequest request, int actorId,
        CancellationToken cancellationToken = default);
}
