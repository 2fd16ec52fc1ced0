using Raldalio.Core.Roster;
using static Raldalio.Core.Roster.ReviewRules;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// The fields a reviewer can set when a record is checked.
/// Only what the reviewer changed is sent; the rest stays as it is.
/// KM is not here - it is a balance push, not typed at desk.
/// </summary>
public sealed class ApptApproveRequest
{
    // Which visits the shift was paid for.
    public VisitOutcome? Outcome { get; set; }

    // The moment the worker left the earlier visit.
    public DateTime? CutAt { get; set; }

    // What the cut was timed from - when the work ended, when the worker left, or decided with the client.
    public AttendanceBasis? Basis { get; set; }

    // Why this record is being checked as it is - said once.
    public string? Note { get; set; }

    // The work conditions, said once for the shift.
    public bool Sick { get; set; }
    /// <summary>
    /// Unlike the nullable fields above, Sick and ClientCancelled are plain bools. A body that
    /// leaves them out arrives as false, so they always carry a value even on a partial request.
    /// </summary>
    public bool ClientCancelled { get; set; }

    // Left out: what the worker was told, asking again. Left empty: when the client told the agency.
    public DateTime? ToldAt { get; set; }

    // Who made the reason.
    public string? CancelReason { get; set; }

    // Left out: strict.
    public int? Version { get; set; }

    // Whose fence this is. Locks the fence when the one shift is read.
    public string Key { get; set; } = "";
}

/// <summary>
/// Undo's own identity - the shift is what was asked to be checked.
/// One shift is one record, so the shift id is enough identity for a reversal.
/// </summary>
public sealed class ApptUndoRequest
{
    public int ShiftId { get; set; }
    /// <summary>
    /// Nullable here, so an undo can be sent without a version at all. Compare the int versions on
    /// the extend, fence and group requests, which cannot be left out.
    /// </summary>
    public int? Version { get; set; }
}

public sealed class ApptPayRunDto
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public PayRunState State { get; set; }
    public DateTime PayDay { get; set; }

    /// <summary>
    /// "half March - 31 March", asked of the code. A string of its own would be one the pay
    /// run could be without - it is the same list the pay run's name is read from.
    /// </summary>
    public string Label { get; set; } = "";
}

/// <summary>
/// One pay run's review list: the shifts and the figures they are paid from, for the people
/// asked for. An ordinary morning is one person and one week; a queue case is every person on
/// a week, and the office's check is every person in the run - the run's tiles note the two
/// differ, and nothing here pages.
/// </summary>
public sealed class ApptReviewListQuery
{
    // The people asked for - every person in any of these teams. A supervisor's team is not
    // asked by their role, so the team is what the office filters by.
    public int[]? TeamIds { get; set; }

    // Or one person.
    public int? WorkerId { get; set; }

    // The visits' window - days from base, which is Monday on every screen that sends one.
    public DateTime From { get; set; }
    public DateTime To { get; set; }
}

public sealed class ApptReviewListDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }

    // Every pay run around the week's end, and the one the question is in - the strip's row,
    // asked of the table worker by worker like any other altitude. The pay page moves between
    // them without a refetch; a run the week does not open with empty is held full-length.
    public List<ApptPayRunDto> PayRuns { get; set; } = new();

    // Goes after the run closes - a row that the close refused once would not have let
    // anything change afterwards either, so the list asks of the screen instead. The client
    // is read from the row's visit, because an absence is one.
    public bool Cut { get; set; }
    public int? ClientId { get; set; }

    // Can the person asking approve or cut a record.
    public bool CanReview { get; set; }

    public List<ApptReviewRowDto> Rows { get; set; } = new();

    // The day figures the week-band day-card footers read from - the days the cards are
    // built from and nothing else, worked out in one table read with the rows. A card reads
    // a worker's figures at a day from here, so the screen adds no KM of its own.
    public List<ApptReviewDayFiguresDto> Days { get; set; } = new();

    // The person's absences inside the window, asked as a year or a month puts them - so the
    // gauge when one is opened agrees with the holiday box. One list per card; absences are
    // archived, so the history is asked only when the window changes.
    public List<ApptAbsenceDto> Absences { get; set; } = new();
}

public sealed class ApptReviewRowDto
{
    // "shift", "travel", or "helping-start" - the same vocabulary the timesheet view speaks.
    public string Type { get; set; } = null!;
    public ApptShiftDetailDto Shift { get; set; } = new();

    // The agency's suggestion for a paid-time line - present only when the engine has one to offer.
    public ApptSuggestionDto? Suggestion { get; set; }

    // The leg into the visit, when the shift has one - the where-from the page's leg footnote names
    // only when the chosen basis is the client's door.
    public ApptLegDto? LegIn { get; set; }
    public string? LegFrom { get; set; }
    public string? PrevTitle { get; set; }
    public bool PrevSamePlace { get; set; }

