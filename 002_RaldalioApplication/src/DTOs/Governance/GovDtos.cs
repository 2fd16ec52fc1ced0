using Raldalio.Core.Governance;

namespace Raldalio.Application.DTOs.Governance;

// ───────────────────────── Page payload ─────────────────────────

public sealed class GovCentreDto
{
    // Right now, as the server saw it. Lets the page tell "this is upcoming" from "this
    // is overdue" without the browser clock deciding, and works out who has been on the
    // board this year without a parameter.
    public DateTime Today { get; set; }
    /// <summary>
    /// The start of the year that Today falls in, as the server works it out, so the page never has
    /// to derive it.
    /// </summary>
    public DateTime YearStart { get; set; }

    public GovViewerDto Viewer { get; set; } = new();
    public List<GovPersonDto> People { get; set; } = new();
    public GovPlanDto Plan { get; set; } = new();
    public List<GovRiskDto> Risks { get; set; } = new();
    public List<GovComplianceDto> Compliance { get; set; } = new();
    public List<GovDocumentDto> Documents { get; set; } = new();
    public List<GovDocumentDto> Archived { get; set; } = new();
    public List<GovContractDto> Contracts { get; set; } = new();
    public GovContractChoicesDto ContractChoices { get; set; } = new();
    public List<GovMeetingDto> Meetings { get; set; } = new();
    public List<GovActionDto> Actions { get; set; } = new();
    public List<GovInterestDto> Interests { get; set; } = new();
    public List<GovResolutionDto> Resolutions { get; set; } = new();
    public List<GovFinanceDto> Finance { get; set; } = new();
    /// <summary>
    /// Unlike the other lists these have no initialiser, so they stay null unless the builder fills
    /// them and the page has to allow for that.
    /// </summary>
    public List<GovIncidentDto> Incidents { get; set; }
    public List<GovComplaintDto> Complaints { get; set; }
    public List<GovHistoryDto> History { get; set; } = new();

    // The named "senior officers" of the organisation — lifted from the wording of a
    // decision, e.g. "CEO, Finance and Executive Officers receive a combined cash and
    // non-cash remuneration package". Remuneration reporting needs the named people as
    // well as the rule. Empty when the body is not an incorporated association (and so
    // has no board) or when no decision names such roles yet.
    public List<string> SeniorPositions { get; set; } = new();

    // The decision on which those positions stand — and the row to open when nothing
    // names them yet. Not shown unless SeniorPositions is empty.
    public string SeniorBasis { get; set; } = "";

    public string? OrganisationName { get; set; }
}

/// <summary>
/// What the current user may see and change, decided on the server; the page hides controls by
/// these flags, and each write still has to check again for itself.
/// </summary>
public sealed class GovViewerDto
{
    public int UserId { get; set; }
    public bool CanView { get; set; }
    public bool CanChange { get; set; }
    public bool Board { get; set; }
    public bool CanBoardChange { get; set; }
    public bool CanChangeContracts { get; set; }
}

// ───────────────────────── Shared ─────────────────────────

public sealed class GovPersonDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? Role { get; set; }
    public bool Director { get; set; }
    public bool Manager { get; set; }
    /// <summary>
    /// Defaults to true, so anyone built without it set counts as current.
    /// </summary>
    public bool Current { get; set; } = true;
}

// A dated note → the page draws it as "Aug 2025 · Risk refreshed · initials". By stage too: a
// change to a resolution before it is out is preparation; the same change after it is
// out has re-decided something already made — and the page has to tell them apart.
public sealed class GovEntryDto
{
    public int Id { get; set; }
    public DateTime OnDate { get; set; }
    public DateTime At { get; set; }
    public string Text { get; set; } = "";
    public string By { get; set; } = "";
    /// <summary>
    /// Null when the entry is not tied to a stage.
    /// </summary>
    public string? State { get; set; }
    public GovFileDto? File { get; set; }
}

public sealed class GovFileDto
{
    public int Id { get; set; }
    public string FileName { get; set; } = "";
    public long Bytes { get; set; }
}

// ───────────────────────── Plan ─────────────────────────

