namespace Raldalio.Application.DTOs.TenantSettings;

/// <summary>
/// How many teams and people the organisation has.
/// </summary>
public class OrganizationStatsDto
{
    /// <summary>Teams in the organisation.</summary>
    public int TotalTeams { get; set; }

    /// <summary>Accounts in the organisation.</summary>
    public int TotalUsers { get; set; }

    /// <summary>Roles in use.</summary>
    public int ActiveRoles { get; set; }
}

/// <summary>
/// What a crowd member's device needs to know about how the organisation is run -
/// how things look and how it behaves.
/// </summary>
public class TenantSettingsDto
{
    /// <summary>
    /// Staff or Community — the coarsest thing a device can be chosen by.
    /// </summary>
    public string TenantType { get; set; } = string.Empty;

    /// <summary>How long the phone may sit idle before it locks, in minutes.</summary>
    public int PhoneLockMinutes { get; set; } = 5;

    /// <summary>
    /// How long the screen may sit idle before it locks, in minutes.
    /// </summary>
    public int ScreenLockMinutes { get; set; } = 15;

    /// <summary>
    /// How the organisation's name appears across the app.
    /// </summary>
    public string OrganizationName { get; set; } = string.Empty;

    /// <summary>
    /// The organisation's layout preference.
    /// </summary>
    public string UIMode { get; set; } = string.Empty;

    /// <summary>The organisation's colouring preference.</summary>
    public string Theme { get; set; } = string.Empty;

    /// <summary>How many days activity is kept.</summary>
    public int ActivityRetentionDays { get; set; }

    /// <summary>How many minutes of idling before the idle warning shows.</summary>
    public int IdleTimeoutWarningMinutes { get; set; }

    /// <summary>How many minutes of idling before a signed-in crowd member is logged out.</summary>
    public int IdleTimeoutLogoutMinutes { get; set; }

    /// <summary>Start hour of the window texts may be sent in.</summary>
    public int? TextHoursFrom { get; set; }

    /// <summary>End hour of the window texts may be sent in.</summary>
    public int? TextHoursUntil { get; set; }

    /// <summary>How far ahead a crowd member can mark themselves present, in minutes.</summary>
    public int SignInEarlyWindowMinutes { get; set; }

    /// <summary>How many minutes past their scheduled start a crowd member can still mark themselves present.</summary>
    public int SignInLateGracePeriodMinutes { get; set; }

    /// <summary>How many minutes before a shift's end a crowd member can mark themselves out.</summary>
    public int SignOutEarlyGracePeriodMinutes { get; set; }

    /// <summary>How long past the shift's end a crowd member can still mark themselves as out.</summary>
    public int SignOutLateWindowMinutes { get; set; }

    /// <summary>Distance from a shift's location within which a crowd member's device can mark them in or out, in metres.</summary>
    public int AttendanceRadiusMeters { get; set; }

    /// <summary>Whether a team's name defaults to its leader's.</summary>
    public bool DefaultTeamNamesToLeader { get; set; }

    /// <summary>The words an administration invoice's number carries, which a claim's invoice
    /// number is read against.</summary>
    public List<string> AdministrationInvoiceHints { get; set; } = [];

    /// <summary>When these settings last changed. Null on a tenant that has never had them saved.</summary>
    public DateTime? UpdatedAt { get; set; }
}

/// <summary>Only the fields a caller actually wants to change.</summary>
public class UpdateTenantSettingsRequest
{
    /// <summary>
    /// The organisation's name.
    /// </summary>
    public string? OrganizationName { get; set; }

    /// <summary>The organisation's layout preference.</summary>
    public string? UIMode { get; set; }

    /// <summary>The organisation's colouring preference.</summary>
    public string? Theme { get; set; }

    /// <summary>How many days activity is kept.</summary>
    public int? ActivityRetentionDays { get; set; }

    /// <summary>How many minutes of idling before the idle warning shows.</summary>
    public int? IdleTimeoutWarningMinutes { get; set; }

    /// <summary>How many minutes of idling before a signed-in user is logged out.</summary>
    public int? IdleTimeoutLogoutMinutes { get; set; }

    /// <summary>
    /// These stay nullable, unlike their non-null twins on TenantSettingsDto, so that null can mean
    /// "leave as it is" in a partial update. The class summary asks for exactly that: only the
    /// fields being changed are sent. Nothing here checks ranges, so a zero or negative number of
    /// minutes or metres reaches whatever applies the update unchanged. The read-side defaults of 5
    /// and 15 lock minutes belong to TenantSettingsDto and do not fill in anything left null here.
    /// </summary>
    public int? ScreenLockMinutes { get; set; }
    public int? PhoneLockMinutes { get; set; }
    public int? SignInEarlyWindowMinutes { get; set; }
    public int? SignInLateGracePeriodMinutes { get; set; }
    public int? SignOutEarlyGracePeriodMinutes { get; set; }
    public int? SignOutLateWindowMinutes { get; set; }
    public int? AttendanceRadiusMeters { get; set; }
    /// <summary>
    /// This is bool? instead of bool so that an explicit false, which turns the leader-name default
    /// off, can be told apart from the field simply not being sent. With a plain bool, every
    /// partial update that left this field out would arrive as false and switch the setting off.
    /// </summary>
    public bool? DefaultTeamNamesToLeader { get; set; }

    /// <summary>As on TenantSettingsDto - a window, sent as its two ends.</summary>
    public string? TextHours { get; set; }
}
