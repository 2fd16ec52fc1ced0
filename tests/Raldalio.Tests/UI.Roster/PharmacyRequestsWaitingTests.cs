/*
 * Checks that PharmacyRequestsWaiting takes its Count from the API call given to RefreshAsync and
 * raises Changed only when that count differs. On a ConnectivityException it either clears the
 * count or keeps the last one, depending on the flag passed in.
 */
using EvtaRel.UI.Residential;
using Raldalio.Client;

namespace Raldalio.Tests.UI.Roster;

public class PharmacyRequestsWaitingTests
{
    [Fact]
    public async Task A_read_sets_the_count_and_tells_once_per_change()
    {
        var waiting = new PharmacyRequestsWaiting();
        var told = 0;
        waiting.Changed += () => told++;

        await waiting.RefreshAsync(ApiStub.With((_, _) => Task.FromResult(3)));
        // The same count a second time must not raise Changed again, so told stays at 1.
        await waiting.RefreshAsync(ApiStub.With((_, _) => Task.FromResult(3)));

        Assert.Equal(3, waiting.Count);
        Assert.True(waiting.Counted);
        Assert.Equal(1, told);
    }

    [Theory]
    [InlineData(false, null)]   // a lost connection empties the badge
    [InlineData(true, 3)]       // unless the caller keeps the last count through an outage
    public async Task A_lost_connection_keeps_the_count_only_when_asked(bool standsThroughOutage, int? expected)
    {
        var waiting = new PharmacyRequestsWaiting();
        await waiting.RefreshAsync(ApiStub.With((_, _) => Task.FromResult(3)));

        // The first refresh set 3. This one fails with NotSent, and Counted stays true in both
        // cases.
        await waiting.RefreshAsync(ApiStub.With((_, _) => Task.FromException<int>(new ConnectivityException(ConnectivityKind.NotSent))), standsThroughOutage);

        Assert.Equal(expected, waiting.Count);
        Assert.True(waiting.Counted);
    }
}