public sealed class GovPlanDto
{
    public int? Id { get; set; }
    public DateTime YearStart { get; set; }
    public List<GovPriorityDto> Priorities { get; set; } = new();
    public string? ApprovedRef { get; set; }
    public int? ApprovedMeetingId { get; set; }
    public DateTime? ApprovedMeetingDate { get; set; }
    public string? ApprovedMeetingTitle { get; set; }
}

public sealed class GovPlanActionDto
{
    public int Id { get; set; }
    public int PriorityId { get; set; }
    public string What { get; set; } = "";
    /// <summary>
    /// Kept in step with OwnerIds so older readers still work; it is null when OwnerIds is empty.
    /// </summary>
    public int? OwnerId { get; set; }          // compatibility — the first of OwnerIds
    public List<int> OwnerIds { get; set; } = new();
    public DateTime? Due { get; set; }
    public string? Cadence { get; set; }
    public string? Evidence { get; set; }
    public PlanProgress Progress { get; set; }
    public List<GovEntryDto> Updates { get; set; } = new();
}

// ───────────────────────── Risks ─────────────────────────

public sealed class GovRiskDto
{
    public int Id { get; set; }
    public int Number { get; set; }
    public string Title { get; set; } = "";
    public string Category { get; set; } = "";
    /// <summary>
    /// Likelihood and Consequence are plain ints; any range limit is enforced by the code that
    /// writes them, not here.
    /// </summary>
    public int Likelihood { get; set; }
    public int Consequence { get; set; }
    public string? PotentialImpact { get; set; }
    public string? Controls { get; set; }
    public string? Treatment { get; set; }
    public int? OwnerId { get; set; }          // compatibility — the first of OwnerIds
    public List<int> OwnerIds { get; set; } = new();
    public DateTime NextReview { get; set; }
    public List<GovEntryDto> Reviews { get; set; } = new();
}

// ───────────────────────── Compliance ─────────────────────────

public sealed class GovComplianceDto
{
    public int Id { get; set; }
    public string Requirement { get; set; } = "";
    public int? OwnerId { get; set; }          // compatibility — the first of OwnerIds
    public List<int> OwnerIds { get; set; } = new();
    public DateTime NextDue { get; set; }
    public string Frequency { get; set; } = "";
    public string? Evidence { get; set; }
    /// <summary>
    /// Repeats the newest Done entry's date so the table needs no search; null when Done is empty.
    /// </summary>
    public DateTime? LastDone { get; set; }     // the latest entry in Done, ready for the table
    public List<GovEntryDto> Done { get; set; } = new();
}

// ───────────────────────── Documents ─────────────────────────

public sealed class GovDocumentDto
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string Area { get; set; } = "";
    public GovDocumentKind Kind { get; set; }  // the document's own type
    public int? OwnerId { get; set; }          // compatibility — the first of OwnerIds
    public List<int> OwnerIds { get; set; } = new();
    /// <summary>
    /// Filled only while a body-owned document is being moved across to a member; null for every
    /// other document.
    /// </summary>
    public string? OwnerBody { get; set; }     // a body name being renamed to; null otherwise
    /// <summary>
    /// Two fields say the same thing, and anything that writes one has to keep the other matching.
    /// </summary>
    public bool BoardOnly { get; set; }         // legacy mirror of Readers = BoardOnly
    public PolicyReaders Readers { get; set; }
    public PolicyAudience Audience { get; set; }
    public List<int> AuthorIds { get; set; } = new();   // who prepares the draft (a Manager)
    public string? WrittenBy { get; set; }      // an earlier record's role, kept as text when no one can be found for it
    public string ApprovedBy { get; set; } = "";   // the board member who signs it off
    public DateTime? NextReview { get; set; }

    // The next version, being prepared: whose move it is, when it was last changed,
    // and whether it has gone to the board and what came back. Null when there is
    // no draft in hand.
    public GovDraftSummaryDto? Draft { get; set; }

    // Filled only on the Archived list: when the document was filed away, by whom,
    // why, and — when something replaced it — which one and its title for the link.
    public DateTime? ArchivedOn { get; set; }
    public string? ArchivedBy { get; set; }
    public string? ArchivedReason { get; set; }
    public int? ReplacedById { get; set; }
    public string? ReplacedByTitle { get; set; }

    // Every acknowledgement ever recorded, newest first — who, when, and against
    // which version. The History shows the list itself; Readers shows only who
    // the latest version is still waiting on.
    public List<string> AcknowledgedOn { get; set; } = new();
    /// <summary>
    /// Every approved version; the one in force is the one with the latest InForceFrom that has
    /// already arrived, not simply the highest Number.
    /// </summary>
    public List<GovVersionDto> Versions { get; set; } = new();
}

