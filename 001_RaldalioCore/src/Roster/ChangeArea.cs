/*
 * Which part of the system a change came from, numbered from 1.
 */
namespace Raldalio.Core.Roster;

public enum ChangeArea : byte
{
    Roster = 1,
    VarianceReview = 2,
    Cover = 3,
    System = 4,
    Import = 5,
    Payroll = 6,
}