    // The gap after this visit in minutes, and whether it is the one part-paid for its coming.
    // Null on the last visit of the run, where there is no next thing to be paid for.
    public int? GapMinutes { get; set; }
    public bool GapWarn { get; set; }

    // The KM those rows earn - the same number the KM sweep would carry.
    public decimal? KmPaid { get; set; }

    public VisitPayState? PayState { get; set; }
    public VisitInvoiceState? InvoiceState { get; set; }
    // The co-ordinator's words about the call, left with the record - what most calls are.
    public string? StaffNote { get; set; }

    // The two tonight-band answers. Null where they were never asked - a record the band
    // never saw, which is not the same as a no.
    public bool? HopCard { get; set; }
    public bool? MedicationConfirmed { get; set; }

    // Whether the visit before ended in the office rather than at a door, so the leg-footnote
    // names are read as where the shift started - "From the office".
    public bool LegFromFinish { get; set; }
}

public sealed class ApptSuggestionDto
{
    public SuggestionKind Kind { get; set; }
    public string Label { get; set; } = "";
    public DateTime? CutAt { get; set; }

    /// <summary>
    /// Hours are doubles, while KM elsewhere is decimal.
    /// </summary>
    public double PaidHours { get; set; }
}

/// <summary>
/// The paid KM for one worker on one day, for the week-band day-card footers. Reads the
/// same as KmForDayAsync - but the card preview ignores the lock flag, so it is the number
/// the week band shows even while the summary row above it is locked. Null endpoints mean
/// that endpoint is unconfirmed, and the method reads them as estimated elsewhere.
/// </summary>
public sealed class ApptReviewDayFiguresDto
{
    public int WorkerId { get; set; }
    public DateTime Date { get; set; }
    /// <summary>
    /// KmDriven and KmPaid are non-nullable decimals, so a day with nothing reads 0 rather than
    /// null. Unconfirmed endpoints show only through the nullable times below.
    /// </summary>
    public decimal KmDriven { get; set; }
    public decimal KmPaid { get; set; }
    public DateTime? LeftHomeAt { get; set; }
    public DateTime? BackHomeAt { get; set; }
    public bool Closed { get; set; }
    public bool Estimated { get; set; }
}

public sealed class ApptPersonSummaryDto
{
    /// <summary>
    /// null! rather than new(), so a summary built without a pay run carries null here.
    /// </summary>
    public ApptPayRunDto PayRun { get; set; } = null!;
    public int ToCheck { get; set; }
    public double PaidHours { get; set; }
    public double? DeliveredHours { get; set; }
}

/// <summary>
/// Approve suggested - the batch over every agency suggestion on the week band. One body
/// asks every row whose key is in Keys to take the suggestion the agency offered; Versions
/// is whatever versions the screen last read, by key, and rows without one are checked to
/// the version the batch read just now. Each row is answered by name - approved, late (read
/// again and what moved is reported), or refused with the reason.
/// </summary>
public sealed class ApptApproveSuggestedRequest
{
    // The week band's rows eligible for approval. One round trip approves the lot, so the
    // screen needs no loop of its own.
    public List<string> Keys { get; set; } = new();

    // The versions the screen last read, by shift key. A row left out of this map is
    // approved to the version the batch read just now.
    public Dictionary<string, int>? Versions { get; set; }
}

public sealed class ApptApproveSuggestedResultDto
{
    /// <summary>
    /// Ids, not the string keys the request sent.
    /// </summary>
    public List<int> Approved { get; set; } = new();
    public List<int> Late { get; set; } = new();
    /// <summary>
    /// Free strings, so each entry carries its own reason text rather than an id.
    /// </summary>
    public List<string> Refused { get; set; } = new();

    // The summary row's paid total once the batch is in - the same sum the week screen
    // shows after tuning a row, read here so the screen does not have to add it.
    public double PaidHours { get; set; }
}

public sealed class ApptReopenRequest
{
    // Left out: as now.
    public int? Version { get; set; }

    // Whose fence this is. True of every write and whole-week action the Review page sends.
    public string Key { get; set; } = "";
}

public sealed class ApptWriteResultDto
{
    // Null when the record was changed.
    public string? Problem { get; set; }
    public ApptShiftDetailDto? Shift { get; set; }

    // What the client's reply put into the shift's reason, said back so the screen can show
    // the line it did not type itself. Null where the reply left the earlier words alone, and
    // on undo, which says what it took away in the shift's own words instead.
    public string? Note { get; set; }
}

public sealed class ApptCoverSeatsDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public List<ApptShiftCardDto> Seats { get; set; } = new();
}

/// <summary>
/// The graded clients the open seat is graded for, and who was asked. Four sides: where
/// the shift is now, where it is going, who holds it now, and what has happened to it
/// since - a worker who said no, or whose waiting has run out.
/// </summary>
public sealed class ApptCoverCandidatesDto
{
    public bool CanManage { get; set; }

