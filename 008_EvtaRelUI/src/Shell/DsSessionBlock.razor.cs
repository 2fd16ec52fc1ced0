/*
 * Shows the session's recent records and places as clickable rows, either inline under a heading
 * or, when the rail is collapsed, in a popover behind a head button; both modes render the same
 * Rows fragment. Trail changes and navigation both go through OnChanged, which rebuilds _visible
 * from what Trail.Since returns for the current path and query, then rerenders. After every render
 * the popover's dismissal is synced to whether the compacted popover is open. PopoverDismiss is
 * created on the first render and disposed with the component. Clicking a row closes the popover
 * and navigates, unless that route is already the current one.
 */
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>The rail's session block: this session's recently viewed records and places.
/// Expanded it lists the first five entries with a button to show them all; compacted it
/// is one head button that opens a popover the list renders in. Nothing is fetched: the
/// trail is client state.</summary>
public class DsSessionBlock : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SessionTrail Trail { get; set; } = default!;

    /// <summary>The compacted rail: the entries sit behind the head button, in a
    /// popover.</summary>
    [Parameter] public bool Collapsed { get; set; }

    /// <summary>
    /// A copy of the trail taken by Refresh. Rows and the "All n" button both read it, so the count
    /// always matches the list that is drawn.
    /// </summary>
    private List<TrailEntry> _visible = [];
    /// <summary>
    /// Open state of the compacted popover. It is only acted on while Collapsed, and both Go and
    /// the dismissal callback reset it to false.
    /// </summary>
    private bool _open;
    /// <summary>
    /// When set, Rows lists every entry instead of the first five. Rows is shared, so this also
    /// holds inside the popover.
    /// </summary>
    private bool _showAll;

    /// <summary>Record keys whose trail stops are listed.</summary>
    private readonly HashSet<string> _openStops = [];
    /// <summary>
    /// Captured during render. _popEl only refers to a live element while the popover is in the
    /// tree.
    /// </summary>
    private ElementReference _popEl;
    private ElementReference _triggerEl;
    /// <summary>
    /// Built once in OnAfterRenderAsync, so it is null until the first render completes.
    /// </summary>
    private PopoverDismiss? _dismiss;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The collapsed branch returns early, so sequence numbers 0–20 and 21–32 never appear in
        // the same render.
        if (Collapsed)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "ds-rail-session-collapsed");
            __builder.OpenElement(2, "button");
            __builder.AddAttribute(3, "class", "ds-rail-item");
            __builder.AddAttribute(4, "type", "button");
            __builder.AddAttribute(5, "title", "This session");
            __builder.AddAttribute(6, "aria-haspopup", "true");
            // bool.ToString gives "True" or "False", so it is lowercased to the "true"/"false"
            // values ARIA expects.
            __builder.AddAttribute(7, "aria-expanded", _open.ToString().ToLowerInvariant());
            // The event callback rerenders the component, and OnAfterRenderAsync then syncs the
            // dismissal to the new state.
            __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => { _open = !_open; }));
            __builder.AddElementReferenceCapture(9, __value => _triggerEl = __value);
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "ds-rail-glyph");
            __builder.OpenComponent<EvtaRel.UI.Components.DsStrokeIcon>(12);
            __builder.AddComponentParameter(13, "Kind", "clock");
            __builder.AddComponentParameter(14, "Size", "var(--icon-size-large)");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\r\n            ");
            __builder.AddMarkupContent(16, "<span class=\"ds-rail-label\">Session</span>");
            __builder.CloseElement();
            if (_open)
            {
                __builder.OpenElement(17, "div");
                __builder.AddAttribute(18, "class", "ds-session-pop");
                __builder.AddElementReferenceCapture(19, __value => _popEl = __value);
                __builder.AddContent(20, Rows);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            return;
        }
        __builder.OpenElement(21, "div");
        __builder.AddAttribute(22, "class", "ds-rail-session");
        __builder.AddMarkupContent(23, "<div class=\"ds-session-heading\">This session</div>\r\n        ");
        __builder.OpenElement(24, "div");
        __builder.AddAttribute(25, "class", "ds-session-rows");
        __builder.AddContent(26, Rows);
        __builder.CloseElement();
        // The toggle only appears when entries are hidden. Exactly five shows no button; seven
        // shows "All 7", which reads "Fewer" once clicked.
        if (_visible.Count > 5)
        {
            __builder.OpenElement(27, "button");
            __builder.AddAttribute(28, "class", "ds-session-all");
            __builder.AddAttribute(29, "type", "button");
            __builder.AddAttribute(30, "aria-expanded", _showAll.ToString().ToLowerInvariant());
            __builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => { _showAll = !_showAll; }));
            __builder.AddContent(32, _showAll ? "Fewer" : $"All {_visible.Count}");
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// InvokeAsync moves the work onto the renderer's context, since these events can be raised
    /// elsewhere. Refresh runs before StateHasChanged so the render sees the new list.
    /// </summary>
    private void OnChanged()
    {
        InvokeAsync(() =>
        {
            Refresh();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Navigation changes the current route, which feeds both Refresh and the current-row marks, so
    /// it triggers the same refresh.
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => OnChanged();

    /// <summary>
    /// These handlers are removed in Dispose. Refresh fills _visible before the first render.
    /// </summary>
    protected override void OnInitialized()
    {
        Trail.Changed += OnChanged;
        Nav.LocationChanged += OnLocationChanged;
        Refresh();
    }

    /// <summary>Keeps the popover's dismissal in step with whether the compacted popover is
    /// open, handing focus back to the head button when it is dismissed.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // ??= builds the dismisser once. Its callback closes the popover, rerenders, and then
        // returns focus from the popover to the head button.
        _dismiss ??= new PopoverDismiss(Js, () => InvokeAsync(async () =>
        {
            _open = false;
            StateHasChanged();
            if (_dismiss is not null)
            {
                await _dismiss.FocusBackAsync(_triggerEl, _popEl);
            }
        }));
        // The state is combined with Collapsed, so the dismissal is switched off if the rail
        // expands while _open is still true.
        await _dismiss.SyncAsync(Collapsed && _open, _popEl, _triggerEl);
    }

    public void Dispose()
    {
        // Dispose is synchronous, so the async disposal is started and its task discarded rather
        // than awaited.
        _ = _dismiss?.DisposeAsync().AsTask();
        Trail.Changed -= OnChanged;
        Nav.LocationChanged -= OnLocationChanged;
    }

    /// <summary>
    /// The collection expression copies the result into a new list, so later changes to the trail
    /// don't show until the next Refresh.
    /// </summary>
    private void Refresh() => _visible = [.. Trail.Since(CurrentRoute())];

    private string CurrentRoute() => new Uri(Nav.Uri).PathAndQuery;

    /// <summary>
    /// Records show their PersonType. Places show their centre, plus the section when there is one.
    /// A missing value becomes "—". A place in "Funding" with section "Grants" reads "Funding ·
    /// Grants · " followed by the When text.
    /// </summary>
    private static string SecondLine(TrailEntry entry)
    {
        var when = SessionTrail.When(entry.At, DateTimeOffset.Now);
        var left = entry.Kind == TrailKind.Record ? entry.PersonType ?? "—" : entry.Section is null
            ? entry.Centre ?? "—"
            : $"{entry.Centre} · {entry.Section}";
        return $"{left} · {when}";
    }

    /// <summary>
    /// Matching ignores case. "funding" maps to "chart", and a null or unknown centre falls back to
    /// "clock".
    /// </summary>
    private static string CentreGlyph(string? centre) => centre?.ToLowerInvariant() switch
    {
        "people" => "people",
        "teams" => "teams",
        "funding" => "chart",
        "payroll" => "payroll",
        "admin" => "admin",
        _ => "clock",
    };

    /// <summary>
    /// The popover is closed before the current-route check, so clicking the row already being
    /// viewed still closes the popover.
    /// </summary>
    private void Go(string route)
    {
        _open = false;
        if (IsCurrent(route))
        {
            return;
        }
        Nav.NavigateTo(route);
    }

    private bool IsCurrent(string route) => route == CurrentRoute();

    /// <summary>
    /// Remove returns false when the key is absent, so this single call toggles the key in or out.
    /// </summary>
    private void ToggleStops(string key)
    {
        if (!_openStops.Remove(key))
        {
            _openStops.Add(key);
        }
    }

    // A stable anchor per record for aria-controls: no randomness in rendered output.
    private static string StopsId(TrailEntry entry) =>
        "ds-session-stops-" + new string(entry.Key.Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray());

    /// <summary>
    /// Both modes use this fragment. Its sequence numbers start at 33, so they stay clear of those
    /// in BuildRenderTree.
    /// </summary>
    private RenderFragment Rows => __builder2 =>
    {
        if (_visible.Count == 0)
        {
            __builder2.AddMarkupContent(33, """<div class="ds-session-empty">Nothing yet this session.</div>""");
            return;
        }
        foreach (var entry in _showAll ? _visible : _visible.Take(5))
        {
            // A record with only one stop gets no expander. Because open requires expandable, a
            // key left in _openStops never shows a one-stop list.
            var expandable = entry.Stops.Count > 1;
            var open = expandable && _openStops.Contains(entry.Key);
            __builder2.OpenElement(34, "div");
            __builder2.AddAttribute(35, "class", "ds-session-item");
            __builder2.AddAttribute(36, "data-stops", expandable ? "1" : null);
            __builder2.OpenElement(37, "button");
            __builder2.AddAttribute(38, "class", "ds-session-row");
            __builder2.AddAttribute(39, "type", "button");
            __builder2.AddAttribute(40, "title", entry.Name);
            // The comparison is an exact string match against the current path and query, so a
            // different query string is not marked current.
            __builder2.AddAttribute(41, "data-current", IsCurrent(entry.Route) ? "1" : null);
            __builder2.AddAttribute(42, "aria-current", IsCurrent(entry.Route) ? "page" : null);
            __builder2.AddAttribute(43, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Go(entry.Route)));
            if (entry.Kind == TrailKind.Record)
            {
                __builder2.OpenComponent<EvtaRel.UI.Components.DsAvatar>(44);
                __builder2.AddComponentParameter(45, "Name", entry.Name);
                __builder2.AddComponentParameter(46, "Size", 24);
                __builder2.AddComponentParameter(47, "Muted", true);
                __builder2.CloseComponent();
            }
            else
            {
                __builder2.OpenElement(48, "span");
                __builder2.AddAttribute(49, "class", "ds-session-place");
                __builder2.OpenComponent<EvtaRel.UI.Components.DsStrokeIcon>(50);
                // Place rows get a centre glyph in place of the avatar that record rows get.
                __builder2.AddComponentParameter(51, "Kind", CentreGlyph(entry.Centre));
                __builder2.AddComponentParameter(52, "Size", "14");
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            __builder2.OpenElement(53, "span");
            __builder2.AddAttribute(54, "class", "ds-session-text");
            __builder2.OpenElement(55, "span");
            __builder2.AddAttribute(56, "class", "ds-session-name");
            __builder2.AddContent(57, entry.Name);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(58, "\r\n                            ");
            __builder2.OpenElement(59, "span");
            __builder2.AddAttribute(60, "class", "ds-session-meta");
            __builder2.AddContent(61, SecondLine(entry));
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
            if (expandable)
            {
                // The row's own control, so it sits outside the row's button (a button may
                // not nest).
                __builder2.OpenElement(62, "button");
                __builder2.AddAttribute(63, "class", "ds-session-more");
                __builder2.AddAttribute(64, "type", "button");
                __builder2.AddAttribute(65, "title", open ? "Hide the tabs visited" : "Show the tabs visited");
                __builder2.AddAttribute(66, "aria-label", "Tabs visited on " + entry.Name);
                __builder2.AddAttribute(67, "aria-expanded", open ? "true" : "false");
                __builder2.AddAttribute(68, "aria-controls", StopsId(entry));
                __builder2.AddAttribute(69, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ToggleStops(entry.Key)));
                // Chevron only; the button keeps its aria-label and tooltip.
                __builder2.OpenComponent<EvtaRel.UI.Components.DsStrokeIcon>(70);
                __builder2.AddComponentParameter(71, "Kind", open ? "chev-up" : "chev-down");
                __builder2.AddComponentParameter(72, "Size", "12");
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            // The list's id comes from StopsId, the same value the expander's aria-controls uses,
            // so the two stay linked.
            if (open)
            {
                __builder2.OpenElement(73, "ul");
                __builder2.AddAttribute(74, "class", "ds-session-stops");
                __builder2.AddAttribute(75, "id", StopsId(entry));
                __builder2.AddAttribute(76, "aria-label", "Tabs visited on " + entry.Name);
                foreach (var stop in entry.Stops)
                {
                    __builder2.OpenElement(77, "li");
                    __builder2.OpenElement(78, "button");
                    __builder2.AddAttribute(79, "class", "ds-session-stop");
                    __builder2.AddAttribute(80, "type", "button");
                    __builder2.AddAttribute(81, "title", stop.Section);
                    __builder2.AddAttribute(82, "data-current", IsCurrent(stop.Route) ? "1" : null);
                    __builder2.AddAttribute(83, "aria-current", IsCurrent(stop.Route) ? "page" : null);
                    // Stops also navigate through Go, so they close the popover and skip
                    // navigating to the current route.
                    __builder2.AddAttribute(84, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Go(stop.Route)));
                    __builder2.AddContent(85, stop.Section);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }
        }
    };
}
