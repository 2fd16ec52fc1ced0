/*
 * Renders a row of selectable tabs built from Segments, where clicking a tab reports its key
 * through ValueChanged, with an optional second row (Then), trailing content and a note. In spread
 * mode it also renders a hidden measuring copy of the tabs. After each render it loads a script
 * module that watches the root element, passing it a reference to this component so that Fit can
 * be invoked from script with measured widths. Fit and OnParametersSet both call Refit, which
 * turns the cached widths into the set of indexes that stay visible. The indexes left out feed
 * Hidden, which drives the More button and its menu, and the menu's open state is synced with a
 * PopoverDismiss helper after every render.
 */
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

public class DsKindStrip : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Required; an empty list renders nothing and skips measuring. Keys are used as render keys
    /// for the tab buttons, so they must be unique within the list.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<DsSegmentScope.Segment> Segments { get; set; } = [];
    /// <summary>
    /// Key of the selected tab, compared with each segment key by string equality; a Value that
    /// matches no key leaves every tab unselected and gives Refit a selected index of -1.
    /// </summary>
    [Parameter] public string? Value { get; set; }
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }
    [Parameter] public string AriaLabel { get; set; } = "Sections";

    // A second row of choices, shown beside the first when the strip is not spread.
    [Parameter] public IReadOnlyList<DsSegmentScope.Segment>? Then { get; set; }
    [Parameter] public string? ThenValue { get; set; }
    [Parameter] public EventCallback<string?> ThenChanged { get; set; }
    [Parameter] public string ThenAriaLabel { get; set; } = "Within";

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Note { get; set; }

    /// <summary>
    /// Only sets data-bare="1" on the root; when false the attribute is left off.
    /// </summary>
    [Parameter] public bool Bare { get; set; }

    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Tour { get; set; }

    // Lays the kinds out as tabs on one line; what does not fit goes into a "More" menu.
    [Parameter] public bool Spread { get; set; }
    [Parameter] public string MoreNoun { get; set; } = "section";
    [Parameter] public string MoreNouns { get; set; } = "sections";

    [Inject] private IServiceProvider Provider { get; set; } = null!;

    private IJSRuntime? _js;
    /// <summary>
    /// Resolved from the service provider instead of being injected, so a host without IJSRuntime
    /// yields null and the strip renders without measuring. A found runtime is cached by ??=, but a
    /// null result is looked up again on the next access.
    /// </summary>
    private IJSRuntime? Js => _js ??= Provider.GetService(typeof(IJSRuntime)) as IJSRuntime;

    /// <summary>
    /// Captured during rendering; _trigger and _menu exist only while the More button and its open
    /// menu are rendered.
    /// </summary>
    private ElementReference _root, _trigger, _menu;
    /// <summary>
    /// _module is the imported tabbar.js module and _watch the observer object it returns; a null
    /// _watch means observation has not started.
    /// </summary>
    private IJSObjectReference? _module, _watch;
    private DotNetObjectReference<DsKindStrip>? _self;
    private PopoverDismiss? _dismiss;
    /// <summary>
    /// Signature of the segment list that was last measured, so that OnAfterRenderAsync asks for a
    /// remeasure only when keys, labels or counts change.
    /// </summary>
    private string _measuredFor = "";
    /// <summary>
    /// Latest values received by Fit: one width per tab, the room available, the width of the More
    /// button and the gap between tabs.
    /// </summary>
    private double[]? _widths;
    private double _available, _more, _gap;
    /// <summary>
    /// Indexes of the tabs that fit. Null means no fit has been computed; every tab then counts as
    /// shown and Hidden is empty.
    /// </summary>
    private HashSet<int>? _shown;
    /// <summary>
    /// _focusFirstItem is set when the menu opens and is consumed after the next render, once the
    /// menu element exists.
    /// </summary>
    private bool _open, _focusFirstItem;
    /// <summary>
    /// Segments whose index is missing from _shown, in their original order; e.g. five segments
    /// with _shown {0,1,3} give segments 2 and 4.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> Hidden => _shown is null
        ? []
        : [.. Segments.Where((_, i) => !_shown.Contains(i))];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Not even the wrapper is rendered, so _root is never captured in this case.
        if (Segments.Count == 0) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dks " + Class);
        // Blazor omits an attribute whose value is null, so each data- flag appears only when it
        // is set.
        builder.AddAttribute(2, "data-bare", Bare ? "1" : null);
        builder.AddAttribute(3, "data-note", string.IsNullOrEmpty(Note) ? null : "1");
        builder.AddAttribute(4, "data-spread", Spread ? "1" : null);
        builder.AddAttribute(5, "data-tour", Tour);
        builder.AddElementReferenceCapture(6, element => _root = element);

        if (Spread)
        {
            // A hidden copy of every tab, measured by the script to decide what fits.
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "ds-tabs-measure dks-measure");
            builder.AddAttribute(9, "aria-hidden", "true");
            foreach (var segment in Segments)
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "dks-tab");
                // Every copy is marked as selected, so each width is measured in the selected
                // style.
                builder.AddAttribute(12, "data-on", "1");
                builder.AddContent(13, Inner(segment));
                builder.CloseElement();
            }
            // A copy of the More button that carries the full segment count; the real button's
            // count never exceeds it, so it never has more digits than this one.
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "ds-btn-control ds-tabs-more-btn");
            builder.AddContent(16, "More ");
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "ds-tab-count");
            builder.AddContent(19, Segments.Count);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "dks-row");
        builder.AddAttribute(22, "role", "tablist");
        builder.AddAttribute(23, "aria-label", AriaLabel);
        for (var i = 0; i < Segments.Count; i++)
        {
            var segment = Segments[i];
            var on = segment.Key == Value;
            // Tabs that did not fit stay in the row, marked with data-over, instead of being
            // removed; the marker is set only in spread mode after a fit.
            var over = Spread && _shown is not null && !_shown.Contains(i);
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", "dks-tab");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "role", "tab");
            builder.AddAttribute(28, "aria-selected", on ? "true" : "false");
            builder.AddAttribute(29, "data-on", on ? "1" : "0");
            builder.AddAttribute(30, "data-over", over ? "1" : null);
            // segment is declared inside the loop, so each handler reports its own key.
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ValueChanged.InvokeAsync(segment.Key)));
            // Keying by the segment key keeps each button element tied to its segment when the
            // list is reordered.
            builder.SetKey(segment.Key);
            builder.AddContent(32, Inner(segment));
            builder.CloseElement();
        }
        builder.CloseElement();

        // The More control exists only when a fit has left at least one tab out.
        if (Spread && Hidden.Count > 0)
        {
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "ds-tabs-more dks-more");
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "class", "ds-btn-control ds-tabs-more-btn");
            builder.AddAttribute(38, "aria-haspopup", "menu");
            builder.AddAttribute(39, "aria-expanded", _open ? "true" : "false");
            // With the default nouns, three hidden tabs read "More, 3 sections" and one reads
            // "More, 1 section".
            builder.AddAttribute(40, "aria-label", $"More, {Hidden.Count} {(Hidden.Count == 1 ? MoreNoun : MoreNouns)}");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            builder.AddElementReferenceCapture(42, element => _trigger = element);
            builder.AddContent(43, "More ");
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "ds-tab-count");
            builder.AddContent(46, Hidden.Count);
            builder.CloseElement();
            builder.CloseElement();

            if (_open)
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "ds-tabs-menu");
                builder.AddAttribute(49, "role", "menu");
                builder.AddAttribute(50, "aria-label", "More");
                builder.AddElementReferenceCapture(51, element => _menu = element);
                foreach (var hidden in Hidden)
                {
                    var item = hidden;
                    builder.OpenElement(52, "button");
                    builder.AddAttribute(53, "type", "button");
                    builder.AddAttribute(54, "class", "ds-tabs-item");
                    builder.AddAttribute(55, "role", "menuitem");
                    builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickFromMore(item.Key)));
                    builder.OpenElement(57, "span");
                    builder.AddAttribute(58, "class", "ds-tabs-item-label");
                    builder.AddContent(59, item.Label);
                    builder.CloseElement();
                    // Menu items show only a numeric Count; CountText, CountNote and Flag are not
                    // carried into the menu.
                    if (item.Count is int count)
                    {
                        builder.OpenElement(60, "span");
                        builder.AddAttribute(61, "class", "ds-tabs-item-note");
                        // N0 formats with the current culture's group separator and no decimals,
                        // e.g. 12345 as 12,345 in en-US.
                        builder.AddContent(62, count.ToString("N0"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The second row and ChildContent are both left out in spread mode.
        if (!Spread && Then is { Count: > 0 } then)
        {
            builder.AddMarkupContent(63, "<span class=\"dks-div\" aria-hidden=\"true\"></span>");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "dks-row dks-then");
            builder.AddAttribute(66, "role", "tablist");
            builder.AddAttribute(67, "aria-label", ThenAriaLabel);
            foreach (var thenSegment in then)
            {
                var segment = thenSegment;
                var on = segment.Key == ThenValue;
                builder.OpenElement(68, "button");
                builder.AddAttribute(69, "class", "dks-tab");
                builder.AddAttribute(70, "type", "button");
                builder.AddAttribute(71, "role", "tab");
                builder.AddAttribute(72, "aria-selected", on ? "true" : "false");
                builder.AddAttribute(73, "data-on", on ? "1" : "0");
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ThenChanged.InvokeAsync(segment.Key)));
                // Unlike Inner, the count in this row carries no tone, and CountText, CountNote
                // and Flag are not rendered.
                if (segment.Count is int count)
                {
                    builder.OpenElement(75, "span");
                    builder.AddAttribute(76, "class", "dks-n");
                    builder.AddContent(77, count.ToString("N0"));
                    builder.CloseElement();
                }
                builder.OpenElement(78, "span");
                builder.AddAttribute(79, "class", "dks-l");
                builder.AddAttribute(80, "data-l", segment.Label);
                builder.AddAttribute(81, "data-tone", LabelTone(segment));
                builder.OpenElement(82, "span");
                builder.AddContent(83, segment.Label);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (!Spread && ChildContent is not null)
        {
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "dks-end");
            builder.AddContent(86, ChildContent);
            builder.CloseElement();
        }

        // The note renders in either mode, and its presence is also flagged on the root through
        // data-note.
        if (!string.IsNullOrEmpty(Note))
        {
            builder.OpenElement(87, "p");
            builder.AddAttribute(88, "class", "dks-note");
            builder.AddContent(89, Note);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Recomputes the fit from the cached widths whenever the parent passes new parameters, such as
    /// a new Value after a pick.
    /// </summary>
    protected override void OnParametersSet() => Refit();

    private void Refit()
    {
        // Outside spread mode, before the first measurement, or when the segment count no longer
        // matches the widths, _shown is cleared so every tab counts as shown until a fresh Fit
        // arrives.
        if (!Spread || _widths is null || _widths.Length != Segments.Count)
        {
            _shown = null;
            return;
        }

        // Index of the selected segment, or -1 when Value matches none, handed to
        // TabStripFit.Shown along with the measurements.
        var mine = -1;
        for (var i = 0; i < Segments.Count; i++) if (Segments[i].Key == Value) { mine = i; break; }

        _shown = [.. TabStripFit.Shown(_widths, _gap, _available, _more, mine)];
    }

    /// <summary>
    /// Invokable from script through the reference passed to observeTabs. Stores the measurements,
    /// refits, and re-renders only when the visible set changed; a first result or a null one
    /// always triggers a render. InvokeAsync runs StateHasChanged on the renderer's dispatcher,
    /// because the call arrives through interop.
    /// </summary>
    [JSInvokable]
    public Task Fit(double[] widths, double available, double more, double gap)
    {
        var before = _shown;
        (_widths, _available, _more, _gap) = (widths, available, more, gap);
        Refit();
        return before is not null && _shown is not null && before.SetEquals(_shown)
            ? Task.CompletedTask
            : InvokeAsync(StateHasChanged);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Measuring needs spread mode, at least one segment and a JS runtime; otherwise the method
        // returns before the dismiss helper is set up as well.
        if (!Spread || Segments.Count == 0 || Js is not { } js) return;

        // Joins key, label, count and count text with separator control characters, so lists that
        // differ in these fields give different signatures; CountNote, Flag and Tone are not part
        // of it.
        var signature = string.Join('\u001F', Segments.Select(s => $"{s.Key}\u001E{s.Label}\u001E{s.Count}\u001E{s.CountText}"));

        // Script errors and a lost connection are swallowed, leaving the strip with its current
        // fit.
        try
        {
            // Observation starts once. The module and the .NET reference are created when first
            // needed and then reused, and observeTabs receives the root element captured during
            // rendering.
            if (_watch is null)
            {
                _module ??= await js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/tabbar.js");
                _self ??= DotNetObjectReference.Create(this);
                _watch = await _module.InvokeAsync<IJSObjectReference>("observeTabs", _root, _self);
                _measuredFor = signature;
            }
            else if (signature != _measuredFor)
            {
                // Later renders only ask the existing watcher to remeasure, and only when the
                // signature has changed.
                _measuredFor = signature;
                await _watch.InvokeVoidAsync("remeasure");
            }
            // Runs after the render that opened the menu, so _menu refers to the rendered menu
            // element.
            if (_focusFirstItem && _module is not null)
            {
                _focusFirstItem = false;
                await _module.InvokeVoidAsync("focusFirstItem", _menu);
            }
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }

        // Created once. Its callback closes the menu, re-renders and then returns focus through
        // FocusBackAsync, all inside InvokeAsync.
        _dismiss ??= new PopoverDismiss(js, () => InvokeAsync(async () =>
        {
            _open = false;
            StateHasChanged();
            if (_dismiss is not null) await _dismiss.FocusBackAsync(_trigger, _menu);
        }));
        // Called after every render, so the helper follows the current open state and element
        // references.
        await _dismiss.SyncAsync(_open, _menu, _trigger);
    }

    private void Toggle()
    {
        // Opening requests focus on the first menu item after the next render; closing clears that
        // request.
        _open = !_open;
        _focusFirstItem = _open;
    }

    private async Task PickFromMore(string key)
    {
        // The menu is closed before the parent is told, so the render that follows the pick shows
        // it closed.
        _open = false;
        await ValueChanged.InvokeAsync(key);
    }

    // The label carries the tone only when there is no count beside it to carry it.
    private static string? LabelTone(DsSegmentScope.Segment segment) =>
        segment.Count is null && string.IsNullOrEmpty(segment.CountText) ? segment.Tone : null;

    /// <summary>
    /// Content shared by the visible tabs and their measuring copies, so both produce the same
    /// width. A numeric Count wins over CountText: Count 3 with a CountText shows only 3. Either
    /// one takes the Tone, which LabelTone then keeps off the label. CountNote and Flag follow the
    /// label when they are non-empty.
    /// </summary>
    private static RenderFragment Inner(DsSegmentScope.Segment segment) => builder =>
    {
        if (segment.Count is int n)
        {
            builder.OpenElement(90, "span");
            builder.AddAttribute(91, "class", "dks-n");
            builder.AddAttribute(92, "data-tone", segment.Tone);
            builder.AddContent(93, n.ToString("N0"));
            builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(segment.CountText))
        {
            builder.OpenElement(94, "span");
            builder.AddAttribute(95, "class", "dks-n");
            builder.AddAttribute(96, "data-tone", segment.Tone);
            builder.AddContent(97, segment.CountText);
            builder.CloseElement();
        }
        builder.OpenElement(98, "span");
        builder.AddAttribute(99, "class", "dks-l");
        builder.AddAttribute(100, "data-l", segment.Label);
        builder.AddAttribute(101, "data-tone", LabelTone(segment));
        builder.OpenElement(102, "span");
        builder.AddContent(103, segment.Label);
        builder.CloseElement();
        builder.CloseElement();
        if (!string.IsNullOrEmpty(segment.CountNote))
        {
            builder.OpenElement(104, "span");
            builder.AddAttribute(105, "class", "dks-q");
            builder.AddContent(106, segment.CountNote);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(segment.Flag))
        {
            builder.OpenElement(107, "span");
            builder.AddAttribute(108, "class", "dks-f");
            builder.AddContent(109, segment.Flag);
            builder.CloseElement();
        }
    };

    /// <summary>
    /// Releases the dismiss helper first, then tells the watcher to stop and disposes it and the
    /// module. Interop errors from a closed connection are ignored so that the .NET reference is
    /// still disposed last.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_dismiss is not null) await _dismiss.DisposeAsync();
        try
        {
            if (_watch is not null)
            {
                await _watch.InvokeVoidAsync("dispose");
                await _watch.DisposeAsync();
            }
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        _self?.Dispose();
    }
}
