using Raldalio.Core.Governance;

namespace Raldalio.Application.DTOs.Governance;

/// <summary>
/// Filing a board resolution in minutes, in one sitting.
/// </summary>
public sealed class SaveGovResolutionRequest
{
    /// <summary>
    /// Null when filing a new resolution; a value names the one to replace.
    /// </summary>
    public int? Id { get; set; }
    public DateTime Date { get; set; }
    public string Subject { get; set; } = "";
    public string PreparedBy { get; set; } = "";
    public int? FileId { get; set; }
    public List<GovSignatureDto> Signed { get; set; } = new List<GovSignatureDto>();
}

public sealed class SaveGovFinanceRequest
{
    /// <summary>
    /// Null for a new measure, as with resolutions.
    /// </summary>
    public int? Id { get; set; }
    public string Measure { get; set; } = "";
    public string Setting { get; set; } = "";
    public string? Monitor { get; set; }
    public int DecisionItemId { get; set; }
}

/// <summary>
/// All that the text of a corporate document denotes as they stand for opening.
/// </summary>
public sealed class GovPolicyTextDto
{
    public int DocumentId { get; set; }
    public int VersionId { get; set; }
    public int Number { get; set; }
    public string Title { get; set; } = "";
    public List<PolicyBlock> Blocks { get; set; } = new List<PolicyBlock>();
    /// <summary>
    /// Starts true, so a text deserialized without this field is treated as numbered.
    /// </summary>
    public bool Numbered { get; set; } = true;
    public DateTime ApprovedOn { get; set; }
    public DateTime? InForceFrom { get; set; }
    public string ApprovedBy { get; set; } = "";
    public string? DecisionRef { get; set; }
    public string? WhatChanged { get; set; }
    public string? Summary { get; set; }
    public GovFileDto? File { get; set; }
    public string? TakenBack { get; set; }
}

/// <summary>
/// The organisation's logo for corporate documents.
/// </summary>
public sealed class GovPolicyLogoDto
{
    /// <summary>Whether and how it may be put upon a corporate document.</summary>
    public bool InApp { get; set; } = true;

    /// <summary>What an organisation is called beside its logo.</summary>
    public string? OrganisationName { get; set; }

    /// <summary>Number a new draft's pages, where the settings have not said one way or the other.</summary>
    public bool NumberedDefault { get; set; }

    /// <summary><c>null</c> when not been set.</summary>
    public string? ContentType { get; set; }

    /// <summary>
    /// Paired with ContentType; both are null together only when the shown code sets them so, which
    /// it does not enforce here.
    /// </summary>
    public string? Base64 { get; set; }
}

/// <summary>
/// Save the organisation's logo.
/// </summary>
public sealed class SaveGovPolicyLogoRequest
{
    public bool InApp { get; set; }

    /// <summary>Absent to leave the settings as they are.</summary>
    public bool? NumberedDefault { get; set; }
}

/// <summary>
/// A revision not been sent, as kept by this organisation.
/// </summary>
public sealed class GovDraftSummaryDto
{
    public bool IsImport { get; set; }
    public string? FileName { get; set; }
    public int Number { get; set; }
    public int? ForMeetingId { get; set; }
    public DateTime? ForMeetingDate { get; set; }
    public string By { get; set; } = "";
    public DateTime SavedAt { get; set; }
}

/// <summary>
/// A revision a person were part way through.
/// </summary>
public sealed class GovPolicyDraftDto
{
    public int DocumentId { get; set; }
    public string Title { get; set; } = "";
    public List<PolicyBlock> Blocks { get; set; } = new List<PolicyBlock>();
    /// <summary>
    /// Nullable, unlike the settled text: null means the draft has made no choice about numbering.
    /// </summary>
    public bool? Numbered { get; set; }
    public int Number { get; set; }
    public int? BaseVersionId { get; set; }
    public int? BaseNumber { get; set; }
    public List<PolicyBlock> BaseBlocks { get; set; } = new List<PolicyBlock>();
    /// <summary>
    /// Starts true, so a draft with no base, or one whose base omitted the flag, compares against
    /// numbered text.
    /// </summary>
    public bool BaseNumbered { get; set; } = true;
    public bool IsImport { get; set; }
    public List<string> Pages { get; set; } = new List<string>();
    public GovFileDto? SourceFile { get; set; }
    public string? ApprovedBy { get; set; }
    public DateTime? ApprovedOn { get; set; }
    /// <summary>
    /// Null where no history is held; an empty list is a separate case.
    /// </summary>
    public List<PolicyHistoryRow>? History { get; set; }
    public List<string> LeftOut { get; set; } = new List<string>();
    public DateTime? HistoryAfter { get; set; }
    /// <summary>
    /// Starts true, matching the save request's default when the field is absent.
    /// </summary>
    public bool HistoryNewestIsThis { get; set; } = true;
    public List<string> ChangedLines { get; set; } = new List<string>();
    public GovFileDto? FromFile { get; set; }
    public bool BaseTakenBack { get; set; }
    public int? ForMeetingId { get; set; }
    public string? WhatChanged { get; set; }
    public string? Summary { get; set; }
    public string StartedBy { get; set; } = "";
    public DateTime StartedAt { get; set; }
    public string SavedBy { get; set; } = "";
    public DateTime SavedAt { get; set; }
    public List<PolicyCheckNote> Checks { get; set; } = new List<PolicyCheckNote>();
    /// <summary>
    /// Starts as Policy, so a draft read without a kind is taken as a policy.
    /// </summary>
    public GovDocumentKind Kind { get; set; } = GovDocumentKind.Policy;
    public PolicyProposal? Proposal { get; set; }
}

