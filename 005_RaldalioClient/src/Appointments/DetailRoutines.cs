using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Enums;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// One routine question as the page reads it: what it stands at, in words, and whether
/// it is required.
/// </summary>
public sealed record DetailRoutineRow(
    string State, string Mark, string Words, string Name, string Priority, bool Must, string? Time, string By);

/// <summary>
/// The routines of a shift, as the detail page shows them.
/// </summary>
public static class DetailRoutines
{
    /// <summary>
    /// "Morning · 7:30 am–12:30 pm": the label, with the hours when both are known.
    /// </summary>
    public static string Window(ApptRoutineWindowDto w) =>
        w.Start is { } from && w.End is { } till
            ? w.Label + " · " + RosterView.Span(from, till)
            : w.Label;

    /// <summary>
    /// One question: its state, mark, words, name and priority, and when it is due.
    /// </summary>
    public static DetailRoutineRow Row(ApptRoutineItemDto x)
    {
        // The owner is appended only when Whose is non-empty, so a blank name never leaves a
        // dangling separator.
        var name = x.Whose is { Length: > 0 } whose ? x.Name + " · " + whose : x.Name;
        // Left null when nobody is assigned. Undone and Planned rows then carry no words, and
        // Unrecorded drops its suffix.
        var by = x.By is { } who ? who.WorkerName + " " + RosterView.Span(who.Start, who.End) : null;

        // Unrecorded and Done carry no word of their own, so the mark and the words speak for
        // them.
        var (state, word, words) = x.State switch
        {
            RoutineItemState.Undone => ("due", "Due", by),
            RoutineItemState.Uncovered => ("risk", "Not covered", "No shift in its window does it"),
            RoutineItemState.Unrecorded => ("unrecorded", null, "Not recorded yet" + (by is null ? "" : " · " + by)),
            RoutineItemState.AsNeeded => ("asneeded", "As needed", null),
            RoutineItemState.Done => ("done", null, PanelRoutines.Answer(x, false)),
            RoutineItemState.NotDone => ("notdone", "Not done", PanelRoutines.Answer(x, false)),
            _ => ("planned", "Planned", by)
        };

        // A due time shows only on an Undone question that has a DueBy.
        return new DetailRoutineRow(
            state, PanelRoutines.Glyph(x.State), word, name,
            ShiftRoutines.PriorityWords(x.Priority), x.Priority == MyPlanRoutinePriority.Required,
            x.State == RoutineItemState.Undone && x.DueBy is { } due ? "by " + RosterView.Clock(due) : null,
            words);
    }
}