public sealed class GovVersionDto
{
    public int Id { get; set; }
    public int Number { get; set; }
    public DateTime ApprovedOn { get; set; }
    public string ApprovedBy { get; set; } = "";
    public string? WhatChanged { get; set; }       // blank only for the very first version
    public string By { get; set; } = "";
    public GovFileDto? File { get; set; }

    // True when the file has something that can be read back out. The download is
    // the same either way — for a document brought in from Word this is the
    // conversion, not the same bytes handed back.
    public bool HasText { get; set; }

    // When it started to bind. The one with the latest date that has arrived is the
    // rule people are held to — which is what distinguishes a version changed up
    // front from a decision that still has to be made.
    public DateTime? InForceFrom { get; set; }
    /// <summary>
    /// Null when the version started to bind without a recorded decision.
    /// </summary>
    public string? DecisionRef { get; set; }

    public bool Imported { get; set; }

    // When it was brought back again rather than it presenting itself another way. The
    // record stays here — history is not erased — and why, so it can be told apart from
    // a note somebody simply never kept.
    public bool TakenBack { get; set; }
    public DateTime? TakenBackOn { get; set; }
    public string? TakenBackBy { get; set; }
    public string? TakenBackReason { get; set; }

    // Taken from an earlier version's file rather than given afresh — the page says so,
    // and who was handed the earlier file.
    public bool FromHistory { get; set; }
    /// <summary>
    /// Both set only when FromHistory is true.
    /// </summary>
    public string? FileVersion { get; set; }
    public string? HistoryBy { get; set; }
}

// ───────────────────────── Meetings ─────────────────────────

public sealed class GovMeetingDto
{
    public int Id { get; set; }
    public GovMeetingType Type { get; set; }
    public DateTime Date { get; set; }
    public int? ChairId { get; set; }
    public List<int> Present { get; set; } = new();
    /// <summary>
    /// A subset of Present, so nobody in it belongs in Present twice over.
    /// </summary>
    public List<int> Attending { get; set; } = new();   // who was among those present but not on the board — shown apart
    public List<int> Apologies { get; set; } = new();
    public GovMeetingStatus Status { get; set; }     // meetings run to order, as much as minutes can
    public int? ConfirmsId { get; set; }                // AGM: the general meeting whose minutes these confirm
    public int? ApprovedAtId { get; set; }              // board AGM: the general meeting those minutes were put to
    /// <summary>
    /// Null until the board has voted, which is how the page tells a pending AGM apart from one
    /// already put.
    /// </summary>
    public DateTime? ApprovedOn { get; set; }           // when the board voted to put them — null until then
    public string? GeneralBusiness { get; set; }
    public List<GovItemDto> Items { get; set; } = new();
    // A conflict declared against an agenda item — set by whoever runs the formal minutes
    // for the meeting, since only they know which item the director withdrew from (the
    // dialog that takes the minutes has no agenda to attach it to ahead of time). Returned
    // so the page can say who stepped out of the room against the right item.
    public List<GovConflictDto> Conflicts { get; set; } = new();
}

public sealed class GovItemDto
{
    public int Id { get; set; }
    public int Number { get; set; }
    public string Topic { get; set; } = "";
    public string? Discussion { get; set; }
    public string? DecisionRef { get; set; }
    public string? DecisionText { get; set; }
    public List<GovLinkDto> Links { get; set; } = new();   // what this item was raised about
    public List<GovFileDto> Files { get; set; } = new();   // the papers put to this item
}

