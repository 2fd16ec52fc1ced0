using Raldalio.Core.Enums;
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>One client they work with, goal by goal — for the supervisor's picture.</summary>
public sealed class ApptSupervisionGoalDto
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    public string ClientFirst { get; set; } = "";
    public string Domain { get; set; } = "";
    public string Goal { get; set; } = "";
    /// <summary>The latest journal entry's own time. Null — no entries yet.</summary>
    public DateTime? LastJournal { get; set; }
    /// <summary>
    /// Read with MilestonesTotal; when the total is zero there is nothing to make a fraction of.
    /// </summary>
    public int MilestonesDone { get; set; }
    public int MilestonesTotal { get; set; }
    /// <summary>The step work is on now — blank when every step is done.</summary>
    public string NextStep { get; set; }
    /// <summary>
    /// Always a list on a fresh instance; a goal with no ladders carries an empty one.
    /// </summary>
    public List<ApptSupervisionLadderDto> Ladders { get; set; } = new();
    /// <summary>How often, by the care plan — blank when nothing has been set down.</summary>
    public string Frequency { get; set; }
    public string FrequencyWords { get; set; }
    /// <summary>Null when there is nothing to go by.</summary>
    public bool? OnTarget { get; set; }
}

public sealed class ApptSupervisionLadderDto
{
    public string Title { get; set; }
    public int Reached { get; set; }
    public int Rungs { get; set; }
    public string RungWords { get; set; }
}

/// <summary>One thing a client said should happen — agreed between visits.</summary>
public sealed class ApptSupervisionRoutineDto
{
    public string ClientFirst { get; set; } = "";
    public string When { get; set; } = "";
    public string Days { get; set; } = "";
    public string Task { get; set; } = "";
    /// <summary>
    /// Initialized empty, so a routine that was never missed lists nothing rather than null.
    /// </summary>
    public List<string> Missed { get; set; } = new();
}

/// <summary>One visit just as the record shows it.</summary>
public sealed class ApptSupervisionVisitDto
{
    public string Key { get; set; } = "";
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string Work { get; set; } = "";
    public bool Cancelled { get; set; }
    public bool ShortNotice { get; set; }
    /// <summary>
    /// Has no initializer, so it is null unless filled even when Cancelled is true.
    /// </summary>
    public string CancelledWords { get; set; }

    public DateTime? InAt { get; set; }
    /// <summary>
    /// Null when no distance was measured, which differs from a reading of zero metres.
    /// </summary>
    public int? InMetres { get; set; }
    public int? InAccuracy { get; set; }
    /// <summary>
    /// Separate from InMetres being null, so the two states can be told apart.
    /// </summary>
    public bool InNoGps { get; set; }

    public DateTime? OutAt { get; set; }
    public int? OutMetres { get; set; }
    public int? OutAccuracy { get; set; }
    public bool OutNoGps { get; set; }

    /// <summary>True when the visit was never checked out of.</summary>
    public bool NoCheckOut { get; set; }
    /// <summary>Why they did not.</summary>
    public string NoCheckOutWords { get; set; }

    public bool LateIn { get; set; }
    /// <summary>
    /// Nullable, so an on-time visit carries null rather than zero minutes.
    /// </summary>
    public int? LateMinutes { get; set; }
    public string LateReason { get; set; }

    public bool FarOut { get; set; }
    public bool FarIn { get; set; }

    /// <summary>Where they said they delivered the time from, as a phrase. Null when
    /// it was never put.</summary>
    public string WhereAnswer { get; set; }

    /// <summary>Who they left the client with, as a phrase. Null when nobody did.</summary>
    public string Covering { get; set; }

    /// <summary>Where it was called when it is not the client's own house. Null when
    /// it is this client's own house, or no place was given.</summary>
    public string PlaceName { get; set; }
    public string PlaceAddress { get; set; }

    /// <summary>The visit in one neutral sentence.</summary>
    public string Line { get; set; }
    public string JournalTitle { get; set; }

    /// <summary>The journal made for the visit in question. Null when there is none.</summary>
    public int? JournalId { get; set; }
    /// <summary>Where that journal stands with the supervisor.</summary>
    public string JournalStatus { get; set; }
    /// <summary>
    /// Defaults to false when not set.
    /// </summary>
    public bool JournalShown { get; set; }
}