    /// <summary>
    /// Null where no offer is waiting.
    /// </summary>
    public string? OfferWaiting { get; set; }

    // Where the shift is now, and where it is going - the notice's two addresses, in one order.
    public string Key { get; set; } = "";

    // When the seat happens, read once for every name's answer to fit under, and for
    // whether a worker is asked for seats that touch it.
    public string Window { get; set; } = "";

    // The Possibility numbering: Main, Near, Extra, in that order.
    public List<ApptCandidateDto> Candidates { get; set; } = new();

    // Graded out, and why - kept apart from Candidates so the list carries only the
    // watchers its own title counts; the page renders them last, with their reasons.
    public List<ApptNotFreeDto> NotFree { get; set; } = new();

    // The offers made for the seat; their outcomes answer the cover screen.
    public List<ApptOfferDto> Offers { get; set; } = new();

    // The screen's at-once and room boxes' stored values - carried into the same rooms
    // as a fresh office send's, which the sign-in does not say.
    public int OfferAtOnce { get; set; } = 1;
    public int OfferRoom { get; set; } = 1;
}

public sealed class ApptCandidateDto
{
    public int WorkerId { get; set; }
    public string Name { get; set; } = "";

    // The tier name the client set, and the hours the worker holds there - the request list
    // reads its comparison out of these, plus who has been asked and when a waiting runs out.
    public string Tier { get; set; } = "";
    public string Hours { get; set; } = "";

    // The four trusted columns the request list reads without the roster: what the cover
    // lists and their counts balance on, what they have already done this week,
    // how many of their recorded hours are with this client, and whether a cover letter or a
    // phone call has been sent to them for the window's week. OfferEndsAt is when a waiting
    // says no on its own; Null where nothing is waiting.
    public double WeekHours { get; set; }
    public double HoursWithClient { get; set; }
    public bool Asked { get; set; }
    /// <summary>
    /// Null where nothing is waiting. When set, it is the moment the waiting answers no on its own.
    /// </summary>
    public DateTime? OfferEndsAt { get; set; }

    // The worker's place in the office's list for the job being covered, and Null where
    // the list does not place them, which is a worker who is graded here but ranked as
    // nobody's first pick.
    public string? Position { get; set; }
}

public sealed class ApptNotFreeDto
{
    // The tiers holding no hours to give, and who else were seen where the shift is going -
    // Why names only the first of each.
    public int WorkerId { get; set; }
    public string Name { get; set; } = "";
    public string Reason { get; set; } = "";
}

public sealed class ApptGiveRequest
{
    public int WorkerId { get; set; }
    /// <summary>
    /// Nullable, like the approve and reopen versions.
    /// </summary>
    public int? Version { get; set; }

    // Whose fence this is.
    public string Key { get; set; } = "";
}

public sealed class ApptHistoryRowDto
{
    // The audit row's own number, for telling rows that otherwise agree apart.
    public long Id { get; set; }
    public DateTime At { get; set; }
    public string Action { get; set; } = "";
    public ChangeArea Area { get; set; }
    /// <summary>
    /// Summary, Reason, ShiftKey, Staff and By are all null! with no default. An entry missing any
    /// of them holds null, while Action and Appointment fall back to an empty string.
    /// </summary>
    public string Summary { get; set; } = null!;
    public string Reason { get; set; } = null!;

    // Whose shift the entry is about, for telling two people's same-named edits apart.
    public string ShiftKey { get; set; } = null!;

    // Which appointment the change was to - carried unchanged, for the cancellations
    // fence's scan.
    public DateTime? AppointmentStart { get; set; }
    public DateTime? AppointmentEnd { get; set; }

    // The appointment as the entry was written - its words and window - and the person it
    // concerned. Appointment carries the words.
    public string Staff { get; set; } = null!;
    public string Appointment { get; set; } = "";

    // Who made the change, read from the audit log's signer.
    public string By { get; set; } = null!;
}

public sealed class ApptOutcomeWhyDto
{
    public string? Reason { get; set; }
    public string? Note { get; set; }
    public DateTime? ToldAt { get; set; }
    public string? ByName { get; set; }
    public DateTime? At { get; set; }
}

