using System;

namespace Raldalio.Core.Entities.Tenant.Visitors;

/// <summary>
/// One office (point of sale) an org runs. A kiosk's office is
/// fixed on the kiosk; the model's office is the one signed in as, and every
/// list, total and export is stamped with one.
/// </summary>
public class VisitorOffice
{
    /// <summary>
    /// Visit rows refer to this by OfficeId, so deactivate an office rather than delete it.
    /// </summary>
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Hard-disables everything about this office without losing its history:
    /// sign-in refuses, nothing is pushed to it.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>Whether sign-in asks for a mobile number at all.</summary>
    public VisitorMobileAsk AskMobile { get; set; } = VisitorMobileAsk.Optional;

    /// <summary>The office's fixed welcome line. Null uses the tenant-wide default.</summary>
    public string? WelcomeLine { get; set; }

    /// <summary>The day's time for the once-daily "N still signed in" reminder. Null turns it off.</summary>
    public TimeSpan? ReminderAt { get; set; }

    /// <summary>Who the reminder goes to. Null sends it to nobody, which is allowed.</summary>
    public int? ReceptionUserId { get; set; }

    /// <summary>
    /// Plain-language host bands this office shows at sign-in; stored
    /// comma-separated like TaskTypes.Tags, empty meaning people see no one.
    /// </summary>
    public string HostBands { get; set; } = string.Empty;

    /// <summary>Head-office roles this office shows as hosts, comma-separated; empty shows no staff.</summary>
    public string HostRoleIds { get; set; } = string.Empty;

    /// <summary>Shown on the station at sign-in; never sent to the central store.</summary>
    public string? FireSafety { get; set; }
    /// <summary>
    /// Kept on the station only, like FireSafety.
    /// </summary>
    public string? HealthSafety { get; set; }

    /// <summary>
    /// Secret for the office's visitor QR. Generated on first pairing
    /// of a kiosk, printed on the wall card, placed in the kiosk codes table. A
    /// get-in card should not be permanent: a regenerate action is planned, which
    /// stops both renderings of the old card (the wall card and the kiosk
    /// pairing list) at once.
    /// </summary>
    public string QrSecret { get; set; } = string.Empty;

    /// <summary>
    /// Sign-in station credential as Argon2 PHC, not the secret itself.
    /// A self-check kiosk supplies no per-visitor sender
    /// identity, so this is the rate-limit key for the real reloadable
    /// self-check sign-in seam and for suspend attempts; recovery is a
    /// tenant-admin reset. Null until one is set.
    /// </summary>
    public string? KioskPasswordVerifier { get; set; }

    /// <summary>
    /// The audit stamps here are Guids, unlike the int user ids used elsewhere.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public Guid? ModifiedBy { get; set; }

    /// <summary>
    /// The day the once-a-day sweep last sent a still-signed-in count here.
    /// Stamped with the send, so a tenant does not write
    /// more than one mail a day to a reception desk when its staff's clocks
    /// disagree about which day it is. We compare the office's calendar day
    /// against this, never a local midnight. Null until the office has been
    /// sent ever. No default, per the rule that a new column says "never
    /// happened", not "today".
    /// </summary>
    public DateTime? ReminderSentOn { get; set; }
}
