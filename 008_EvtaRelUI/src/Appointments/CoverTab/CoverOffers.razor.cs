/*
 * Lists the offers made for an open seat, with each offer's state, time and time left, and lets
 * the user withdraw an offer that is still live when CanChange is set and the offer is named. A
 * withdrawal goes through the API client under a _busy guard. A refusal or failure shows its
 * message on that worker's row, or above the rows if no offer for that worker remains, and asks
 * for focus on it. Success raises OnChanged and waits for a new Offers list before moving focus.
 * After each render, a lazily created CoverFocus moves focus, and the set of rows with a withdraw
 * button is compared with the previous pass so focus can leave a button that has vanished.
 */
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.CoverTab;

// The offers the open seat has had out, and what they said.
public partial class CoverOffers : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Created on first need in OnAfterRenderAsync, and disposed in DisposeAsync only if it was
    /// ever created.
    /// </summary>
    private CoverFocus _focus;
    private string _problem;
    /// <summary>
    /// Worker whose row shows _problem. If no offer for that worker remains, the message shows
    /// above the rows instead. The two conditions exclude each other, so only one element with id
    /// acv-offers-problem is rendered.
    /// </summary>
    private int? _problemFor;
    private bool _busy;
    /// <summary>
    /// Set after a successful withdraw, and turned into _focusNow only when a new Offers list
    /// arrives.
    /// </summary>
    private bool _focusOnData;
    private bool _focusNow;
    /// <summary>
    /// Asks the next after-render pass to focus the message. It takes precedence over the other
    /// focus requests.
    /// </summary>
    private bool _focusProblem;
    /// <summary>
    /// Last Offers instance seen, compared by reference, so a re-render with the same list does not
    /// count as new data.
    /// </summary>
    private IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptOfferDto> _seen;

    // The workers whose rows carry a withdraw button, as of the latest and the
    // previous drawing pass.
    private HashSet<int> _drawn = new();

    private HashSet<int> _wasDrawn = new();
    [Inject] private IJSRuntime Js { get; set; }
    [Inject] private IRaldalioApiClient Api { get; set; }
    [Parameter, EditorRequired] public Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto Seat { get; set; } = default!;
    [Parameter, EditorRequired] public IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptOfferDto> Offers { get; set; } = Array.Empty<Raldalio.Application.DTOs.AppointmentCentre.ApptOfferDto>();
    [Parameter] public DateTime Now { get; set; }

    /// <summary>
    /// A Now left at default(DateTime) means none was passed, so the clock is read instead.
    /// </summary>
    private DateTime At =>
        Now != default ? Now : NzClock.Now;
    [Parameter] public bool CanChange { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public EventCallback<string> OnRefused { get; set; }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Worked out on every render with the same test as live below, so it matches exactly the
        // rows that get a withdraw button.
        _drawn = Offers.Where(o => CanChange && ! o.Unnamed && CoverBoard.OfferLive(o, At))
                         .Select(o => o.WorkerId).ToHashSet();

        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "acv-sec");
        __builder.AddAttribute(2, "aria-labelledby", "acv-offers-head");

        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "acv-sh");
        __builder.OpenElement(5, "span");
        __builder.AddAttribute(6, "class", "acv-stt");
        __builder.AddAttribute(7, "id", "acv-offers-head");
        // tabindex -1 lets script focus the heading without adding it to the tab order.
        __builder.AddAttribute(8, "tabindex", "-1");
        __builder.AddContent(9, "Offers");
        __builder.CloseElement();
        if (Offers.Count > 0)
        {
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "acv-k");
            __builder.AddContent(12, Offers.Count);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        var problemLocal = _problem;
        if (problemLocal is not null && ! Offers.Any(o => o.WorkerId == _problemFor))
        {
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "acv-problem");
            __builder.AddAttribute(15, "role", "alert");
            __builder.AddAttribute(16, "id", "acv-offers-problem");
            __builder.AddAttribute(17, "tabindex", "-1");
            __builder.AddContent(18, problemLocal);
            __builder.CloseElement();
        }

        foreach (var o in Offers)
        {
            var state = CoverBoard.OfferState(o, At);
            // The button appears only when the offer is live at At, changes are allowed and the
            // offer is named.
            bool live = CoverBoard.OfferLive(o, At) && CanChange && ! o.Unnamed;
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "acv-ofr");
            __builder.AddAttribute(21, "data-t", state.Tone == CoverBoard.Tone.Quiet ? "muted" : null);
            __builder.AddAttribute(22, "data-act", live ? "1" : null);
            __builder.OpenElement(23, "b");
            __builder.AddContent(24, o.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(25, "\r\n            ");
            __builder.OpenElement(26, "span");
            __builder.AddAttribute(27, "class", "acv-k acv-ost");
            __builder.AddAttribute(28, "data-t", CoverBoard.ToneKey(state.Tone));
            __builder.AddContent(29, state.Text);
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\r\n            ");
            __builder.OpenElement(31, "span");
            __builder.AddAttribute(32, "class", "acv-k");
            __builder.AddContent(33, CoverBoard.OfferAt(o.At));
            __builder.CloseElement();
            __builder.AddMarkupContent(34, "\r\n            ");
            __builder.OpenElement(35, "span");
            __builder.AddAttribute(36, "class", "acv-k acv-left");
            __builder.AddContent(37, CoverBoard.OfferLeft(o, At));
            __builder.CloseElement();
            if (live)
            {
                __builder.OpenElement(38, "button");
                __builder.AddAttribute(39, "type", "button");
                __builder.AddAttribute(40, "class", "acv-btn acv-wd");
                __builder.AddAttribute(41, "aria-disabled", _busy ? "true" : null);
                __builder.AddAttribute(42, "aria-label", "Withdraw the offer to " + o.Name);
                // The lambda captures this iteration's offer, because a foreach variable is fresh
                // on each pass.
                __builder.AddAttribute(43, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => WithdrawAsync(o)));
                __builder.AddContent(44, "Withdraw");
                __builder.CloseElement();
            }
            var problemLocal2 = _problem;
            if (_problemFor == o.WorkerId && problemLocal2 is not null)
            {
                __builder.OpenElement(45, "div");
                __builder.AddAttribute(46, "class", "acv-problem");
                __builder.AddAttribute(47, "role", "alert");
                __builder.AddAttribute(48, "id", "acv-offers-problem");
                __builder.AddAttribute(49, "tabindex", "-1");
                __builder.AddContent(50, problemLocal2);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        if (Offers.Count == 0)
        {
            __builder.AddMarkupContent(51, "<div class=\"acv-k acv-empty\">Nobody has been offered this shift.</div>");
        }
        __builder.CloseElement();
    }
    protected override void OnParametersSet()
    {
        // The same list instance means no new data came back, so any pending focus request is left
        // alone.
        if (ReferenceEquals(Offers, _seen))
        {
            return;
        }

        _seen = Offers;
        if (_focusOnData)
        {
            _focusOnData = false;
            _focusNow = true;
        }
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // A row that was there when the data came back and is not now has had
        // its button taken away out from under the focus.
        bool stepOff = ! _busy && _wasDrawn.Any(id => ! _drawn.Contains(id));
        // Runs on every pass, including the first, so the next comparison is always against the
        // pass just drawn.
        _wasDrawn = _drawn;
        // Example: previous pass {4, 7}, this pass {7}, so worker 4's button has gone and focus
        // may move to the heading. This is skipped while busy, or when another focus request
        // already covers this pass.
        if (stepOff && ! _focusProblem && ! _focusNow)
        {
            _focus ??= new CoverFocus(Js);
            await _focus.FirstAsync(onlyIfLost: true, "acv-offers-head");
        }

        if (_focusProblem)
        {
            _focusProblem = false;
            _focus ??= new CoverFocus(Js);
            // Tries the message first and falls back to the heading, then returns so that a
            // pending _focusNow is not also served on this pass.
            await _focus.FirstAsync(onlyIfLost: true, "acv-offers-problem", "acv-offers-head");
            return;
        }
        if (! _focusNow)
        {
            return;
        }

        _focusNow = false;
        _focus ??= new CoverFocus(Js);
        await _focus.FirstAsync(onlyIfLost: true, "acv-offers-head");
    }
    /// <summary>
    /// Ignored while busy. Otherwise it clears any earlier message before the call.
    /// </summary>
    private async Task WithdrawAsync(Raldalio.Application.DTOs.AppointmentCentre.ApptOfferDto offer)
    {
        if (_busy)
        {
            return;
        }

        _busy = true;
        _problem = null;
        _problemFor = null;

        try
        {
            var result = await Api.WithdrawSeatOfferAsync(new Raldalio.Application.DTOs.AppointmentCentre.ApptWithdrawOfferRequest
            {
                Key = Seat.Key,
                WorkerId = offer.WorkerId,
            });
            // A refusal pins its message to the worker's row, tells the parent, and asks for focus
            // on the message.
            if (result.Problem is { } refusal)
            {
                _problem = refusal;
                _problemFor = offer.WorkerId;
                await OnRefused.InvokeAsync(refusal);
                _focusProblem = true;
                return;
            }

            // Focus is deferred until the parent passes a new Offers list, which OnParametersSet
            // turns into _focusNow.
            _focusOnData = true;
            await OnChanged.InvokeAsync();
            return;
        }
        catch (Exception ex)
        {
            // An exception is shown like a refusal but does not raise OnRefused.
            _problem = ex.ToUserMessage();
            _problemFor = offer.WorkerId;
            _focusProblem = true;
            return;
        }
        finally
        {
            // Cleared on every path, so the buttons become usable again after any outcome.
            _busy = false;
        }
    }
    public async ValueTask DisposeAsync()
    {
        if (_focus is not null)
        {
            await _focus.DisposeAsync();
        }
    }
}
