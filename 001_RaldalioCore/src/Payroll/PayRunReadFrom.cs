/*
 * Where a pay run reads its source from; zero is not a member.
 */
namespace Raldalio.Core.Payroll;

public enum PayRunReadFrom
{
    Pc3 = 1,
    Roster = 2,
}
