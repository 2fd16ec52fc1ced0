/*
 * Checks which payroll tabs and pay-change lists a person gets from four read flags, each list in
 * a fixed order.
 */
using EvtaRel.UI.Payroll;

namespace Raldalio.Tests.UI.Forms;

public class PayrollShapeTests
{
    [Theory]
    [InlineData(true, false, false, false, "readiness,expenses,run,changes,balances,locking,holidays,compare,rates")]
    [InlineData(false, true, false, true, "expenses,changes")]
    [InlineData(false, false, true, false, "newstaff")]
    [InlineData(false, false, false, false, "")]
    public void Tabs_are_the_ones_the_person_may_read_in_workspace_order(bool payroll, bool expenses, bool outside, bool terminations, string keys)
    {
        var tabs = PayrollShape.TabsFor(payroll, expenses, outside, terminations).Select(t => t.Key);

        Assert.Equal(keys, string.Join(",", tabs));
    }

    [Theory]
    [InlineData(true, false, "details,cashouts,inadvance")]
    [InlineData(false, true, "terminations")]
    [InlineData(true, true, "details,terminations,cashouts,inadvance")]
    public void Pay_changes_lists_follow_what_the_person_reads_and_confirms(bool payroll, bool terminations, string lists) =>
        Assert.Equal(lists, string.Join(",", PayrollShape.ChangesListsFor(payroll, terminations)));
}