public sealed class ApptZoneHitDto
{
    public string Title { get; set; } = "";
    public AbsenceZone Zone { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public bool Agreed { get; set; }
    public string? AgreedBy { get; set; }
    public string? AgreedReason { get; set; }
}

public sealed class ApptGhostDto
{
    // Read the minute the window opens - an appointment handed off while the centre sat
    // open is not a trail left behind.
    public int WorkerId { get; set; }
    public string WorkerName { get; set; } = "";
    public string? ReassignedToName { get; set; }
    public DateTime? ReassignedAt { get; set; }
    public string? Why { get; set; }
    public string? TakenBy { get; set; }
    public string? CoveredByName { get; set; }
}

public sealed class ApptModuleDto
{
    // Training courses pass too - a status row reads "Refresher course", not the generic cover.
    public int CourseId { get; set; }
    public string Course { get; set; } = "";
    public string? Kind { get; set; }
    public string? InsteadOf { get; set; }
    public ModuleResult? Result { get; set; }
}

public sealed class ApptPayChargeDto
{
    public string? KmWords { get; set; }
    public List<ApptPayRowDto> Pay { get; set; } = new();
    public List<ApptChargeRowDto> Charge { get; set; } = new();
}

public sealed class ApptPayRowDto
{
    public string Label { get; set; } = "";
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public double Hours { get; set; }
    public bool Paid { get; set; }
    public string Words { get; set; } = "";
}

public sealed class ApptChargeRowDto
{
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public int? ServiceLineId { get; set; }
    public string? Service { get; set; }
    public double Hours { get; set; }
    public bool Charged { get; set; }
    public string? Words { get; set; }
}

public sealed class ApptMileageDto
{
    /// <summary>
    /// KM figures here are decimals, so sums of legs add up exactly in base ten, unlike the double
    /// hour fields.
    /// </summary>
    public decimal DeductionKm { get; set; }
    public decimal KmPaid { get; set; }
    public List<ApptLegDto> Legs { get; set; } = new();
    public KmMethod? Method { get; set; }
    public decimal? ManualKm { get; set; }
    public string? AltAddress { get; set; }
    public decimal? ExtraKm { get; set; }
    public ExtraKmDecision? ExtraDecision { get; set; }
    public decimal? ExtraApprovedKm { get; set; }
    public string? ShareWords { get; set; }
    public decimal? ShareKm { get; set; }
    public bool PoolCar { get; set; }

    // The worker's paid KM is set for the day - nothing moves the shift's method until it opens
    // again. The answer is there either way; the KM row's glyph reads it.
    public bool DayClosed { get; set; }
}

public sealed class ApptEvidenceDto
{
    // The five evidence lines.
    public string? Phone { get; set; }
    public string? Place { get; set; }
    public string? FromPrevious { get; set; }
    public string? TwelveWeeks { get; set; }
    public string? EndPlace { get; set; }
}

public sealed class ApptCardGroupDto
{
    // Which group, and whether the members travel as one run - a single visit travels
    // alone, several on the same address travel once.
    public int Id { get; set; }
    public ApptGroupKind Kind { get; set; }
    public string? Name { get; set; }
    /// <summary>
    /// Index is this card's place in the group and Count the group size. Members holds Count minus
    /// one rows, since this visit is left out.
    /// </summary>
    public int Index { get; set; }
    public int Count { get; set; }
    public bool OneCheckIn { get; set; }

    // The other members in time order - the edit flyout's Group member line lists them,
    // one row each with its kind and colour; this one's own visit is not among them.
    public List<ApptCardGroupMemberDto> Members { get; set; } = new();
}

public sealed class ApptCardGroupMemberDto
{
    public string Key { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string KindName { get; set; } = "";
    public string KindColour { get; set; } = "";
}

public sealed class ApptStartExpenseRequest
{
    // Whose fence this is - the restart creates the record and stamps the shift's concern,
    // two writes one fence has to cover.
    public string Key { get; set; } = "";
}

public sealed class ApptStartExpenseResultDto
{
    // Null when the record was created and opened.
    public string? Problem { get; set; }
    public int? FormRecordId { get; set; }

    // The changed shift, with the concern the create stamped already read onto it, so the
    // centre can repaint the band's dot without asking again.
    public ApptShiftDetailDto? Shift { get; set; }
}

public sealed class ApptVisitExpensesDto
{
    public string Key { get; set; } = "";
    public List<ApptVisitExpenseDto> Rows { get; set; } = new();

    // Whether a new expense would file - the filer's own test, read for the screen.
    public bool CanCreate { get; set; }
    public string? CreateWhy { get; set; }
}

public sealed class ApptVisitExpenseDto
{
    public int FormRecordId { get; set; }
    public string? Reference { get; set; }

    // What state the expense sits in.
    public string State { get; set; } = "";

    // Only where the record carries an answer - null where the office has not asked it,
    // the same honesty the reference takes.
    public string? Category { get; set; }
    /// <summary>
    /// Null where the office has not asked, which is not the same as an amount of 0.
    /// </summary>
    public decimal? Amount { get; set; }
}

/// <summary>
/// Extend the worker - the request. The fence is Version, and the record's reason is the
/// one reason a change takes.
/// </summary>
public sealed class ApptExtendRequest
{
    public string? Reason { get; set; }

    // Whose fence this is. Locks the live appointment and its duration box.
    public string Key { get; set; } = "";

    // The version the screen's read of the shift, and therefore of this window's
    // appointments, was at. Apply fences on it and nothing else.
    public int Version { get; set; }

