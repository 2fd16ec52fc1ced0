/*
 * Carries Outlook calendar data: per-worker events, a request to turn an event into planned time,
 * calendar-wide settings, a link request with a token, and the state of a calendar link. Results
 * report failure through a nullable Problem. The choices request and the state share the same send
 * and bring-in flags, and all of them except SendLeave default to true, so an unset choice means
 * on.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptOutlookEventDto
{
    public int Id { get; set; }

    public int WorkerId { get; set; }
    public string Subject { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public bool AllDay { get; set; }
    public bool Mine { get; set; }
    public string? Location { get; set; }
    public string? Organiser { get; set; }

    public string? WebLink { get; set; }

    /// <summary>
    /// Stays null while the event has no planned-time id.
    /// </summary>
    public int? PlannedId { get; set; }
    public bool Private { get; set; }
}

public sealed class OutlookMakePlannedRequest
{
    public int Id { get; set; }
    public string? Name { get; set; }
}

public sealed class OutlookMakePlannedResultDto
{
    public string? Problem { get; set; }
    public ApptPlannedTimeDto? Planned { get; set; }
}

public sealed class OutlookCalendarSettingsDto
{
    public bool Enabled { get; set; }

    /// <summary>
    /// These two settings are stored as byte values. The state type carries separate string fields
    /// named ShiftDetailWords and OthersSeeWords.
    /// </summary>
    public byte ShiftDetail { get; set; }
    public byte OthersSee { get; set; }
    public bool ServerReady { get; set; }
    public string? DirectoryId { get; set; }
    public DateTime? ApprovedSeenAt { get; set; }
    public string? Problem { get; set; }
    public int Linked { get; set; }
    public string? ApproveLink { get; set; }
    /// <summary>
    /// Defaults to true.
    /// </summary>
    public bool BookingWarns { get; set; } = true;
}

public sealed class OutlookCalendarResultDto
{
    public string? Problem { get; set; }
    public OutlookCalendarStateDto? State { get; set; }
}

public sealed class OutlookCalendarChoicesRequest
{
    /// <summary>
    /// SendLeave is the only choice that starts false; the others start true.
    /// </summary>
    public bool SendLeave { get; set; }

    public bool SendOut { get; set; } = true;
    public bool SendShifts { get; set; } = true;

    public bool SendMeetings { get; set; } = true;

    public bool SendPlanned { get; set; } = true;
    public bool BringIn { get; set; } = true;
}

public sealed class OutlookCalendarLinkRequest
{
    /// <summary>
    /// Defaults to an empty string rather than null.
    /// </summary>
    public string Token { get; set; } = "";
}

public sealed class OutlookCalendarStateDto
{
    public bool Enabled { get; set; }
    public bool ServerReady { get; set; }
    public string? Blocked { get; set; }
    /// <summary>
    /// Here Linked is a bool, whereas Linked in the settings type is an int.
    /// </summary>
    public bool Linked { get; set; }

    public string? Address { get; set; }

    public DateTime? LinkedAt { get; set; }

    public bool Waiting { get; set; }

    public bool SendLeave { get; set; }
    public DateTime? MatchedAt { get; set; }

    public bool SendOut { get; set; } = true;
    public bool SendShifts { get; set; } = true;
    public bool SendMeetings { get; set; } = true;
    public bool SendPlanned { get; set; } = true;
    public bool BringIn { get; set; } = true;

    /// <summary>
    /// Both text fields default to empty strings.
    /// </summary>
    public string ShiftDetailWords { get; set; } = "";
    public string OthersSeeWords { get; set; } = "";

    public string? Problem { get; set; }
}
