using Raldalio.Client.Admin;

namespace Raldalio.Tests.Client.Rules;

// The permissions page asks before a save gives keys to a band at the support worker band or below.
public class LowBandTests
{
    [Theory]
    [InlineData("Contractor", true)]
    [InlineData("Supervisor", false)]
    public void A_contractor_band_asks_and_a_supervisor_band_does_not(string band, bool asks) =>
        Assert.Equal(asks, PermissionEditorRules.IsLowBand(band));
}
