/*
 * Data shapes for the appointment centre, carried between the application layer and its callers.
 * They cover routine windows and items for a visit, routine outcomes over a period, spare travel
 * time between shifts, where a visit took place, and the supervision page with its seats, claims,
 * notes and records. Types nest: a window holds covers and items, an outcome holds timeline marks,
 * and the supervision page composes most of the later types. They are mutable property bags with
 * no shared state or call order. Every list starts as an empty list and every non-nullable string
 * as "", so a fresh instance can be read without null checks on those members.
 */
using Raldalio.Core.Enums;
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// One routine window of a visit. When is a non-nullable enum, so an unset window reads as the
/// enum's zero value. Its concrete Start, End, the closing Until and State are nullable and may be
/// absent. Cover and Items begin empty.
/// </summary>
public sealed class ApptRoutineWindowDto
{
    public MyPlanPreferredTime When { get; set; }
    public DateTime? Start { get; set; }
    public MyPlanPreferredTime? Until { get; set; }
    public DateTime? End { get; set; }
    public RoutineWindowState? State { get; set; }
    public string Label { get; set; } = "";
    public List<ApptRoutineCoverDto> Cover { get; set; } = [];
    public List<ApptRoutineItemDto> Items { get; set; } = [];
}

/// <summary>
/// Used in three places: as a window's Cover entries, as an item's By, and as a roster's Shifts.
/// Key defaults to "", so an unset cover carries an empty key rather than null.
/// </summary>
public sealed class ApptRoutineCoverDto
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string Key { get; set; } = "";
    public string WorkerName { get; set; } = "";
}

