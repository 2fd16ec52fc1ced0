using Raldalio.Core.Offline;
using System;

namespace Raldalio.Core.Entities.Tenant.Offline;

/// <summary>
/// The tenant's offline settings: proposed
/// numbers written into each database's own singleton <c>Settings</c> row —
/// seeded when the database starts, read whenever it holds a copy of this
/// tenant, changed only by a signed local administrator, and questions made
/// against this tenant wait here. Majority of votes against an item's
/// settings version at creation, highest number under a multi-item claim;
/// the client cap is a hard cap. Every change is an
/// ordinary syncing table change, plus the <see cref="ChangedAt"/> audit
/// gap.
/// </summary>
public class TenantOfflineSettings
{
    /// <summary>The one singleton row per tenant database.</summary>
    public int Id { get; set; } = 1;

    /// <summary>Every open trouble item's version when set: max-vote capacity applies.</summary>
    public int RecordsHours { get; set; } = 72;

    /// <summary>
    /// Default 168 hours, which is seven days.
    /// </summary>
    public int KitHours { get; set; } = 168;

    /// <summary>
    /// Default 12 months.
    /// </summary>
    public int NotesMonths { get; set; } = 12;

    /// <summary>
    /// Default 90 days.
    /// </summary>
    public int JournalDays { get; set; } = 90;

    /// <summary>
    /// Default cap of 150 people.
    /// </summary>
    public int PeopleCap { get; set; } = 150;

    /// <summary>
    /// Default cap of 30.
    /// </summary>
    public int PicksCap { get; set; } = 30;

    /// <summary>
    /// Default cap of 20.
    /// </summary>
    public int RecentCap { get; set; } = 20;

    /// <summary>
    /// Default 72 hours.
    /// </summary>
    public int NamedLeaseHours { get; set; } = 72;

    /// <summary>
    /// Default 72 hours, the same as NamedLeaseHours.
    /// </summary>
    public int PhoneLeaseHours { get; set; } = 72;

    /// <summary>Faults a person rides out before removal.</summary>
    public int RestorationAdmitted { get; set; } = 4;

    /// <summary>Who may look at held house money; null = nobody, and nobody may set it.</summary>
    public int? PrivacyOfficerUserId { get; set; }

    /// <summary>The money never reopens while this is in the future; null = no window.</summary>
    public DateTime? StormWatchUntil { get; set; }

    /// <summary>Null where never changed; kept after a change is undone: recording who ever set them.</summary>
    public int? ChangedByUserId { get; set; }

    /// <summary>
    /// Set together with ChangedByUserId.
    /// </summary>
    public DateTime? ChangedAt { get; set; }

    /// <summary>Who was inside the privacy window when held house money was opened; provenance, not an exemption.</summary>
    public int? HouseMoneyOpenedBy { get; set; }

    /// <summary>The numbers as the offline engine reads them — the only place the capped legs are written.</summary>
    public OfflineSettingsRules.Limits Limits() => new(RecordsHours, KitHours, NotesMonths, JournalDays, PeopleCap, PicksCap, RecentCap, NamedLeaseHours, PhoneLeaseHours);
}