/// <summary>
/// An imported record, as taken up for editing.
/// </summary>
public sealed class GovPolicyImportRequest
{
    /// <summary>
    /// Null when the import opens a new document rather than adding to an existing one.
    /// </summary>
    public int? DocumentId { get; set; }
    /// <summary>
    /// Nullable, so the import can omit the kind and leave it to be chosen elsewhere.
    /// </summary>
    public GovDocumentKind? Kind { get; set; }
    public string Title { get; set; } = "";
    public string Area { get; set; } = "";
    public int FileId { get; set; }
    public List<string> Pages { get; set; } = new List<string>();
    public List<PolicyBlock> Blocks { get; set; } = new List<PolicyBlock>();
    public List<string> LeftOut { get; set; } = new List<string>();
    public bool? Numbered { get; set; }
    public string? ApprovedBy { get; set; }
    public DateTime? ApprovedOn { get; set; }
    public DateTime? NextReview { get; set; }
    public List<PolicyHistoryRow>? History { get; set; }
}

/// <summary>
/// A corporate document and their draft, asked for by id.
/// </summary>
public sealed class GovPolicyDocumentRequest
{
    public int DocumentId { get; set; }
}

/// <summary>
/// Keep a revision not sent.
/// </summary>
public sealed class SaveGovPolicyDraftRequest
{
    public int DocumentId { get; set; }
    public List<PolicyBlock> Blocks { get; set; } = new List<PolicyBlock>();
    public List<string> LeftOut { get; set; } = new List<string>();
    /// <summary>
    /// Null leaves the numbering choice unset rather than forcing either value.
    /// </summary>
    public bool? Numbered { get; set; }
    public string? ApprovedBy { get; set; }
    public DateTime? ApprovedOn { get; set; }
    public string? WhatChanged { get; set; }
    /// <summary>
    /// Null means no history was sent, which differs from an empty list.
    /// </summary>
    public List<PolicyHistoryRow>? History { get; set; }
    /// <summary>
    /// Starts true, so a request that omits it marks the newest history row as this revision.
    /// </summary>
    public bool HistoryNewestIsThis { get; set; } = true;
    /// <summary>
    /// Nullable, unlike the draft's own list, so absence can be told apart from an empty set of
    /// changed lines.
    /// </summary>
    public List<string>? ChangedLines { get; set; }
    /// <summary>
    /// Nullable so an omitted field can be told apart from an empty list of checks.
    /// </summary>
    public List<PolicyCheckNote>? Checks { get; set; }
    public string? Summary { get; set; }
    /// <summary>
    /// Optional; sent back as the client last saw it so a save can be compared against the stored
    /// time.
    /// </summary>
    public DateTime? SavedAt { get; set; }
}

/// <summary>Read back from <c>SaveDraft</c>.</summary>
public sealed class GovPolicyDraftSavedDto
{
    /// <summary>
    /// Derived on every read, so a serialized result carries Ok as true exactly when Problem is
    /// null; setting Problem is the only way to report a failed save.
    /// </summary>
    public bool Ok => Problem == null;

    /// <summary>Set when the save were not kept.</summary>
    public string? Problem { get; set; }
    public DateTime? SavedAt { get; set; }
}

/// <summary>
/// Put a revision before the meeting.
/// </summary>
public sealed class GovPolicySendRequest
{
    public int DocumentId { get; set; }
    /// <summary>
    /// Optional; a send without a meeting leaves the revision unattached to one.
    /// </summary>
    public int? MeetingId { get; set; }
}

