using System;
using System.Threading.Tasks;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// The mark by a long text box and the sheet it opens. Sits after the caption, so
/// the text of a box is only called up — and only then sent anywhere.
/// </summary>
public class PfGrammar : ComponentBase, IAsyncDisposable
{
    /// <summary>What the box is called, for the mark's <c>aria-label</c>.</summary>
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    /// <summary>What the binding last set in the box.</summary>
    [Parameter] public string? Value { get; set; }

    /// <summary>Whether the box is disabled. The mark goes with it.</summary>
    [Parameter] public bool Disabled { get; set; }

    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    private ElementReference _mark;
    private ElementReference _button;
    private ElementReference _panel;
    private ElementReference _end;
    private IJSObjectReference? _module;
    private DotNetObjectReference<PfGrammar>? _self;
    private readonly string _titleId = $"pf-gram-{Guid.NewGuid():N}";
    private bool _shown;
    private bool _open;
    private bool _stale;
    private bool _focusPanel;
    private bool _focusButton;

    // What was asked about, what it answered, and where to put it back. Unset,
    // there is nothing for a long text box to undo.
    private string? _checked;
    private string? _applied;
    private string? _undo;
    private DsGrammarProposal? _proposal;
    private string? _failure;

    // Asking again, or leaving, abandons an answer that has not come back yet
    // rather than opening the sheet on a question somebody has walked away from.
    private int _generation;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // No mark at all while the configuration forbids checking or the box is disabled.
        if (!_shown || Disabled)
        {
            return;
        }

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "pf-gmark");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddElementReferenceCapture(3, value => _mark = value);
        builder.CloseElement();

        // The undo link replaces the check link while there is something to give back.
        if (_undo is not null)
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "pf-gram");
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "pf-link");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoAsync));
            builder.AddElementReferenceCapture(10, value => _button = value);
            builder.AddContent(11, "Undo the corrections");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(Value))
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "pf-gram");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "pf-link");
            builder.AddAttribute(17, "aria-haspopup", "dialog");
            builder.AddAttribute(18, "aria-label", "Check punctuation and spelling: " + Label);
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
            builder.AddElementReferenceCapture(20, value => _button = value);
            builder.AddContent(21, "Check punctuation and spelling");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!_open)
        {
            return;
        }

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "pf-sheet-scrim");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));

        // Tabbing backwards off the top of the sheet lands here and is sent to the end marker,
        // keeping focus inside the dialog.
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "pf-trap");
        builder.AddAttribute(27, "tabindex", "0");
        builder.AddAttribute(28, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, ToEndAsync));
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "pf-sheet");
        builder.AddAttribute(32, "role", "dialog");
        builder.AddAttribute(33, "aria-modal", "true");
        builder.AddAttribute(34, "aria-labelledby", _titleId);
        builder.AddAttribute(35, "tabindex", "-1");
        // Clicks inside the sheet must not reach the scrim, which closes it.
        builder.AddEventStopPropagationAttribute(36, "onclick", true);
        builder.AddAttribute(37, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        builder.AddElementReferenceCapture(38, value => _panel = value);

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "pf-sheet-head");
        builder.OpenElement(41, "h2");
        builder.AddAttribute(42, "class", "pf-sheet-title");
        builder.AddAttribute(43, "id", _titleId);
        builder.AddContent(44, "Punctuation and spelling");
        builder.CloseElement();
        builder.OpenElement(46, "span");
        builder.AddAttribute(47, "class", "pf-meta");
        builder.AddContent(48, PhoneGrammar.Count(_proposal));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "pf-sheet-body");
        builder.AddAttribute(52, "aria-live", "polite");

        // Neither answer nor failure yet means the check is still waiting.
        if (_proposal is null && _failure is null)
        {
            builder.OpenElement(53, "p");
            builder.AddAttribute(54, "class", "pf-note");
            builder.AddAttribute(55, "role", "status");
            builder.AddContent(56, "Raldalio is reading the punctuation and spelling…");
            builder.CloseElement();
        }
        else if (_failure is not null)
        {
            builder.OpenElement(57, "p");
            builder.AddAttribute(58, "class", "pf-note");
            builder.AddContent(59, _failure);
            builder.CloseElement();
        }
        else if (_proposal!.Fixes.Count == 0)
        {
            builder.OpenElement(60, "p");
            builder.AddAttribute(61, "class", "pf-note");
            builder.AddContent(62, "The punctuation and spelling are already right.");
            builder.CloseElement();

            if (!string.IsNullOrEmpty(_proposal.Note))
            {
                builder.OpenElement(63, "p");
                builder.AddAttribute(64, "class", "pf-help");
                builder.AddContent(65, _proposal.Note);
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(66, "p");
            builder.AddAttribute(67, "class", "pf-gram-text");

            // Highlights against the text as it was checked, not the box's current text.
            foreach (var segment in DsGrammarMarks.Of(_checked, _proposal.Text))
            {
                if (segment.Changed)
                {
                    builder.OpenElement(68, "mark");
                    builder.AddContent(69, segment.Text);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddContent(70, segment.Text);
                }
            }

            builder.CloseElement();

            builder.OpenElement(72, "ul");
            builder.AddAttribute(73, "class", "pf-gram-fixes");
            builder.AddAttribute(74, "aria-label", "The corrections");

            foreach (var fix in _proposal.Fixes)
            {
                builder.OpenElement(75, "li");
                builder.AddContent(76, fix);
                builder.CloseElement();
            }

            builder.CloseElement();

            if (!string.IsNullOrEmpty(_proposal.Note))
            {
                builder.OpenElement(77, "p");
                builder.AddAttribute(78, "class", "pf-help");
                builder.AddContent(79, _proposal.Note);
                builder.CloseElement();
            }
        }

        builder.CloseElement();

        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "pf-sheet-foot");

        // Use it and Check again appear only when there are fixes to take and no failure.
        if (_proposal?.Fixes is { Count: > 0 } && _failure is null)
        {
            builder.OpenElement(83, "span");
            builder.AddAttribute(84, "class", "pf-help");
            builder.AddContent(85, _stale ? "The box has changed since this was read." : "No wording changed.");
            builder.CloseElement();

            if (_stale)
            {
                builder.OpenElement(86, "button");
                builder.AddAttribute(87, "type", "button");
                builder.AddAttribute(88, "class", "pf-btn");
                builder.AddAttribute(89, "data-kind", "primary");
                builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckAsync));
                builder.AddContent(91, "Check again");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(92, "button");
                builder.AddAttribute(93, "type", "button");
                builder.AddAttribute(94, "class", "pf-btn");
                builder.AddAttribute(95, "data-kind", "primary");
                builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UseAsync));
                builder.AddContent(97, "Use it");
                builder.CloseElement();
            }

            builder.OpenElement(98, "button");
            builder.AddAttribute(99, "type", "button");
            builder.AddAttribute(100, "class", "pf-btn");
            builder.AddAttribute(101, "data-kind", "plain");
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddContent(103, "Cancel");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(104, "button");
            builder.AddAttribute(105, "type", "button");
            builder.AddAttribute(106, "class", "pf-btn");
            builder.AddAttribute(107, "data-kind", "plain");
            builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            // Before an answer comes back, closing abandons the check, so the button says Cancel.
            builder.AddContent(109, _proposal is null && _failure is null ? "Cancel" : "Close");
            builder.CloseElement();
        }

        builder.CloseElement();

        // Not tabbable itself; the focus trap at the top sends focus here to wrap to the end.
        builder.OpenElement(111, "span");
        builder.AddAttribute(112, "class", "pf-trap");
        builder.AddAttribute(113, "tabindex", "-1");
        builder.AddElementReferenceCapture(114, value => _end = value);
        builder.CloseElement();

        // Tabbing forward past the end lands here and is sent back to the panel.
        builder.OpenElement(116, "span");
        builder.AddAttribute(117, "class", "pf-trap");
        builder.AddAttribute(118, "tabindex", "0");
        builder.AddAttribute(119, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, ToTopAsync));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    // The mark is shown or not before the box is put on the page, because there is
    // no knowing later. The configuration is read once; a box's disabled state
    // changes during a session and must keep up.
    protected override async Task OnInitializedAsync()
        => _shown = await PhoneGrammar.MayCheckAsync(Api);

    protected override void OnParametersSet()
    {
        // The undo string matches the box or it is gone.
        if (_undo is not null && !PhoneGrammar.UndoStands(_undo, _applied, Value))
        {
            _undo = null;
            _applied = null;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is moved only after rendering, since the panel or button does not exist in the DOM
        // until then.
        if (_focusPanel)
        {
            _focusPanel = false;
            await FocusAsync(_panel);
        }

        if (_focusButton)
        {
            _focusButton = false;
            await FocusAsync(_button);
        }
    }

    /// <summary>
    /// Loads grammar.js; nothing when the page cannot be reached.
    /// </summary>
    private async Task<IJSObjectReference?> ModuleAsync()
    {
        try
        {
            // Imported once and reused; the object reference is made alongside it so the script
            // can call OnBoxEdited back.
            _module ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/grammar.js");
            _self ??= DotNetObjectReference.Create(this);
            return _module;
        }

        // The page is gone, or the import failed — the box is not reachable any
        // more, and there is nothing left to bind.
        catch (Exception error) when (error is JSException or JSDisconnectedException
                                           or InvalidOperationException)
        {
            // Callers treat a null module as an unreachable box and fall back or do nothing.
            return null;
        }
    }

    private async Task OpenAsync()
    {
        _open = true;
        _focusPanel = true;
        await CheckAsync();
    }

    /// <summary>
    /// Reads what the box says back at the moment of asking and asks about that.
    /// Reading it here sends the check what is actually in the box rather than
    /// what was there when the page loaded.
    /// </summary>
    private async Task CheckAsync()
    {
        var generation = ++_generation;
        _proposal = null;
        _failure = null;
        _stale = false;

        // Read after the proposal is cleared and the generation taken, so the waiting note shows
        // while the box is read and the check is of the current text.
        _checked = await CurrentTextAsync();
        // Renders the waiting state before the service call, which may take a while.
        StateHasChanged();

        DsGrammarProposal? proposal = null;
        string? failure = null;

        try
        {
            // Any failure becomes words in the sheet rather than an exception out of the click
            // handler.
            proposal = await PhoneGrammar.CheckAsync(Api, _checked, Label);
        }
        catch (Exception error)
        {
            failure = PhoneGrammar.FailureWords(error);
        }

        // A newer check or a close bumps _generation while this one awaits; the stale answer is
        // dropped so it cannot land in a sheet opened for a different question or left closed.
        if (generation != _generation || !_open)
        {
            return;
        }

        _proposal = proposal;
        _failure = failure;
    }

    /// <summary>
    /// Puts the proposal in, but only when the box still says what was asked.
    /// </summary>
    private async Task UseAsync()
    {
        if (_proposal is null)
        {
            return;
        }

        // The box has been edited since the question went out. Putting words back
        // in now would overwrite the edit, so the sheet says so instead, and asks
        // for the reading to be made again.
        if (!string.Equals(await CurrentTextAsync(), _checked, StringComparison.Ordinal))
        {
            _stale = true;
            return;
        }

        // Captured before Close, since the undo must restore exactly what was checked; a null
        // _checked becomes empty so the undo is never null after a successful apply.
        var before = _checked ?? string.Empty;
        var after = _proposal.Text;

        // Closing first abandons any pending check and drops the sheet before the script changes
        // the box.
        Close();

        var module = await ModuleAsync();

        if (module is not null)
        {
            try
            {
                // The undo is offered only when the script reports the words went in; a false
                // result or a failed call leaves nothing to undo.
                if (await module.InvokeAsync<bool>("apply", _mark, after, _self))
                {
                    _undo = before;
                    _applied = after;
                }
            }
            catch (Exception error) when (error is JSException or JSDisconnectedException)
            {
            }
        }

        // Focus returns to the mark's button after the sheet closes, whether or not the apply
        // took.
        _focusButton = true;
    }

    private async Task UndoAsync()
    {
        if (_undo is null)
        {
            return;
        }

        // The undo is cleared before the await so a second click while the script runs finds
        // nothing and returns.
        var back = _undo;
        _undo = null;
        _applied = null;

        var module = await ModuleAsync();

        if (module is not null)
        {
            try
            {
                // Passing no object reference applies the old text without asking to hear of later
                // edits.
                await module.InvokeAsync<bool>("apply", _mark, back, null);
            }
            catch (Exception error) when (error is JSException or JSDisconnectedException)
            {
            }
        }
    }

    private void Close()
    {
        // Bumping the generation here is what abandons a check still in flight when the sheet
        // closes by Cancel, Escape, the scrim or Use it.
        _generation++;
        _open = false;
        _focusButton = true;
    }

    private Task CloseAsync()
    {
        Close();
        return Task.CompletedTask;
    }

    private Task KeyAsync(KeyboardEventArgs event_)
    {
        if (event_.Key == "Escape")
        {
            Close();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// What the box says now. A box that cannot be reached is read from what the
    /// binding last set, which while the sheet is open is the same thing.
    /// </summary>
    private async Task<string> CurrentTextAsync()
    {
        var module = await ModuleAsync();

        if (module is not null)
        {
            try
            {
                // A null from the script falls back to the bound value, so the result is never
                // null.
                return await module.InvokeAsync<string?>("text", _mark) ?? Value ?? string.Empty;
            }
            catch (Exception error) when (error is JSException or JSDisconnectedException)
            {
            }
        }

        // Used when the script cannot be loaded or the call fails.
        return Value ?? string.Empty;
    }

    /// <summary>
    /// Called by grammar.js when the person starts typing in a box that has
    /// something to give back. The offer to undo is dropped then.
    /// </summary>
    [JSInvokable]
    public Task OnBoxEdited()
        => InvokeAsync(() =>
        {
            if (_undo is not null)
            {
                // The undo is dropped on the first edit since the text it would restore no longer
                // matches what the person is writing.
                _undo = null;
                _applied = null;
                StateHasChanged();
            }
        });

    private Task ToTopAsync()
        => FocusAsync(_panel);

    private Task ToEndAsync()
        => FocusAsync(_end);

    /// <summary>
    /// Moving the focus fails when the element or the page is gone; the focus then
    /// simply stays where it is.
    /// </summary>
    private static async Task FocusAsync(ElementReference element)
    {
        try
        {
            await element.FocusAsync(preventScroll: true);
        }
        catch (Exception error) when (error is JSException
                                           or InvalidOperationException
                                           or JSDisconnectedException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Releases the reference so the script can no longer call back into a disposed component.
        _self?.Dispose();

        if (_module is not null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (Exception error) when (error is JSException or JSDisconnectedException)
            {
            }
        }
    }
}
