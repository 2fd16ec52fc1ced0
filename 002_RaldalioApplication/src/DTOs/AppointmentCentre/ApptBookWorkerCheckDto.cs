using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// One staff member in the save review: whether they are free of another
/// appointment or on leave, and their travel to and from this one.
/// </summary>
public sealed class ApptBookWorkerCheckDto
{
    public int WorkerId { get; set; }
    public string Name { get; set; } = "";
    public string Position { get; set; }

    /// <summary>
    /// Placement and Level are set independently, so a worker can be placed yet still carry a
    /// warning.
    /// </summary>
    public ApptPlacement Placement { get; set; }

    public List<ApptTravelRowDto> Travel { get; set; } = new();
    /// <summary>
    /// Starts at Ok, so a worker who gathers no travel or clash notes reads as fine.
    /// </summary>
    public ApptCheckLevel Level { get; set; } = ApptCheckLevel.Ok;

    public string Hours { get; set; }

    /// <summary>
    /// A plain double with no default, so an unfilled week reads as zero hours rather than unknown.
    /// </summary>
    public double WeekHours { get; set; }

    /// <summary>
    /// Null means no target is set, which differs from a target of zero hours.
    /// </summary>
    public double? TargetHours { get; set; }
}

/// <summary>
/// One travel line: where this person is, what is owed from it, whether it
/// fits.
/// </summary>
public sealed class ApptTravelRowDto
{
    public ApptTravelSide Side { get; set; }
    public string Title { get; set; }
    public string Place { get; set; }
    public DateTime? At { get; set; }
    /// <summary>
    /// GapMinutes and DriveMinutes stay null when either end has no time or place, so the screen
    /// can tell "not worked out" apart from zero.
    /// </summary>
    public int? GapMinutes { get; set; }
    public int? DriveMinutes { get; set; }
    public decimal? Km { get; set; }
    /// <summary>
    /// Set when the drive time or distance was guessed rather than measured, so the screen can mark
    /// the figure as rough.
    /// </summary>
    public bool Estimated { get; set; }
    public ApptCheckLevel Level { get; set; } = ApptCheckLevel.Ok;
    public string Text { get; set; } = "";

    public ApptCheckFixDto Fix { get; set; }
}

/// <summary>
/// One client in the save review.
/// </summary>
public sealed class ApptBookClientCheckDto
{
    public int ClientId { get; set; }
    public string Name { get; set; } = "";
    public string Address { get; set; }

    /// <summary>
    /// Null until a contract is chosen; Lines holds the contracts to choose from, and more than one
    /// may be offered.
    /// </summary>
    public int? ServiceLineId { get; set; }

    /// <summary>
    /// The minutes this booking takes for this client, which can differ from the appointment's own
    /// length.
    /// </summary>
    public int Minutes { get; set; }

    public List<ApptServiceLineChoiceDto> Lines { get; set; } = new();

    public ApptCheckLevel Level { get; set; } = ApptCheckLevel.Ok;

    public ApptClientHoursDto Hours { get; set; }
}

/// <summary>
/// A contract the client is on.
/// </summary>
public sealed class ApptServiceLineChoiceDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Marks the contract to pick by default when the client is on more than one.
    /// </summary>
    public bool Primary { get; set; }
}

public sealed class ApptClientHoursDto
{
    public double Used { get; set; }
    public double Open { get; set; }
    public double WithThis { get; set; }
    /// <summary>
    /// Null means no cap is set, so Open cannot be checked against a limit.
    /// </summary>
    public double? Authorised { get; set; }
    public string Period { get; set; } = "";
}

/// <summary>
/// One day of a repeated booking and the note the save review would put
/// against it.
/// </summary>
public sealed class ApptOccurrenceCheckDto
{
    public DateTime Date { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public ApptCheckLevel Level { get; set; } = ApptCheckLevel.Ok;
    public string Note { get; set; }
}

/// <summary>
/// Someone in the save review to reach for, most able to help first.
/// </summary>
public sealed class ApptSuggestedStaffDto
{
    public int WorkerId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Free text naming the group this person falls in; the list is ordered most able to help
    /// first.
    /// </summary>
    public string Tier { get; set; } = "";

