/*
 * Checks three rule classes for the connection indicators. OutageBannerRules.Shows holds the band
 * back until NotConnected has lasted a minute, and while a check runs. ConnectionCaptionRules.For
 * picks the caption's key word and whether Try now is offered. OfflineNoticeWords.Lead opens the
 * offline notice.
 */
using EvtaRel.UI.Services.Connectivity;

namespace Raldalio.Tests.UI;

public class ConnectionRulesTests
{
    private static readonly DateTimeOffset Since = new(2026, 1, 5, 9, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// At 59 seconds the band stays hidden and at 60 it shows. At 120 seconds a running check still
    /// hides it, and a Slow status does not show it.
    /// </summary>
    [Theory]
    [InlineData(ConnectionStatus.NotConnected, 60, false, true)]
    [InlineData(ConnectionStatus.NotConnected, 59, false, false)]
    [InlineData(ConnectionStatus.NotConnected, 120, true, false)]
    [InlineData(ConnectionStatus.Slow, 120, false, false)]
    public void The_outage_band_waits_out_a_short_loss_and_a_check(ConnectionStatus status, int seconds, bool checking, bool shows)
        => Assert.Equal(shows, OutageBannerRules.Shows(status, Since, Since.AddSeconds(seconds), checking));

    [Fact]
    public void The_caption_names_planned_maintenance_before_being_offline()
    {
        var planned = ConnectionCaptionRules.For(ConnectionStatus.NotConnected, ConnectionSide.NoNetwork, "Back at 10:00");
        Assert.Equal(ConnectionCaptionRules.Maintenance, planned.KeyWord);
        Assert.True(planned.OffersTryNow);

        var offline = ConnectionCaptionRules.For(ConnectionStatus.NotConnected, ConnectionSide.NoNetwork);
        Assert.Equal(ConnectionCaptionRules.NotConnected, offline.KeyWord);

        Assert.False(ConnectionCaptionRules.For(ConnectionStatus.Slow, ConnectionSide.None).OffersTryNow);
        // Online has no caption at all.
        Assert.Null(ConnectionCaptionRules.For(ConnectionStatus.Online, ConnectionSide.None));
    }

    [Theory]
    [InlineData(ConnectionSide.NoNetwork, "This computer has no network.")]
    [InlineData(ConnectionSide.NotAnswering, "Raldalio is not answering.")]
    [InlineData(ConnectionSide.None, OfflineNoticeWords.CannotBeReached)]
    public void The_offline_notice_names_the_side_only_where_it_is_known(ConnectionSide side, string lead)
        => Assert.Equal(lead, OfflineNoticeWords.Lead(new OfflineMoment(OfflineReason.NotAnswering, false, side, null, null, null, false, Since)));
}