// Something else on the system this agenda item was about — a policy, a contract, a
// risk. What it names at the other end is the owning system's business.
public sealed class GovLinkDto
{
    public GovRegister Register { get; set; }
    public int RecordId { get; set; }
}

// Who stepped out of the room and under which of their own declared interests — as the
// agenda page shows it against each item.
public sealed class GovConflictDto
{
    /// <summary>
    /// Points at the agenda item by its Number within the meeting, not by its Id.
    /// </summary>
    public int ItemNumber { get; set; }
    public int InterestId { get; set; }
    public string Managed { get; set; } = "";
}

// ───────────────────────── Actions ─────────────────────────

public sealed class GovActionDto
{
    public int Id { get; set; }
    public int Number { get; set; }
    public string What { get; set; } = "";
    public int? OwnerId { get; set; }          // compatibility — the first of OwnerIds
    public List<int> OwnerIds { get; set; } = new();
    public DateTime Due { get; set; }
    public GovActionStatus Status { get; set; }
    public DateTime? ClosedOn { get; set; }
    public int? MeetingId { get; set; }
    public int? ItemNumber { get; set; }
    /// <summary>
    /// Set when the action was first recorded, separate from Due and ClosedOn.
    /// </summary>
    public DateTime CreatedAt { get; set; }        // for the Created column
    public List<GovEntryDto> Updates { get; set; } = new();
}

// ───────────────────────── Interests ─────────────────────────

public sealed class GovInterestDto
{
    public int Id { get; set; }
    public int PersonId { get; set; }
    public string What { get; set; } = "";
    public DateTime Declared { get; set; }
    public string? Managed { get; set; }
    /// <summary>
    /// Both null while the interest still stands.
    /// </summary>
    public DateTime? CeasedOn { get; set; }
    public string? CeasedReason { get; set; }
}

// ───────────────────────── Resolutions ─────────────────────────

public sealed class GovResolutionDto
{
    public int Id { get; set; }
    public string Ref { get; set; } = "";
    public DateTime Date { get; set; }
    public string Subject { get; set; } = "";
    public GovFileDto? File { get; set; }
    public string PreparedBy { get; set; } = "";
    public List<GovSignatureDto> Signed { get; set; } = new();
}

public sealed class GovSignatureDto
{
    public int PersonId { get; set; }
    public DateTime SignedOn { get; set; }
}

// ───────────────────────── Finance ─────────────────────────

public sealed class GovFinanceDto
{
    public int Id { get; set; }
    public string Measure { get; set; } = "";
    public string Setting { get; set; } = "";
    public string? Monitor { get; set; }
    public int SetByItemId { get; set; }
    public List<GovEntryDto> Changes { get; set; } = new();
}

public sealed class GovIncidentDto
{
    /// <summary>
    /// A long, where the other registers use int ids.
    /// </summary>
    public long FormId { get; set; }
    public DateTime Date { get; set; }
    public string Type { get; set; } = "";
    public string? SupportService { get; set; }
    public string? Severity { get; set; }
    public string Reference { get; set; } = "";
    public string? Location { get; set; }
    public string? FollowUp { get; set; }
    public DateTime? Closed { get; set; }
}

// ───────────────────────── History ─────────────────────────

public sealed class GovHistoryDto
{
    /// <summary>
    /// A long here; RecordId is the int key of the row in the register named by Register.
    /// </summary>
    public long Id { get; set; }
    public GovRegister Register { get; set; }
    public int RecordId { get; set; }
    public DateTime At { get; set; }
    public string Event { get; set; } = "";
    public string Record { get; set; } = "";
    /// <summary>
    /// Null for rows that are not resolutions.
    /// </summary>
    public string? Ref { get; set; }            // a resolution reference, when the row is one; drawn as a mono sub-line
    public string By { get; set; } = "";
    public string? Detail { get; set; }
}

// ───────────────────────── Results ─────────────────────────

/// <summary>What happened with a write. A codebase-first result — these writes are
/// ordinary validated operations, and a refusal is almost always something the person
/// can act on straight away: the 28-day cap, a version that does not follow the one
/// before it, a priority still in use.</summary>
public sealed class GovWriteResultDto
{
    public string? Problem { get; set; }
    public int? Id { get; set; }
    /// <summary>
    /// Worked out from Problem, so a result carrying both an Id and a Problem still counts as a
    /// failure.
    /// </summary>
    public bool Ok => Problem == null;

