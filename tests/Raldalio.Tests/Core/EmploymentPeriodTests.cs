using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Tests.Core;

public class EmploymentPeriodTests
{
    [Fact]
    public void AnOpenPeriod_HasNoEndDate() =>
        Assert.Null(new EmploymentPeriod { StartDate = new DateTime(2026, 3, 2) }.EndDate);
}