    // The chosen end.
    public DateTime? End { get; set; }
}

/// <summary>
/// The extend sheet's frame: who stays and when their shift is read to end, so the
/// sheet can draw the chosen end through every later appointment of the worker's
/// without a round trip. Problem is a refusal, not a yes.
/// </summary>
public sealed class ApptExtendDto
{
    // Null where the read was not refused.
    public string? Problem { get; set; }
    public string Key { get; set; } = "";
    public string WorkerName { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string Who { get; set; } = "";
    public int Version { get; set; }

    // The planner's "now", and whether submitting would walk the worker open again.
    public DateTime Now { get; set; }
    public bool Reopens { get; set; }

    // The shift whole and at its new version, so a refused form re-seeds and a landed
    // end applies without a reload - the shift the answer wrote, or where nothing was
    // written, the one read.
    public ApptShiftDetailDto? Shift { get; set; }

    // The agency load rules' verdicts on the chosen end, and the picks the extend cell offers.
    public List<string> Warnings { get; set; } = new();
    public List<ApptExtendPickDto> Picks { get; set; } = new();
}

/// <summary>
/// One chip the extend cell would offer. Label is what the office names it as -
/// "+1 hr", "+2 hrs", "+4 hrs", "+14m"; End is where the pick would end the shift.
/// </summary>
public sealed class ApptExtendPickDto
{
    public string Label { get; set; } = "";
    public DateTime End { get; set; }
}

/// <summary>
/// What the client said about a visit once it is done - scored (a number, the reasons
/// of a low one, the contact-me tick) or marked as a no-show (the reasons of a noticed
/// absence) - one row per (shift, service, feedback).
/// </summary>
public sealed class ApptVisitFeedbackDto
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";

    // A saved score reads in the file's own words.
    public string Words { get; set; } = "";
    /// <summary>
    /// Null is the no-score case. A set Rating takes precedence over NoShow, which is ignored
    /// beside it.
    /// </summary>
    public int? Rating { get; set; }
    public bool NoShow { get; set; }
    public VisitFeedbackReason Reasons { get; set; }

    // The reasons' plain titles in display order, for the rows of a finished visit - the
    // list the card checklist lays out, read against the word set in force today.
    public List<string> ReasonWords { get; set; } = new();
    /// <summary>
    /// ContactMe is a plain bool, so an absent tick reads as false.
    /// </summary>
    public bool ContactMe { get; set; }
    public string? Comment { get; set; }

    public bool FromOldApp { get; set; }
    public bool FollowedUp { get; set; }

    public string? FollowUpNote { get; set; }

    // Whose follow-up it is and when - the office side's shared word-pair history line
    // writers need them without a separate name lookup.
    public string? FollowUpByName { get; set; }
    public DateTime? FollowUpAt { get; set; }

    // When filed - the worker's daily sheet read later shows their own submission time.
    public DateTime At { get; set; }
}

/// <summary>
/// The Check feedback dialog's frame - everything the office side needs in one read:
/// the finished visit's identity, which answers are still open to record, what was given
/// (null where nothing is on the visit), and whether there is anything here to write
/// with at all.
/// </summary>
public sealed class ApptFeedbackAskDto
{
    public string Key { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string? WorkerName { get; set; }
    public string? KindName { get; set; }

    // Is a score still open to be recorded - the answer has not been said and the visit
    // was not a no-show, which closed service-feedback rows cannot be amended.
    public bool RatingOpen { get; set; }

    // Is the no-show answer still open - only when no score has been said.
    public bool NoShowOpen { get; set; }
    public ApptVisitFeedbackDto? Given { get; set; }

    // Where there is nothing here to write - an absence, which carries no service
    // feedback at all.
    public bool Locked { get; set; }
}

/// <summary>
/// What the worker said back when they marked a visit done - one of two answers, since the
/// live grid only offers Complete and No Show: a score with its reasons, or a no-show's
/// reason - the caller sends NoShow with Rating and Reasons left off, and the no-show
/// writer files the row.
/// </summary>
public sealed class ApptFeedbackRequest
{
    // Left out: no score said - a no-show, which the live grid only reaches through
    // Complete and No Show both, has no rating of its own to draw.
    public int? Rating { get; set; }

    // The no-show answer - ignored beside a score, which already says the visit ran.
    public bool NoShow { get; set; }
    public VisitFeedbackReason Reasons { get; set; }
    public bool ContactMe { get; set; }
    public string? Comment { get; set; }

    // Whose fence this is - the setter's answer lands in the same shift.
    public string Key { get; set; } = "";
}

/// <summary>
/// Applies the chosen outcome/times to every ended client appointment in the anchor shift's
/// fence, using the ended-shift logic from MarkAttendanceAsync.
/// </summary>
public sealed class ApptFenceChangeRequest
{
    // The shift whose key box row the user was standing on - the anchor whose KM method
    // travels with the KM, and whose fence is the one that locks.
    public string Key { get; set; } = "";

    // The fence's shift version, read with the day the row was rendered - the whole
    // change refuses if it has moved since.
    public int Version { get; set; }
    public string? Reason { get; set; }

