using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Users;

namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>The signed-in user's appointment centre for one week, flattened for offline caching.</summary>
public sealed record CopyRoster
{
    /// <summary>
    /// Defaults to 0 when not set, which no real holder id should carry.
    /// </summary>
    public int HolderId { get; init; }
    /// <summary>
    /// FromNz and ToNz both default to DateTime.MinValue; a roster built without them has no usable
    /// week range.
    /// </summary>
    public System.DateTime FromNz { get; init; }
    public System.DateTime ToNz { get; init; }

    /// <summary>The holder's permissions.</summary>
    public UserPermissionsDto Permissions { get; init; }

    /// <summary>The appointment centre view.</summary>
    public ApptCentreDto Centre { get; init; }

    /// <summary>The roster grid.</summary>
    public ApptRosterDto Roster { get; init; }

    /// <summary>The visits of the week. Empty by default.</summary>
    public System.Collections.Generic.IReadOnlyList<CopyVisit> Visits { get; init; } = [];

    /// <summary>The holder's manager. Null when unassigned.</summary>
    public CopyManager? Manager { get; init; }
}

/// <summary>One visit of the roster, ready to cache offline.</summary>
public sealed record CopyVisit
{
    /// <summary>Stable id for local storage.</summary>
    public string Key { get; init; } = string.Empty;

    /// <summary>The shift detail of this visit.</summary>
    public ApptShiftDetailDto Shift { get; init; }

    /// <summary>The attendance ask's raw inputs.</summary>
    public ApptAttendanceAskDto Ask { get; init; }
}
