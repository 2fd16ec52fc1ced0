using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Writing;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// The punctuation and spelling check, as a small button anchored to a text box that
/// opens a popover (`ds-gpop`) with the check's before-and-after, the corrections it
/// made, and Use it or Cancel.
///
/// <para>
/// It wraps exactly one text box. After render it hands its mark to grammar.js, which
/// anchors the button and the popover to the box through CSS anchor positioning.
/// </para>
///
/// <para>
/// The popover opens on a click of its button (`popovertarget`), never through focus or
/// hover. The check starts when the popover opens and its arrival moves the focus into it.
/// </para>
///
/// <para>
/// Use it and Undo set the box through grammar.js rather than through the value
/// parameter, so the box's own editor raises its change event and the edit is held.
/// </para>
///
/// <para>
/// A check is only offered to an administrator or to someone with the permission to send
/// text to the writing service; otherwise the mark is left out entirely. The mark is also
/// left out while there is nothing in the box to check. A page may pass its own check
/// instead, which is then shown and offered without the permission.
/// </para>
/// </summary>
/// <remarks>
/// <para><b>Links:</b></para>
/// <list type="bullet">
///   <item><description>Object schema: <see cref="DsTextBox"/> (the field this wraps) and <see cref="PlanGrammar"/> (the check itself)</description></item>
///   <item><description>Entities: none</description></item>
///   <item><description>Services: <see cref="IRaldalioApiClient.CheckWritingAsync"/> unless the <see cref="Check"/> hook is set, <see cref="IRaldalioApiClient.GetCurrentUserPermissionsAsync"/> for whether the account may use it</description></item>
/// </list>
/// </remarks>
public class DsGrammar : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// What the check is for, for example "Family summary": named in the popover's
    /// accessible label and sent along with the text.
    /// </summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// The field's value as the page last handed it over. The button is shown only while
    /// it holds some text; the check itself reads the box and falls back to this only
    /// where the box cannot be read.
    /// </summary>
    [Parameter]
    public string Value { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// How the check is asked, for a page whose prose must reach its own service rather
    /// than the writing service: given the text and <see cref="Label"/>, answering with
    /// its corrected form and what the corrections were. Set it and the permission gate
    /// does not apply.
    /// </summary>
    [Parameter]
    public Func<string, string, Task<DsGrammarProposal>> Check { get; set; }

    /// <summary>
    /// Eight hex characters of a fresh GUID keep the popover id and the anchor name distinct when
    /// several checks share one page.
    /// </summary>
    private readonly string _key = Guid.NewGuid().ToString("N")[..8];
    private ElementReference _mark;
    private ElementReference _glyph;
    private ElementReference _pop;
    private IJSObjectReference _module;
    private DotNetObjectReference<DsGrammar> _self;
    private bool _shown;
    private bool _attached;
    private bool _open;
    private bool _stale;
    private bool _focusFirst;
    private bool _focusGlyph;

    /// <summary>
    /// The box's text when the check was asked for.
    /// </summary>
    private string _checked;

    /// <summary>
    /// The text the last correction put into the box, and what Undo puts back: the text
    /// from before it, kept until someone edits the field or the value changes to
    /// something else.
    /// </summary>
    private string _applied;
    /// <summary>
    /// Set only by Use it, and only when grammar.js reports that it applied the text. Cleared by
    /// Undo, by an edit in the box, or by a value that matches neither this nor _applied.
    /// </summary>
    private string _undo;
    private DsGrammarProposal _proposal;
    /// <summary>
    /// Shown in place of a proposal. The two are never both set after a check, since CheckAsync
    /// assigns them from one try and its catch.
    /// </summary>
    private string _failure;

    /// <summary>
    /// Which check an answer belongs to: the popover is closed and opened again, and one
    /// that was asked for before must not arrive into the next one.
    /// </summary>
    private int _generation;

    /// <summary>
    /// The popover id and the anchor name share _key, so the button, the popover and the anchor
    /// named in attach all refer to this one instance.
    /// </summary>
    private string _popId => "ds-gpop-" + _key;
    private string _anchorStyle => "position-anchor:--ds-g-" + _key;

    /// <summary>
    /// The header count, for example "3 corrections". It is empty while no answer has arrived.
    /// </summary>
    private string Count
    {
        get
        {
            if (_proposal is null) return string.Empty;
            if (_proposal.Fixes.Count == 0) return "Nothing to correct";
            return _proposal.Fixes.Count == 1 ? "1 correction" : _proposal.Fixes.Count + " corrections";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered at all, not even the mark, so grammar.js has nothing to attach to.
        // OnAfterRenderAsync resets _attached so it attaches again once the mark returns.
        if (!_shown || Disabled) return;

        // An empty span that only gives grammar.js a place in the DOM from which to find the box
        // and set the anchor. It is hidden from assistive technology.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ds-gmark");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddElementReferenceCapture(3, element => _mark = element);
        builder.CloseElement();

        // Undo takes the place of the check button. While a correction can be undone, the check
        // cannot be opened from this button.
        if (_undo is not null)
        {
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", "ds-gram");
            builder.AddAttribute(7, "data-undo", "1");
            builder.AddAttribute(8, "style", _anchorStyle);
            builder.AddAttribute(9, "aria-label", "Undo the corrections");
            builder.AddAttribute(10, "title", "Undo the corrections");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoAsync));
            // Both buttons capture into _glyph, so focus returns to whichever one is shown.
            builder.AddElementReferenceCapture(12, element => _glyph = element);
            builder.AddMarkupContent(13,
                "<svg width=\"14\" height=\"14\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">" +
                "<path d=\"M3.2 7.4h7.2a2.8 2.8 0 0 1 0 5.6H6.4\"></path>" +
                "<path d=\"M5.6 4.4 2.8 7.4l2.8 3\"></path>" +
                "</svg>Undo");
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(Value))
        {
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "ds-gram");
            builder.AddAttribute(17, "data-on", _open ? "1" : "0");
            builder.AddAttribute(18, "style", _anchorStyle);
            builder.AddAttribute(19, "popovertarget", _popId);
            builder.AddAttribute(20, "aria-label", "Check punctuation and spelling");
            builder.AddAttribute(21, "title", "Punctuation and spelling only. No wording is changed.");
            builder.AddElementReferenceCapture(22, element => _glyph = element);
            builder.AddMarkupContent(23,
                "<svg width=\"16\" height=\"16\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">" +
                "<path d=\"M2 4h9\"></path>" +
                "<path d=\"M2 7.5h6\"></path>" +
                "<path d=\"M2 11h3\"></path>" +
                "<path d=\"M8 11.2l2.2 2.2L14.5 9\"></path>" +
                "</svg>");
            builder.CloseElement();
        }

        // The popover element is always rendered, even while closed, because popovertarget and
        // attach need it to exist before it is opened.
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "ds-gpop");
        builder.AddAttribute(26, "popover", "auto");
        builder.AddAttribute(27, "id", _popId);
        builder.AddAttribute(28, "style", _anchorStyle);
        builder.AddAttribute(29, "role", "dialog");
        builder.AddAttribute(30, "aria-label", "Punctuation and spelling, " + Label);
        builder.AddElementReferenceCapture(31, element => _pop = element);

        // Content is built only while open, so a closed popover holds no stale answer in its
        // markup.
        if (_open)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "ds-gpop-h");
            builder.AddMarkupContent(34, "<span class=\"ds-gpop-t\">Punctuation and spelling</span>\n");
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "ds-gpop-n");
            builder.AddContent(37, Count);
            builder.CloseElement();
            builder.CloseElement();

            if (_proposal is null && _failure is null)
            {
                builder.AddMarkupContent(38, "<div class=\"ds-gpop-b\" data-quiet=\"1\" aria-live=\"polite\">Raldalio is reading the punctuation and spelling…</div>\n");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "ds-gpop-f");
                builder.AddMarkupContent(41, "<span></span>");
                builder.OpenElement(42, "button");
                builder.AddAttribute(43, "type", "button");
                builder.AddAttribute(44, "class", "ds-gbtn");
                builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                builder.AddContent(46, "Cancel");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_failure is not null)
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "ds-gpop-b");
                builder.AddAttribute(49, "data-quiet", "1");
                builder.AddAttribute(50, "aria-live", "polite");
                builder.AddContent(51, _failure);
                builder.CloseElement();
                builder.AddMarkupContent(52, "\n");
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "ds-gpop-f");
                builder.AddMarkupContent(55, "<span></span>");
                builder.OpenElement(56, "button");
                builder.AddAttribute(57, "type", "button");
                builder.AddAttribute(58, "class", "ds-gbtn");
                // data-first marks the button that grammar.js focusFirst moves the focus to once
                // an answer arrives.
                builder.AddAttribute(59, "data-first");
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                builder.AddContent(61, "Close");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_proposal.Fixes.Count == 0)
            {
                builder.AddMarkupContent(62, "<div class=\"ds-gpop-b\" aria-live=\"polite\">The punctuation and spelling are already right.</div>");
                string note = _proposal.Note;
                if (!string.IsNullOrEmpty(note))
                {
                    builder.OpenElement(63, "p");
                    builder.AddAttribute(64, "class", "ds-gpop-note");
                    builder.AddContent(65, note);
                    builder.CloseElement();
                }

                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "ds-gpop-f");
                builder.AddMarkupContent(68, "<span></span>");
                builder.OpenElement(69, "button");
                builder.AddAttribute(70, "type", "button");
                builder.AddAttribute(71, "class", "ds-gbtn");
                builder.AddAttribute(72, "data-first");
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                builder.AddContent(74, "Close");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "class", "ds-gpop-b");
                builder.AddAttribute(77, "aria-live", "polite");
                // The changed spans are worked out against _checked, the text that was sent, and
                // not against the box as it is now.
                foreach (DsGrammarMarks.Segment segment in DsGrammarMarks.Of(_checked, _proposal.Text))
                {
                    if (segment.Changed)
                    {
                        builder.OpenElement(78, "mark");
                        builder.AddContent(79, segment.Text);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddContent(80, segment.Text);
                    }
                }
                builder.CloseElement();
                builder.AddMarkupContent(81, "\n");

                builder.OpenElement(82, "ul");
                builder.AddAttribute(83, "class", "ds-gpop-l");
                builder.AddAttribute(84, "aria-label", "The corrections");
                foreach (string fix in _proposal.Fixes)
                {
                    builder.OpenElement(85, "li");
                    builder.AddContent(86, fix);
                    builder.CloseElement();
                }
                builder.CloseElement();

                string note = _proposal.Note;
                if (!string.IsNullOrEmpty(note))
                {
                    builder.OpenElement(87, "p");
                    builder.AddAttribute(88, "class", "ds-gpop-note");
                    builder.AddContent(89, note);
                    builder.CloseElement();
                }

                builder.OpenElement(90, "div");
                builder.AddAttribute(91, "class", "ds-gpop-f");
                // Stale is set only by UseAsync, when the box no longer matches _checked. It swaps
                // Use it for Check again, so an old answer is never written over new text.
                if (_stale)
                {
                    builder.AddMarkupContent(92, "<span>The box has changed since this was read.</span>\n");
                    builder.OpenElement(93, "button");
                    builder.AddAttribute(94, "type", "button");
                    builder.AddAttribute(95, "class", "ds-gbtn");
                    builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                    builder.AddContent(97, "Cancel");
                    builder.CloseElement();
                    builder.AddMarkupContent(98, "\n");
                    builder.OpenElement(99, "button");
                    builder.AddAttribute(100, "type", "button");
                    builder.AddAttribute(101, "class", "ds-gbtn");
                    builder.AddAttribute(102, "data-primary", "1");
                    builder.AddAttribute(103, "data-first");
                    builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckAsync));
                    builder.AddContent(105, "Check again");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(106, "<span>No wording changed.</span>\n");
                    builder.OpenElement(107, "button");
                    builder.AddAttribute(108, "type", "button");
                    builder.AddAttribute(109, "class", "ds-gbtn");
                    builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                    builder.AddContent(111, "Cancel");
                    builder.CloseElement();
                    builder.AddMarkupContent(112, "\n");
                    builder.OpenElement(113, "button");
                    builder.AddAttribute(114, "type", "button");
                    builder.AddAttribute(115, "class", "ds-gbtn");
                    builder.AddAttribute(116, "data-primary", "1");
                    builder.AddAttribute(117, "data-first");
                    builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UseAsync));
                    builder.AddContent(119, "Use it");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The Check hook skips the permission lookup entirely. A page that supplies its own checker is
    /// always shown the button.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (Check is not null)
        {
            _shown = true;
            return;
        }

        // Offered to an administrator or to someone allowed to send text to the writing
        // service; where the permissions cannot be read it is offered to nobody.
        try
        {
            UserPermissionsDto permissions = await Api.GetCurrentUserPermissionsAsync();
            _shown = permissions.IsAdministrator || permissions.HasPermission("WRITING_CHECK_SEND");
        }
        catch (Exception)
        {
            _shown = false;
        }
    }

    /// <summary>
    /// Value equal to _applied is the page echoing the correction back. Value equal to _undo is the
    /// page echoing an undo. Neither one drops Undo.
    /// </summary>
    protected override void OnParametersSet()
    {
        // When the field changes to something that is neither the corrected text nor the
        // text from before it, Undo would put the earlier text back in front of what was
        // written afterwards, so it is no longer offered.
        if (_undo is not null && Value != _applied && Value != _undo)
        {
            _undo = null;
            _applied = null;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Nothing to anchor while hidden. The next visible render must call attach again on the
        // new mark.
        if (!_shown || Disabled)
        {
            _attached = false;
            return;
        }

        try
        {
            // The module and the .NET reference are created once and reused. Both are released in
            // DisposeAsync.
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/grammar.js");
            _self ??= DotNetObjectReference.Create(this);

            if (!_attached)
            {
                // The flag is set before the awaited call, so a render that overlaps this one does
                // not attach twice.
                _attached = true;
                await _module.InvokeVoidAsync("attach", _mark, "--ds-g-" + _key, _pop, _self);
            }

            if (_focusFirst)
            {
                _focusFirst = false;
                // The popover may have closed between the answer and this render, so focus moves
                // only if it is still open.
                if (_open) await _module.InvokeVoidAsync("focusFirst", _pop);
            }

            if (_focusGlyph)
            {
                _focusGlyph = false;
                await _module.InvokeVoidAsync("focus", _glyph);
            }
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// The popover's openness, forwarded by grammar.js: on opening it starts the check;
    /// on closing it leaves whatever was asked for to arrive unused.
    /// </summary>
    [JSInvokable]
    public Task OnPopoverToggled(bool open)
    {
        return InvokeAsync(async () =>
        {
            // The toggle events echo state that CloseAsync already set, so a repeat event does
            // nothing. Without this, each echo would bump _generation and restart the check.
            if (open == _open) return;
            _open = open;
            // Any check still in flight now has an older generation and is dropped when it
            // returns.
            _generation++;
            if (!open)
            {
                StateHasChanged();
                return;
            }

            await CheckAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// The check itself: the box's text sent for a before-and-after, to the page's own
    /// checker when it set one. An answer that arrives after the popover was closed or
    /// asked again is dropped; a failure is shown as a message.
    /// </summary>
    private async Task CheckAsync()
    {
        // This takes its own generation, so a click on Check again also makes the previous request
        // obsolete.
        int generation = ++_generation;
        _proposal = null;
        _failure = null;
        _stale = false;

        _checked = await CurrentTextAsync();
        // Renders the reading placeholder before the awaited request.
        StateHasChanged();

        DsGrammarProposal proposal = null;
        string failure = null;
        try
        {
            proposal = Check is not null
                ? await Check(_checked, Label)
                : await DefaultCheckAsync(_checked);
        }
        catch (Exception exception)
        {
            // A refusal, or the length limit's InvalidOperationException, is shown as its own
            // message. Anything else gets the generic line that says nothing was changed.
            failure = exception.IsRefusal() || exception is InvalidOperationException
                ? exception.Message
                : "Raldalio could not check this just now, so nothing was changed. " + exception.ToUserMessage();
        }

        // A late answer for a closed or re-asked popover is dropped. The state it cleared at the
        // start stays cleared.
        if (generation != _generation || !_open) return;

        _proposal = proposal;
        _failure = failure;
        _focusFirst = true;
    }

    /// <summary>
    /// The check used when the page sets none: the writing service proofreads the text
    /// and PlanGrammar tidies what it returns. Where the service cannot be reached,
    /// PlanGrammar alone corrects the text and the note says that spelling was not
    /// checked. Text longer than the limit is not checked at all.
    /// </summary>
    private async Task<DsGrammarProposal> DefaultCheckAsync(string text)
    {
        const int limit = 20000;
        // For example, 20,001 characters is refused, and the message reads "longer than 20,000
        // characters".
        if (text.Length > limit)
            throw new InvalidOperationException(
                $"This is longer than {limit:N0} characters, so it was not checked.");

        try
        {
            WritingCheckResult result = await Api.CheckWritingAsync(new WritingCheckRequest
            {
                Text = text,
                FieldLabel = Label,
            });

            string proofread = result.Text;
            return DsGrammarProposal.From(
                text,
                PlanGrammar.Correct(PlanGrammar.HouseStyle(proofread)).Text);
        }
        catch (Exception)
        {
            return DsGrammarProposal.From(
                text,
                PlanGrammar.Correct(text).Text,
                "Raldalio could not be reached, so spelling was not checked. Only punctuation and contractions were.");
        }
    }

    private async Task UseAsync()
    {
        if (_proposal is null || _module is null) return;

        // Anything that has changed in the box since it was checked is not what this
        // answer is for.
        if (!string.Equals(await CurrentTextAsync(), _checked, StringComparison.Ordinal))
        {
            _stale = true;
            return;
        }

        // An empty string is kept in place of null, so Undo always has text to restore.
        string before = _checked ?? string.Empty;
        string after = _proposal.Text;

        // The popover closes first, so the box's change event finds it closed.
        await CloseAsync();

        // Passing _self lets grammar.js call back, for example through OnBoxEdited. Undo is
        // recorded only if the box really took the text.
        if (await _module.InvokeAsync<bool>("apply", _mark, after, _self))
        {
            _undo = before;
            _applied = after;
        }

        _focusGlyph = true;
    }

    private async Task UndoAsync()
    {
        if (_undo is null || _module is null) return;
        string restore = _undo;
        _undo = null;
        _applied = null;

        // Passing null as the callback means the restore is not reported back as an edit of its
        // own.
        await _module.InvokeAsync<bool>("apply", _mark, restore, null);
    }

    private async Task CloseAsync()
    {
        // Bumping the generation drops any check still in flight, the same as a toggle to closed.
        _generation++;
        _open = false;
        _focusGlyph = true;
        if (_module is not null) await _module.InvokeVoidAsync("close", _pop);
    }

    /// <summary>
    /// What is in the box now, read through grammar.js. Where nothing can be read, Value
    /// stands.
    /// </summary>
    private async Task<string> CurrentTextAsync()
    {
        if (_module is not null)
        {
            try
            {
                // If grammar.js returns null, Value is used instead. A JSException falls through
                // to Value as well.
                return await _module.InvokeAsync<string>("text", _mark) ?? Value ?? string.Empty;
            }
            catch (JSException)
            {
            }
        }

        return Value ?? string.Empty;
    }

    /// <summary>
    /// An edit in the box itself means Undo would discard it, so Undo is no longer
    /// offered.
    /// </summary>
    [JSInvokable]
    public Task OnBoxEdited()
    {
        // Called by grammar.js from the browser, so it is marshalled onto the renderer's context
        // before state changes.
        return InvokeAsync(() =>
        {
            if (_undo is null) return;
            _undo = null;
            _applied = null;
            StateHasChanged();
        });
    }

    public async ValueTask DisposeAsync()
    {
        _self?.Dispose();

        if (_module is not null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (Exception exception) when (exception is JSDisconnectedException or JSException)
            {
            }
        }
    }
}