    // One entry per client.
    public List<ApptFenceClientDto> Clients { get; set; } = new();

    // "Update outcome to all" - carry one outcome to every client, empty to move times instead.
    public VisitOutcome? Outcome { get; set; }

    // "Update times to all" - the single start/end the visits move to.
    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    // The fence-level KM method live now, so it carries across the whole fence.
    public int KindId { get; set; }
    /// <summary>
    /// Initialised to null! rather than new(), so a body without Km leaves this null despite the
    /// non-nullable type.
    /// </summary>
    public ApptFenceKmDto Km { get; set; } = null!;
}

/// <summary>
/// The anchor's KM balance answer, repeated fence-level. ManualKm is the agreed figure;
/// Extra is the threshold's answer.
/// </summary>
public sealed class ApptFenceKmDto
{
    public KmMethod? Method { get; set; }

    public decimal? ManualKm { get; set; }

    // The threshold's own answer - one of ExtraKmDecision's, null where none was given.
    public ExtraKmDecision? Extra { get; set; }
    public decimal? ExtraKm { get; set; }
}

/// <summary>
/// One client's outcome and cut levers inside a fence change. CutAt null leaves the
/// anchor's lever where it stands (the carry-forward).
/// </summary>
public sealed class ApptFenceClientDto
{
    public int ClientId { get; set; }
    public int? ServiceLineId { get; set; }
    public VisitOutcome? Outcome { get; set; }
    public DateTime? CutAt { get; set; }
}

/// <summary>
/// Adds a diary note to an ended absence - absences only, which carry a note field a
/// client appointment does not.
/// </summary>
public sealed class ApptAddNoteRequest
{
    // Whose fence this is. Locks the live absence - its own window is minute-aligned at
    // source, and the page draws the lock to the minute it names.
    public string Key { get; set; } = "";
    /// <summary>
    /// Nullable, so a body without a note sends null rather than an empty string.
    /// </summary>
    public string? Note { get; set; }
}

/// <summary>
/// The version the list was read at, and which shift's surface asked - deleting or
/// renaming a group reads and echoes them unchanged, and two asks out of step refuse.
/// </summary>
public sealed class ApptShiftRefDto
{
    /// <summary>
    /// Echoed back unchanged on delete or rename. As a plain int, a missing value reads as 0.
    /// </summary>
    public int Version { get; set; }

    // Whose fence this is - locks both shifts on every group write.
    public string Key { get; set; } = "";
}

public sealed class ApptGroupCreateRequest
{
    public string? Name { get; set; }
    public bool OneCheckIn { get; set; }
    /// <summary>
    /// Defaults to JoinedShift, so a create body without Kind makes a joined shift.
    /// </summary>
    public ApptGroupKind Kind { get; set; } = ApptGroupKind.JoinedShift;

    // Whether the members travel as several runs - false, the default, is one ride chaining
    // the legs - with the travel read left off the group's own row, a member that carries its
    // own read kept rather than overwritten.
    public bool SplitTravel { get; set; }

    // The cap sheet's cap row; Null keeps the table default.
    public GroupTravelCap? TravelCap { get; set; }

    // The cap sheet's spare-KM rows; Null falls through the default.
    public GroupShareSplit? ShareSplit { get; set; }
    public GroupShareCharge? ShareCharge { get; set; }

    // The cap sheet's drive-time share - the member that drives the group - mirrored
    // onto every member on the client address; Null leaves the column at NULL, where
    // pay reads it as none.
    public bool? Repeats { get; set; }

    public List<ApptShiftRefDto> Members { get; set; } = new();

    // The cap sheet's share minutes, one per member by tile key - members missing from
    // the list stay NULL.
    public List<ApptGroupShareDto> Shares { get; set; } = new();
}

/// <summary>
/// One cap-sheet share row: the named member's share minutes, with Key naming the
/// member exactly as the request list does.
/// </summary>
public sealed class ApptGroupShareDto
{
    public string Key { get; set; } = "";
    public int Minutes { get; set; }
}

public sealed class ApptGroupUpdateRequest
{
    /// <summary>
    /// A plain int, so leaving it out sends 0, unlike the nullable Version on approve, undo and
    /// reopen.
    /// </summary>
    public int Version { get; set; }
    public int GroupId { get; set; }

    // Request-scoped group settings - every field always written.
    public string? Name { get; set; }
    public bool OneCheckIn { get; set; }
    public bool SplitTravel { get; set; }
    public GroupTravelCap? TravelCap { get; set; }
    public GroupShareSplit? ShareSplit { get; set; }
    public GroupShareCharge? ShareCharge { get; set; }
    /// <summary>
    /// Nullable as on create. Null here is written as-is, since every field is written on update.
    /// </summary>
    public bool? Repeats { get; set; }

