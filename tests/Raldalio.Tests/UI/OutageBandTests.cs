/*
 * Renders OutageBand over a real OutageBanner fed by a connection that is always unreachable. It
 * flips the banner's keepsTyping answer, raises Changed, and checks that the band shows the
 * kept-typing wording.
 */
using Bunit;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Shell;
using Microsoft.Extensions.DependencyInjection;

namespace Raldalio.Tests.UI;

/// <summary>The band that says Raldalio cannot be reached.</summary>
public class OutageBandTests
{
    [Fact]
    public void The_band_follows_the_banner_when_its_words_change()
    {
        using var ctx = new BunitContext();
        var connection = new Down();
        // The lambda reads keeps each time it is called, so setting it later changes the banner's
        // answer.
        var keeps = false;
        using var banner = new OutageBanner(connection, on: true, keepsTyping: () => keeps);
        ctx.Services.AddSingleton(banner);
        var band = ctx.Render<OutageBand>();

        keeps = true;
        // The band can show KeptRest only if it updates after this Changed event.
        connection.Raise();

        band.WaitForAssertion(() => Assert.Contains(OutageBannerRules.KeptRest, band.Markup));
    }

    private sealed class Down : IConnectionState
    {
        public ConnectionStatus Status => ConnectionStatus.NotConnected;
        public ConnectionSide Side => ConnectionSide.CannotBeReached;
        /// <summary>
        /// Fixed at an hour before creation.
        /// </summary>
        public DateTimeOffset Since { get; } = DateTimeOffset.UtcNow.AddHours(-1);
        public bool PausesPolls => false;
        public bool HoldsEndedSession => false;
        public event Action? Changed;
        public Task TryNowAsync() => Task.CompletedTask;
        public void Raise() => Changed?.Invoke();
    }
}
