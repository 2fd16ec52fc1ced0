using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using EvtaRel.UI.Profile.Assessment.Domain;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// A goal or support need as it sits on the page - a do line, not a book.
/// One line answers the question this page exists for, *what is being worked
/// on,* with the state and the number alongside.
/// </summary>
public partial class ObjectiveRow : ComponentBase
{
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = default!;
    [Parameter, EditorRequired] public PlanAssessmentObjectiveDto Objective { get; set; } = default!;

    /// <summary>Open the row for editing.</summary>
    private void Open() => Session.GoTo(Session.Place with
    {
        Page = Objective.ObjectiveType == MyPlanObjectiveType.SupportNeed ? DomainPage.SupportNeed : DomainPage.Goal,
        ItemKey = Objective.Key,
        SubKey = null
    });

    /// <summary>The rungs reached and the milestones done, on one line, or <see langword="null"/> when there are neither.</summary>
    public static string? Progress(PlanAssessmentObjectiveDto o)
    {
        var parts = new List<string>();

        var all = o.MarkerGroups.SelectMany(g => g.Markers).ToList();
        if (all.Count > 0)
        {
            // Example: 5 markers with 3 reached gives "3 of 5 rungs reached"; a single marker
            // reads "rung".
            var reached = all.Count(PlanStepTickRules.Reached);
            parts.Add($"{reached} of {all.Count} {(all.Count == 1 ? "rung" : "rungs")} reached");
        }

        var ms = PlanPath.AllMilestones(o).ToList();
        if (ms is { Count: > 0 })
        {
            var done = ms.Count(m => m.IsCompleted);
            parts.Add($"{done} of {ms.Count} {(ms.Count == 1 ? "milestone" : "milestones")} done");
        }

        // Joined with a middle dot, e.g. "3 of 5 rungs reached · 1 of 2 milestones done".
        return parts.Count != 0 ? string.Join(" · ", parts) : null;
    }

    /// <summary>
    /// What sits under the statement.
    ///
    /// The category, and the support level unless the row is new and has no category.
    /// A support need adds its routine count and stops there. A goal adds the rungs
    /// reached and the milestones done, then either that it was added at this review
    /// or when it was last journalled.
    /// </summary>
    public static List<string> Meta(PlanAssessmentObjectiveDto o)
    {
        var parts = new List<string>();
        // A row counts as new when flagged so or when it has no stored id yet, so an unsaved row
        // with IsNew false still reads as added at this review.
        var isNew = o.IsNew || o.ObjectiveId == null;
        var isNeed = o.ObjectiveType == MyPlanObjectiveType.SupportNeed;

        if (!string.IsNullOrWhiteSpace(o.Category)) parts.Add(o.Category);
        // Level is shown for saved rows, and for new ones only once a category is set; a null
        // label becomes empty and is dropped by the final filter.
        if (!isNew || !string.IsNullOrWhiteSpace(o.Category)) parts.Add(DomainVocab.LevelLabel(o.SupportLevel) ?? string.Empty);

        if (isNeed)
        {
            if (o.Routines.Count > 0) parts.Add(o.Routines.Count == 1 ? "1 routine" : $"{o.Routines.Count} routines");
            // Support needs stop here, so rungs, milestones and journal age are never shown for
            // them.
            return parts.Where(s => s.Length > 0).ToList();
        }

        var all = o.MarkerGroups.SelectMany(g => g.Markers).ToList();
        if (all.Count > 0)
        {
            var reached = all.Count(PlanStepTickRules.Reached);
            parts.Add($"{reached} of {all.Count} {(all.Count == 1 ? "rung" : "rungs")} reached");
        }

        var ms = PlanPath.AllMilestones(o).ToList();
        if (ms is { Count: > 0 })
        {
            var done = ms.Count(m => m.IsCompleted);
            parts.Add($"{done} of {ms.Count} {(ms.Count == 1 ? "milestone" : "milestones")} done");
        }

        // A new goal never shows a journal age, even if LastJournal has a value.
        parts.Add(isNew ? "Added at this review" : o.LastJournal is DateTime last ? "Last journal " + Ago(last) : "No journals yet");
        return parts.Where(s => s.Length > 0).ToList();
    }

    private static string Ago(DateTime when)
    {
        // Whole calendar days, so yesterday at 23:59 is "1 day ago"; a future date gives zero or
        // less and reads "today".
        var days = (int)(DateTime.Today - when.Date).TotalDays;
        return days <= 0 ? "today" : days == 1 ? "1 day ago" : $"{days} days ago";
    }
}