/// <summary>The last time anybody wrote about this worker.</summary>
public sealed class ApptSupervisionLastDto
{
    public DateTime Date { get; set; }
    public string Title { get; set; }
    public string AboutName { get; set; } = "";
    public string Body { get; set; } = "";
    public string Links { get; set; }
}

public sealed class ApptSupervisionStaffRecordDto
{
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string State { get; set; } = "";
    public string Tone { get; set; } = "";
    public string Sub { get; set; } = "";
}

public sealed class ApptSupervisionResultDto
{
    public string Problem { get; set; }
    /// <summary>
    /// Set alongside or instead of Problem; callers should check Problem before reading the page.
    /// </summary>
    public ApptSupervisionPageDto Page { get; set; }
    public int? NoteId { get; set; }
    /// <summary>It saved, but warn that it is waiting.</summary>
    public string Warning { get; set; }
    /// <summary>One note may be filed in every place it applies to at once:
    /// one copy here for each further place; and when any copy could not be made,
    /// a single caution in plain words. Empty when none was asked for.</summary>
    public List<ApptSupervisionCopyDto> Copies { get; set; } = new();
    /// <summary>
    /// Holds the single caution described above; null when every copy was made or none was asked
    /// for.
    /// </summary>
    public string CopyProblem { get; set; }
}

/// <summary>Somewhere the same note is also to be filed.</summary>
public sealed class ApptSupervisionCopyDto
{
    public int NoteId { get; set; }
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    public int SubjectId { get; set; }
    public int? NoteTierId { get; set; }
    public int? CategoryId { get; set; }
    /// <summary>The source note this one was copied from. Null for an ordinary note.</summary>
    public int? CopiedNoteId { get; set; }
    /// <summary>True asks for the copy already there to be removed rather than filed.</summary>
    public bool Remove { get; set; }
}

public sealed class ApptSupervisionActRequest
{
    public string Key { get; set; } = "";
    /// <summary>
    /// Carried back with each change so the request can be matched to the page state it was made
    /// against.
    /// </summary>
    public int Version { get; set; }
    /// <summary>
    /// Initialized empty, so a request that names no one still arrives with a list.
    /// </summary>
    public List<int> Away { get; set; } = new();
}

public sealed class ApptSupervisionLeadRequest
{
    public string Key { get; set; } = "";
    public int LeadId { get; set; }
    public int Version { get; set; }
}

public sealed class ApptSupervisionKeepGoingRequest
{
    public string Key { get; set; } = "";
    public bool Agreed { get; set; }
    public int Version { get; set; }
}

public sealed class ApptSupervisionHowRequest
{
    public string Key { get; set; } = "";
    public bool ByPhone { get; set; }
    public int Version { get; set; }
}

public sealed class ApptSupervisionTapRequest
{
    public string Key { get; set; } = "";
    /// <summary>
    /// Decimal keeps the coordinate exactly as sent; both are null when no position was given.
    /// </summary>
    public decimal? Lat { get; set; }
    public decimal? Lng { get; set; }
    /// <summary>
    /// A short, so a reported accuracy above 32767 metres cannot be held.
    /// </summary>
    public short? AccuracyM { get; set; }
}

public sealed class ApptSupervisionNoteRequest
{
    public string Key { get; set; } = "";
    /// <summary>
    /// Defaults to General, so a request that omits the subject is about nothing in particular rather
    /// than the enum's first member.
    /// </summary>
    public SupervisionAbout About { get; set; } = SupervisionAbout.General;
    public int? AboutId { get; set; }
    public string Title { get; set; }
    public string Body { get; set; } = "";
    /// <summary>
    /// Defaults to SupervisionOnly when the field is not sent.
    /// </summary>
    public SupervisionSaveAs SaveAs { get; set; } = SupervisionSaveAs.SupervisionOnly;
    /// <summary>
    /// Nullable so an unset value is distinct from the enum's first member.
    /// </summary>
    public SupervisionReadBy? ReadBy { get; set; }
    public int? StaffId { get; set; }
    /// <summary>
    /// Nullable so leaving it out differs from asking for false.
    /// </summary>
    public bool? SupervisionOnly { get; set; }
    public int? NoteTierId { get; set; }
    public int? NoteCategoryId { get; set; }
    public bool ToAssessment { get; set; }
    public int? GoalId { get; set; }
    public bool ToReview { get; set; }
    public string Competency { get; set; }
    public int? ActionBy { get; set; }
    public DateTime? ActionDue { get; set; }
    public string ActionWhat { get; set; }
    public string QuoteKind { get; set; }
    public string QuoteRef { get; set; }
    public string QuoteLabel { get; set; }
}