    // The cap sheet's share minutes, one per member - the same rows the create call
    // takes, mirrored onto the named member's own row.
    public List<ApptGroupShareDto> Shares { get; set; } = new();
}

public sealed class ApptGroupLeaveRequest
{
    /// <summary>
    /// A plain int, so a missing version arrives as 0.
    /// </summary>
    public int Version { get; set; }

    // Whose fence this is. Locks the leaving visit.
    public string Key { get; set; } = "";
}

public sealed class ApptGroupUngroupRequest
{
    public int GroupId { get; set; }
    /// <summary>
    /// A plain int, so a missing version arrives as 0. There is no Key here, unlike the leave
    /// request.
    /// </summary>
    public int Version { get; set; }
}

/// <summary>
/// Null <see cref="Problem"/> on success; a refusal names why, same as every other action.
/// No group (never grouped, or an archived group ignored) with no problem is a success that
/// returns null.
/// </summary>
public sealed class ApptGroupResultDto
{
    /// <summary>
    /// Both fields null is a success with no group, not a failure.
    /// </summary>
    public string? Problem { get; set; }
    public ApptGroupDto? Group { get; set; }
}

public sealed class ApptGroupDto
{
    public int Id { get; set; }
    public int Version { get; set; }
    public ApptGroupKind Kind { get; set; }
    public int WorkerId { get; set; }

    // The group's name when it has one - a split's parents share it.
    public string Name { get; set; } = "";

    // The one group tick's setting, all members on the client address.
    public bool OneCheckIn { get; set; }

    // The group's own travel columns, and a member's own read where it keeps one.
    public bool SplitTravel { get; set; }
    /// <summary>
    /// The group's columns are non-nullable because they always resolve to a value. The Own
    /// variants below stay nullable, null meaning the member keeps no read of its own.
    /// </summary>
    public GroupTravelCap TravelCap { get; set; }
    public GroupShareSplit ShareSplit { get; set; }
    public GroupShareCharge ShareCharge { get; set; }
    public GroupTravelCap? OwnTravelCap { get; set; }
    public GroupShareSplit? OwnShareSplit { get; set; }
    public GroupShareCharge? OwnShareCharge { get; set; }

    // The cap sheet's drive-time share - the member that drives the group - and whether
    // there is anywhere to say it.
    public bool Repeats { get; set; }
    public bool CanRepeat { get; set; }

    // In the order the analyser breaks the group into parts.
    public List<ApptGroupMemberDto> Members { get; set; } = new();

    // A requested split that left an uncovered stretch at an entered gap - the screen's
    // confirm sheet reads it.
    public bool HasGap { get; set; }
}

public sealed class ApptGroupMemberDto
{
    // Which appointment, carried on the key machinery's tile line.
    public string Key { get; set; } = "";

    // Who, which when, and what it was booked as - enough for the screen to list them.
    public string Title { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public int KindId { get; set; }

    // The cap sheet's per-member share minutes - Null where unset.
    public int? ShareMinutes { get; set; }

    // Members the office has cancelled still show - only archived rows leave the group.
    public bool Cancelled { get; set; }
}

/// <summary>
/// Hold conversion's standing frame: the day's counts and every person currently holding
/// a hold row, naming the hold being taken off - a person can hold at most one - and the
/// catch-all staff the holiday-cover screen picks from.
/// </summary>
public sealed class ApptHoldConversionDto
{
    // Null when the read did not fail - the counts are zero when it did.
    public string? Problem { get; set; }
    /// <summary>
    /// All counts fall to zero when Problem is set, so a zero here only means an empty day when
    /// Problem is null.
    /// </summary>
    public int Weekly { get; set; }
    public int OneDay { get; set; }
    public int InPerson { get; set; }
    public int ByPhone { get; set; }
    public int Unassigned { get; set; }
    /// <summary>
    /// Starts empty, so a failed read returns an empty list rather than null.
    /// </summary>
    public List<ApptHoldConversionRowDto> Rows { get; set; } = new();

    /// <summary>The supervisors, table order - for the page's staff column.</summary>
    public List<ApptHoldSupervisorDto> Supervisors { get; set; } = new();
}

public sealed class ApptHoldConversionRowDto
{
    // The hold's shape - weekly date range, or one day/N days.
    public string Key { get; set; } = "";
    public string StaffName { get; set; } = "";
    public string Hold { get; set; } = "";
    public bool Weekly { get; set; }
    public int StaffId { get; set; }
    public bool ByPhone { get; set; }

    // What the holiday being taken off names - the page pre-selects the fallback for
    // supervisor rows, same as the old AS/400 screen.
    public int TakenOff { get; set; }

    // Null on rows whose take-off is not a supervisor's (or cannot be divined).
    public int? SupervisorId { get; set; }
    public string? SupervisorName { get; set; }
    public string? Problem { get; set; }
}

public sealed class ApptHoldSupervisorDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public sealed class ApptHoldConvertRequest
{
    public List<ApptHoldConvertRow> Rows { get; set; } = new();
}

public sealed class ApptHoldConvertRow
{
    public string Key { get; set; } = "";