    public string Hours { get; set; } = "";
    public string Position { get; set; }

    public ApptPlacement Placement { get; set; }
    /// <summary>
    /// When true, choosing this person asks for a reason before saving.
    /// </summary>
    public bool NeedsReason { get; set; }
    public string Travel { get; set; }
    public bool Free { get; set; }
    /// <summary>
    /// Filled only when Free is false, and says what is in the way.
    /// </summary>
    public string NotFree { get; set; }
}

public sealed class ApptServiceNoticeDto
{
    public int ServiceTypeId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Whole hours of notice this service asks for before a cancellation.
    /// </summary>
    public int Hours { get; set; }
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// Bundles the settings the cancellation screen draws in one call.
/// </summary>
public sealed class ApptCancellationSettingsDto
{
    public DateTime On { get; set; }

    /// <summary>
    /// The earliest day a change to these settings can take effect.
    /// </summary>
    public DateTime EarliestFrom { get; set; }
    /// <summary>
    /// Setting name to whole-number value; a request sends the same shape back.
    /// </summary>
    public Dictionary<string, int> Values { get; set; } = new();
    public List<ApptSettingRangeDto> Ranges { get; set; } = new();
    public List<ApptServiceNoticeDto> Services { get; set; } = new();

    /// <summary>
    /// Decisions already made but not yet in force.
    /// </summary>
    public List<ApptSettingChangeDto> Upcoming { get; set; } = new();
}

public sealed class ApptCancellationSettingsRequest
{
    /// <summary>
    /// Null lets the server pick the start date; any date given is checked against EarliestFrom.
    /// </summary>
    public DateTime? From { get; set; }

    public Dictionary<string, int> Values { get; set; } = new();
}

public sealed class ApptCancellationSettingsResultDto
{
    /// <summary>
    /// Not saved, and the reason. Null when saved.
    /// </summary>
    public string Problem { get; set; }

    public List<ApptSettingChangeDto> Changed { get; set; } = new();

    /// <summary>
    /// The settings as they now stand, so the screen can redraw without
    /// a second call.
    /// </summary>
    public ApptCancellationSettingsDto Settings { get; set; }
}

public sealed class ApptCarAssignRequest
{
    public string Key { get; set; } = "";

    /// <summary>
    /// Read by the server to tell whether the roster changed since it was loaded.
    /// </summary>
    public int Version { get; set; }

    public int PropertyItemId { get; set; }

    /// <summary>
    /// Defaults to fifteen minutes added around the shift for the car.
    /// </summary>
    public int ExtraMinutes { get; set; } = 15;

    public bool EveryShift { get; set; }
    public bool AllDay { get; set; }
    public int? BookingId { get; set; }
}

public sealed class ApptCarRemoveRequest
{
    public string Key { get; set; } = "";

    public int Version { get; set; }

    /// <summary>
    /// When true, the car also comes off every later shift in the series, not just this one.
    /// </summary>
    public bool EveryAfter { get; set; }
}

public sealed class ApptFreeCarsDto
{
    public string Key { get; set; } = "";
    public string Office { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string Window { get; set; } = "";
    public List<ApptFreeCarDto> Cars { get; set; } = new();

    public string NoneFree { get; set; }
}

public sealed class ApptFreeCarDto
{
    public int PropertyItemId { get; set; }
    public string Rego { get; set; } = "";

    public string Model { get; set; }
    public string Colour { get; set; }
    public int? BookingId { get; set; }
}

public sealed class ApptChangePlaceRequest
{
    public string Key { get; set; } = "";
    public int Version { get; set; }
    public int? PlaceId { get; set; }
    public int? EndPlaceId { get; set; }
    /// <summary>
    /// When true, the move is made without telling anyone.
    /// </summary>
    public bool NoNotice { get; set; }
}
