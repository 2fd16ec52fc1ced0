namespace Raldalio.Core.Payroll;

/// <summary>
/// A base payroll line already rendered at its native granularity -- what payroll
/// is ultimately handed.
/// </summary>
/// <param name="Key">Display day for native rows and the merge key; blank on rows
/// that never merge.</param>
/// <param name="Paid">Whether the line is paid.</param>
/// <param name="Hours">The day's raw hours.</param>
/// <param name="CodeFromServiceType">The pay code comes from the service type,
/// with no fallback.</param>
/// <param name="Bank">Whether the line carries bank credit.</param>
/// <param name="HolidaySleepover">Whether the line is a holiday sleepover.</param>
public sealed record NativePay(
    string Key, bool Paid, double Hours,
    bool CodeFromServiceType, bool Bank, bool HolidaySleepover);
