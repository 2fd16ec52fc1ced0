using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>A switcher between sibling sections of one workspace - peer tabs, not a row of
/// tabs navigating one another. <c>Tabs</c> are <em>data</em>, and the row runs an algorithm
/// the caller only feeds: the labels are measured, as many as fit are shown, and the rest
/// are folded behind one control at the end, which appears only when something is folded.
/// Measurement needs letter widths that only the browser has, so overflow stays client-side.</summary>
public partial class DsTabBar : ComponentBase, System.IAsyncDisposable
{
    /// <param name="Key">What a pick reports through <c>ValueChanged</c>, and the row's
    /// identity when it renders.</param>
    /// <param name="Label">The word, always. It is <em>the</em> label: nothing abbreviates
    /// it and no title says it a second time.</param>
    /// <param name="Count">An optional figure shown after the label. Omitted or <c>"0"</c>
    /// shows nothing.</param>
    /// <param name="Glyph">An optional leading icon kind.</param>
    /// <param name="Locked">The section is locked: it is marked with a padlock in the menu
    /// and announced as locked.</param>
    /// <param name="Danger">Render the label in the danger color.</param>
    /// <param name="Note">A note shown as the tab's tooltip and, for a warning or danger tab,
    /// spoken with its name.</param>
    /// <param name="Divider">Draw a separator before the tab.</param>
    /// <param name="Warn">Render the count as a warning.</param>
    public sealed record Tab(
        string Key,
        string Label,
        string Count = null,
        string Glyph = null,
        bool Locked = false,
        bool Danger = false,
        string Note = null,
        bool Divider = false,
        bool Warn = false);

    /// <summary>The peer tabs. Whether a tab is on the bar or in the menu is decided by the
    /// width the page gives the row, which only the browser measures.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<Tab> Tabs { get; set; } = System.Array.Empty<Tab>();

    /// <summary>The key of the selected tab. One-way: the owner re-renders with a different
    /// value rather than being told what to want, which is what lets a change that failed be
    /// reported without rubber-banding the control back between renders.</summary>
    [Parameter] public string Value { get; set; }

    /// <summary>Raised with the picked tab's key. A tab always picks, a locked one included.</summary>
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    /// <summary>Names the row for assistive tech.</summary>
    [Parameter] public string Label { get; set; } = "Sections";

    /// <summary>The tour step this row belongs to, where the page walk-through is running.</summary>
    [Parameter] public string Tour { get; set; }

    [Inject] private IJSRuntime Js { get; set; } = null!;

    private ElementReference _root;
    private ElementReference _trigger;
    private ElementReference _menu;
    private IJSObjectReference? _module;
    private IJSObjectReference? _watch;
    private DotNetObjectReference<DsTabBar>? _self;
    private PopoverDismiss? _dismiss;
    private bool _open;

    /// <summary>The accessible name of a tab, or null to let its content name it. A locked tab
    /// is announced as locked; a warning or danger tab with a note is announced with its label,
    /// count and note.</summary>
    public static string NameOf(Tab tab) => tab switch
    {
        { Locked: true } => tab.Label + ", locked",
        { Warn: false, Danger: false } => null,
        var t when string.IsNullOrWhiteSpace(t.Note) => null,
        var t => string.Join(", ", new[] { t.Label, t.Count, t.Note }.Where(x => !string.IsNullOrWhiteSpace(x))),
    };

    /// <summary>The figure worth rendering. An empty one and a literal zero are the same:
    /// nothing to show.</summary>
    internal static bool ShowsCount(Tab tab)
        => !string.IsNullOrEmpty(tab.Count) && tab.Count.Trim() != "0";

    /// <summary>The tabs that did not fit, in order, for the control at the end.</summary>
    private IReadOnlyList<Tab> Hidden => _shown is null
        ? System.Array.Empty<Tab>()
        : new List<Tab>(Tabs.Where((_, i) => !_shown.Contains(i)));

    // Indices, not keys: a key that occurs twice still lands each copy on its own side of
    // the line, in exactly the order it was handed.
    private HashSet<int>? _shown;

    protected override void OnParametersSet() => Refit();

