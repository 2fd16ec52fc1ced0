namespace Raldalio.Core.Payroll;

/// <summary>
/// Bits of the legacy timesheet flags column, as carried in
/// <see cref="PayShift.Flags"/>.
/// </summary>
public static class LegacyShiftFlags
{
    /// <summary>
    /// Bit positions are fixed by the legacy column and are not contiguous, so new bits must not
    /// reuse these positions.
    /// </summary>
    public const long Cancelled = 1L << 2;
    public const long Leave = 1L << 4;
    public const long Mileage = 1L << 5;
    public const long Claimable = 1L << 6;
    public const long Payable = 1L << 7;
    /// <summary>
    /// Has on a combined mask is true only when every bit in the mask is set, not any one.
    /// </summary>
    public const long PublicHoliday = 1L << 9;
    public const long Sleepover = 1L << 18;

    /// <summary>True when every bit of <paramref name="bit"/> is set in <paramref name="flags"/>.</summary>
    public static bool Has(long flags, long bit) => (flags & bit) == bit;
}
