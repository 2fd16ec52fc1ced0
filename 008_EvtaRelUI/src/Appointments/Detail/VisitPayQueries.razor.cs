/*
 * Lists a shift's pay queries, each as a button that navigates to its form's route, or a line of
 * guidance when there are none, and offers a raise button when `CanRaise` allows it. Raising calls
 * `StartPayQueryAsync`, hands any refreshed detail up through `OnChanged` and then navigates to
 * the new form; any failure becomes `_problem`, shown as an alert. `_busy` and `_keys` work across
 * the render cycle: each render reports the busy state to `_keys`, `StartAsync` asks for focus
 * back whenever no form was opened, and `OnAfterRenderAsync` puts focus on the raise button once
 * it is owed. With `PayQueries` null the whole section is left out.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// A shift's pay queries and the way to raise another about it, either for
/// oneself or on a worker's behalf. Raising one starts a draft and opens it in
/// Forms.
/// </summary>
public class VisitPayQueries : ComponentBase
{
    /// <summary>
    /// When `PayQueries` is null nothing is rendered and raising is refused.
    /// </summary>
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = default!;
    /// <summary>
    /// Gets the refreshed detail a raise returns, before navigation moves away.
    /// </summary>
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Puts the keyboard back on <see cref="_raise"/> after a raise that did not
    /// open a form.
    /// </summary>
    private readonly DetailRefocus _keys = new();

    /// <summary>
    /// Captured only when the raise button is drawn, which is why the refocus also checks
    /// `CanRaise`.
    /// </summary>
    private ElementReference _raise;
    /// <summary>
    /// Message from the last failed raise; cleared when a new raise starts.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// True while `StartAsync` runs; it blocks a second raise and marks the button `aria-disabled`.
    /// </summary>
    private bool _busy;

    /// <summary>The route of a pay query's form in Forms, named here once.</summary>
    private static string FormRoute(int id) => $"/forms?form={id}";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Hands this render's busy state to `_keys`, which `OnAfterRenderAsync` then checks
        // through `Take`.
        _keys.Drawn(_busy);
        if (Detail.PayQueries is { } pq)
        {
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "avd-sec");
            __builder.OpenElement(2, "h3");
            __builder.AddAttribute(3, "class", "avd-sh");
            __builder.AddContent(4, "Pay queries");
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "avd-shr");
            // The count shows as, for example, "2 raised"; with no rows the span stays empty.
            __builder.AddContent(7, pq.Rows.Count > 0 ? pq.Rows.Count + " raised" : "");
            __builder.CloseElement();
            __builder.CloseElement();
            foreach (var pqq in pq.Rows)
            {
                // Each button's click closure keeps its own row's id; an id of 42 navigates to
                // `/forms?form=42`.
                int id = pqq.FormRecordId;
                __builder.OpenElement(8, "button");
                __builder.AddAttribute(9, "type", "button");
                __builder.AddAttribute(10, "class", "avd-exp");
                __builder.AddAttribute(11, "title", "Open it in Forms");
                __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(FormRoute(id))));
                __builder.OpenElement(13, "span");
                __builder.AddAttribute(14, "class", "avd-er");
                __builder.OpenElement(15, "b");
                // A query with no reference yet shows as "Draft pay query".
                __builder.AddContent(16, pqq.Reference ?? "Draft pay query");
                __builder.CloseElement();
                __builder.OpenElement(17, "span");
                __builder.AddAttribute(18, "class", "avd-k");
                __builder.AddContent(19, pqq.State);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            if (pq.Rows.Count == 0)
            {
                __builder.OpenElement(20, "span");
                __builder.AddAttribute(21, "class", "avd-k");
                // A non-null `ForName` means the query is raised for that worker, so the text
                // changes to the locked-period message naming them.
                __builder.AddContent(22, pq.ForName is null ? "If this shift's pay looks wrong, raise a pay query. It shows how the pay was worked out."
                    : "This pay period is locked. A pay query you raise for " + pq.ForName + " goes straight to payroll.");
                __builder.CloseElement();
            }
            if (_problem is not null)
            {
                __builder.OpenElement(23, "div");
                __builder.AddAttribute(24, "class", "avd-problem");
                __builder.AddAttribute(25, "role", "alert");
                __builder.AddContent(26, _problem);
                __builder.CloseElement();
            }
            if (pq.CanRaise)
            {
                __builder.OpenElement(27, "div");
                __builder.AddAttribute(28, "class", "avd-acts");
                __builder.OpenElement(29, "button");
                __builder.AddAttribute(30, "type", "button");
                __builder.AddAttribute(31, "class", "dcancel");
                // `aria-disabled` is set when there is a reason not to raise or a raise is
                // running; there is no `disabled` attribute, so clicks still reach `StartAsync`,
                // which repeats these checks.
                __builder.AddAttribute(32, "aria-disabled", pq.RaiseWhy is null && !_busy ? (string?)null : "true");
                // A null `RaiseWhy` leaves the title off; otherwise the reason also shows as the
                // tooltip.
                __builder.AddAttribute(33, "title", pq.RaiseWhy);
                __builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartAsync));
                __builder.AddElementReferenceCapture(35, (__value) => { _raise = __value; });
                __builder.AddContent(36, pq.ForName is string who ? "Raise a pay query for " + who : "Query my pay");
                __builder.CloseElement();
                if (pq.RaiseWhy is { } why)
                {
                    __builder.OpenElement(37, "span");
                    __builder.AddAttribute(38, "class", "avd-k");
                    __builder.AddContent(39, why);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }

    /// <summary>Puts the keyboard back on <see cref="_raise"/> once it is
    /// drawn again, when a focus is owed.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is given only when `_keys` says it is owed and the button exists; a failure to
        // focus is ignored.
        if (_keys.Take(_busy) && Detail.PayQueries is { CanRaise: true })
            try { await _raise.FocusAsync(); } catch { }
    }

    /// <summary>
    /// Raises a draft and, on landing, opens it in Forms, where it is carried
    /// on. The draft stays a draft until someone sends it.
    /// </summary>
    private async Task StartAsync()
    {
        // Repeats the render's conditions, so a click on a button that only looks disabled does
        // nothing.
        if (_busy || Detail.PayQueries is not { CanRaise: true, RaiseWhy: null }) return;
        _busy = true; _problem = null;
        var opened = false;
        try
        {
            // The request carries only the shift key, with no version.
            var result = await Api.StartPayQueryAsync(new ApptStartPayQueryRequest { Key = Detail.Card.Key });
            if (result.Problem is { } fail) { _problem = fail; return; }
            // The refreshed detail goes to the parent before navigating, so the parent holds the
            // new state.
            if (result.Shift is { } detail) await OnChanged.InvokeAsync(detail);
            // `opened` is set only when a form id comes back; a result with neither a problem nor
            // an id leaves focus owed to the button.
            if (result.FormRecordId is { } form) { opened = true; Nav.NavigateTo(FormRoute(form)); }
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally
        {
            // Cleared in `finally`, so every path, including an exception, lets the button be used
            // again.
            _busy = false;
            // Keeps the keyboard on the button unless the form was opened.
            if (!opened) _keys.Want();
        }
    }
}
