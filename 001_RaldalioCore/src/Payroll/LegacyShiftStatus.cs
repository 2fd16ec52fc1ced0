/*
 * Shift status codes as int constants, from not accepted (0) through deleted (3).
 */
namespace Raldalio.Core.Payroll;

public static class LegacyShiftStatus
{
    public const int NotAccepted = 0;
    public const int Accepted = 1;
    public const int Locked = 2;
    public const int Deleted = 3;
}
