using System;

namespace Raldalio.Core.Entities.Tenant;

/// <summary>
/// Tenant-level settings (organization name, theme, retention, etc.). Lives in the
/// tenant database. Single row, Id = 1. Used to be on RaldalioDB.TenantConfigurations
/// but consolidated here so each tenant DB is self-contained post-infra-removal.
/// </summary>
public class TenantSettings
{
    /// <summary>
    /// Always 1; each tenant database holds this single row.
    /// </summary>
    public int Id { get; set; }
    public string TenantType { get; set; } = "Organization";
    public string OrganizationName { get; set; } = string.Empty;
    public string UIMode { get; set; } = "Full";
    public string Theme { get; set; } = "Light";
    /// <summary>
    /// Unlike the other retention periods, this one has no initialiser, so a new row starts at 0.
    /// </summary>
    public int AuditRetentionDays { get; set; }
    public int ActivityRetentionDays { get; set; } = 90;
    public int CrashReportRetentionDays { get; set; } = 90;
    public int AttendanceVerificationRadiusMeters { get; set; } = 200;
    /// <summary>
    /// The four sign-in and sign-out windows are each in minutes and are set independently, 10 by
    /// default.
    /// </summary>
    public int SignInEarlyWindowMinutes { get; set; } = 10;
    public int SignInLateGracePeriodMinutes { get; set; } = 10;
    public int SignOutEarlyGracePeriodMinutes { get; set; } = 10;
    public int SignOutLateWindowMinutes { get; set; } = 10;
    /// <summary>
    /// The warning should come before the logout: with the defaults, a warning at 5 minutes of idle
    /// and sign-out at 10.
    /// </summary>
    public int IdleTimeoutWarningMinutes { get; set; } = 5;
    public int IdleTimeoutLogoutMinutes { get; set; } = 10;

    /// <summary>
    /// Null means the lock timeout is not set for the tenant.
    /// </summary>
    public int? ScreenLockMinutes { get; set; }

    public int? PhoneLockMinutes { get; set; }

    /// <summary>
    /// TextHoursFrom and TextHoursUntil are each nullable, so either one can be unset without the
    /// other.
    /// </summary>
    public int? TextHoursFrom { get; set; }

    public int? TextHoursUntil { get; set; }

    /// <summary>Which week of the fortnight is week one (1 or 2, default 1). Drives when fortnightly staff pay days drop.</summary>
    public int PayWeekOfFortnight { get; set; } = 1;

    /// <summary>
    /// When true, a team's display name lands on its leader the moment the
    /// leader is named, shadowing like the email suggestion. One tenant-wide
    /// default rather than a switch on every team row, so a tenant that wants
    /// an unnamed team carrying only the leader's surname has one choice to
    /// make, not one per team.
    /// </summary>
    public bool DefaultTeamNamesToLeader { get; set; }

    /// <summary>
    /// Whether the tenant sends forms to people by email. When this is off
    /// the tenant offers no email channel at all, so a self-lodged form
    /// cannot ask to be sent one - there is no-one on the tenant to send it.
    /// Switched on when Graph mail is configured; off until then.
    /// </summary>
    public bool FormsSendingOn { get; set; }

    /// <summary>
    /// The org's second layer for the 'Send a form' email.
    /// The catch goes out in the library's own subject, body and snippet;
    /// what is here is what the org says after it. Null or blank means that part
    /// is not used - both can be used, or either can, and a catch can always
    /// have been sent with neither.
    /// </summary>
    public string? SaSendMailSubject { get; set; }
    /// <summary>
    /// Null or blank leaves the body layer out, independently of the subject.
    /// </summary>
    public string? SaSendMailBody { get; set; }
    public System.DateTime? SaSendMailSavedAt { get; set; }
    /// <summary>
    /// Records who saved the mail layers and when, apart from UpdatedAt.
    /// </summary>
    public int? SaSendMailSavedBy { get; set; }

    /// <summary>The client policy document has an org-chosen logo at its head.</summary>
    public bool? PolicyLogoInApp { get; set; }

    /// <summary>The default for numbering it once Revision 14 exists to number it against.</summary>
    public bool? PolicyNumberedDefault { get; set; }

    /// <summary>The tenant-wide defaults for the rail-layout keys the user has not overridden, as a JSON object.</summary>
    public string? HomeWidgetDefaultsJson { get; set; }

    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