public sealed class ApptSupervisionClaimRequest
{
    public string Key { get; set; } = "";
    public int Version { get; set; }
    public int? StaffId { get; set; }
    public List<ApptSupervisionClaimAsk> Clients { get; set; } = new();
}

public sealed class ApptSupervisionClaimAsk
{
    public int ClientId { get; set; }
    public int Quarters { get; set; }
}

public sealed class ApptSupervisionHappenedRequest
{
    public string Key { get; set; } = "";
    public int Version { get; set; }
    public bool Happened { get; set; }
}

/// <summary>Did the client's part of it happen as written down — yes or no on its own,
/// or cleared again.</summary>
public sealed class ApptSupervisionAnswerRequest
{
    public string Key { get; set; } = "";
    /// <summary>
    /// An enum with no initializer defaults to its zero value when the field is omitted from the
    /// request.
    /// </summary>
    public SupervisionActionState State { get; set; }
}

public sealed class ApptSupervisionJournalRequest
{
    public string Key { get; set; } = "";
    public string Text { get; set; }
    public bool Approve { get; set; }
}

public sealed class ApptSupervisionPrefsRequest
{
    public bool HideApproved { get; set; }
}

public sealed class ApptSupervisionSettingsDto
{
    public DateTime On { get; set; }
    public DateTime EarliestFrom { get; set; }
    public int CloseMinutes { get; set; }
    public int KeepGoingMinutes { get; set; }
    public int KeepGoingMaxMinutes { get; set; }
    public SupervisionNotesUntil NotesUntil { get; set; }
    public SupervisionByPhone ByPhone { get; set; }
    public SupervisionNoTap NoTap { get; set; }
}

/// <summary>The rules, as the page asks for them — only the ones being changed are set.</summary>
public sealed class ApptSupervisionSettingsRequest
{
    public DateTime? From { get; set; }
    public int? CloseMinutes { get; set; }
    public int? KeepGoingMinutes { get; set; }
    public int? KeepGoingMaxMinutes { get; set; }
    public SupervisionNotesUntil? NotesUntil { get; set; }
    public SupervisionByPhone? ByPhone { get; set; }
    public SupervisionNoTap? NoTap { get; set; }
}

public sealed class ApptSupervisionSettingsResultDto
{
    public string Problem { get; set; }
    public ApptSupervisionSettingsDto Settings { get; set; }
    public List<ApptSettingChangeDto> Changed { get; set; } = new();
}

/// <summary>Which visits in a window still want travel booked on the taxi firm's system.</summary>
public sealed class ApptVisitTaxisDto
{
    public List<ApptVisitTaxiDto> Taxis { get; set; } = new();
}

/// <summary>One visit that wants a taxi.</summary>
public sealed class ApptVisitTaxiDto
{
    public int BookingId { get; set; }
    public int ClientId { get; set; }
    public string Whose { get; set; }
    /// <summary>
    /// Initialized to an empty string, unlike the optional text fields below, which stay null when
    /// unset.
    /// </summary>
    public string PickupFrom { get; set; } = string.Empty;
    public DateTime PickupAt { get; set; }
    public string GoingTo { get; set; } = string.Empty;
    public bool IsReturn { get; set; }
    /// <summary>
    /// Meaningful only when IsReturn is true.
    /// </summary>
    public string ReturnPickup { get; set; }
    /// <summary>
    /// Null when no part of the trip was cancelled.
    /// </summary>
    public TaxiTripPart? CancelledPart { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string CompanyPhone { get; set; }
    public string AccountReference { get; set; }
    public string BookingNumber { get; set; }
    public string ReturnBookingNumber { get; set; }
    public string Note { get; set; }
    public TaxiVehicle? Vehicle { get; set; }
    /// <summary>True when this client's runs want the operator's Total Mobility vehicle.</summary>
    public bool UsesTotalMobility { get; set; }
}

/// <summary>A team of workers plus how many of their people are left out.</summary>
public sealed class ApptPickTeamDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public List<int> Members { get; set; } = new();
    /// <summary>
    /// Counts people left out of the team, separate from Members, so it is not Members.Count.
    /// </summary>
    public int LeftOut { get; set; }
}

