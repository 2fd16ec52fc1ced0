using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>What someone wants saving. The visit itself is 1..N workers+1 clients+1 time+1 place.</summary>
public sealed class ApptBookRequest
{
    /// <summary>
    /// Null for a new booking; set to edit an existing visit or series.
    /// </summary>
    public string? Key { get; set; }
    /// <summary>
    /// The version read with the draft, to refuse a save over a change made meanwhile.
    /// </summary>
    public int Version { get; set; }
    public ApptEditScope Scope { get; set; } = ApptEditScope.ThisVisit;
    /// <summary>
    /// Where Scope takes a series from a date, the first date the change applies.
    /// </summary>
    public DateTime? FromDate { get; set; }

    public int KindId { get; set; }
    /// <summary>
    /// At least one entry is needed; a null WorkerId leaves the seat open.
    /// </summary>
    public List<ApptBookStaffDto> Staff { get; set; } = new();
    public List<ApptBookClientDto> Clients { get; set; } = new();
    public ApptBillingSplit BillingSplit { get; set; } = ApptBillingSplit.Even;
    /// <summary>
    /// PlaceAddress is used instead when the place is not saved yet.
    /// </summary>
    public int? PlaceId { get; set; }
    /// <summary>A place that does not exist yet.</summary>
    public string? PlaceAddress { get; set; }
    /// <summary>Where the visit ends, unlike PlaceId which is where it starts.</summary>
    public int? EndPlaceId { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    /// <summary>Null for one visit.</summary>
    public ApptRecurrenceDto? Recurrence { get; set; }

    public bool TestShift { get; set; }

    /// <summary>What to do where this falls on a public holiday.</summary>
    public HolidayDecision? Holiday { get; set; }
    public bool WorksDuringLeave { get; set; }
    public string? Notes { get; set; }
    public string? InternalNotes { get; set; }

    public string? UsesOpenSeatKey { get; set; }
    public CoverPriority? OpenSeatPriority { get; set; }
    public TravelOverride? TravelOverride { get; set; }

    public bool? ByPhone { get; set; }

    public string? FromHoldKey { get; set; }
    public bool NoNotice { get; set; }
    public OffReason? OffReason { get; set; }

    /// <summary>
    /// The visit this booking takes over, with InsteadAnswered recording that the question about it
    /// was answered.
    /// </summary>
    public string? InsteadOfKey { get; set; }
    public bool InsteadAnswered { get; set; }

    /// <summary>
    /// Each warning the caller has agreed to go past, matched by code and person.
    /// </summary>
    public List<ApptOverrideDto> Overrides { get; set; } = new();
}

/// <summary>One worker on a visit.</summary>
public sealed class ApptBookStaffDto
{
    /// <summary>Null is an open seat.</summary>
    public int? WorkerId { get; set; }
    public BookingRole Role { get; set; } = BookingRole.Second;
    public bool Billable { get; set; } = true;
    /// <summary>The staff member attends the visit, not only holds the seat.</summary>
    public bool Attends { get; set; } = true;
}

/// <summary>One client on a visit, and when they are with it. Null times mean the whole visit.</summary>
public sealed class ApptBookClientDto
{
    public int ClientId { get; set; }
    public int? ServiceLineId { get; set; }
    public int? Minutes { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public int? ClientShiftTypeId { get; set; }
    public int? PlaceId { get; set; }
}

/// <summary>How a pattern runs.</summary>
public sealed class ApptRecurrenceDto
{
    public SeriesRuleType RuleType { get; set; } = SeriesRuleType.Weekly;
    /// <summary>
    /// Every Interval periods, so 2 with Weekly means fortnightly.
    /// </summary>
    public int Interval { get; set; } = 1;
    public byte WeekDays { get; set; }
    public byte? DayOfMonth { get; set; }
    public byte? WeekOfMonth { get; set; }
    public byte? Month { get; set; }
    /// <summary>
    /// EndDate and Count both end the pattern; null for both leaves it running.
    /// </summary>
    public DateTime? EndDate { get; set; }
    public int? Count { get; set; }
}

/// <summary>A warning being allowed past.</summary>
public sealed class ApptOverrideDto
{
    public ApptCheckCode Code { get; set; }
    public int? PersonId { get; set; }
    /// <summary>Why, where the kind asks for it.</summary>
    public string? Reason { get; set; }
}

public sealed class ApptBookResultDto
{
    public string? Problem { get; set; }
    /// <summary>The one shift, when there was one. Null for a series.</summary>
    public ApptShiftDetailDto? Shift { get; set; }
    public int? SeriesId { get; set; }