    /// <summary>The fallback for a supervisor-marked take-off - null leaves it unassigned.</summary>
    public int? SupervisorId { get; set; }
}

public sealed class ApptHoldConvertResultDto
{
    /// <summary>Null when the write ran, even where individual rows were left out.</summary>
    public string? Problem { get; set; }
    /// <summary>
    /// Counts only rows actually converted, so Converted plus Skipped's count can fall short of the
    /// rows sent only if a row is neither.
    /// </summary>
    public int Converted { get; set; }

    /// <summary>one line per row left out, reading above the fresh list.</summary>
    public List<string> Skipped { get; set; } = new();

    /// <summary>The fresh list, as a read of the board would show it now.</summary>
    public ApptHoldConversionDto? Left { get; set; }
}

/// <summary>
/// The holiday-roster calendar's first frame: the month's days, the board's clients and
/// their holiday hours, the day cap the gauges measure against, and whether the person
/// asking can change it.
/// </summary>
public sealed class ApptHolidayRosterDto
{
    /// <summary>The date last read - Null where a read arrived without one.</summary>
    public DateTime? Date { get; set; }
    public List<ApptHolidayRosterDayDto> Days { get; set; } = new();

    /// <summary>The board's clients and their holiday hours: day gauges measure against
    /// DayCapHours. Empty below a coordinator.</summary>
    public List<ApptHolidayClientDto> Clients { get; set; } = new();
    /// <summary>
    /// The cap gauges compare against. A double, so it shares the rounding caveat of the hour
    /// fields.
    /// </summary>
    public double DayCapHours { get; set; }
    public bool CanChange { get; set; }
}

/// <summary>
/// One day's line on the holiday-roster calendar: its name, and a short day's extra links.
/// </summary>
public sealed class ApptHolidayRosterDayDto
{
    public DateTime Date { get; set; }
    public string Name { get; set; } = "";

    /// <summary>The Monday this day's holiday was moved to - either day's read names the pair.</summary>
    public DateTime? MondayisedTo { get; set; }

    /// <summary>The day a short day stands for - its own cover is seated from here rather
    /// than by the day's own date. Null where the day covers for nothing.</summary>
    public DateTime? StandsFor { get; set; }

    /// <summary>How many clients are short of their usual hours over this day.</summary>
    public int ShortClients { get; set; }

    /// <summary>From when the day folds into the seating list's to-do list.</summary>
    public DateTime InToDoListFrom { get; set; }
}

/// <summary>
/// One client's line on the holiday-roster calendar gauges. MustCover is the per-client
/// flag; UsualHours and CoveredHours are what the hours markers read (short = usual -
/// covered, never below zero). CanSetMustCover is the holiday-box rights gate.
/// </summary>
public sealed class ApptHolidayClientDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";

    /// <summary>The supervisor who chaired the name's last role change, when one was
    /// recorded: the head of the boss cell the client's holiday appears under.</summary>
    public string? LeaderName { get; set; }
    public List<ApptHolidayShiftDto> Shifts { get; set; } = new();
    /// <summary>
    /// MustCover is a plain bool, so a row never sent it reads as false rather than unknown.
    /// </summary>
    public bool MustCover { get; set; }
    public bool CanSetMustCover { get; set; }
    /// <summary>
    /// Hours are doubles, so sums of them can carry binary noise. ShortHours rounds before it
    /// compares.
    /// </summary>
    public double UsualHours { get; set; }
    public double CoveredHours { get; set; }

    /// <summary>
    /// Computed, never stored: the difference is rounded to two places first and then floored at
    /// zero. With usual 10 and covered 7.25 this gives 2.75. With usual 12.5 and covered 14 the raw
    /// -1.5 becomes 0, so over-covered clients read as not short. Rounding first stops double noise
    /// such as 2.7499999 from showing. Math.Round here uses the default midpoint rounding to even.
    /// </summary>
    public double ShortHours => Math.Max(0, Math.Round(UsualHours - CoveredHours, 2));
}

/// <summary>
/// One holiday shift a client row carries: its stored start/end and the holiday decision.
/// Key/Version are the row's identity and shift version for the decision write; everything
/// else ever stored is read past and left standing when the calendar amends.
/// </summary>
public sealed class ApptHolidayShiftDto
{
    public string Key { get; set; } = "";
    public int Version { get; set; }
    /// <summary>
    /// Nullable alongside WorkerName. A shift nobody holds carries neither.
    /// </summary>
    public int? WorkerId { get; set; }

    /// <summary>The staff named beside the shift - Null where nobody holds it
    /// (withdrawn or staff blanked).</summary>
    public string? WorkerName { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    /// <summary>The right-click sleeping toggle's own flag.</summary>
    public bool Sleepover { get; set; }
    /// <summary>
    /// Null where no decision has been taken, which differs from any decided value.
    /// </summary>
    public HolidayDecision? Decision { get; set; }
}
