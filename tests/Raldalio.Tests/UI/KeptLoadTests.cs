/*
 * Tests KeptLoad. It shows a screen's kept copy from KeptScreens first, then runs the live load,
 * shows that result and keeps it in place of the old copy. Make builds one KeptScreens, registers
 * it as a singleton and resolves KeptLoad from that provider, so the test reads and writes the
 * same store that KeptLoad uses.
 */
using EvtaRel.UI.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Raldalio.Tests.UI;

public class KeptLoadTests
{
    private static (KeptLoad Load, KeptScreens Kept) Make()
    {
        // Every copy in these tests is kept and read under the same value returned by this lambda.
        var kept = new KeptScreens(() => "me");
        var provider = new ServiceCollection().AddSingleton(kept).BuildServiceProvider();
        return (KeptLoad.For(provider), kept);
    }

    [Fact]
    public async Task The_kept_copy_shows_first_then_the_live_one_is_kept()
    {
        var (load, kept) = Make();
        kept.Keep("k", 1);
        var shown = new List<int>();
        int redraws = 0;
        // Trace: the kept 1 is used and redrawn, then the live 2 is used and redrawn. That gives
        // two shown values and two redraws, RunAsync returns true, and 2 replaces 1 in the store.
        Assert.True(await load.RunAsync("k", () => Task.FromResult(2), shown.Add, () => redraws++, null));
        Assert.Equal([1, 2], shown);
        Assert.Equal(2, redraws);
        Assert.True(load.ShownKept);
        Assert.True(kept.TryGet("k", out int now) && now == 2);
    }

    [Fact]
    public async Task A_failed_read_keeps_the_copy_on_screen_and_throws_without_one()
    {
        var (load, kept) = Make();
        bool failed = false;
        // With nothing kept, a failing load rethrows its exception and the failure callback is
        // never run.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            load.RunAsync<int>("k", () => throw new InvalidOperationException(), _ => { }, () => failed = true));
        Assert.False(failed);

        kept.Keep("k", 1);
        // Once a copy is kept, the same failure returns false instead of throwing and runs the
        // failure callback. Updating is false again afterwards.
        Assert.False(await load.RunAsync<int>("k", () => throw new InvalidOperationException(), _ => { }, () => failed = true));
        Assert.True(failed);
        Assert.False(load.Updating);
    }

    [Fact]
    public async Task The_named_form_paints_the_live_copy_alone()
    {
        var (load, kept) = Make();
        kept.Keep("k", 1);
        var used = new List<int>();
        var painted = new List<int>();
        // The named paint argument gets only the live value, while use still gets both the kept
        // and the live one.
        await load.RunAsync("k", load: () => Task.FromResult(2), use: used.Add, done: () => { }, paint: painted.Add);
        Assert.Equal([1, 2], used);
        Assert.Equal([2], painted);
    }
}
