using Raldalio.Application.Help;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Help;

/// <summary>
/// Walk a screen-driven guide. The guide says what to show, how to find it, and when a
/// step is done; this component puts it before the reader as a DsTour on a selector.
/// </summary>
public partial class GuideWalkHost : ComponentBase, IDisposable
{
    [Inject] private HelpState Help { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRecordPopout Popout { get; set; } = default!;
    private DsTour? _tour;
    private HelpGuide? _guide;
    private IReadOnlyList<DsTour.Step> _steps = Array.Empty<DsTour.Step>();
    private int _walk;
    private bool _gone;
    // The help control: where the last balloon points the reader back to.
    private const string HelpButton = "button.ds-caption-popout[title^='Help for this screen']";

    /// <summary>The screen we are on now, by its registered id — the other half of 'centre'.</summary>
    private string CentreHere => HelpGuides.CentreOf(ScreenNames.FromRelativeUri(Nav.ToBaseRelativePath(Nav.Uri)));

    protected override void OnInitialized()
    {
        Help.WalkWanted += OnWalk;
        Help.GoWanted += OnGo;
    }

    public void Dispose()
    {
        _gone = true;
        Help.WalkWanted -= OnWalk;
        Help.GoWanted -= OnGo;
        // Covers a component closed mid-guide, where the tour's own close never fires.
        Help.Walked();                 // closed mid-guide: the walk is over
    }

    // The window asked to go somewhere: show the main window if Help has one open,
    // then navigate it there.
    private void OnGo(string address) => InvokeAsync(() =>
    {
        // Only when Help has a window open; navigating alone would leave the main window hidden.
        if (Help.WindowOpen) Popout.ShowMain(); // the main window must be VISIBLE, not just navigated
        Nav.NavigateTo(address, forceLoad: false);
    });

    // A click somewhere asked for a guide by its id.
    private void OnWalk(string id)
    {
        InvokeAsync(async () =>
        {
            var guide = HelpGuides.Find(id);                       // by id — how help names it
            if (guide is null || !guide.Walkable) return;          // not our ask
            // Each ask takes a fresh number; closures compare against _walk so an older walk's
            // watcher quits once a newer one starts.
            var walk = ++_walk;                                    // cancels an earlier walk's watcher
            // One walk at a time: a new guide stops the one already showing.
            if (_tour is not null) await _tour.StopAsync();
            _guide = guide;
            _steps = guide.StepsFor(Help.ReaderHere).Select(s => StepOf(s, guide.Walk)).ToList();
            if (Help.WindowOpen) Popout.ShowMain();
            // The guide may begin on another screen: go there first, and let the
            // screen be drawn, or the balloon has nothing to point at.
            var start = Help.WalkStart(guide);
            var moved = start is not null && !Here(start);
            if (moved) Nav.NavigateTo(start!);
            StateHasChanged();
            // Yield so the render from StateHasChanged, and any navigation, can draw before the
            // tour looks for its targets.
            await Task.Yield();
            if (_tour is null) return;
            var got = guide.Walk == HelpWalk.Got;
            if (!got)
            {
                if (guide.PressTabs.Count > 0 && start != "/people?tab=people")
                    await _tour.PressTabAsync(guide.PressTabs, 5000);
                await _tour.StartAsync();
                return;
            }
            // A got walk starts only once its target is drawn on the guide's centre.
            var centre = CentreHere;
            // Tabs are pressed only after a move or on the guide's own centre; after a move the
            // tour waits up to 5000 ms for them, otherwise it does not wait.
            if (guide.PressTabs.Count > 0 && (moved || guide.Centre == centre))
                await _tour.PressTabAsync(guide.PressTabs, moved ? 5000 : 0);
            // Re-checked on each wait: the walk is live only while this component exists, no newer
            // walk has begun, and the reader is still on the guide's centre, or the walk moved
            // here itself.
            bool Live() => !_gone && walk == _walk && (moved || CentreHere == centre);
            if (Live() && await _tour.StartWhenDrawnAsync(15000, Live)) return;
            // A newer walk owns HelpState now, so this one must not end it or open the reading
            // panel.
            if (walk != _walk) return;
            Help.Walked();
            // The target never showed within 15000 ms: offer the guide to read instead, unless the
            // reader has left.
            if (Live())
                Read(guide.Id);
        });
    }

    /// <summary>Turns a guide step into a tour step, and says what ends the beat.</summary>
    public static DsTour.Step StepOf(HelpStep s, HelpWalk walk = HelpWalk.Match) => new(
        HelpStep.Selector(s.Target), s.Title, s.Body,
        Needs: walk == HelpWalk.Got ? HelpStep.Selector(s.Target) : null,
        When: WhenOf(s.Done));

    /// <summary>
    /// The done text splits once on the first space: "shows .x" gives "shows:" plus the selector
    /// for ".x"; any unknown word gives null, so no condition is set.
    /// </summary>
    public static string? WhenOf(string done) => done.Split(' ', 2, StringSplitOptions.TrimEntries) switch
    {
        ["press"] => "press",
        ["fill"] => "fill",
        ["shows", var what] => "shows:" + HelpStep.Selector(what),
        ["gone", var what] => "gone:" + HelpStep.Selector(what),
        _ => null,
    };

    // Whether the reader is already on the start page, so a walk already there doesn't move.
    private bool Here(string start) =>
        string.Equals("/" + Nav.ToBaseRelativePath(Nav.Uri), start, StringComparison.OrdinalIgnoreCase);

    // The reader closed the tour: the walk is over.
    private void Ended() => Help.Walked();

    // Put the walk's guide before the reader.
    private void ReadGuide() { if (_guide is not null) Read(_guide.Id); }

    private void Read(string id)
    {
        Help.ReadGuide(id);
        // The help window shows the guide only if it is already open.
        if (Help.WindowOpen) Popout.Open(HelpWindowRecord.Handle());
    }
}
