/*
 * How a dose stood against its time; values start at 1, so an unset field reads 0.
 */
namespace Raldalio.Core.Medications;

public enum DoseTimeliness : byte
{
    OnTime = 1,
    Late = 2,
    Overdue = 3,
    Missed = 4,
    Early = 5,
}
