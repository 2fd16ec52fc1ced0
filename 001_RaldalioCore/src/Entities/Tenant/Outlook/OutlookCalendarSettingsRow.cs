using System;

namespace Raldalio.Core.Entities.Tenant.Outlook;

/// <summary>
/// One company publication of one user's <see cref="OutlookCalendarEntity"/>,
/// PingFederate delegated only — the broker carries admin credentials and
/// <c>Calendars.ReadWrite</c>, so unlike the directory (<c>dif/</c>) this
/// calendar path has NO app-secret arm.
/// </summary>
public class OutlookCalendarSettingsRow
{
    /// <summary>The singleton's key: one company publication per tenant.</summary>
    public const int OnlyRow = 1;

    /// <summary>
    /// Always OnlyRow for this singleton.
    /// </summary>
    public int Id { get; set; }

    /// <summary>Publication stays off until the organiser turns it on.</summary>
    public bool Enabled { get; set; }

    /// <summary>0 unknown · 1 none · 2 limited · 3 full (<see cref="OutlookCalendarShiftDetail"/>).</summary>
    public byte ShiftDetail { get; set; }

    /// <summary>0 unknown · 1 free/busy only · 2 normal.</summary>
    public byte OthersSee { get; set; }

    /// <summary>
    /// Who the organiser account can act as — its account GUID from the
    /// account lookup. Stored whether the road found it or someone wrote it;
    /// <see cref="Problem"/> carries the finding about it, the value
    /// itself changes only if someone changes it.
    /// </summary>
    public string DirectoryId { get; set; }

    /// <summary>
    /// For shift detail only: the first time the organiser opened the page after being told
    /// a light shift now shows its time as busy AND named, and after pressing
    /// the one control that keeps it otherwise. Null = not yet acknowledged —
    /// the tenant switch is blocked until this is set (there is no separate
    /// save-and-confirm second action to forget). Written and read nowhere
    /// else.
    /// </summary>
    public DateTime? ApprovedSeenAt { get; set; }

    /// <summary>
    /// Null = every problem found clear. Otherwise the named condition the
    /// organiser must clear or accept (keep organiser · create · overwrite ·
    /// leave · close settings), and the text the settings page shows.
    /// </summary>
    public string Problem { get; set; }

    /// <summary>
    /// DEFAULT ON. Turn an Outlook invitation that is not a meeting becoming
    /// away annotation into a meeting against the invitation — so the
    /// organiser alone can approve, cancel, or change its time, and signing
    /// in to a device the road no longer controls can no longer let the
    /// company dismiss it. Off reverts to the earlier rule: booking's recurring-must-
    /// not-fall-in-Outlook-away warning works again, and the service-guarding
    /// signs stop being sent.
    /// </summary>
    public bool BookingWarns { get; set; } = true;

    /// <summary>
    /// Null until the row is first changed.
    /// </summary>
    public DateTime? UpdatedAt { get; set; }

    /// <summary>
    /// Set together with UpdatedAt.
    /// </summary>
    public int? UpdatedByUserId { get; set; }
}
