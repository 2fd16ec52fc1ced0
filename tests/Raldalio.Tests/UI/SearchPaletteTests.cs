/*
 * Renders the search palette in commands-only mode with one person already in the session trail,
 * opens it, and checks that the given action appears while that person does not.
 */
using Bunit;
using EvtaRel.UI.Search;
using EvtaRel.UI.Services;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI;

/// <summary>What the search palette offers as it opens.</summary>
public class SearchPaletteTests
{
    [Fact]
    public async Task Opened_for_commands_only_it_lists_no_one_opened_before()
    {
        using var ctx = new BunitContext();
        // Loose mode returns defaults for JS calls that no setup covers, instead of throwing.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var trail = new SessionTrail();
        trail.Record(new TrailEntry("person-1", "Ana Tui", TrailKind.Person, "People", null, "Client", DateTimeOffset.Now, "/people/1"));
        ctx.Services.AddSingleton(trail);
        // The API stub answers every request with null.
        ctx.Services.AddSingleton(ApiStub.With((_, _) => null));
        var palette = ctx.Render<SearchPalette>(p => p.Add(s => s.ActionsOnly, true)
            .Add(s => s.Actions, [new SearchPalette.PaletteAction("lock", "Lock", "lock", "")]));

        // Open runs through InvokeAsync so that it executes on the renderer's dispatcher.
        await palette.InvokeAsync(palette.Instance.Open);

        Assert.Contains("Lock", palette.Markup);
        Assert.DoesNotContain("Ana Tui", palette.Markup);
    }
}
