using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.CoverTab;

/// <summary>
/// What a clerk may do to a seat's cover. These are the same two calls the cards in the detail offer, and the refusal is the server's, not one restated in the browser.
/// </summary>
/// <remarks>
/// <para>
/// The version start and end edits carry is the one this control renders from. After a write lands, the dialog's reload hands back a card with a higher one, and if the control is still showing the version the caller read, the next edit goes out stale, is refused, and refreshes that card away while the card being edited remains. So a successful write records what it was edited against beside the read it returned, and the token stays that for as long as the parameter has come back unchanged.
/// </para>
/// </remarks>
public class CoverSeatActions : ComponentBase, IAsyncDisposable
{
    const int ReasonMax = 500;

    [Parameter, EditorRequired] public ApptShiftCardDto Seat { get; set; } = default!;
    [Parameter] public bool CanChange { get; set; }

    [Inject] EditorRegistry Editors { get; set; } = default!;
    [Inject] IJSRuntime Js { get; set; } = default!;
    [Inject] IRaldalioApiClient Api { get; set; } = default!;
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public EventCallback<string> OnRefused { get; set; }

    CoverPriority _shown = CoverPriority.Normal;
    bool _busy, _clearing, _focusReason, _focusClear;
    string? _problem;
    string _reason = "";
    ElementReference _reasonBox;
    CoverFocus? _focus;

    IDisposable? _tracked;
    // The card the parent handed in last, kept to notice when a new one truly arrives.
    ApptShiftCardDto? _followed;
    // What the last landed write was edited against, with the read it returned. Kept beside it, because a lagging table can hand the parent back the one it held before.
    (string Key, int Version, ApptShiftCardDto Edited)? _after;

    // The priority the card carries, or the normal one when it has none.
    CoverPriority Current => Seat.CoverPriority ?? CoverPriority.Normal;

    // Every write the server accepted is the card this component belongs to before it, with a higher version. So that version is the one that applies now, not the one handed in, which stays current until the parent's table is reloaded; editing against it again would go out stale and come back refused. When the parent does answer with its own read, that read is what is said here.
    (string Key, int Version) Token => _after is { } a && ReferenceEquals(a.Edited, Seat)
        ? (a.Key, a.Version)
        : (Seat.Key, Seat.Version);

    // The edit with something typed in it. The priority picker is not one: a pick is saved the moment it is made.
    bool HoldsTyping => _clearing && _reason.Trim().Length > 0;