/// <summary>One worker's days over a window.</summary>
public sealed class ApptTimelineDto
{
    public int WorkerId { get; set; }
    public string WorkerName { get; set; } = "";
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public List<ApptReviewDayDto> Days { get; set; } = new();
}

public sealed class ApptTimesheetsDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    /// <summary>
    /// Defaults to false when not filled.
    /// </summary>
    public bool Cut { get; set; }
    public int? TeamId { get; set; }
    public int LeftOut { get; set; }
    /// <summary>
    /// Read with FileMadeAt; when no file has been made that time is null.
    /// </summary>
    public int AddedAfterFile { get; set; }
    public DateTime? FileMadeAt { get; set; }
    public List<ApptPayRunDto> PayRuns { get; set; } = new();
    public List<ApptTimesheetWorkerDto> Workers { get; set; } = new();
    public List<ApptReviewRowDto> Rows { get; set; } = new();
    public List<ApptReviewDayFiguresDto> Days { get; set; } = new();
    public List<ApptAbsenceDto> Absences { get; set; } = new();
    /// <summary>How many workers in all; <see cref="Workers"/> carries
    /// one page of them.</summary>
    public int WorkerCount { get; set; }
}

public sealed class ApptTimesheetsQuery
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public int? TeamId { get; set; }
    /// <summary>Where in the workers to start.</summary>
    public int Skip { get; set; }
    /// <summary>
    /// Null leaves the page size to the reader of the query rather than forcing zero rows.
    /// </summary>
    public int? Take { get; set; }
}

public sealed class ApptTimesheetWorkerDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int? TeamId { get; set; }
    public string TeamName { get; set; }
    public string ManagerName { get; set; }
    public int ToCheck { get; set; }
}

/// <summary>One of the agency's own pay codes.</summary>
public sealed class ApptTravelPayCodeDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>The rules for paying travel time, as they stand on a day.</summary>
public sealed class ApptTravelSettingsDto
{
    public DateTime On { get; set; }
    public DateTime EarliestFrom { get; set; }
    public bool PayTravelTime { get; set; }
    public int TravelPayCodeId { get; set; }
    /// <summary>
    /// Zero is a possible value here, so the reader must decide what a zero cap means rather than
    /// assume a default.
    /// </summary>
    public int TravelCapMinutes { get; set; }
    public int TravelRoundUpMinutes { get; set; }
    public List<ApptSettingRangeDto> Ranges { get; set; } = new();
    public List<ApptTravelPayCodeDto> PayCodes { get; set; } = new();
    /// <summary>
    /// Changes set to start after On; initialized empty so a day with none lists nothing.
    /// </summary>
    public List<ApptSettingChangeDto> Upcoming { get; set; } = new();
}

/// <summary>What the page asks for — every rule optional, so one save moves one rule or all of them.</summary>
public sealed class ApptTravelSettingsRequest
{
    public DateTime? From { get; set; }
    public bool? PayTravelTime { get; set; }
    /// <summary>Which of the agency's own pay codes travel time is recorded against.</summary>
    public int? TravelPayCodeId { get; set; }
    public int? TravelCapMinutes { get; set; }
    public int? TravelRoundUpMinutes { get; set; }
}

public sealed class ApptTravelSettingsResultDto
{
    public string Problem { get; set; }
    public ApptTravelSettingsDto Settings { get; set; }
    public List<ApptSettingChangeDto> Changed { get; set; } = new();
}

/// <summary>
/// Staff punctuality over a window, with the team's weeks and the places tapped at.
/// </summary>
public sealed class ApptTrendsDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    /// <summary>Where the period being compared against begins.</summary>
    public DateTime BeforeFrom { get; set; }
    /// <summary>What this window flags a shift for, taken from the agency's settings.</summary>
    public int Times { get; set; }
    public int Percent { get; set; }
    public int Weeks { get; set; }
    public int MinShifts { get; set; }
    public bool CountFar { get; set; }
    public bool ClientSaid { get; set; }
    public List<ApptTrendStaffDto> Staff { get; set; } = new();
    public List<ApptTrendWeekDto> Team { get; set; } = new();
    public List<ApptTrendPlaceDto> Places { get; set; } = new();
}

