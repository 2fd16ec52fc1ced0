using Raldalio.Application.DTOs.Forms;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The manager-side of form design: <see cref="Raldalio.Core.Forms.FormDefinitionCatalogue"/> supplies what the page
/// lets the manager change, and these are the gestures that change it.
/// </summary>
public interface IFormDesignService
{
    /// <summary>
    /// One row per form the starter has — published, or only the draft a manager has started to change. This is
    /// what the side list is drawn from.
    /// </summary>
    Task<List<FormTypeSummaryDto>> ListTypesAsync();

    /// <summary>
    /// What to draw for one form, or null if the starter has no such form.
    /// </summary>
    Task<FormDesignDto?> GetDesignAsync(string key);

    /// <summary>
    /// Save what the manager has on screen as the work in progress. Always leaves a draft behind — see
    /// <see cref="FormSaveOutcome.DraftKept"/>.
    /// </summary>
    Task<FormSaveResultDto> SaveDraftAsync(string key, SaveFormDraftRequest request);

    /// <summary>
    /// Throw the work in progress away. What's already out there is the thing either way; refused only when it
    /// would mean removing a form the tenant's own people rely on having.
    /// </summary>
    Task<FormSaveResultDto> DiscardDraftAsync(string key);

    /// <summary>
    /// Make the tenant's copy of a form exactly as the app last shipped it.
    /// </summary>
    Task<FormSaveResultDto> RestoreShippedAsync(string key);

    /// <summary>
    /// Make a different built-in form take the place of this one — the things somebody has already sent keep the
    /// form they were sent with.
    /// </summary>
    Task<FormSaveResultDto> ApproveTemplateAsync(string key, string templateKey);

    /// <summary>
    /// Turn the gatherings on (nothing here has turned them off), stopping whatever had already been let out.
    /// <paramref name="confirmed"/> gets past a result that came back asking.
    /// </summary>
    Task<FormSaveResultDto> PublishAsync(string key, bool confirmed = false);

    /// <summary>
    /// Add a form of the manager's own.
    /// </summary>
    Task<FormSaveResultDto> CreateTypeAsync(CreateFormTypeRequest request);

    /// <summary>
    /// Take one of the manager's own forms away — nothing already gathered is taken with it.
    /// </summary>
    Task<FormSaveResultDto> DeleteTypeAsync(string key);
}