    /// <summary>
    /// Id is left null when the write has nothing new to point at.
    /// </summary>
    public static GovWriteResultDto Done(int? id = null) => new() { Id = id };
    // A refusal is shown back to the person as something they can correct — it refuses the
    // write AND says why, so it never just says no.
    public static GovWriteResultDto Refused(string problem) => new() { Problem = problem };
}

public sealed class GovFileUploadResultDto
{
    public string? Problem { get; set; }
    /// <summary>
    /// File is set only when there is no Problem.
    /// </summary>
    public GovFileDto? File { get; set; }
}

// ───────────────────────── Requests ─────────────────────────

public sealed class SaveGovRiskRequest
{
    public int? Id { get; set; }
    public string Title { get; set; } = "";
    public string Category { get; set; } = "";
    public int Likelihood { get; set; }
    public int Consequence { get; set; }
    public string? PotentialImpact { get; set; }
    public string? Controls { get; set; }
    public string? Treatment { get; set; }
    public int? OwnerId { get; set; }
    /// <summary>
    /// Takes precedence over OwnerId; OwnerId stays only for callers that send a single owner.
    /// </summary>
    public List<int> OwnerIds { get; set; } = new();      // names every accountable person
    public DateTime NextReview { get; set; }
}

public sealed class GovRiskReviewRequest
{
    public int RiskId { get; set; }
    public int Likelihood { get; set; }
    public int Consequence { get; set; }
    /// <summary>
    /// Holds a UserCode value; this DTO does not check it.
    /// </summary>
    public string Outcome { get; set; } = "";   // a UserCode
    public DateTime NextReview { get; set; }
}

public sealed class SaveGovPlanActionRequest
{
    // Set when the card was opened to amend something already on the plan, rather than
    // to add to it — which leaves every other column exactly as it was, the plan's
    // priorities with it. Editing a priority while indexing actions in and out of
    // them is what broke this last time.
    public int? Id { get; set; }
    /// <summary>
    /// PriorityId and NewPriority are mutually exclusive; if both come, the request no longer says
    /// which priority the action belongs to.
    /// </summary>
    public int? PriorityId { get; set; }       // null when NewPriority names one to create
    public string? NewPriority { get; set; }    // create this priority first, then the action
    public string What { get; set; } = "";
    public int? OwnerId { get; set; }          // compatibility — collapses to OwnerIds
    public List<int> OwnerIds { get; set; } = new();
    public DateTime? Due { get; set; }
    public string? Cadence { get; set; }
    public string? Evidence { get; set; }
}

public sealed class GovEntryDateRequest
{
    public int EntryId { get; set; }    // the note the date corrects — never the history
    public DateTime OnDate { get; set; }
}

public sealed class GovConfirmMinutesRequest
{
    public int MeetingId { get; set; }      // the general meeting whose minutes are being confirmed
    public int AtMeetingId { get; set; }    // the board meeting they are recorded as confirmed at
}

public sealed class GovPlanApprovalRequest
{
    /// <summary>
    /// Given as an item id so that the approval always leads back to a real minuted decision.
    /// </summary>
    public int DecisionItemId { get; set; }     // the board AGM agenda item that voted them — never a typed number
}

public sealed class SaveGovComplianceRequest
{
    public int? Id { get; set; }
    public string Requirement { get; set; } = "";
    public DateTime NextDue { get; set; }
    public string Frequency { get; set; } = "";
    public string? Evidence { get; set; }
    public int? OwnerId { get; set; }          // compatibility — collapses to OwnerIds
    public List<int> OwnerIds { get; set; } = new();      // names every accountable person
}

public sealed class GovComplianceDoneRequest
{
    public int ComplianceId { get; set; }
    public string Text { get; set; } = "";
    /// <summary>
    /// Stored as the entry's OnDate, which can lie in the past, while the time it was recorded goes
    /// separately into At.
    /// </summary>
    public DateTime DoneOn { get; set; }        // the date of what was done, not today's
    public int? FileId { get; set; }            // the confirmation that it was done
}

