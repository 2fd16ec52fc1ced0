/*
 * Recurrence codes held as int constants rather than an enum, so they compare straight against
 * stored integers.
 */
namespace Raldalio.Core.Payroll;

public static class LegacyRecurrence
{
    public const int Normal = 0;
    public const int Pattern = 1;
    public const int Occurrence = 2;
    public const int ChangedOccurrence = 3;
    public const int DeletedOccurrence = 4;
}
