/*
 * Shows a floating confirm when someone is here for supervision, and on a visit's detail a section
 * that opens the visit's supervision. The popup asks its turns object which row to show, passing
 * the list's rows and the current time. Either button answers that row. Opening the supervision
 * also puts the row away and navigates to the row's route. The popup subscribes to list changes
 * and navigation on init and unsubscribes in Dispose; on each event it passes the current path to
 * the turns object and re-renders.
 */
using Raldalio.Application;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace EvtaRel.UI.Appointments.Supervision;

/// <summary>
/// Pops up when someone is here for supervision, offering to open it. It re-checks the list
/// whenever the list changes or the worker moves to another page.
/// </summary>
public class SupervisionArrivalPopup : ComponentBase, IDisposable
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Held only hides the output: the event handlers still run, so the turns object keeps
        // receiving each path while the popup is hidden.
        if (Held) return;
        // A null row means there is nothing to show; the time is read fresh on every render.
        var row = _turns.Current(ToDoList.Here, NzClock.Now);
        if (row is null) return;
        __builder.OpenComponent<DsConfirm>(0);
        __builder.AddComponentParameter(1, "Open", (object)(bool)(true));
        __builder.AddComponentParameter(2, "Title", (object)(SupervisionToDoListRows.ArrivalTitle(row)));
        __builder.AddComponentParameter(3, "Body", (object)(SupervisionToDoListRows.ArrivalText(row, NzClock.Today)));
        __builder.AddComponentParameter(4, "ConfirmLabel", "Open the supervision");
        __builder.AddComponentParameter(5, "CancelLabel", "Not now");
        __builder.AddComponentParameter(6, "Floats", (object)(bool)(true));
        __builder.AddComponentParameter(7, "OnConfirm", (object)(EventCallback.Factory.Create(this, () => Open(row))));
        __builder.AddComponentParameter(8, "OnCancel", (object)(EventCallback.Factory.Create(this, () => _turns.Answer(row))));
        // Keying on the row's key makes Blazor build a fresh confirm when a different row takes
        // the place, rather than reusing the previous one.
        __builder.SetKey((object)(row.Key));
        __builder.CloseComponent();
    }
    /// <summary>While set, the popup shows nothing.</summary>
    [Parameter] public bool Held { get; set; }

    protected override void OnInitialized()
    {
        ToDoList.Changed += OnChanged;
        Nav.LocationChanged += OnLocationChanged;
        // Passed once here so the turns object knows the starting page before any list or
        // navigation event arrives.
        SeenWhereTheyAre();
    }

    public void Dispose()
    {
        ToDoList.Changed -= OnChanged;
        Nav.LocationChanged -= OnLocationChanged;
    }

    private void Open(ToDoListRow row)
    {
        // Answered the same way Not now does, and then also removed from the list before the page
        // changes to the row's route.
        _turns.Answer(row);
        ToDoList.PutAway(row.Key);
        Nav.NavigateTo(row.Route, forceLoad: false, replace: false);
    }

    /// <summary>
    /// PathOf reduces the base-relative address to the path the turns object compares against.
    /// </summary>
    private void SeenWhereTheyAre() => _turns.At(ToDoList.Here, SupervisionArrivalTurns.PathOf(Nav.ToBaseRelativePath(Nav.Uri)));

    /// <summary>
    /// These events can be raised outside the renderer's context, so the work is run through
    /// InvokeAsync before StateHasChanged.
    /// </summary>
    private void OnChanged() => InvokeAsync(() =>
    {
        SeenWhereTheyAre();
        StateHasChanged();
    });

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => InvokeAsync(() =>
    {
        SeenWhereTheyAre();
        StateHasChanged();
    });

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ToDoListCount ToDoList { get; set; } = null!;
    private readonly SupervisionArrivalTurns _turns = new();
}

/// <summary>
/// On a visit's detail, the supervision the visit is: who it is with and a button that opens
/// it. Renders nothing when the visit has no supervision.
/// </summary>
public class VisitSupervisionLink : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // A null key means the visit has no supervision, and the whole section is left out.
        var key = SupervisionView.SupervisionKeyOf(this.Detail.Card);
        if (key is not null)
        {
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "avd-sec");
            __builder.AddMarkupContent(2, "<h3 class=\"avd-sh\">Supervision</h3>");
            if (this.Detail.Card.Supervision is { } card)
            {
                // StaffSeat picks the wording: true calls the named person the supervisor, false
                // the staff member; an empty name leaves the line out.
                if (!string.IsNullOrEmpty(card.WithName)) { __builder.OpenElement(3, "span"); __builder.AddAttribute(4, "class", "avd-k"); __builder.AddContent(5, (string)(card.StaffSeat ? $"With {card.WithName}, the supervisor" : $"With {card.WithName}, the staff member")); __builder.CloseElement(); }
            }
            __builder.OpenElement(6, "button");
            __builder.AddAttribute(7, "type", "button");
            __builder.AddAttribute(8, "class", "ds-btn-control");
            __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create(this, () => Open(key)));
            __builder.AddContent(10, "Open the supervision");
            __builder.CloseElement(); // button
            __builder.CloseElement();
        }
    }
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;
    /// <summary>
    /// Uses the same PageOf route that supervision rows on the to-do list point to.
    /// </summary>
    private void Open(string key) => Nav.NavigateTo(SupervisionView.PageOf(key));

    [Inject] private NavigationManager Nav { get; set; } = null!;
}
