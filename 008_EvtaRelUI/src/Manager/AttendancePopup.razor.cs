using System;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Session;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The <i>Attendance Required</i> popup — a dialog drawn by <see cref="DsConfirm"/>, asking about
/// one visit at a time. The visit asked about, and its wording, come from
/// <see cref="AttendancePromptTurns"/> and <see cref="AttendancePromptRules"/>.</summary>
public class AttendancePopup : ComponentBase, IDisposable
{
    [Inject] private SessionLockMonitor Lock { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ToDoListCount ToDoList { get; set; } = default!;

    private readonly AttendancePromptTurns _turns = new();

    protected override void OnInitialized()
    {
        ToDoList.VisitsRead += OnChanged;
        ToDoList.Changed += OnChanged;
        Lock.Changed += OnChanged;
        // Each handler is removed in Dispose, because these services can outlive the component and
        // would otherwise keep it alive and keep calling it.
        Auth.Cleared += OnSittingEnded;
        Nav.LocationChanged += OnLocationChanged;
    }

    public void Dispose()
    {
        ToDoList.VisitsRead -= OnChanged;
        ToDoList.Changed -= OnChanged;
        Lock.Changed -= OnChanged;
        Auth.Cleared -= OnSittingEnded;
        Nav.LocationChanged -= OnLocationChanged;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The lock's cover already has the screen — two dialogs would be one too many. This
        // prompt waits behind it, and returns once the cover is gone.
        if (Lock.IsCovered) return;

        // The turns decide which visit, if any, is asked about now.
        var now = NzClock.Now;
        // Returns null when no visit is due for a prompt, and the answer can depend on the current
        // page, which is why navigation triggers a redraw.
        var row = _turns.Current(ToDoList.Visits, now, Nav.Uri);
        if (row is null) return;

        __builder.OpenComponent<DsConfirm>(0);
        __builder.AddComponentParameter(1, "Open", true);
        __builder.AddComponentParameter(2, "Title", AttendancePromptRules.Title(row));
        __builder.AddComponentParameter(3, "Body", AttendancePromptRules.Body(row));
        __builder.AddComponentParameter(4, "ConfirmLabel", AttendancePromptRules.Go(row));
        __builder.AddComponentParameter(5, "CancelLabel", "Not now");
        __builder.AddComponentParameter(6, "Floats", true);
        // The row is captured per render, so the button acts on the visit that was on screen when
        // it was clicked.
        __builder.AddComponentParameter(7, "OnConfirm", EventCallback.Factory.Create(this, () => Open(row!)));
        // "Not now" records an answer for this visit only; the turns can then move on to the next
        // visit.
        __builder.AddComponentParameter(8, "OnCancel", EventCallback.Factory.Create(this, () => _turns.Answer(row!)));
        // Keyed by the visit, so each visit's prompt is a dialog of its own.
        __builder.SetKey(row.Key);
        __builder.CloseComponent();
    }

    /// <summary>Confirming answers the prompt and opens the visit.</summary>
    private void Open(ToDoListRow row)
    {
        _turns.Answer(row);
        Nav.NavigateTo(row.Route);
    }

    /// <summary>
    /// Events can be raised off the renderer's context, so the redraw goes through InvokeAsync.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);

    /// <summary>When the sign-in is cleared, the prompt's turns start afresh.</summary>
    private void OnSittingEnded()
    {
        // The next person to sign in is asked about their visits from the start, not after the
        // last user's answers.
        _turns.Clear();
        OnChanged();
    }

    /// <summary>A navigation redraws the prompt, since which visit is asked about depends on the
    /// page on screen.</summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e) => OnChanged();
}
