using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// A settings page with side section navigation: the left nav lists its
/// <see cref="DsSection"/>s, each entry with its own state mark, and a
/// press or a scroll moves the right region between them. The list
/// follows the order the script measured (sections.js), with the declared
/// order standing until then.
/// </summary>
public class DsSectionPage : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Set by injection before any lifecycle method runs, so the null-forgiving default never
    /// reaches a call.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>The section nav's accessible name.</summary>
    [Parameter] public string AriaLabel { get; set; } = "Sections";

    /// <summary>
    /// Section ids get this prefix, so a page that includes more than one
    /// of these must give each its own. A section's id is its
    /// <see cref="DsSection.Key"/> under the prefix.
    /// </summary>
    [Parameter] public string IdPrefix { get; set; } = "ds-sect-";

    /// <summary>Page note closing the nav below the entries.</summary>
    [Parameter] public string? Foot { get; set; }

    /// <summary>
    /// A section key to bring into view after render, for a link that
    /// arrives while this component is already mounted. The bring happens
    /// once per <see cref="Reveal"/> / <see cref="RevealVisit"/> pair, as
    /// soon as the section has declared itself.
    /// </summary>
    [Parameter] public string? Reveal { get; set; }

    /// <summary>Per-arrival generation for <see cref="Reveal"/>: the same key
    /// with a new number reveals again.</summary>
    [Parameter] public int RevealVisit { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter] public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object?>? Extra { get; set; }

    /// <summary>
    /// Sections in the order they declared themselves; this is the fallback order for keys the
    /// script has not measured yet.
    /// </summary>
    private readonly List<DsSection> _sections = [];
    // The section keys in the order the script measured them; re-read
    // after render while the order is stale.
    private string[] _order = Array.Empty<string>();
    /// <summary>
    /// Set whenever a section comes or goes, so the next render after that re-asks the script for
    /// its order.
    /// </summary>
    private bool _orderStale;

    private string? _current;

    /// <summary>
    /// Refreshed on every render of a nav button; the keyboard step reads it to move focus to a
    /// neighbour.
    /// </summary>
    private readonly Dictionary<string, ElementReference> Refs = new();

    private ElementReference _main;
    private string? _focusKey;
    private IJSObjectReference? _module;
    private IJSObjectReference? _watch;
    private DotNetObjectReference<DsSectionPage>? _self;

    /// <summary>
    /// The set list: the sections the script has measured, top to bottom,
    /// followed by those it has not met yet in declared order.
    /// </summary>
    private IReadOnlyList<DsSection> Listed
    {
        get
        {
            var list = new List<DsSection>();
            // A key missing from the measured order sorts last as int.MaxValue, and ThenBy keeps
            // those keys in declared order. With measured order [b, a] and declared order [a, c,
            // b], the list is b, a, c.
            list.AddRange(_sections
                .OrderBy(s => { var i = Array.IndexOf(_order, s.Key); return i < 0 ? int.MaxValue : i; })
                .ThenBy(s => _sections.IndexOf(s)));
            return list.AsReadOnly();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ds-spage " + Class);
        builder.AddMultipleAttributes(2, Extra);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ds-spage-card");

        builder.OpenElement(5, "nav");
        builder.AddAttribute(6, "class", "ds-spage-side");
        builder.AddAttribute(7, "aria-label", AriaLabel);

        var list = Listed;
        // the one entry reachable by Tab: the current section, else the first
        var tabStop = list.Any(s => s.Key == _current) ? _current : list.FirstOrDefault()?.Key;
        foreach (var section in list)
        {
            var on = section.Key == _current;
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "ds-spage-it");
            builder.AddAttribute(11, "data-on", on ? "1" : "0");
            builder.AddAttribute(12, "aria-current", on ? "location" : null);
            builder.AddAttribute(13, "tabindex", section.Key == tabStop ? "0" : "-1");
            builder.AddAttribute(14, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, e => PressAsync(section.Key, e.Detail == 0)));
            builder.AddAttribute(15, "onkeydown",
                EventCallback.Factory.Create<KeyboardEventArgs>(this, e => Step(e, section.Key)));
            // Keying by section key keeps each button, and its element reference, attached to its
            // section when the order changes.
            builder.SetKey(section.Key);
            builder.AddElementReferenceCapture(16, r => Refs[section.Key] = r);

            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "ds-spage-n");
            builder.AddContent(19, section.Title);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(section.Flag))
            {
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "ds-spage-s");
                builder.AddAttribute(22, "data-t", "flag");
                builder.AddContent(23, section.Flag);
                builder.CloseElement();
            }
            else if (!string.IsNullOrEmpty(section.ListWord))
            {
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "ds-spage-s");
                builder.AddContent(26, section.ListWord);
                builder.CloseElement();
            }

            builder.CloseElement(); // button
        }

        if (!string.IsNullOrEmpty(Foot))
        {
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "ds-spage-foot");
            builder.AddContent(29, Foot);
            builder.CloseElement();
        }
        builder.CloseElement(); // nav

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "ds-spage-main");
        builder.AddElementReferenceCapture(33, r => _main = r);
        builder.OpenComponent<CascadingValue<DsSectionPage>>(34);
        builder.AddComponentParameter(35, "Value", this);
        // IsFixed makes the page a fixed value, so sections do not subscribe to it; they call Add,
        // Remove and Changed instead.
        builder.AddComponentParameter(36, "IsFixed", true);
        builder.AddComponentParameter(37, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseElement(); // main

        builder.CloseElement(); // card
        builder.CloseElement();
    }

    internal void Add(DsSection section)
    {
        // Repeated Add calls for the same section change nothing and cause no extra render.
        if (_sections.Contains(section))
            return;
        _sections.Add(section);
        _orderStale = true; // a section the measurement has not met
        this.StateHasChanged();
    }

    internal void Remove(DsSection section)
    {
        // Sections disposed while the page itself is being torn down must not queue a render on a
        // disposed component.
        if (!_sections.Remove(section) || _disposed)
            return;
        _orderStale = true;
        this.StateHasChanged(); // the nav entry goes
    }

    internal void Changed()
    {
        if (!_disposed)
            this.StateHasChanged(); // a title or mark changed
    }

    private (string? Reveal, int RevealVisit) _revealed;

    private string? _revealPending;

    private bool _disposed;

    protected override void OnParametersSet()
    {
        var pair = (Reveal, RevealVisit);
        // Re-sending the same Reveal and RevealVisit does nothing; only a new pair schedules
        // another reveal.
        if (pair == _revealed)
            return;
        _revealed = pair;

        // An empty or null Reveal clears any reveal still pending.
        _revealPending = Reveal is { Length: > 0 } ? Reveal : null;
    }

    /// <summary>The script's scroll tracking reports the section in view.</summary>
    [JSInvokable]
    public Task Showing(string key)
        => InvokeAsync(() =>
        {
            if (key == _current)
                return;
            _current = key;
            this.StateHasChanged();
        });

    private async Task PressAsync(string key, bool fromKeyboard)
    {
        // The nav highlights the pressed entry straight away instead of waiting for the script's
        // scroll report, which confirms it later.
        _current = key; // nav and clicks answer at once; the event settles the rest
        try
        {
            if (_watch is not null)
                await _watch.InvokeAsync<bool>("jump", key, fromKeyboard);
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException) { } // gone circuit
    }

    /// <summary>
    /// The nav moves like a vertical tablist: the keys
    /// <see cref="DsSegment.Step"/> knows move focus between the entries;
    /// the press itself (click, Enter, Space) reaches
    /// <see cref="PressAsync"/>, a keyboard press as the click's
    /// <c>Detail == 0</c>.
    /// </summary>
    private void Step(KeyboardEventArgs e, string key)
    {
        var list = Listed; // same order as the nav renders
        var index = -1;
        for (var i = 0; i < list.Count; i++)
            if (list[i].Key == key) { index = i; break; }
        // A key not in the list, or one the step logic does not handle, leaves focus where it is.
        var next = index < 0 ? null : DsSegment.Step(list.Count, index, e.Key);
        if (next is null)
            return;
        // Focus moves after the next render, when the target button's element reference is
        // current.
        _focusKey = list[next.Value].Key;
    }

    public async Task BringAsync(string id, bool focus = false)
    {
        try
        {
            if (_watch is not null)
                await _watch.InvokeAsync<bool>("bring", id, focus);
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException) { } // gone circuit
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                _self = DotNetObjectReference.Create(this);
                // If the import or follow fails, _watch stays null and the page carries on with
                // its declared order and no scroll tracking.
                _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/sections.js");
                _watch = await _module.InvokeAsync<IJSObjectReference>("follow", _main, _self);
            }
            catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException) { } // gone circuit
        }

        // Cleared before awaiting, so a render during FocusAsync cannot focus the same entry
        // twice.
        if (_focusKey is { } focusKey)
        {
            _focusKey = null;
            if (Refs.TryGetValue(focusKey, out var r))
            {
                try { await r.FocusAsync(); }
                catch (Exception) { } // element gone
            }
        }

        if (_watch is null)
            return;

        try
        {
            if (_orderStale)
            {
                // Cleared before the call, so a failed call does not retry on every render; the
                // next Add or Remove sets it again.
                _orderStale = false;
                var order = await _watch.InvokeAsync<string[]>("order");
                if (!order.SequenceEqual(_order))
                {
                    _order = order;
                    // Re-rendering only when the order differs keeps the order check from looping
                    // between render and measurement.
                    this.StateHasChanged(); // nav and traversal in the new order
                }
            }

            // The reveal stays pending until its section has registered, which can happen some
            // renders after the parameters arrive.
            if (_revealPending is { } reveal && _sections.Any(s => s.Key == reveal))
            {
                _revealPending = null; // one arrival, one reveal
                _current = reveal;
                await _watch.InvokeAsync<bool>("jump", reveal, true);
                this.StateHasChanged(); // the chosen entry's mark settles after the jump
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException) { } // gone circuit
    }

    public async ValueTask DisposeAsync()
    {
        // Set first, so calls from sections disposed at the same time stop touching this
        // component.
        _disposed = true;
        try
        {
            if (_watch is not null)
            {
                // The script stops its tracking before the reference is released; after that it
                // can no longer call Showing.
                await _watch.InvokeVoidAsync("dispose");
                await _watch.DisposeAsync();
            }
            if (_module is not null)
                await _module.DisposeAsync();
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException) { } // gone circuit
        // Disposed last, after the script has dropped its hold on the .NET reference.
        _self?.Dispose();
    }
}