    /// <summary>Every warning, the caller asks about each one rather than getting a refusal per conflict.</summary>
    public List<ApptCheckDto> Checks { get; set; } = new();
    /// <summary>
    /// The key of every shift made or changed.
    /// </summary>
    public List<string> Keys { get; set; } = new();
    public List<string> Offered { get; set; } = new();
}

/// <summary>The full state of one shift, everything the appointment detail and the edit form need, read server side so nothing here is a guess at policy.</summary>
public sealed class ApptBookDraftDto
{
    public ApptBookRequest Booking { get; set; } = new();
    public bool IsSeries { get; set; }
    /// <summary>
    /// A readable form of the pattern, null for a single visit.
    /// </summary>
    public string? Repeats { get; set; }
    public bool MayRepeat { get; set; }
    public List<ApptPlaceChoiceDto> Places { get; set; } = new();
    /// <summary>Present when the time being booked is inside someone's leave.</summary>
    public ApptLeaveCoverDto? LeaveCover { get; set; }
}

public sealed class ApptLeaveCoverDto
{
    public int WorkerId { get; set; }
    public string WorkerName { get; set; } = "";
    public DateTime LastDay { get; set; }
    /// <summary>
    /// Null when the return date is not known.
    /// </summary>
    public DateTime? BackOn { get; set; }
    public List<ApptOccurrenceCheckDto> Shifts { get; set; } = new();
}

/// <summary>Everything the booking panel needs, loaded in one go.</summary>
public sealed class ApptBookChoicesDto
{
    public List<ApptStaffChoiceDto> Staff { get; set; } = new();
    public List<ApptClientChoiceDto> Clients { get; set; } = new();
    public List<ApptPlaceChoiceDto> Offices { get; set; } = new();
}

public sealed class ApptStaffChoiceDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? Position { get; set; }
    public bool IsMe { get; set; }
    public ApptPlacement Placement { get; set; }
    public bool CanSupervise { get; set; }
    /// <summary>
    /// The worker's leader, null when there is none.
    /// </summary>
    public int? LeaderId { get; set; }
    /// <summary>Agency rather than an employee.</summary>
    public bool IsAgency { get; set; }
    public int? OfficeId { get; set; }
    public int? HomePlaceId { get; set; }
}

public sealed class ApptClientChoiceDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? Address { get; set; }
    public int? HomePlaceId { get; set; }
    public bool IsTest { get; set; }
    public List<string> ServiceTypes { get; set; } = new();
    public List<ApptPlaceChoiceDto> Places { get; set; } = new();
}

public sealed class ApptPlaceChoiceDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? Address { get; set; }
    public ApptPlaceKind Kind { get; set; }
    public int? PersonId { get; set; }
    /// <summary>Where one client went this once.</summary>
    public bool OneOff { get; set; }
}

public sealed class ApptBookPlaceRequest
{
    public string Address { get; set; } = "";
    /// <summary>
    /// Null saves the address for this booking only.
    /// </summary>
    public int? SaveForClientId { get; set; }
}

public sealed class ApptBookPlaceResultDto
{
    public string? Problem { get; set; }
    public ApptPlaceChoiceDto? Place { get; set; }
}

/// <summary>Putting a visit to a different worker.</summary>
public sealed class ApptChangeWorkerRequest
{
    /// <summary>Changes one worker when the visit holds several. Null where there is one.</summary>
    public int? WorkerId { get; set; }
    /// <summary>
    /// Used as in ApptBookRequest, to refuse a change made over another.
    /// </summary>
    public int Version { get; set; }
    public ApptEditScope Scope { get; set; } = ApptEditScope.ThisVisit;
    public string Key { get; set; } = "";
    public string? Reason { get; set; }
    public DateTime? FromDate { get; set; }
    public CoverPriority? Priority { get; set; }
    public OffReason? OffReason { get; set; }
    public bool NoNotice { get; set; }
}

/// <summary>A worker unable to come to work.</summary>
public sealed class ApptCannotComeRequest
{
    public string Key { get; set; } = "";
    public int Version { get; set; }
    public string? Reason { get; set; }
    public CoverPriority? Priority { get; set; }
}

public sealed class ApptBookCheckRequest
{
    public ApptBookRequest Booking { get; set; } = new();
    /// <summary>
    /// Asks for suggestions besides the checks, without saving anything.
    /// </summary>
    public bool Suggest { get; set; }
}
