/*
 * Checks ComputerSignInOffers. ForSignIn picks the quick sign-in to offer for a typed name, and
 * ForUnlock does the same for a known account and organisation. AsksAfterPassword decides whether
 * to suggest setting one up. Records come from Pin, which fixes the account and tenant and varies
 * the setup time, lease end and name.
 */
using EvtaRel.UI.Services.ComputerSignIn;
using Raldalio.Core.Entities.Master;

namespace Raldalio.Tests.UI;

public class ComputerSignInOffersTests
{
    private static readonly Guid Account = Guid.NewGuid(), Tenant = Guid.NewGuid();
    private static readonly DateTime Now = new(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc);

    private static ComputerSignInRecord Pin(DateTime setUp, DateTime? leaseEnds, string name = "Ann")
        => new(Guid.NewGuid(), ComputerSignInKind.Pin, Account, name, Tenant, "Org", setUp, PinLeaseEndsAt: leaseEnds);

    [Fact]
    public void The_name_matches_trimmed_and_without_case_and_a_blank_name_offers_nothing()
    {
        var records = new[] { Pin(Now.AddDays(-1), null, " ann ") };
        Assert.NotNull(ComputerSignInOffers.ForSignIn("ANN", records, helloWorks: true, pinWorks: true, Now).Pin);
        Assert.Same(ComputerSignInChoices.None, ComputerSignInOffers.ForSignIn("  ", records, true, true, Now));
    }

    [Fact]
    public void Only_the_newest_pin_counts_and_a_run_lease_is_not_offered_but_said()
    {
        // The newer pin's lease ended a minute ago, so nothing is offered even though the older
        // pin's lease runs five more days; Note says the lease ended.
        var records = new[] { Pin(Now.AddDays(-5), Now.AddDays(5)), Pin(Now.AddDays(-1), Now.AddMinutes(-1)) };
        var choices = ComputerSignInOffers.ForSignIn("Ann", records, true, true, Now);
        Assert.Null(choices.Pin);
        Assert.Equal(ComputerSignInWording.LeaseEnded, choices.Note);
        // A lease ending exactly now is still offered.
        Assert.NotNull(ComputerSignInOffers.ForSignIn("Ann", [Pin(Now.AddDays(-1), Now)], true, true, Now).Pin);
    }

    [Fact]
    public void An_unlock_needs_both_the_account_and_the_organisation()
    {
        var records = new[] { Pin(Now.AddDays(-1), null) };
        Assert.NotNull(ComputerSignInOffers.ForUnlock(Account, Tenant, records, true, true, Now).Pin);
        Assert.Null(ComputerSignInOffers.ForUnlock(Account, Guid.NewGuid(), records, true, true, Now).Pin);
        // Without an organisation nothing at all is offered, while a different organisation only
        // leaves Pin empty.
        Assert.Same(ComputerSignInChoices.None, ComputerSignInOffers.ForUnlock(Account, null, records, true, true, Now));
    }

    /// <summary>
    /// Asks only when at least one method works, neither Hello nor a pin is set up, and the offer
    /// has not been declined.
    /// </summary>
    [Theory]
    [InlineData(true, false, false, false, false, true)]
    [InlineData(false, true, false, false, false, true)]
    [InlineData(true, true, true, false, false, false)]
    [InlineData(true, true, false, true, false, false)]
    [InlineData(true, true, false, false, true, false)]
    [InlineData(false, false, false, false, false, false)]
    public void Quick_sign_in_is_asked_for_after_the_password_only_when_nothing_is_set_up(
        bool helloWorks, bool pinWorks, bool hasHello, bool hasPin, bool declined, bool asks)
        => Assert.Equal(asks, ComputerSignInOffers.AsksAfterPassword(helloWorks, pinWorks, hasHello, hasPin, declined));
}