/// <summary>
/// Approve a revision.
/// </summary>
public sealed class GovPolicyApproveRequest
{
    public int DocumentId { get; set; }
    public string? ApprovedBy { get; set; }
    public DateTime? ApprovedOn { get; set; }
    public int? DecisionItemId { get; set; }
    public DateTime? InForceFrom { get; set; }
    public string? WhatChanged { get; set; }
    public DateTime? NextReview { get; set; }
    /// <summary>
    /// Optional, like the draft save's time, so approval can be checked against the revision the
    /// approver saw.
    /// </summary>
    public DateTime? SavedAt { get; set; }
}

/// <summary>
/// Not approve a revision.
/// </summary>
public sealed class GovPolicyNotApprovedRequest
{
    public int DocumentId { get; set; }
    public DateTime? NextReview { get; set; }
    /// <summary>
    /// Carried as with approval, to tie the refusal to the revision the caller saw.
    /// </summary>
    public DateTime? SavedAt { get; set; }
}

/// <summary>
/// Not in force itself, today.
/// </summary>
public sealed class GovPolicyTakeBackRequest
{
    public int DocumentId { get; set; }
    /// <summary>
    /// Both ids are required, so a withdrawal names the exact version, not just the document.
    /// </summary>
    public int VersionId { get; set; }
    public string Reason { get; set; } = "";
}

/// <summary>
/// Put a document already settled back into headed pages.
/// </summary>
public sealed class GovPolicyLayoutRequest
{
    /// <summary>
    /// A settled document is carried as its file name plus the page text already extracted from it.
    /// </summary>
    public string FileName { get; set; } = "";
    public List<string> Pages { get; set; } = new List<string>();
}

/// <summary>
/// A document laid out in headed pages so that a matter may be carried.
/// </summary>
public sealed class GovPolicyLayoutDto
{
    public string Title { get; set; } = "";
    public List<PolicyBlock> Blocks { get; set; } = new List<PolicyBlock>();
    public List<string> LeftOut { get; set; } = new List<string>();
    public bool Numbered { get; set; } = true;
    public string? ApprovedBy { get; set; }
    public DateTime? ApprovedOn { get; set; }
    public List<PolicyHistoryRow> History { get; set; } = new List<PolicyHistoryRow>();
    public DateTime? NextReview { get; set; }
    /// <summary>Whether it were set cleanly, rather than kept as kept.</summary>
    public bool ByClaude { get; set; }
}

/// <summary>
/// A long layout, asked for and looked in on.
/// </summary>
public sealed class GovPolicyLayoutPoll
{
    /// <summary><c>false</c> until it is ready.</summary>
    public bool Done { get; set; }
    /// <summary>
    /// Null while Done is false.
    /// </summary>
    public GovPolicyLayoutDto? Layout { get; set; }
}

/// <summary>
/// Ask the assistant for suggestions about a revision.
/// </summary>
public sealed class GovPolicySuggestRequest
{
    public int DocumentId { get; set; }

    /// <summary>
    /// Null asks about the whole revision; a list limits the suggestions to the blocks it names.
    /// </summary>
    public List<string>? Only { get; set; }

    /// <summary>The request editor's own words, which may be empty.</summary>
    public string Ask { get; set; } = "";
}

/// <summary>
/// A suggestion in words, ready to show the editor and take or turn down.
/// </summary>
public sealed class GovPolicySuggestionDto
{
    /// <summary>
    /// A string, unlike the numeric ids elsewhere, so the editor can accept or reject each
    /// suggestion by it.
    /// </summary>
    public string Id { get; set; } = "";
    public GovPolicyEditAction Action { get; set; }
    public PolicyBlockKind Kind { get; set; }
    public string BlockId { get; set; } = "";
    public string Text { get; set; } = "";
    public string Title { get; set; } = "";
    public string Summary { get; set; } = "";

    /// <summary>Changes what must be done.</summary>
    public bool ChangesRule { get; set; }
}

/// <summary>
/// The suggestions made about a revision.
/// </summary>
public sealed class GovPolicySuggestionsDto
{
    public List<GovPolicySuggestionDto> Suggestions { get; set; } = new List<GovPolicySuggestionDto>();

    /// <summary>Set when none could be had. <c>null</c> when some were.</summary>
    public string? Note { get; set; }
}

public sealed class GovPolicySuggestPoll
{
    /// <summary>
    /// Suggestions stays null until Done is true, as with the other polls.
    /// </summary>
    public bool Done { get; set; }
    public GovPolicySuggestionsDto? Suggestions { get; set; }
}

/// <summary>
/// Put a new revision's wording in good order.
/// </summary>
public sealed class GovPolicyTidyDto
{
    public List<GovPolicyTidyPieceDto> Pieces { get; set; } = new List<GovPolicyTidyPieceDto>();

