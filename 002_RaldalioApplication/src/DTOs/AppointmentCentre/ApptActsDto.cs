/*
 * Carries, for one appointment key, a set of action slots. Each slot is an ApptActDto that may be
 * null and holds optional Why and Sub text plus a list of warnings. A few plain values sit beside
 * the slots: a version number, a cancel-as-absence flag, and send-from, send-to and worker values.
 * ApptActsManyRequest asks for several keys in one call and can name a client id to act as.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptActsDto
{
    /// <summary>
    /// Defaults to an empty string rather than null, so a new instance always has a string key.
    /// </summary>
    public string Key { get; set; } = "";

    /// <summary>
    /// Plain int with no default, so it reads 0 until set.
    /// </summary>
    public int Version { get; set; }

    public ApptActDto? Edit { get; set; }
    public ApptActDto? Copy { get; set; }
    public ApptActDto? ChangeWorker { get; set; }
    public ApptActDto? Cancel { get; set; }
    public ApptActDto? ClearOutcome { get; set; }
    public ApptActDto? Remove { get; set; }
    public ApptActDto? Delete { get; set; }
    public ApptActDto? SendNow { get; set; }
    public ApptActDto? Restore { get; set; }
    public ApptActDto? EditBehindFence { get; set; }
    public ApptActDto? AddNote { get; set; }
    public ApptActDto? AssignCar { get; set; }
    public ApptActDto? RemoveCar { get; set; }
    public ApptActDto? CreateExpense { get; set; }
    public ApptActDto? DecideKm { get; set; }
    public ApptActDto? Group { get; set; }
    public ApptActDto? LeaveGroup { get; set; }
    public ApptActDto? Offer { get; set; }

    public ApptActDto? SetPriority { get; set; }
    public ApptActDto? ClearSeat { get; set; }
    public ApptActDto? HolidayWorked { get; set; }
    public ApptActDto? HolidayTaken { get; set; }
    public ApptActDto? WorkDuringLeave { get; set; }
    public ApptActDto? WorkSeriesDuringLeave { get; set; }
    public ApptActDto? Approve { get; set; }
    public ApptActDto? ChangePlace { get; set; }
    /// <summary>
    /// This is a bool, not an ApptActDto slot, so it has no Why, Sub or warnings of its own.
    /// </summary>
    public bool CancelAsAbsence { get; set; }

    public ApptActDto? Extend { get; set; }
    public ApptActDto? OffSick { get; set; }

    public ApptActDto? NotGoneAhead { get; set; }
    public ApptActDto? WentAhead { get; set; }

    public ApptActDto? CorrectTimes { get; set; }
    public ApptActDto? SendToAnother { get; set; }
    /// <summary>
    /// These three nullable values sit beside the SendToAnother slot, and none of them has a
    /// default.
    /// </summary>
    public DateTime? SendFrom { get; set; }
    public DateTime? SendTo { get; set; }
    public int? SendWorkerId { get; set; }
}

public sealed class ApptActDto
{
    public string? Why { get; set; }

    public string? Sub { get; set; }

    /// <summary>
    /// Starts as an empty list, so a freshly built action never has a null Warnings.
    /// </summary>
    public List<string> Warnings { get; set; } = [];
}

public sealed class ApptActsManyRequest
{
    /// <summary>
    /// Keys starts empty. AsClientId stays null when it is not given.
    /// </summary>
    public List<string> Keys { get; set; } = [];
    public int? AsClientId { get; set; }
}
