/*
 * Tests ThisComputerOfflineRules, the conditions for showing the offline PIN panel and the offline
 * copy. It also covers which actions a computer's device status offers and how a status name is
 * read into OfflineDeviceStatus.
 */
using EvtaRel.UI.Settings;
using Raldalio.Core.Offline;

namespace Raldalio.Tests.UI;

public class ThisComputerOfflineRulesTests
{
    /// <summary>
    /// The first row is the only one that shows. Each other row changes a single value from it, and
    /// any one change hides the panel: vault off, no PIN window, no key, viewing as someone else,
    /// or being offline.
    /// </summary>
    [Theory]
    [InlineData(true, true, true, false, true, true)]
    [InlineData(false, true, true, false, true, false)]
    [InlineData(true, false, true, false, true, false)]
    [InlineData(true, true, false, false, true, false)]
    [InlineData(true, true, true, true, true, false)]
    [InlineData(true, true, true, false, false, false)]
    public void The_pin_panel_shows_only_with_the_vault_the_window_the_key_and_an_own_live_session(
        bool vaultOn, bool pinWindow, bool holdsKey, bool viewingAs, bool online, bool shows)
        => Assert.Equal(shows, ThisComputerOfflineRules.Shows(vaultOn, pinWindow, holdsKey, viewingAs, online));

    /// <summary>
    /// With the copy on, Active and Suspended computers show it and Pending does not; with the copy
    /// off, even Active shows nothing.
    /// </summary>
    [Theory]
    [InlineData(true, OfflineDeviceStatus.Active, true)]
    [InlineData(true, OfflineDeviceStatus.Suspended, true)]
    [InlineData(true, OfflineDeviceStatus.Pending, false)]
    [InlineData(false, OfflineDeviceStatus.Active, false)]
    public void The_copy_is_shown_for_an_approved_or_suspended_computer_with_the_copy_on(bool copyOn, OfflineDeviceStatus status, bool shows)
        => Assert.Equal(shows, ThisComputerOfflineRules.ShowsCopy(copyOn, status));

    [Fact]
    public void A_barred_computer_is_offered_neither_a_pin_change_nor_removal_and_only_an_approved_one_syncs()
    {
        // A Barred computer is offered neither a PIN change nor removal. Sync now is offered for
        // Active but not for Suspended.
        Assert.False(ThisComputerOfflineRules.OffersChangePin(OfflineDeviceStatus.Barred));
        Assert.False(ThisComputerOfflineRules.OffersRemove(OfflineDeviceStatus.Barred));
        Assert.True(ThisComputerOfflineRules.OffersSyncNow(true, OfflineDeviceStatus.Active));
        Assert.False(ThisComputerOfflineRules.OffersSyncNow(true, OfflineDeviceStatus.Suspended));
    }

    /// <summary>
    /// Names are matched ignoring case. A numeric string and an unknown name both give null.
    /// </summary>
    [Theory]
    [InlineData("active", OfflineDeviceStatus.Active)]
    [InlineData("BARRED", OfflineDeviceStatus.Barred)]
    [InlineData("99", null)]
    [InlineData("lost", null)]
    public void A_status_name_is_read_only_when_this_build_knows_it(string name, OfflineDeviceStatus? status)
        => Assert.Equal(status, ThisComputerOfflineRules.StatusOf(name));
}