    string? Busy => _busy ? "true" : null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without CanChange nothing renders at all, so neither call can be started from this
        // control.
        if (!CanChange) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "acv-acts");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "acv-prl");
        builder.AddMarkupContent(4, "<span class=\"acv-k\">Priority</span>\r\n            ");
        builder.OpenElement(5, "select");
        builder.AddAttribute(6, "class", "acv-sel");
        builder.AddAttribute(7, "id", "acv-prio");
        builder.AddAttribute(8, "aria-disabled", Busy);
        builder.AddAttribute(9, "value", BindConverter.FormatValue(_shown));
        builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder<CoverPriority>(this, new Func<CoverPriority, Task>(PriorityAsync), _shown));
        // Lets the binder keep the DOM value in step with _shown, so a restore after a refusal
        // shows in the select.
        builder.SetUpdatesAttributeName("value");
        foreach (var choice in CoverBoard.Priorities)
        {
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", choice);
            builder.AddContent(13, CoverBoard.PriorityWords(choice));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n        <span class=\"acv-gap\"></span>");
        if (!_clearing)
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "acv-btn");
            builder.AddAttribute(18, "id", "acv-clear");
            builder.AddAttribute(19, "aria-disabled", Busy);
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenClear));
            builder.AddContent(21, "Clear as not needed");
            builder.CloseElement();
        }
        builder.CloseElement();

        // A problem shows either here or inside the open form, never both.
        if (_problem is { } shownProblem && !_clearing)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "acv-problem");
            builder.AddAttribute(24, "role", "alert");
            builder.AddContent(25, shownProblem);
            builder.CloseElement();
        }

        if (!_clearing) return;

        builder.OpenElement(26, "section");
        builder.AddAttribute(27, "class", "acv-form");
        builder.AddAttribute(28, "aria-labelledby", "acv-clr-head");
        builder.AddAttribute(29, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
        builder.AddMarkupContent(30, "<div class=\"acv-sh\"><span class=\"acv-stt\" id=\"acv-clr-head\">Clear as not needed</span></div>\r\n            ");
        builder.OpenElement(31, "label");
        builder.AddAttribute(32, "class", "dfield");
        builder.AddMarkupContent(33, "<span class=\"dlab\"><span>Why it is not needed</span></span>\r\n                ");
        builder.OpenElement(34, "textarea");
        builder.AddAttribute(35, "rows", "3");
        // The browser enforces this limit. The server still checks it and may refuse.
        builder.AddAttribute(36, "maxlength", ReasonMax);
        builder.AddAttribute(37, "value", BindConverter.FormatValue(_reason));
        builder.AddAttribute(38, "oninput", EventCallback.Factory.CreateBinder(this, value => _reason = value, _reason));
        builder.SetUpdatesAttributeName("value");
        builder.AddElementReferenceCapture(39, element => _reasonBox = element);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n            ");
        builder.OpenComponent<DsGrammar>(41);
        builder.AddComponentParameter(42, "Value", _reason);
        builder.AddComponentParameter(43, "Label", "Why it is not needed");
        builder.CloseComponent();
        builder.AddMarkupContent(44, "\r\n            ");
        builder.AddMarkupContent(45, "<span class=\"acv-k\">Nobody is paid for it, it is not claimed, and any live offer is withdrawn.</span>");
        if (_problem is { } formProblem)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "acv-problem");
            builder.AddAttribute(48, "role", "alert");
            builder.AddContent(49, formProblem);
            builder.CloseElement();
        }
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "acv-fbar");
        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "type", "button");
        builder.AddAttribute(54, "class", "acv-btn");
        builder.AddAttribute(55, "aria-disabled", Busy);
        builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseClear));
        builder.AddContent(57, "Back");
        builder.CloseElement();
        builder.AddMarkupContent(58, "\r\n                ");
        builder.OpenElement(59, "button");
        builder.AddAttribute(60, "type", "button");
        builder.AddAttribute(61, "class", "acv-btn");
        builder.AddAttribute(62, "data-t", "fill");
        // A reason of only spaces disables the button. ClearAsync checks the trimmed text again
        // because a click can still arrive.
        builder.AddAttribute(63, "disabled", _reason.Trim().Length == 0);
        builder.AddAttribute(64, "aria-disabled", Busy);
        builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
        builder.AddContent(66, "Clear the open shift");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
        => _tracked = Editors.Track(() => HoldsTyping ? "Cover (why the shift is not needed)" : null,
                                    Lifetime?.Closed ?? CancellationToken.None);

    protected override void OnParametersSet()
    {
        // While a call is out the shown value is one already asked for, and the old card must not put it back before it comes back refused or not.
        if (!_busy && !ReferenceEquals(Seat, _followed)) Follow();
    }

    void Follow()
    {
        _followed = Seat;
        // An edit in flight never reaches here, so a pick the server has not answered yet is never
        // overwritten.
        _shown = Current;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_focusReason)
        {
            _focusReason = false;
            // The box may already be gone, or the circuit may be unable to run JS. Either way a
            // missed focus is dropped.
            try { await _reasonBox.FocusAsync(); } catch (InvalidOperationException) { } catch (JSException) { }
        }
        else if (_focusClear)
        {
            _focusClear = false;
            // Created on first use only. DisposeAsync releases it only if it exists.
            _focus ??= new CoverFocus(Js);
            // The clear button exists again only after the form has closed and rendered, which is
            // why this waits for after-render.
            await _focus.FirstAsync(false, "acv-clear");
        }
    }

    // The priority is saved as it is picked.
    async Task PriorityAsync(CoverPriority picked)
    {
        // A pick of the value already shown is the binder re-reporting it, not a change, so no
        // call goes out. While a call is out a second pick is dropped rather than queued.
        if (_busy || picked == _shown) return;

        var was = _shown;
        var on = Seat;
        // The token is taken before anything changes. When the card on screen is the one the last
        // landed write was edited against, the version is the one that write returned.
        var (key, version) = Token;

        // The pick shows at once. The finally block decides whether it stays.
        _shown = picked;
        _busy = true;
        _problem = null;

        // A refusal and a failure both leave the old priority in the control. Only that case puts it back, and only while the control is still showing the card the pick was made on; a lagging table has handed a different card, and the control has followed it, so restoring would put one shift's priority on another's select.
        var landed = false;

        try
        {
            var r = await Api.SetSeatPriorityAsync(new ApptSetPriorityRequest { Key = key, Version = version, Priority = picked });
            var refused = r.Problem;
            if (refused is not null)
            {
                _problem = refused;
                await OnRefused.InvokeAsync(refused);
                return;
            }

            landed = true;
            // The key is kept together with the card this pick was made on (not the one on screen
            // now). Token uses it only while the parent keeps handing back that same card. A reply
            // with no card records nothing, and the next edit uses the card's own version.
            if (r.Shift?.Card is { } card) _after = (card.Key, card.Version, on);
            await OnChanged.InvokeAsync();
        }
        catch (Exception e)
        {
            _problem = e.ToUserMessage();
        }
        finally
        {
            _busy = false;
            // When the parent handed in a new card during the call, OnParametersSet skipped it
            // because _busy was set. Following it here is the only catch-up, and it wins over
            // restoring the old pick.
            if (!ReferenceEquals(Seat, on)) Follow();
            else if (!landed) _shown = was;
        }
    }

    void OpenClear()
    {
        if (_busy) return;
        _problem = null;
        _clearing = true;
        // Focus moves after the render that creates the textarea, since _reasonBox is captured
        // only then.
        _focusReason = true;
    }

    void CloseClear()
    {
        // Back and Escape do nothing while a call is out, so the form cannot close under a pending
        // clear.
        if (_busy) return;
        _clearing = false;
        _reason = "";
        _problem = null;
        // Returns focus to the button that opened the form.
        _focusClear = true;
    }

    void OnKey(KeyboardEventArgs e)
    {
        // Escape goes through CloseClear, so it is ignored while busy too.
        if (e.Key == "Escape") CloseClear();
    }

    async Task ClearAsync()
    {
        var reason = _reason.Trim();
        if (_busy || reason.Length == 0) return;

        _busy = true;
        _problem = null;
        try
        {
            // The token is read inside try, so a failure reading it shows as a problem rather than
            // escaping.
            var (key, version) = Token;
            var r = await Api.ClearSeatAsync(new ApptClearSeatRequest { Key = key, Version = version, Reason = reason });
            var refused = r.Problem;
            if (refused is not null)
            {
                // A refusal keeps the form open with the typed reason so it can be resent.
                _problem = refused;
                await OnRefused.InvokeAsync(refused);
                return;
            }

            // Only a landed clear closes the form and drops the reason. That also stops the editor
            // tracker from reporting unsaved text.
            _clearing = false;
            _reason = "";
            await OnChanged.InvokeAsync();
        }
        catch (Exception e)
        {
            _problem = e.ToUserMessage();
        }
        finally { _busy = false; }
    }

    public async ValueTask DisposeAsync()
    {
        // Unregisters from the editor registry even if the window lifetime never closed.
        _tracked?.Dispose();
        if (_focus is not null) await _focus.DisposeAsync();
    }
}