public sealed class ApptRoutineItemDto
{
    public int RoutineId { get; set; }
    public MyPlanRoutinePriority Priority { get; set; }
    public RoutineItemState State { get; set; }
    public DateTime? DueBy { get; set; }
    /// <summary>
    /// Reuses the cover shape for a single item. It is null when no cover is attached, while Whose
    /// is a separate plain string.
    /// </summary>
    public ApptRoutineCoverDto? By { get; set; }
    public string? Whose { get; set; }
    /// <summary>
    /// Reason, Note, AnsweredBy and AnsweredAt are all nullable and independent. Nothing in this
    /// class ties them to State, so readers must check each one.
    /// </summary>
    public RoutineNotDoneReason? Reason { get; set; }
    public string? Note { get; set; }
    public string? AnsweredBy { get; set; }
    public DateTime? AnsweredAt { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// A name and priority only. It is the slimmer entry that the card's Items list uses in place of
/// the full routine item.
/// </summary>
public sealed class ApptRoutineNameDto
{
    public string Name { get; set; } = "";
    public MyPlanRoutinePriority Priority { get; set; }
}

/// <summary>
/// Total and DueCount are separate counters set by whoever fills the card; this class does not
/// derive one from the other or from Items.Count.
/// </summary>
public sealed class ApptCardRoutinesDto
{
    public int Total { get; set; }
    public int DueCount { get; set; }
    public bool MustOpen { get; set; }
    public List<ApptRoutineNameDto> Items { get; set; } = [];
}

/// <summary>
/// Wraps a visit's windows with a summary line and a Warn flag. ClientId is nullable, so the result
/// can exist without a client.
/// </summary>
public sealed class ApptVisitRoutinesDto
{
    public string Summary { get; set; } = "";
    public List<ApptRoutineWindowDto> Windows { get; set; } = [];
    public bool Warn { get; set; }
    public int? ClientId { get; set; }
}

/// <summary>
/// Outcomes over a span. Since is nullable while To is required, so the span can have an open
/// start. Weeks and Period are stored alongside it rather than computed here.
/// </summary>
public sealed class ApptRoutineOutcomesDto
{
    public int ClientId { get; set; }
    public DateTime? Since { get; set; }
    public DateTime To { get; set; }
    public int Weeks { get; set; }
    public string Period { get; set; } = "";
    public List<ApptRoutineOutcomeDto> Routines { get; set; } = [];
}

/// <summary>
/// Done, NotDone, NotAnswered and NoShift are independent counts for one routine. Latest holds
/// strings, and Timeline holds one mark per entry.
/// </summary>
public sealed class ApptRoutineOutcomeDto
{
    public int RoutineId { get; set; }
    public List<string> Latest { get; set; } = [];
    public int Done { get; set; }
    public int NotDone { get; set; }
    public int NotAnswered { get; set; }
    public int NoShift { get; set; }
    public string? Reasons { get; set; }
    public bool Warn { get; set; }
    public string Words { get; set; } = "";
    public string? Target { get; set; }
    public string? BelowTarget { get; set; }
    public List<ApptRoutineMarkDto> Timeline { get; set; } = [];
}

/// <summary>
/// One timeline entry. Miss is nullable, and a null Miss is distinct from any enum value. By is
/// nullable, while Window and What default to "".
/// </summary>
public sealed class ApptRoutineMarkDto
{
    public DateTime Day { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public RoutineMissKind? Miss { get; set; }
    public string Words { get; set; } = "";
    public string? By { get; set; }
    public string Window { get; set; } = "";
    public string What { get; set; } = "";
}

/// <summary>
/// One missed routine in flat form. It copies client, routine and priority fields so a list of
/// these needs no lookup of the window it came from.
/// </summary>
public sealed class ApptRoutineMissDto
{
    public int RoutineId { get; set; }
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public string Routine { get; set; } = "";
    public MyPlanRoutinePriority Priority { get; set; }
    public string ShiftKey { get; set; } = "";
    public DateTime WindowStart { get; set; }
    public string When { get; set; } = "";
    public string Said { get; set; } = "";
}

/// <summary>
/// A routine as seen from a shift. WindowStart and WindowEnd are required times, while Until, Miss,
/// Reason, Note and AnsweredAt are nullable. DoneElsewhere is a plain flag beside them.
/// </summary>
public sealed class ApptShiftRoutineDto
{
    public int RoutineId { get; set; }
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public string Routine { get; set; } = "";
    public MyPlanRoutinePriority Priority { get; set; }
    public MyPlanPreferredTime When { get; set; }
    public MyPlanPreferredTime? Until { get; set; }
    public DateTime WindowStart { get; set; }
    public DateTime WindowEnd { get; set; }
    public RoutineMissKind? Miss { get; set; }
    public RoutineNotDoneReason? Reason { get; set; }
    public string? Note { get; set; }
    public bool DoneElsewhere { get; set; }
    public DateTime? AnsweredAt { get; set; }
}

/// <summary>
/// Incoming request. Kind, Ref and Note default to "", so a member absent from the incoming data
/// stays empty when the deserializer only assigns members present in it.
/// </summary>
public sealed class ApptFollowUpRequest
{
    public string Kind { get; set; } = "";
    public string Ref { get; set; } = "";
    public string Note { get; set; } = "";
}

/// <summary>
/// A client's roster span, From to To, with shifts in the same cover shape that routine windows
/// use.
/// </summary>
public sealed class ApptRoutineRosterDto
{
    public int ClientId { get; set; }
    public string FirstName { get; set; } = "";
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public bool Named { get; set; }
    public List<ApptRoutineCoverDto> Shifts { get; set; } = [];
}

/// <summary>
/// All text members here are nullable, unlike the defaulted strings elsewhere in this file, so each
/// note field must be null-checked before display.
/// </summary>
public sealed class ApptPcNoteDto
{
    public string? ClientName { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string? Note { get; set; }
    public string? MileageNotes { get; set; }
    public string? InternalNotes { get; set; }
}

/// <summary>
/// A stretch of spare time for one worker between two shifts. Key defaults to "" and BeforeKey to
/// "" as well, so an unset gap has empty keys.
/// </summary>
public sealed class ApptSpareDto
{
    public string Key { get; set; } = "";
    /// <summary>The spare time has been explained, so it is not drawn as a band.</summary>
    public bool Explained { get; set; }
    public int WorkerId { get; set; }
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    /// <summary>
    /// Minutes, TravelMinutes, GapMinutes and MinimumGapMinutes are separate values set by the
    /// producer; none is computed from From, To or the start times in this class.
    /// </summary>
    public int Minutes { get; set; }
    public int TravelMinutes { get; set; }
    /// <summary>
    /// Fit starts as the enum's zero value, which names no fit, so an unset gap shows an
    /// unknown fit.
    /// </summary>
    public TravelFit Fit { get; set; }
    public DateTime CouldStart { get; set; }
    public DateTime NextStart { get; set; }
    public int GapMinutes { get; set; }
    /// <summary>
    /// DriveMinutes is nullable, unlike the other minute counts, so a missing drive time stays
    /// distinguishable from zero.
    /// </summary>
    public int? DriveMinutes { get; set; }
    public string BeforeKey { get; set; } = "";
    public DateTime PrevStart { get; set; }
    public DateTime NextEnd { get; set; }
    public int MinimumGapMinutes { get; set; }
    /// <summary>
    /// Reason, ReasonNote, ReasonBy and ReasonAt are nullable and describe an explanation.
    /// CanExplain and CanChange below are plain flags set by the producer.
    /// </summary>
    public TravelGapReason? Reason { get; set; }
    public string? ReasonNote { get; set; }
    public string? ReasonBy { get; set; }
    public DateTime? ReasonAt { get; set; }
    public bool CanExplain { get; set; }
    public bool CanChange { get; set; }
}

/// <summary>
/// Carries the same Key and WorkerId pair that the spare-time shape exposes. Reason is nullable, so
/// the request can be sent with no reason at all.
/// </summary>
public sealed class ApptTravelGapReasonRequest
{
    public string Key { get; set; } = "";
    public int WorkerId { get; set; }
    public TravelGapReason? Reason { get; set; }
    public string? Note { get; set; }
}

/// <summary>
/// Problem and Gap are both nullable, so a response can carry a problem text, an updated gap, both,
/// or neither.
/// </summary>
public sealed class ApptTravelGapReasonResultDto
{
    public string? Problem { get; set; }
    public ApptSpareDto? Gap { get; set; }
}

/// <summary>
/// Key and Version identify the visit. PlaceId, TapId and Address are nullable alternatives for
/// naming the place, alongside the Finished flag.
/// </summary>
public sealed class ApptPlaceAtRequest
{
    public string Key { get; set; } = "";
    public int Version { get; set; }
    public bool Finished { get; set; }
    public int? PlaceId { get; set; }
    public string? TapId { get; set; }
    public string? Address { get; set; }
}

/// <summary>
/// BookedId/Booked and PlaceId/Words are nullable pairs. SaidStands is a plain flag that sits next
/// to the nullable Said.
/// </summary>
public sealed class ApptPlaceAtDto
{
    public int? BookedId { get; set; }
    public string? Booked { get; set; }
    public int? PlaceId { get; set; }
    public string? Words { get; set; }
    public ApptKmGivenDto? Said { get; set; }
    public bool SaidStands { get; set; }
}

/// <summary>
/// Usual is nullable. ChangedBy/ChangedOn and PlaceBy/PlaceOn are nullable pairs, and PlaceDiffers
/// is a plain flag beside them.
/// </summary>
public sealed class ApptStoryDto
{
    public ApptUsualDto? Usual { get; set; }
    public string? ChangedBy { get; set; }
    public DateTime? ChangedOn { get; set; }
    public bool PlaceDiffers { get; set; }
    public string? PlaceBy { get; set; }
    public DateTime? PlaceOn { get; set; }
}

public sealed class ApptUsualDto
{
    public string Days { get; set; } = "";
    public string? Worker { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string? Place { get; set; }
}

/// <summary>
/// Page and Problem are both nullable, so a caller reads whichever one is set.
/// </summary>
public sealed class ApptSupervisionAnswerDto
{
    public ApptSupervisionPageDto? Page { get; set; }
    public string? Problem { get; set; }
}

/// <summary>
/// The full supervision page. Id is nullable and Version is an int, so an unsaved page can have no
/// Id. Role flags and many Can… flags are set independently by the producer.
/// </summary>
public sealed class ApptSupervisionPageDto
{
    public int? Id { get; set; }
    public int Version { get; set; }
    public bool IsManager { get; set; }
    public bool IsStaff { get; set; }
    public bool IsViewer { get; set; }
    public string? CoveringFor { get; set; }
    public bool Group { get; set; }
    public bool IsLead { get; set; }
    public bool CanTakeLead { get; set; }
    public DateTime Start { get; set; }
    public DateTime BookedEnd { get; set; }
    public DateTime End { get; set; }
    public string? PlaceName { get; set; }
    public bool ByPhone { get; set; }
    public bool CanChooseHow { get; set; }
    public bool ByPhoneNotOffered { get; set; }
    public bool HideApproved { get; set; }
    public DateTime? NextDate { get; set; }
    public bool CanBookNext { get; set; }
    public DateTime? NextStart { get; set; }
    public DateTime? NextEnd { get; set; }
    public bool NoRoom { get; set; }
    public SupervisionStage Stage { get; set; }
    public DateTime? ArrivedAt { get; set; }
    public DateTime? StartedAt { get; set; }
    public string? StartedByName { get; set; }
    public int? TapMetres { get; set; }
    public bool TapFar { get; set; }
    /// <summary>
    /// ClosesAt, TapOpensAt and NotesUntil are required times. ArrivedAt, StartedAt and FinishedAt
    /// are nullable and stay null until they are filled in.
    /// </summary>
    public DateTime ClosesAt { get; set; }
    public DateTime TapOpensAt { get; set; }
    public DateTime NotesUntil { get; set; }
    public int ExtendedMinutes { get; set; }
    public int KeepGoingMinutes { get; set; }
    public int KeepGoingMaxMinutes { get; set; }
    public DateTime? FinishedAt { get; set; }
    public string? FinishedByName { get; set; }
    public DateTime Since { get; set; }
    public SupervisionNotesUntil NotesUntilRule { get; set; }
    public DateTime? PreviousDate { get; set; }
    public ApptSupervisionFollowDto? Follow { get; set; }
    public int Quarters { get; set; }
    public bool Live { get; set; }
    public bool CanCompose { get; set; }
    public string? CancelledWhy { get; set; }
    public bool CanClaim { get; set; }
    public bool ClaimOptional { get; set; }
    public bool CanFinish { get; set; }
    public bool CanChangeClaim { get; set; }
    public string? KeepGoingRefusedWhy { get; set; }
    public bool CanKeepGoing { get; set; }
    public bool CanSayHappened { get; set; }
    public bool CanStart { get; set; }
    public bool CanTap { get; set; }
    public int CloseMinutes { get; set; }
    public string? ClaimClosedWhy { get; set; }
    public List<string> Competencies { get; set; } = [];
    public string Key { get; set; } = "";
    public string StaffCardKey { get; set; } = "";
    public string ManagerCardKey { get; set; } = "";
    /// <summary>
    /// Staff and Manager start as new instances, so they are never null on a fresh page. Client
    /// below is nullable.
    /// </summary>
    public ApptSupervisionWhoDto Staff { get; set; } = new();
    public ApptSupervisionWhoDto Manager { get; set; } = new();
    /// <summary>The one the supervision is held with, for the head's contact line; null when there is none.</summary>
    public ApptSupervisionWhoDto? Client { get; set; }
    /// <summary>How often supervision is asked for, for the head's chip; null when nothing is asked.</summary>
    public ApptSupervisionCadenceDto? Cadence { get; set; }
    /// <summary>
    /// StaffSeats and SupervisorSeats share the seat shape. Claim and SupervisorClaim share the
    /// claim shape, and all four begin empty.
    /// </summary>
    public List<ApptSupervisionSeatDto> StaffSeats { get; set; } = [];
    public List<ApptSupervisionSeatDto> SupervisorSeats { get; set; } = [];
    public List<ApptSupervisionClaimDto> SupervisorClaim { get; set; } = [];
    public string KindName { get; set; } = "";
    public List<ApptSupervisionClaimDto> Claim { get; set; } = [];
    public List<ApptSupervisionNextDto> NextAppointments { get; set; } = [];
    public List<ApptSupervisionRowDto> People { get; set; } = [];
    public List<ApptSupervisionNoteDto> Notes { get; set; } = [];
    public List<ApptSupervisionActionDto> LastActions { get; set; } = [];
    public List<ApptSupervisionActionDto> YourActions { get; set; } = [];
    public List<ApptSupervisionPreviousDto> Previous { get; set; } = [];
    /// <summary>
    /// Tiers, both category lists and ActionPeople reuse the Id/Name option pair.
    /// </summary>
    public List<ApptSupervisionOptionDto> Tiers { get; set; } = [];
    public List<ApptSupervisionOptionDto> ClientCategories { get; set; } = [];
    public List<ApptSupervisionOptionDto> StaffCategories { get; set; } = [];
    public List<ApptSupervisionOptionDto> ActionPeople { get; set; } = [];
}

/// <summary>
/// Compact supervision entry for a card. WithId and WithName are nullable, and NotPaidWhy is null
/// when no reason is given.
/// </summary>
public sealed class ApptCardSupervisionDto
{
    public string Key { get; set; } = "";
    public bool StaffSeat { get; set; }
    public int? WithId { get; set; }
    public string? WithName { get; set; }
    public bool Group { get; set; }
    public SupervisionStage Stage { get; set; }
    public DateTime TapOpensAt { get; set; }
    public DateTime ClosesAt { get; set; }
    public bool TapOffered { get; set; }
    public string? NotPaidWhy { get; set; }
}

/// <summary>
/// One following appointment. TravelMinutes is nullable, while GapAfterStep is a required int, and
/// Overlaps and TooShort are separate flags.
/// </summary>
public sealed class ApptSupervisionNextDto
{
    public int PersonId { get; set; }
    public string PersonFirst { get; set; } = "";
    public DateTime Start { get; set; }
    public string Title { get; set; } = "";
    public int? TravelMinutes { get; set; }
    public int GapAfterStep { get; set; }
    public bool Overlaps { get; set; }
    public bool TooShort { get; set; }
}

/// <summary>
/// Shared person shape used for a page's Staff, Manager and Client. Position is nullable, while
/// Name and First default to "".
/// </summary>
public sealed class ApptSupervisionWhoDto
{
    public int Id { get; set; }
    public string? Position { get; set; }
    public string Name { get; set; } = "";
    public string First { get; set; } = "";
}

/// <summary>
/// The supervision cadence the head's chip shows: Chip is its state word ("now" when one is due),
/// Days how long since it was set, DueInDays the interval asked for.
/// </summary>
public sealed class ApptSupervisionCadenceDto
{
    /// <summary>
    /// Client and Group default to "". Overdue is set separately from Chip, and this class does not
    /// keep the two consistent.
    /// </summary>
    public string Chip { get; set; } = "";
    public string Client { get; set; } = "";
    public string Group { get; set; } = "";
    public bool Overdue { get; set; }
    public int Days { get; set; }
    public int DueInDays { get; set; }
}

/// <summary>
/// A per-client claim between SlotStart and SlotEnd with a Quarters count. It is used at page,
/// supervisor and seat level.
/// </summary>
public sealed class ApptSupervisionClaimDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public int Quarters { get; set; }
    public DateTime SlotStart { get; set; }
    public DateTime SlotEnd { get; set; }
}

/// <summary>
/// One seat. TappedAt and PaidFrom are nullable, TapMetres is a nullable int, and TapFar is its
/// flag; Claim begins empty.
/// </summary>
public sealed class ApptSupervisionSeatDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string First { get; set; } = "";
    public string? Position { get; set; }
    public bool Lead { get; set; }
    public DateTime? TappedAt { get; set; }
    public DateTime? PaidFrom { get; set; }
    public bool Late { get; set; }
    public int Quarters { get; set; }
    public string CardKey { get; set; } = "";
    public int? TapMetres { get; set; }
    public bool TapFar { get; set; }
    public List<ApptSupervisionClaimDto> Claim { get; set; } = [];
}

/// <summary>
/// A person row. RoomMinutes and CapQuarters are nullable, Hours is a decimal so fractional hours
/// stay exact, and LastShift is null when unset.
/// </summary>
public sealed class ApptSupervisionRowDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string First { get; set; } = "";
    public bool IsStaff { get; set; }
    public int StaffId { get; set; }
    public bool Recent { get; set; }
    public string? Line { get; set; }
    public int? RoomMinutes { get; set; }
    public int? CapQuarters { get; set; }
    public int Shifts { get; set; }
    public decimal Hours { get; set; }
    public DateTime? LastShift { get; set; }
    public int Journals { get; set; }
    public int JournalsWaiting { get; set; }
    public int NotesCount { get; set; }
    public int Goals { get; set; }
    public int Routines { get; set; }
    public int Visits { get; set; }
    public int Record { get; set; }
    public List<ApptSupervisionFlagDto> Flags { get; set; } = [];
}

/// <summary>
/// A flag on a row. Key, Label, Tone, Icon and Why default to "", while Count, View and OpenKey are
/// nullable.
/// </summary>
public sealed class ApptSupervisionFlagDto
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string Tone { get; set; } = "";
    public string Icon { get; set; } = "";
    public int? Count { get; set; }
    public string Why { get; set; } = "";
    public string? View { get; set; }
    public string? OpenKey { get; set; }
}

/// <summary>
/// One supervision note. About is an enum and AboutId is nullable. Paired nullable Id/Name members
/// carry tier, category, goal and action person separately.
/// </summary>
public sealed class ApptSupervisionNoteDto
{
    public int Id { get; set; }
    public SupervisionAbout About { get; set; }
    public int? AboutId { get; set; }
    public string AboutName { get; set; } = "";
    public int? StaffId { get; set; }
    public DateTime WrittenAt { get; set; }
    public DateTime? SentAt { get; set; }
    public string? Title { get; set; }
    public string Body { get; set; } = "";
    public SupervisionReadBy ReadBy { get; set; }
    public SupervisionSaveAs SaveAs { get; set; }
    public int? NoteTierId { get; set; }
    public string? NoteTierName { get; set; }
    public int? NoteCategoryId { get; set; }
    public string? NoteCategoryName { get; set; }
    public bool ToAssessment { get; set; }
    public int? GoalId { get; set; }
    public string? GoalName { get; set; }
    public List<ApptSupervisionOptionDto> GoalOptions { get; set; } = [];
    public bool ToReview { get; set; }
    public string? Competency { get; set; }
    public int? ActionBy { get; set; }
    public string? ActionByName { get; set; }
    public DateTime? ActionDue { get; set; }
    public string? ActionWhat { get; set; }
    /// <summary>
    /// QuoteKind, QuoteRef and QuoteLabel are nullable strings that are all set or read together by
    /// consumers of this shape.
    /// </summary>
    public string? QuoteKind { get; set; }
    public string? QuoteRef { get; set; }
    public string? QuoteLabel { get; set; }
    public bool CanChange { get; set; }
}

/// <summary>
/// An action raised from a note, linked by NoteId. Due and ByName are nullable, and From is
/// required.
/// </summary>
public sealed class ApptSupervisionActionDto
{
    public int NoteId { get; set; }
    public string What { get; set; } = "";
    public string? ByName { get; set; }
    public DateTime? Due { get; set; }
    public DateTime From { get; set; }
    public SupervisionActionState State { get; set; }
    public bool AnsweredHere { get; set; }
    public bool CanAnswer { get; set; }
    public bool Draft { get; set; }
}

/// <summary>
/// Picked, You and AllClients are plain flags beside a nullable ClientId/ClientName pair. Journals
/// reuses the same journal shape that records use.
/// </summary>
public sealed class ApptSupervisionFollowDto
{
    public bool Picked { get; set; }
    public int? ClientId { get; set; }
    public string? ClientName { get; set; }
    public bool You { get; set; }
    public bool AllClients { get; set; }
    public List<ApptSupervisionJournalDto> Journals { get; set; } = [];
}

/// <summary>
/// Incoming focus request. Person and Staff are ints, so missing values read as zero, and Key
/// defaults to "".
/// </summary>
public sealed class ApptSupervisionFocusRequest
{
    public int Person { get; set; }
    public int Staff { get; set; }
    public string Key { get; set; } = "";
}

public sealed class ApptSupervisionPreviousDto
{
    public string Key { get; set; } = "";
    public DateTime Date { get; set; }
    public string? ManagerName { get; set; }
    public int Claimed { get; set; }
    public int Notes { get; set; }
}

/// <summary>
/// Problem is nullable and Rows starts empty, so a failed lookup can return a problem with no rows.
/// </summary>
public sealed class ApptPersonSupervisionsDto
{
    public string? Problem { get; set; }
    public List<ApptPersonSupervisionDto> Rows { get; set; } = [];
}

public sealed class ApptPersonSupervisionDto
{
    public int? Id { get; set; }
    public string Key { get; set; } = "";
    /// <summary>
    /// System.DateTime and the qualified SupervisionStage below are the same types used unqualified
    /// elsewhere in this file.
    /// </summary>
    public System.DateTime Start { get; set; }
    public System.DateTime End { get; set; }
    public Raldalio.Core.Roster.SupervisionStage Stage { get; set; }
    public bool AsSupervisor { get; set; }
    public string OtherName { get; set; } = "";
    public int OtherId { get; set; }
    public bool ByPhone { get; set; }
    public int Notes { get; set; }
    public System.Collections.Generic.List<string> Clients { get; set; } = [];
}

/// <summary>
/// Id/Name pair reused for tiers, categories, action people and goal options.
/// </summary>
public sealed class ApptSupervisionOptionDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// Records for one person under a Kind. Each record list starts empty. Hidden is nullable and
/// ApprovedHidden is a separate count.
/// </summary>
public sealed class ApptSupervisionRecordsDto
{
    public string Kind { get; set; } = "";
    public int Person { get; set; }
    public List<ApptSupervisionJournalDto> Journals { get; set; } = [];
    public List<ApptSupervisionRecordNoteDto> Notes { get; set; } = [];
    public List<ApptSupervisionGoalDto> Goals { get; set; } = [];
    public List<ApptSupervisionRoutineDto> Routines { get; set; } = [];
    public List<ApptSupervisionVisitDto> Visits { get; set; } = [];
    public List<ApptSupervisionLastDto> Last { get; set; } = [];
    public List<ApptSupervisionStaffRecordDto> Record { get; set; } = [];
    public string? Hidden { get; set; }
    public int ApprovedHidden { get; set; }
    public bool CanPin { get; set; }
}

/// <summary>
/// One journal entry. Waiting, Approved, Returned, CanAct and Pinned are independent flags. Mark
/// and GoalId are nullable, and PhotoIds starts empty.
/// </summary>
public sealed class ApptSupervisionJournalDto
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    public string ClientFirst { get; set; } = "";
    public string Head { get; set; } = "";
    public string Status { get; set; } = "";
    public string EntryType { get; set; } = "";
    public System.DateTime Date { get; set; }
    public bool Waiting { get; set; }
    public bool Approved { get; set; }
    public bool Returned { get; set; }
    public bool CanAct { get; set; }
    public string? Mark { get; set; }
    public string Text { get; set; } = "";
    public int? GoalId { get; set; }
    public bool Pinned { get; set; }
    public System.Collections.Generic.List<int> PhotoIds { get; set; } = [];
}

/// <summary>
/// A note in the records view. Tier is nullable, and the other strings default to "".
/// </summary>
public sealed class ApptSupervisionRecordNoteDto
{
    public int Id { get; set; }
    public string ClientFirst { get; set; } = "";
    public string Title { get; set; } = "";
    public System.DateTime Date { get; set; }
    public string Body { get; set; } = "";
    public string? Tier { get; set; }
}