    /// <summary>Set when it could not be asked.</summary>
    public string? Note { get; set; }
}

/// <summary>
/// Names a block and its kind; the order of Pieces in the parent gives the tidied order.
/// </summary>
public sealed class GovPolicyTidyPieceDto
{
    public PolicyBlockKind Kind { get; set; }
    public string BlockId { get; set; } = "";
}

public sealed class GovPolicyTidyPoll
{
    /// <summary>
    /// Tidy stays null until Done is true.
    /// </summary>
    public bool Done { get; set; }
    public GovPolicyTidyDto? Tidy { get; set; }
}

/// <summary>
/// Ask the assistant to write something for a revision.
/// </summary>
public sealed class GovPolicyWriteRequest
{
    public int DocumentId { get; set; }
    public GovPolicyWriteWhat What { get; set; }
}

/// <summary>
/// What was written.
/// </summary>
public sealed class GovPolicyWrittenDto
{
    public string Text { get; set; } = "";
}

public sealed class GovPolicyWritePoll
{
    /// <summary>
    /// Written stays null until Done is true.
    /// </summary>
    public bool Done { get; set; }
    public GovPolicyWrittenDto? Written { get; set; }
}

/// <summary>
/// Archive a corporate document (in principle, never delete).
/// </summary>
public sealed class GovPolicyArchiveRequest
{
    public int DocumentId { get; set; }
    /// <summary>
    /// Null when the archived document has no successor.
    /// </summary>
    public int? ReplacedById { get; set; }
    public string Reason { get; set; } = "";
}

/// <summary>
/// Ask the assistant to write a brand-new document from nothing.
/// </summary>
public sealed class GovPolicyWholeRequest
{
    public int DocumentId { get; set; }
    public PolicyBrief Brief { get; set; } = new PolicyBrief();
}

public sealed class GovPolicyWholePoll
{
    /// <summary>
    /// Proposal may be null even when done, since the type allows it.
    /// </summary>
    public bool Done { get; set; }
    public PolicyProposal? Proposal { get; set; }
}

/// <summary>
/// Keep a drafted proposal on its document to be written up.
/// </summary>
public sealed class GovPolicyProposalRequest
{
    public int DocumentId { get; set; }
    /// <summary>
    /// Nullable, so a request without one can clear the stored proposal.
    /// </summary>
    public PolicyProposal? Proposal { get; set; }
}

/// <summary>
/// What the assistant needs to know before it drafts: the settled summary of a
/// few records, the kind to write, and the drafts already waiting to be seen.
/// </summary>
public sealed class GovPolicyBriefContext
{
    public GovDocumentKind Kind { get; set; }
    public string Title { get; set; } = "";
    public string Area { get; set; } = "";

    /// <summary>Titles already taken in the organisation, and the waiting.</summary>
    public List<string> OtherTitles { get; set; } = new List<string>();

    /// <summary>A few settled records (title, summary) to model themselves upon.</summary>
    public List<(string Title, string Summary)> Examples { get; set; } = new List<(string Title, string Summary)>();

    /// <summary><c>false</c> when a document were not begun.</summary>
    public bool HasText { get; set; }

    /// <summary>A proposal saved already, for a document already begun.</summary>
    public PolicyProposal? Waiting { get; set; }
}

/// <summary>
/// The recent block of reading in the app: a record settled, or one not yet. <c>Id</c>
/// names the revision, not its record, and <c>Version</c> its issue rather than the
/// record's state, so the list prints the one it asked for. <c>NextReview</c> is filled
/// only for records not yet approved (they have no in-force text to send).
/// </summary>
public sealed class PolicyReadRowDto
{
    /// <summary>
    /// The revision id, not the record id, as the summary above says.
    /// </summary>
    public int Id { get; set; }
    public int Version { get; set; }
    public string Title { get; set; } = "";
    public string Area { get; set; } = "";
    public DateTime LiveFrom { get; set; }
    /// <summary>
    /// Left null for approved records.
    /// </summary>
    public DateTime? NextReview { get; set; }
    public bool HasText { get; set; }
    public bool IsResource { get; set; }
    public string? WrittenBy { get; set; }
    public string? Match { get; set; }
}

/// <summary>
/// One record opened: its links and its text (<c>null</c> where there is none).
/// </summary>
public sealed class PolicyReadDto
{
    public PolicyReadRowDto Policy { get; set; } = new PolicyReadRowDto();
    public string? Owner { get; set; }
    public string ApprovedBy { get; set; } = "";
    public DateTime ApprovedOn { get; set; }
    public string? DecisionRef { get; set; }
    public GovPolicyTextDto? Text { get; set; }
}
