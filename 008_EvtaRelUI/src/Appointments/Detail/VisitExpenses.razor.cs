using System;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>The expense records linked to this shift, each opening its
/// form, and a button that creates a new one and opens it. The section
/// shows when there are linked records, or when the shift has a worker
/// and has started. A failure shows its server reason.</summary>
public class VisitExpenses : ComponentBase
{
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;

    /// <summary>Whether creating starts on its own, once, without
    /// being pressed.</summary>
    [Parameter] public bool StartNow { get; set; }
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The Forms page opened on the given form record.</summary>
    private static string FormRoute(int id) => $"/forms?form={id}";

    /// <summary>Tracks whether focus should go back to the create
    /// button after its own work.</summary>
    private readonly DetailRefocus _keys = new();
    private ElementReference _create;
    private string? _problem;
    private bool _busy;
    private bool _startedNow;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Called on every render, busy or not, so the refocus tracker sees each busy state before
        // OnAfterRenderAsync asks it.
        _keys.Drawn(_busy);
        if (Detail.Expenses is not { } expenses) return;
        // With no linked records the section still shows once the shift has a worker and its start
        // is at or before now, so an expense can be created; a future or unassigned shift with
        // none shows nothing.
        if (expenses.Rows.Count <= 0
            && (Detail.Card.WorkerId is null || !(Detail.Card.Start <= NzClock.Now)))
            return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "avd-sec");
        builder.OpenElement(2, "h3");
        builder.AddAttribute(3, "class", "avd-sh");
        builder.AddContent(4, "Expenses");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "avd-shr");
        // The count is left empty rather than "0 linked" when nothing is linked.
        builder.AddContent(7, expenses.Rows.Count > 0 ? expenses.Rows.Count + " linked" : "");
        builder.CloseElement();
        builder.CloseElement();

        foreach (var row in expenses.Rows)
        {
            var (title, sub, amount) = DetailRows.Expense(row);
            // Copied into a local so each row's click handler navigates to that row's own form.
            var id = row.FormRecordId;
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "avd-exp");
            builder.AddAttribute(11, "title", "Open it in Forms");
            builder.AddAttribute(12, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(FormRoute(id))));
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "avd-er");
            builder.OpenElement(15, "b");
            builder.AddContent(16, title);
            builder.CloseElement();
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "avd-k");
            builder.AddContent(19, sub);
            builder.CloseElement();
            builder.CloseElement();
            if (amount != null)
            {
                builder.OpenElement(20, "b");
                builder.AddAttribute(21, "class", "avd-amt");
                builder.AddContent(22, amount);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (expenses.Rows.Count == 0)
        {
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "avd-k");
            // "None yet." wording is kept for a shift that is on now; otherwise the shift is
            // treated as over and none are linked.
            builder.AddContent(25, DetailWords.OnNow(Detail.Card, NzClock.Now)
                ? (expenses.CanCreate ? "None yet. One created here links to this shift." : "None yet.")
                : "None linked.");
            builder.CloseElement();
        }

        if (_problem is { } problem)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "avd-problem");
            builder.AddAttribute(28, "role", "alert");
            builder.AddContent(29, problem);
            builder.CloseElement();
        }

        if (expenses.CanCreate)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "avd-acts");
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "type", "button");
            builder.AddAttribute(34, "class", "dcancel");
            // The button stays clickable and focusable while blocked or busy; only aria-disabled
            // marks it, and StartAsync itself refuses the click.
            builder.AddAttribute(35, "aria-disabled", expenses.CreateWhy == null && !_busy ? null : "true");
            // A null reason writes no title attribute.
            builder.AddAttribute(36, "title", expenses.CreateWhy);
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PressAsync));
            // The reference is refreshed on each render so focus goes to the button actually
            // drawn.
            builder.AddElementReferenceCapture(38, value => _create = value);
            builder.AddContent(39, "Create expense");
            builder.CloseElement();
            if (expenses.CreateWhy is { } why)
            {
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "avd-k");
                builder.AddContent(42, why);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>When asked to start now, creates the expense once as
    /// soon as nothing stops it.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // StartNow triggers creation at most once per component instance, even if parameters
        // arrive again with it still true.
        if (!StartNow || _startedNow) return;
        // Set before the check below, so a shift that cannot create yet is not retried on later
        // parameter sets.
        _startedNow = true;
        if (Detail.Expenses is { CanCreate: true, CreateWhy: null })
            await StartAsync(false);
    }

    /// <summary>Puts focus back on the create button when a refocus
    /// was asked for and the button is drawn.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is only tried when the create button is drawn; a failing focus is ignored.
        if (_keys.Take(_busy) && Detail.Expenses is { CanCreate: true })
            try { await _create.FocusAsync(); }
            catch { /* The page is leaving. */ }
    }

    private Task PressAsync() => StartAsync(true);

    /// <summary>Creates the expense, reports the reloaded shift, and
    /// opens the created form when the server returns one. A failure
    /// shows with its server reason.</summary>
    private async Task StartAsync(bool pressed)
    {
        // Guards against a double press while a create is under way and re-checks that creating is
        // still allowed.
        if (_busy || Detail.Expenses is not { CanCreate: true, CreateWhy: null }) return;
        _busy = true;
        // Clears the previous failure so a retry does not keep showing it.
        _problem = null;
        var opened = false;
        try
        {
            var result = await Api.StartVisitExpenseAsync(new ApptStartExpenseRequest { Key = Detail.Card.Key });
            // A server reason stops here: no reload is reported and no form is opened.
            if (result.Problem is { } problem) { _problem = problem; return; }
            // The parent receives the reloaded shift before any navigation, so the page is up to
            // date if the user comes back.
            if (result.Shift is { } shift) await OnChanged.InvokeAsync(shift);
            if (result.FormRecordId is { } form)
            {
                // Marks that the page is leaving, so no refocus is asked for.
                opened = true;
                Nav.NavigateTo(FormRoute(form));
            }
        }
        catch (Exception x) { _problem = x.ToUserMessage(); }
        finally
        {
            _busy = false;
            // Still on this page after a press: give focus back to the
            // button the press came from.
            if (pressed && !opened) _keys.Want();
        }
    }
}
