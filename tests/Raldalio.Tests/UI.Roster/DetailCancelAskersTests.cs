using Raldalio.Client.Appointments;

namespace Raldalio.Tests.UI.Roster;

/// <summary>Who the visit's cancel section offers as the one who asked (DetailCancel.Askers, read by
/// VisitCancelSection with the shift's absence flag, its clients and its worker).</summary>
public class DetailCancelAskersTests
{
    [Theory]
    [InlineData(false, true, true, "Client,Organisation,StaffCannotCome")]
    [InlineData(true, true, true, "Client,StaffCannotCome")]
    [InlineData(true, false, true, "StaffCannotCome")]
    [InlineData(false, false, false, "Client,Organisation")]
    public void An_absence_never_offers_the_organisation_and_the_client_only_with_clients(bool asAbsence, bool hasClients, bool hasWorker, string askers)
    {
        Assert.Equal(askers, string.Join(",", DetailCancel.Askers(asAbsence, hasClients, hasWorker)));
    }
}