public sealed class SaveGovDocumentRequest
{
    public int? Id { get; set; }
    public string Title { get; set; } = "";
    public string Area { get; set; } = "";
    public GovDocumentKind Kind { get; set; }    // what this row is — defaults to Policy
    public int? OwnerId { get; set; }          // compatibility — collapses to OwnerIds
    public List<int> OwnerIds { get; set; } = new();

    // Named by the code's source name — when this row is one of the governing bodies set up
    // in the code, this is what orders it to be removed and recorded again under a real
    // member number. Never given for any other kind of document.
    public string? OwnerBody { get; set; }
    public List<int>? AuthorIds { get; set; }     // when given, names every drafting person
    /// <summary>
    /// Read only when Readers is null; once Readers is given, it wins.
    /// </summary>
    public bool BoardOnly { get; set; }           // legacy — when Readers is not given, true means it
    public PolicyReaders? Readers { get; set; }
    public PolicyAudience Audience { get; set; }
    public string? WrittenBy { get; set; }   // an earlier record's role, kept as text when no one can be found for it
    public DateTime? NextReview { get; set; }
    public int? FileId { get; set; }               // the first version's file
    public string ApprovedBy { get; set; } = "";   // who signs off — the first version's own
    /// <summary>
    /// Null leaves the first version without a date it took effect.
    /// </summary>
    public DateTime? ApprovedOn { get; set; }      // when it is already in force
}

public sealed class GovDocumentVersionRequest
{
    public int DocumentId { get; set; }
    public int FileId { get; set; }
    public DateTime ApprovedOn { get; set; }
    public string ApprovedBy { get; set; } = "";   // the board member who signs it off
    public string WhatChanged { get; set; } = "";
}

public sealed class SaveGovItem
{
    /// <summary>
    /// Null adds a new item; an Id corrects the item already there.
    /// </summary>
    public int? Id { get; set; }                                  // set when minutes correct the item
    public string Topic { get; set; } = "";
    public string? Discussion { get; set; }
    public string? Decision { get; set; }
    public List<SaveGovItemAction> Actions { get; set; } = new();
    /// <summary>
    /// Whatever is sent replaces what was there, so a caller that leaves these out removes the
    /// existing links and papers.
    /// </summary>
    public List<GovLinkDto> Links { get; set; } = new();          // optional — omitted/empty clears them
    public List<int> FileIds { get; set; } = new();               // optional — the papers put to it; omitted/empty clears them
}

public sealed class SaveGovItemAction
{
    /// <summary>
    /// Null adds the action; an Id corrects the existing one in place.
    /// </summary>
    public int? Id { get; set; }                   // set when the minutes correct an existing action
    public string What { get; set; } = "";
    public int? OwnerId { get; set; }    // compatibility — collapses to OwnerIds
    public List<int> OwnerIds { get; set; } = new();
    public DateTime? Due { get; set; }
}

public sealed class SaveGovActionRequest
{
    public int? Id { get; set; }
    public string What { get; set; } = "";
    public int? OwnerId { get; set; }          // compatibility — collapses to OwnerIds
    public List<int> OwnerIds { get; set; } = new();
    public DateTime Due { get; set; }
    /// <summary>
    /// Setting this closes the action; leaving it null keeps it open.
    /// </summary>
    public DateTime? ClosedOn { get; set; }     // set when ticking the action off
}

public sealed class SaveGovInterestRequest
{
    /// <summary>
    /// Null records a new declaration; ending one goes through GovCeaseRequest, not this request.
    /// </summary>
    public int? Id { get; set; }                // set when amending what an existing declaration says
    public int PersonId { get; set; }
    public string What { get; set; } = "";
    public DateTime Declared { get; set; }
    public string? Managed { get; set; }
}

public sealed class GovCeaseRequest
{
    public int InterestId { get; set; }
    public string Reason { get; set; } = "";
    /// <summary>
    /// The date the interest actually ended, which is not necessarily the date it is recorded.
    /// </summary>
    public DateTime CeasedOn { get; set; }
}
