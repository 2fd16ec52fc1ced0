using Raldalio.Core.Entities.Master;

namespace Raldalio.Core.Offline;

/// <summary>
/// Moves on a device's standing (0114): withdrawing, suspending, barring,
/// marking for the revocation list and narrowing its allowance.
///
/// This class mutates the row in memory and changes nothing else; the caller
/// records and saves the change.
/// </summary>
public static class OfflineDeviceTransitions
{
    /// <summary>How long a reason may run.</summary>
    public const int ReasonMax = 500;

    /// <summary>
    /// Move a device to a standing, recording the date, the person and the reason
    /// that standing carries. Withdrawn, Suspended and Barred keep their own
    /// date and person; Active does not.
    /// </summary>
    public static void Move(OfflineDevice device, OfflineDeviceStatus to,
        OfflineStatusReason why, DateTime nowUtc, int? byUserId = null, string? reasonText = null)
    {
        // Status, reason and date are written for every target, Active included. Only the
        // per-standing columns below depend on the target.
        device.Status = to;
        device.StatusReason = why;
        device.StatusAt = nowUtc;
        switch (to)
        {
            case OfflineDeviceStatus.Withdrawn:
                device.WithdrawnAt = nowUtc;
                device.WithdrawnByUserId = byUserId;
                device.WithdrawnReason = reasonText;
                break;
            case OfflineDeviceStatus.Suspended:
                device.SuspendedAt = nowUtc;
                device.SuspendedByUserId = byUserId;
                break;
            case OfflineDeviceStatus.Barred:
                device.BarredAt = nowUtc;
                device.BarredByUserId = byUserId;
                device.BarredReason = reasonText;
                // Clearing the action makes a fresh bar start with no action carried over from
                // before.
                device.BarAction = null;   // the earlier action was a stage of THIS bar
                break;
        }
    }

    /// <summary>
    /// A lost or stolen device (outcome 0124) is barred from syncing and
    /// named for the revocation list at once. A device already Barred is NOT
    /// re-barred: only its reason and the date of that reason change.
    /// </summary>
    public static void ReportLostOrStolen(OfflineDevice device, DateTime nowUtc,
        int? byUserId, string reasonText)
    {
        // Marking comes first and is idempotent, so a repeat report keeps the first list date
        // whichever branch runs next.
        MarkForRevocationList(device, nowUtc);
        if (device.Status != OfflineDeviceStatus.Barred)
            Move(device, OfflineDeviceStatus.Barred, OfflineStatusReason.LostOrStolen,
                nowUtc, byUserId, reasonText);
        else
        {
            // Re-barring would overwrite BarredAt, BarredByUserId and BarredReason and clear
            // BarAction. This branch leaves all four as they were.
            device.StatusReason = OfflineStatusReason.LostOrStolen;
            device.StatusAt = nowUtc;
        }
    }

    /// <summary>
    /// Name a device for the next revocation list (0124) and leave every other
    /// column alone. A device already named keeps its first date. Returns whether
    /// this call named the device.
    /// </summary>
    public static bool MarkForRevocationList(OfflineDevice device, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(device);
        // A second mark returns false and keeps the first date, so the list sees one stable date
        // per device.
        if (device.BarredForListAt != null) return false;
        device.BarredForListAt = nowUtc;
        return true;
    }

    /// <summary>
    /// Hold a device's allowance down at once (0132).
    ///
    /// Returns true when the narrowing changed the device's mark. A mark that
    /// still stands and already narrows to now is left undated when the new
    /// narrowing does not narrow to now; otherwise the mark and its date move.
    /// </summary>
    public static bool Narrow(OfflineDevice device, OfflineNarrowing why, DateTime nowUtc)
    {
        // A standing mark that narrows to now is never weakened by a milder narrowing. That case
        // returns false and keeps the old date. A stronger narrowing, or a mark that no longer
        // stands, always overwrites both columns.
        if (OfflineDeviceRules.MarkStands(device.NarrowedAt, device.LastSyncAt)
            && OfflineDeviceRules.NarrowsToNow(device.NarrowedWhy)
            && !OfflineDeviceRules.NarrowsToNow(why))
            return false;
        device.NarrowedAt = nowUtc;
        device.NarrowedWhy = why;
        return true;
    }

    /// <summary>
    /// Whether a device's approval still stands: given an approval at all, and
    /// no withdrawal at or after it.
    /// </summary>
    public static bool ApprovalStands(OfflineDevice device)
        => device.ApprovedAt is { } a
           && (device.WithdrawnAt == null || device.WithdrawnAt < a);

    /// <summary>
    /// Where a restored device sits (outcome 0118): Active while its approval
    /// stands; otherwise Withdrawn if it was withdrawn, else Pending.
    /// </summary>
    public static OfflineDeviceStatus AfterRestore(OfflineDevice device)
        => !ApprovalStands(device)
            ? (device.WithdrawnAt != null
                ? OfflineDeviceStatus.Withdrawn
                : OfflineDeviceStatus.Pending)
            : OfflineDeviceStatus.Active;
}
