using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

///
/// A guided tour of the real screen: a card speaks a step, a hole closes over
/// the thing it names, the step waits until you have done it.
///
/// Keyboard: Escape skips the tour (through the shell's hold while one is in
/// place), Right goes on other than on a step that waits for something to be
/// done, Left goes back.
///
/// Placing the card beside what it names is one JS interop (tour.js), because
/// only the browser knows where a box has ended up.
public partial class DsTour : ComponentBase, IAsyncDisposable
{
    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (_open)
        {
            // While open, a null Current renders nothing at all, not even the backdrop.
            var step = Current;
            if (step is not null)
            {
                var last = _index == _order.Count - 1;
                var doing = step.Await is not null || step.When is not null;
                // Fill-in steps get a Next button to press after filling in. Other doing steps get
                // "Skip this step", because they move on by themselves.
                var notify = step.When == FillIn;
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "dstour");
                __builder.AddAttribute(2, "data-doing", doing ? "1" : null);
                __builder.OpenElement(3, "div");
                __builder.AddAttribute(4, "class", "dstour-catch");
                __builder.AddAttribute(5, "aria-hidden", "true");
                __builder.AddAttribute(6, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, FocusCardAsync));
                __builder.CloseElement();
                __builder.AddMarkupContent(7, "\r\n        ");
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "dstour-hole");
                __builder.AddAttribute(10, "aria-hidden", "true");
                __builder.AddElementReferenceCapture(11, (__value) => {
                _hole = __value;
            }
            );
                __builder.CloseElement();
                __builder.AddMarkupContent(12, "\r\n        ");
                __builder.OpenElement(13, "section");
                __builder.AddAttribute(14, "class", "dstour-card");
                __builder.AddAttribute(15, "role", "dialog");
                // A doing step leaves the rest of the screen usable, so the card is not modal
                // then.
                __builder.AddAttribute(16, "aria-modal", doing ? "false" : "true");
                __builder.AddAttribute(17, "aria-labelledby", _id + "-t");
                __builder.AddAttribute(18, "aria-describedby", _id + "-b");
                __builder.AddAttribute(19, "tabindex", "-1");
                __builder.AddAttribute(20, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, OnKeyDown));
                __builder.AddElementReferenceCapture(21, (__value) => {
                _card = __value;
            }
            );
                __builder.OpenElement(22, "header");
                __builder.AddAttribute(23, "class", "dstour-head");
                __builder.OpenElement(24, "span");
                __builder.AddAttribute(25, "class", "dstour-kicker");
                __builder.AddContent(26, Title);
                __builder.CloseElement();
                __builder.AddMarkupContent(27, "\r\n                ");
                __builder.OpenElement(28, "span");
                __builder.AddAttribute(29, "class", "dstour-count");
                __builder.AddContent(30, $"Step {_index + 1} of {_order.Count}");
                __builder.CloseElement();
                __builder.AddMarkupContent(31, "\r\n                ");
                __builder.OpenElement(32, "button");
                __builder.AddAttribute(33, "class", "dstour-x");
                __builder.AddAttribute(34, "type", "button");
                __builder.AddAttribute(35, "title", "Skip tour (Esc)");
                __builder.AddAttribute(36, "aria-label", "Skip " + Title);
                __builder.AddAttribute(37, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SkipAsync));
                __builder.AddContent(38, "✕");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(39, "\r\n            ");
                __builder.OpenElement(40, "h2");
                __builder.AddAttribute(41, "class", "dstour-title");
                __builder.AddAttribute(42, "id", _id + "-t");
                __builder.AddContent(43, step.Title);
                __builder.CloseElement();
                __builder.AddMarkupContent(44, "\r\n            ");
                __builder.OpenElement(45, "p");
                __builder.AddAttribute(46, "class", "dstour-body");
                __builder.AddAttribute(47, "id", _id + "-b");
                __builder.AddContent(48, step.Body);
                __builder.CloseElement();
                if (doing)
                {
                    __builder.OpenElement(49, "span");
                    __builder.AddAttribute(50, "class", "dstour-do");
                    __builder.AddAttribute(51, "role", "status");
                    __builder.OpenElement(52, "span");
                    __builder.AddAttribute(53, "class", "ds-sr");
                    __builder.AddContent(54, step.Title + ". " + step.Body + " ");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(55, "\r\n                    ");
                    __builder.AddContent(56, notify ? "Your turn: do this here, then press Next." : "Your turn: the step moves on when you have done it.");
                    __builder.AddMarkupContent(57, "\r\n                    ");
                    __builder.AddMarkupContent(58, "<span class=\"dstour-do-key\">F6 moves between this card and the part that is lit.</span>");
                    __builder.CloseElement();
                }
                __builder.OpenElement(59, "span");
                __builder.AddAttribute(60, "class", "dstour-dots");
                __builder.AddAttribute(61, "aria-hidden", "true");
                for (var d = 0; d < _order.Count; d++)
                {
                    __builder.OpenElement(62, "span");
                    __builder.AddAttribute(63, "class", "dstour-dot");
                    __builder.AddAttribute(64, "data-on", d == _index ? "1" : null);
                    __builder.AddAttribute(65, "data-past", d < _index ? "1" : null);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                if (OnReadGuide.HasDelegate)
                {
                    // Where a help guide is there, the tour offers the way into it
                    // instead of the box for not starting tours by themselves.
                    __builder.OpenElement(66, "button");
                    __builder.AddAttribute(67, "class", "dstour-skip dstour-guide");
                    __builder.AddAttribute(68, "type", "button");
                    __builder.AddAttribute(69, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ReadGuideAsync));
                    __builder.AddContent(70, "Read the guide");
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(71, "label");
                    __builder.AddAttribute(72, "class", "dstour-off");
                    __builder.OpenElement(73, "input");
                    __builder.AddAttribute(74, "type", "checkbox");
                    __builder.AddAttribute(75, "checked", _off);
                    __builder.AddAttribute(76, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, SetOffAsync));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(77, "\r\n                    ");
                    __builder.AddMarkupContent(78, "<span>Do not start tours by themselves</span>");
                    __builder.CloseElement();
                }
                __builder.OpenElement(79, "footer");
                __builder.AddAttribute(80, "class", "dstour-foot");
                __builder.OpenElement(81, "button");
                __builder.AddAttribute(82, "class", "dstour-skip");
                __builder.AddAttribute(83, "type", "button");
                __builder.AddAttribute(84, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SkipAsync));
                __builder.AddContent(85, "Skip tour");
                __builder.CloseElement();
                __builder.AddMarkupContent(86, "\r\n                <span class=\"dstour-gap\"></span>");
                if (_index > 0)
                {
                    __builder.OpenComponent<DsButtonControl>(87);
                    __builder.AddComponentParameter(88, "Label", "Back");
                    __builder.AddComponentParameter(89, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, BackAsync)));
                    __builder.CloseComponent();
                }
                if (doing && !notify)
                {
                    __builder.OpenComponent<DsButtonControl>(90);
                    __builder.AddComponentParameter(91, "Label", "Skip this step");
                    __builder.AddComponentParameter(92, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, NextAsync)));
                    __builder.CloseComponent();
                }
                else
                {
                    __builder.OpenComponent<DsButtonPrimary>(93);
                    __builder.AddComponentParameter(94, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(last ? "Done" : "Next"));
                    __builder.AddComponentParameter(95, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, NextAsync)));
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }

    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Parameter, EditorRequired] public IReadOnlyList<Step> Steps { get; set; } = [];

    /// <summary>The name for this guide's seen-list. Two guides on one tool with the same name would share every "skip these from now on"; give them
    /// distinct names.</summary>
    [Parameter, EditorRequired] public string Key { get; set; } = "";

    [Parameter] public string Title { get; set; } = "Tour";

    [Parameter] public string? Person { get; set; }

    [Parameter] public EventCallback OnClose { get; set; }

    [Parameter] public EventCallback OnReadGuide { get; set; }

    [Parameter] public string? BackTo { get; set; }

    public sealed record Step(string Target, string Title, string Body, bool Inside = false, string? Await = null, string? Needs = null, string? When = null);

    public const string FillIn = "fill";

    private bool _open;
    private int _index;
    private bool _off;
    private bool _place;
    private bool _cameBack;
    private bool _giveBack;
    private ElementReference _card;
    private ElementReference _hole;
    private IJSObjectReference? _module;
    private IJSObjectReference? _shell;
    private IJSObjectReference? _hold;
    private DotNetObjectReference<DsTour>? _self;
    private SurfaceOpener? _opener;
    /// <summary>
    /// The id is unique per instance, so the aria-labelledby and aria-describedby targets do not
    /// clash when more than one tour is on a page.
    /// </summary>
    private readonly string _id = $"dstour-{Guid.NewGuid():N}";
    private List<int> _order = [];

    /// <summary>The step on screen, or null when there is none to show: the render and the keys both ask here, so a stale index is never read as a step.</summary>
    private Step? Current => _index < _order.Count && _order[_index] < Steps.Count ? Steps[_order[_index]] : null;

    /// <summary>Whether the guide is on screen right now.</summary>
    public bool Open => _open;

    /// <summary>One JS round trip asking which steps' parts are showing, giving the steps from <paramref name="from"/> on that are to be spoken.</summary>
    private async Task<List<int>> ComingAsync(IJSObjectReference module, int from)
    {
        // The array lines up with Steps by index, so step i's answer is showing[i]. Steps without
        // Needs are sent as "" only to keep that alignment; their answer is never read.
        var needs = Steps.Select(s => s.Needs ?? "").ToArray();
        var showing = await module.InvokeAsync<bool[]>("showing", (object)needs);
        // The range covers from up to the last step. Example: 5 steps, from = 2 gives 2, 3, 4. The
        // Math.Max keeps the count at zero when from is past the end. If tour.js returns a shorter
        // array, any step with Needs beyond it counts as not showing.
        return Enumerable.Range(from, Math.Max(0, Steps.Count - from))
            .Where(i => Steps[i].Needs is null || (i < showing.Length && showing[i]))
            .ToList();
    }

    /// <summary>Opens the tour on the first step whose part is showing, noting what had focus so
    /// that it gets it back when the tour ends. A tour with no step showing does not open.</summary>
    public async Task StartAsync()
    {
        if (_open) return;
        var module = await ModuleAsync();
        if (module is null) return;
        try { _order = await ComingAsync(module, 0); }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException) { return; }
        if (_order.Count == 0) return;
        _opener ??= new SurfaceOpener(Js);
        await _opener.OpenedAsync();
        _index = 0;
        _cameBack = false;
        _giveBack = false;
        _open = true;
        _place = true;
        StateHasChanged();
    }

    /// <summary>Opens the tour only for a person who has not seen it yet and has not turned tours off.</summary>
    public async Task StartIfNewAsync()
    {
        var module = await ModuleAsync();
        if (module is null) return;
        try
        {
            if (await module.InvokeAsync<bool>("isSeen", Key, Person) || await module.InvokeAsync<bool>("needsTurningBack", Person)) return;
        }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException) { return; }
        await StartAsync();
    }

    /// <summary>Starts the tour once tour.js says the steps' parts have been drawn, unless the caller no longer wants it by then.</summary>
    public async Task<bool> StartWhenDrawnAsync(int waitMs = 15000, Func<bool>? wanted = null)
    {
        var module = await ModuleAsync();
        if (module is null) return false;
        try
        {
            var targets = Steps.Select(s => s.Target).ToArray();
            if (!await module.InvokeAsync<bool>("drawn", (object)targets, waitMs)) return false;
        }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException) { return false; }
        // The wait can last up to waitMs (15 s by default), so the caller is asked again after it.
        // A caller that has moved on gets false and no tour.
        if (wanted?.Invoke() == false) return false;
        await StartAsync();
        // This returns whether the tour is actually open after starting, not just that a start was
        // attempted.
        return _open;
    }

    /// <summary>Puts the card away without the "seen" record that EndAsync writes, so a guide closed this way can still be offered next time.</summary>
    public async Task StopAsync()
    {
        // Unlike EndAsync, this writes no seen record and returns no focus to the opener.
        if (!_open) return;
        _open = false;
        await ReleaseAsync();
        if (_module is not null)
        {
            try { await _module.InvokeVoidAsync("stop"); }
            catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException) { }
        }
        StateHasChanged();
    }

    public async Task PressTabAsync(IReadOnlyList<string> labels, int waitMs)
    {
        var module = await ModuleAsync();
        if (module is null) return;
        try { await module.InvokeAsync<bool>("pressTab", labels, waitMs); }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException) { }
    }

    public Task DidAsync(string what)
    {
        // Only the answer the current step waits for moves the tour on. Other or late answers are
        // dropped. InvokeAsync puts the step change on the component's dispatcher, because the
        // caller may not be on it.
        if (!_open || Current?.Await != what) return Task.CompletedTask;
        return InvokeAsync(async () =>
        {
            await NextAsync();
            StateHasChanged();
        });
    }

    /// <summary>Called from JS when a step's event lands in its part while the tour is waiting on that step: the same "that is what I was waiting for" as <see cref="DidAsync"/>, from an event instead of an answer. Stale echoes from an earlier step are ignored by index.</summary>
    [JSInvokable]
    public Task WhenDone(int index)
    {
        // An event that tour.js raised for an earlier step carries that step's index and is
        // ignored once the tour has moved past it.
        if (!_open || index != _index) return Task.CompletedTask;
        return InvokeAsync(async () =>
        {
            await NextAsync();
            StateHasChanged();
        });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only EndAsync sets _giveBack, so focus goes back to the opener after skip, done or
        // Escape, but not after StopAsync. Checking it before _place means a closed tour never
        // tries to place a card.
        if (_giveBack && !_open)
        {
            _giveBack = false;
            // With no BackTo, the opener is handed an empty list of places to return to.
            if (_opener is not null) await _opener.ClosedAsync(BackTo is null ? [] : [BackTo]);
            return;
        }
        // Both Next and Back set _place. It is cleared before any await, so a render that happens
        // while the JS calls are pending does not place the same step twice.
        if (!_place || !_open || _module is null || Current is not { } step) return;
        _place = false;
        var doing = step.Await is not null || step.When is not null;
        try
        {
            _self ??= DotNetObjectReference.Create(this);
            await _module.InvokeVoidAsync("show", _card, _hole, step.Target, step.Inside, doing, step.When, _index, _self, _cameBack);
            // "Came back" goes to tour.js once, for the step reached by Back. Later renders of
            // that step place it as a forward step.
            _cameBack = false;
            if (doing)
            {
                // A doing step holds nothing back: the rest of the screen must stay usable
                // while the person does the thing the step asks for.
                await ReleaseAsync();
                // Focus goes to the part the step names, or to the card when there is none.
                if (!await _module.InvokeAsync<bool>("focusPart", step.Target))
                    await _card.FocusAsync(true);
                return;
            }
            // The card is focused before the hold is taken, so the shell holds back everything
            // except the card while focus is already inside it.
            await _card.FocusAsync(true);
            // Everything not in the card is held back by the shell while the guide holds the page.
            if (_hold is null)
            {
                _shell ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
                _self ??= DotNetObjectReference.Create(this);
                _hold = await _shell.InvokeAsync<IJSObjectReference>("holdSurface", _card, _self);
            }
        }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException) { }
    }

    private async Task<IJSObjectReference?> ModuleAsync()
    {
        try
        {
            return _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/tour.js");
        }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException)
        {
            return null;
        }
    }

    private async Task NextAsync()
    {
        if (_module is not null && _index < _order.Count)
        {
            try
            {
                // The order up to and including the current step is kept as it is. Only the steps
                // after it are asked about again, so a part that has just appeared or gone since
                // the start changes what comes next. Back still revisits exactly what was heard.
                var next = new List<int>(_order.Take(_index + 1));
                // The starting point is the Steps index after the current one, not _index + 1,
                // because _order may already have dropped steps.
                next.AddRange(await ComingAsync(_module, _order[_index] + 1));
                _order = next;
            }
            catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException) { }
        }
        // This checks the order as it was just recomputed. If no later step is showing, Next on
        // this step ends the tour and writes it as seen.
        if (_index >= _order.Count - 1)
        {
            await EndAsync();
            return;
        }
        _index++;
        // Placing waits until after the render, because the card and hole must be in the DOM
        // before tour.js can measure them.
        _place = true;
    }

    /// <summary>Steps back to the one heard before the current one, saying it again.</summary>
    private Task BackAsync()
    {
        // On the first step Back does nothing, so the first step is never placed again by it.
        if (_index > 0) { _index--; _place = true; _cameBack = true; }
        return Task.CompletedTask;
    }

    private Task SkipAsync() => EndAsync();

    private async Task ReadGuideAsync()
    {
        await EndAsync();
        await OnReadGuide.InvokeAsync();
    }

    [JSInvokable]
    public Task CloseFromKey() => InvokeAsync(async () => { await EndAsync(); StateHasChanged(); });

    private async Task EndAsync()
    {
        // A second Skip, Escape or Done while one is closing does nothing, so seen is written and
        // OnClose is raised only once.
        if (!_open) return;
        _open = false;
        _giveBack = true;
        await ReleaseAsync();
        if (_module is not null)
        {
            try
            {
                // The tour is stopped before it is marked seen. If stop fails, setSeen is skipped
                // too and the guide can be offered again.
                await _module.InvokeVoidAsync("stop");
                await _module.InvokeVoidAsync("setSeen", Key, Person);
            }
            catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException) { }
        }
        await OnClose.InvokeAsync();
    }

    private async Task SetOffAsync(ChangeEventArgs e)
    {
        // Any value other than boolean true, including null, turns the setting back on.
        _off = e.Value is true;
        if (_module is null) return;
        try { await _module.InvokeVoidAsync("setOff", _off, Person); }
        catch (Exception ex) when (ex is JSException or InvalidOperationException or TaskCanceledException) { }
    }

    /// <summary>A click beside the card puts the focus back on the card.</summary>
    private async Task FocusCardAsync()
    {
        try { await _card.FocusAsync(); }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException) { }
    }

    private Task OnKeyDown(KeyboardEventArgs e) => e.Key switch
    {
        "Escape" when _hold is null => SkipAsync(),
        "ArrowRight" when !e.AltKey && Current is { Await: null, When: null or FillIn } => NextAsync(),
        "ArrowLeft" when !e.AltKey => BackAsync(),
        _ => Task.CompletedTask
    };

    private async Task ReleaseAsync()
    {
        // Taken out first, so a second Next or Back while a release is still awaiting does not release it twice.
        var hold = _hold;
        _hold = null;
        if (hold is null) return;
        try { await hold.InvokeVoidAsync("dispose"); await hold.DisposeAsync(); }
        catch (Exception e) when (e is JSException or JSDisconnectedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        await ReleaseAsync();
        // The opener is disposed before the modules, whatever state the tour is in.
        if (_opener is not null) await _opener.DisposeAsync();
        try
        {
            if (_module is not null)
            {
                // stop is called only for a tour still on screen. EndAsync and StopAsync have
                // already stopped a closed one.
                if (_open) await _module.InvokeVoidAsync("stop");
                await _module.DisposeAsync();
            }
            if (_shell is not null) await _shell.DisposeAsync();
        }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException or JSDisconnectedException) { }
        _self?.Dispose();
    }
}
