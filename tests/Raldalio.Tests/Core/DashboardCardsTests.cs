/*
 * Checks that the role-page card is allowed for a general-manager viewer and refused for a client
 * viewer.
 */
using Raldalio.Core;
using Raldalio.Core.Dashboards;

namespace Raldalio.Tests.Core;

public class DashboardCardsTests
{
    [Fact]
    public void RolePageCard_IsForAManagerRoleAndNotAClient()
    {
        Assert.True(DashboardCards.RolePageCard.Allowed(new DashboardViewer(PersonalDashboard.GeneralManager, _ => false)));
        Assert.False(DashboardCards.RolePageCard.Allowed(new DashboardViewer(null, _ => false) { Client = true }));
    }
}