public sealed class ApptTrendStaffDto
{
    public int PersonId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Starts as the shared empty array rather than null, so a person with no teams still
    /// enumerates safely.
    /// </summary>
    public int[] TeamIds { get; set; } = Array.Empty<int>();
    public int Shifts { get; set; }
    public int LateIn { get; set; }
    public int LeavingEarly { get; set; }
    public int LeavingLate { get; set; }
    public int MissedTaps { get; set; }
    public int FarAway { get; set; }
    public int Rated { get; set; }
    public int LowRated { get; set; }
    public TrendRules.Standing Standing { get; set; }
    /// <summary>What the flag hangs on — null when none is on top.</summary>
    public TrendRules.Measure? Main { get; set; }
    public TrendRules.Direction Direction { get; set; }
}

public sealed class ApptTrendWeekDto
{
    public DateTime From { get; set; }
    public int Shifts { get; set; }
    public int LateIn { get; set; }
    public int LeavingEarly { get; set; }
    public int LeavingLate { get; set; }
    public int MissedTaps { get; set; }
    public int FarAway { get; set; }
}

public sealed class ApptTrendPlaceDto
{
    public int PlaceId { get; set; }
    public string Name { get; set; } = "";
    public string Sub { get; set; }
    public int Taps { get; set; }
    public int Far { get; set; }
    /// <summary>
    /// Null when there is no usual far distance to report, distinct from zero metres.
    /// </summary>
    public int? UsualFarMetres { get; set; }
    public int Staff { get; set; }
    /// <summary>
    /// Defaults to false when not filled.
    /// </summary>
    public bool PinDoubtful { get; set; }
    /// <summary>Which client it is; null on a work place.</summary>
    public int? ClientId { get; set; }
}

/// <summary>One person's run over a window.</summary>
public sealed class ApptTrendPersonDto
{
    public int PersonId { get; set; }
    public string Name { get; set; } = "";
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public bool ClientSaid { get; set; }
    public List<ApptTrendWeekDto> Weeks { get; set; } = new();
    public List<ApptTrendClientDto> Clients { get; set; } = new();
    public List<ApptTrendSaidDto> Said { get; set; } = new();
    public List<ApptTrendShiftDto> Flagged { get; set; } = new();
}

public sealed class ApptTrendClientDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public int Shifts { get; set; }
    public int LateIn { get; set; }
    public int LeavingEarly { get; set; }
    public int LeavingLate { get; set; }
    public int MissedTaps { get; set; }
    public int Flagged { get; set; }
}

/// <summary>What one client said about a shift.</summary>
public sealed class ApptTrendSaidDto
{
    public string ShiftKey { get; set; } = "";
    public string ClientName { get; set; } = "";
    public DateTime At { get; set; }
    /// <summary>
    /// Nullable so a comment with no rating is not read as a rating of zero.
    /// </summary>
    public int? Rating { get; set; }
    public bool NoShow { get; set; }
    public string Comment { get; set; }
}

public sealed class ApptTrendShiftDto
{
    public string Key { get; set; } = "";
    /// <summary>Who was there, already joined for display.</summary>
    public string Clients { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public bool Waiting { get; set; }
    /// <summary>
    /// Initialized empty along with Words, so a shift with no measures still enumerates.
    /// </summary>
    public List<TrendRules.Measure> Measures { get; set; } = new();
    public List<string> Words { get; set; } = new();
}

/// <summary>The agency's working types — everything a work-type settings screen needs to list, show and change one.</summary>
public sealed class ApptTypeSettingsDto
{
    public DateTime On { get; set; }
    public DateTime EarliestFrom { get; set; }
    /// <summary>The agency-wide travel switch, shown alongside the work types.</summary>
    public bool PayTravelTime { get; set; }
    public List<ApptTypeSetupDto> Types { get; set; } = new();
    public List<ApptTravelPayCodeDto> PayCodes { get; set; } = new();
    /// <summary>The agency's working-type groups.</summary>
    public List<ApptTypeTagDto> Tags { get; set; } = new();
}

/// <summary>One of the agency's working-type groups: its flags, and how many types it names.</summary>
public sealed class ApptTypeTagDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public bool Residential { get; set; }
    public bool OneClientSignIn { get; set; }
    public bool Office { get; set; }
    public bool IsActive { get; set; }
    public int SortOrder { get; set; }
    /// <summary>
    /// A count of the types in the group, not their ids.
    /// </summary>
    public int Types { get; set; }
}