    /// <summary>Decides from the last measurement which tabs stay on the bar. Without a
    /// measurement that matches the tabs, every tab is shown.</summary>
    private void Refit()
    {
        // A stale measurement, for example five widths after the owner passed six tabs, would give
        // indices that no longer match the tabs, so every tab is shown until the browser measures
        // again.
        if (_widths is null || _widths.Length != Tabs.Count) { _shown = null; return; }
        var selected = -1;
        // The first tab whose key equals Value is the selected index, and -1 means none matched;
        // it is passed to the fit so the selected tab can be kept in view.
        for (var i = 0; i < Tabs.Count; i++) if (Tabs[i].Key == Value) { selected = i; break; }
        var set = new HashSet<int>();
        foreach (var i in TabStripFit.Shown(_widths, _gap, _available, _more, selected)) set.Add(i);
        _shown = set;
    }

    /// <summary>A fresh measurement from the browser - the tabs' own widths, the room the
    /// row has, the width of the More control and the gap between tabs. Re-renders only when
    /// the set of tabs that fit has changed.</summary>
    [JSInvokable]
    public Task Fit(double[] widths, double available, double more, double gap)
    {
        _widths = widths;
        _available = available;
        _more = more;
        _gap = gap;
        var before = _shown;
        Refit();
        // Re-render when either side has no fitted set or the two sets differ; an equal set
        // returns without rendering, so repeated resize reports that change nothing cost no
        // render.
        return _shown is not null && before is not null && before.SetEquals(_shown)
            ? Task.CompletedTask
            : InvokeAsync(StateHasChanged);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The content signature covers every tab, not any one property of it: comparing only,
        // say, Locked would miss a tab's count or label changing and leave the bar fitted to
        // the widths it had measured before.
        var signature = string.Join('\u001F', Tabs.Select(t => $"{t.Key}\u001E{t.Label}\u001E{t.Count}\u001E{t.Glyph}\u001E{t.Locked}"));
        try
        {
            if (firstRender)
            {
                // The module, the object reference handed to script and the observer are created
                // once, on first render, and released in DisposeAsync.
                _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/tabbar.js");
                _self = DotNetObjectReference.Create(this);
                _watch = await _module.InvokeAsync<IJSObjectReference>("observeTabs", _root, _self);
                // The signature is recorded at first render so the next render does not ask for a
                // second measure of the same content.
                _measuredFor = signature;
            }
            else if (_watch is not null && signature != _measuredFor)
            {
                // A change of content does not change the element's width, so the observer
                // cannot catch it: the measure is asked for again.
                _measuredFor = signature;
                await _watch.InvokeVoidAsync("remeasure");
            }
            // Focus moves only after the render that follows a pick from the menu, when the
            // selected tab's button exists in the page again.
            if (_focusOpen && _module is not null)
            {
                _focusOpen = false;
                await _module.InvokeVoidAsync("focusSelected", _root);
            }
            // Set by Toggle when the menu opens; the menu element exists only after that render,
            // so focus is moved here.
            if (_focusFirstItem && _module is not null)
            {
                _focusFirstItem = false;
                await _module.InvokeVoidAsync("focusFirstItem", _menu);
            }
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }

        // Escape and a click outside only ever close the menu, and focus goes back to the
        // trigger.
        _dismiss ??= new PopoverDismiss(Js, () => InvokeAsync(async () =>
        {
            _open = false;
            StateHasChanged();
            if (_dismiss is not null) await _dismiss.FocusBackAsync(_trigger, _menu);
        }));
        // Sync runs after every render so the dismiss listeners follow _open, including after
        // Toggle and PickFromMore close the menu.
        await _dismiss.SyncAsync(_open, _menu, _trigger);
    }

    private void Toggle()
    {
        _open = !_open;
        _focusFirstItem = _open;
    }

    private string _measuredFor = "";
    private double[]? _widths;
    private double _available, _more, _gap;
    private bool _focusOpen, _focusFirstItem;

    private Task Pick(string key) => ValueChanged.InvokeAsync(key);

    private async Task PickFromMore(string key)
    {
        _open = false;
        // The menu closes before the owner is told, and focus is moved to the selected tab on the
        // next render, since the button that had focus disappears with the menu.
        _focusOpen = true;
        await ValueChanged.InvokeAsync(key);
    }

    public async ValueTask DisposeAsync()
    {
        // The dismiss helper is released first, so an outside click arriving during teardown
        // cannot reopen or refocus anything.
        if (_dismiss is not null) await _dismiss.DisposeAsync();
        try
        {
            if (_watch is not null)
            {
                // The observer is told to stop before its reference is released, so script stops
                // calling Fit on a component that is going away.
                await _watch.InvokeVoidAsync("dispose");
                await _watch.DisposeAsync();
            }
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        // Disposed last and outside the try, so the reference is released even when the script
        // calls fail.
        _self?.Dispose();
    }
}
