namespace Raldalio.Core.Offline;

/// <summary>
/// The hours a device's lease runs, and the window it relies on (spec 13,
/// outcome 0116).
///
/// A named holder's hours are the settings' named hours; a records-only device's
/// are the settings' records hours. Each is clamped to its ceiling. Once a
/// termination has been recorded (0133), the window ends no later than now.
/// </summary>
public static class OfflineLeaseRules
{
    /// <summary>How many hours a device's lease runs.</summary>
    public static int Hours(bool namedHolder, OfflineSettingsRules.Limits limits)
    {
        // The clamp keeps zero or negative hours at a one-hour lease, and keeps oversized values
        // at the ceiling. For example, named hours of 0 become 1, and records hours of 500 become
        // 168.
        ArgumentNullException.ThrowIfNull(limits);
        return namedHolder
            ? Math.Clamp(limits.NamedLeaseHours, 1, OfflineSettingsRules.NamedLeaseHoursMax)
            : Math.Clamp(limits.RecordsHours, 1, OfflineSettingsRules.RecordsHoursMax);
    }

    /// <summary>
    /// The device's current window. It starts at the later of the recorded sign-in
    /// and the sign-in, and runs for the lease's hours.
    ///
    /// When <paramref name="terminationRecorded"/> is true, the window ends at the
    /// EARLIER of the hours' end and now.
    /// </summary>
    public static (DateTime From, DateTime Until) Next(DateTime? recordedSignInUtc,
        DateTime signedInUtc, bool namedHolder,
        OfflineSettingsRules.Limits limits, bool terminationRecorded, DateTime nowUtc)
    {
        // Two hours later the last recorded sign-in would push the start forward; an older or null
        // record leaves the start at the sign-in.
        var from = recordedSignInUtc is { } last && last > signedInUtc ? last : signedInUtc;
        var until = from.AddHours(Hours(namedHolder, limits));
        // A termination only shortens the window, never lengthens it. A lease already ending
        // before now keeps its earlier end, so from can come after until.
        if (terminationRecorded && until > nowUtc) until = nowUtc;
        return (from, until);
    }

    /// <summary>Whether now is within a lease's window.</summary>
    public static bool InLease(DateTime? leaseUntilUtc, DateTime nowUtc)
        => leaseUntilUtc is { } until && nowUtc < until;
}
