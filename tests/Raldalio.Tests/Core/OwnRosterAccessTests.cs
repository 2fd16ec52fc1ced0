/*
 * With invoices ticked, DecidesInvoices is true for OwnWork reach and false for None.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Tests.Core;

public class OwnRosterAccessTests
{
    [Theory]
    [InlineData(OwnRosterReach.OwnWork, true)]
    [InlineData(OwnRosterReach.None, false)]
    public void Invoices_ticked_let_the_manager_decide_them_and_nobody_without_reach(OwnRosterReach reach, bool decides) =>
        Assert.Equal(decides, new OwnRosterAccess(1, 2, reach, InvoicesTicked: true).DecidesInvoices);
}
