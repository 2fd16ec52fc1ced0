/*
 * Checks that KeptLoad drops a read cancelled while it runs. The answer that arrives after Cancel
 * is never passed to the show callback, and RunAsync reports false. A later run under the same key
 * must then work normally.
 */
using EvtaRel.UI.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Raldalio.Tests.UI.Profile;

public class KeptLoadTests
{
    [Fact]
    public async Task A_read_cancelled_while_under_way_is_not_shown()
    {
        // An empty service provider is enough for KeptLoad.For here.
        var kept = KeptLoad.For(new ServiceCollection().BuildServiceProvider());
        var answer = new TaskCompletionSource<string>();
        var shown = new List<string>();
        var run = kept.RunAsync("people", () => answer.Task, shown.Add);
        kept.Cancel();
        // The answer arrives only after Cancel, so this late completion is the one that must be
        // ignored.
        answer.SetResult("old rows");
        Assert.False(await run);
        Assert.Empty(shown);
        // A fresh run after the cancel reports true and shows its rows.
        Assert.True(await kept.RunAsync("people", () => Task.FromResult("new rows"), shown.Add));
        Assert.Equal(["new rows"], shown);
    }
}