/// <summary>What the work types screen asks to change on a group: its name, and whether it
/// is still offered.</summary>
public sealed class ApptTypeTagSaveRequest
{
    public string Name { get; set; }
    /// <summary>
    /// Nullable so a rename alone leaves whether it is offered as it stands.
    /// </summary>
    public bool? IsActive { get; set; }
}

/// <summary>One of the agency's own working types — what it is called and the rules applied to a visit of it.</summary>
public sealed class ApptTypeSetupDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public WorkCategory Category { get; set; }
    public string Colour { get; set; } = "";
    public bool IsActive { get; set; }
    public int SortOrder { get; set; }

    public bool Paid { get; set; }
    public WorkPayCodeFrom PayFrom { get; set; }
    public int PayCode { get; set; }
    public bool Billable { get; set; }
    public WorkCheckIn CheckIn { get; set; }
    public bool MeasuresPlace { get; set; }
    public WorkKmPolicy Km { get; set; }
    public bool Travel { get; set; }
    public bool NoTimePenalty { get; set; }
    public bool MedicationTick { get; set; }

    public WorkClientRule ClientRule { get; set; }
    public bool AtHouse { get; set; }
    public bool CountsTowardSite { get; set; }
    public bool ChangedFreely { get; set; }
    public bool TravelInside { get; set; }
    public bool NoCheckOutNote { get; set; }
    public bool DoneAtHome { get; set; }
    public bool OnTheDayCorrections { get; set; }
    public WorkOnLeave OnLeave { get; set; }
    public string ClaimsReadAs { get; set; }
    /// <summary>The group ids the type belongs to.</summary>
    public List<int> TagIds { get; set; } = new();
    /// <summary>
    /// Defaults to true, so a type built without setting it reads as repeatable; false has to be
    /// set explicitly.
    /// </summary>
    public bool CanRepeat { get; set; } = true;
    /// <summary>
    /// Defaults to true like CanRepeat, so a new instance is shown unless it is turned off.
    /// </summary>
    public bool ShownToClient { get; set; } = true;
    /// <summary>Changes agreed and not yet started.</summary>
    public List<ApptSettingChangeDto> Upcoming { get; set; } = new();
}

public sealed class ApptTypeSaveRequest
{
    /// <summary>Which date every change in the request takes effect from.</summary>
    public DateTime? From { get; set; }
    public string Name { get; set; }
    public string Colour { get; set; }

    public WorkClientRule? ClientRule { get; set; }
    /// <summary>Which groups the type falls into — replaces its tags wholesale.</summary>
    public List<int> TagIds { get; set; }
    public bool? AtHouse { get; set; }
    public bool? CountsTowardSite { get; set; }
    public bool? CanRepeat { get; set; }
    public bool? ChangedFreely { get; set; }
    public bool? TravelInside { get; set; }
    public bool? NoCheckOutNote { get; set; }
    public bool? DoneAtHome { get; set; }
    public bool? OnTheDayCorrections { get; set; }
    /// <summary>Whether it may be entered on a leave day.</summary>
    public WorkOnLeave? OnLeave { get; set; }
    public string ClaimsReadAs { get; set; }
    public bool? Paid { get; set; }
    public WorkPayCodeFrom? PayFrom { get; set; }
    public int? PayCode { get; set; }
    public bool? Billable { get; set; }
    public WorkCheckIn? CheckIn { get; set; }
    public bool? MeasuresPlace { get; set; }
    public WorkKmPolicy? Km { get; set; }
    public bool? Travel { get; set; }
    public bool? NoTimePenalty { get; set; }
    public bool? MedicationTick { get; set; }
    public bool? ShownToClient { get; set; }
}
