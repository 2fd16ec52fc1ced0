/*
 * Checks a plan assessment's texts against fixed character ceilings and reports only the first one
 * found over its limit. FirstTooLong goes through each objective in turn (its statement, its loose
 * milestones, its milestone groups and their milestones, its ladders and their rungs, then its
 * routines) and only then the risks. TooLong builds the message, and Opening shortens a quote of
 * the offending text to go in it.
 */
using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Plan;

/// <summary>
/// The client's own ceilings on text in a plan, in characters.
/// </summary>
public static class PlanTextLimits
{
    public const int Statement = 500;
    public const int RiskSummary = 200;
    public const int RoutineTask = 200;
    public const int GroupTitle = 200;
    public const int Milestone = 300;
    public const int Rung = 500;

    /// <summary>
    /// The first text in this assessment that is longer than its column holds,
    /// said in one line naming the field and how long it is, or null.
    /// </summary>
    public static string? FirstTooLong(PlanAssessmentDto assessment)
    {
        foreach (var objective in assessment.Objectives)
        {
            // Goals and support needs share one limit; only the wording differs, and any type
            // other than SupportNeed is called a goal.
            var kind = objective.ObjectiveType == Raldalio.Core.Enums.MyPlanObjectiveType.SupportNeed
                ? "a support need" : "a goal";
            if (TooLong(objective.Statement, Statement, kind) is { } s)
            {
                return s;
            }

            foreach (var step in objective.Milestones)
            {
                if (TooLong(step.Description, Milestone, "a milestone") is { } s1)
                {
                    return s1;
                }
            }

            foreach (var step in objective.MilestoneGroups)
            {
                if (TooLong(step.GroupTitle, GroupTitle, "a milestone group's name") is { } s1)
                {
                    return s1;
                }

                foreach (var child in step.Milestones)
                {
                    if (TooLong(child.Description, Milestone, "a milestone") is { } s2)
                    {
                        return s2;
                    }
                }
            }

            foreach (var marker in objective.MarkerGroups)
            {
                if (TooLong(marker.GroupTitle, GroupTitle, "a ladder's name") is { } s1)
                {
                    return s1;
                }

                foreach (var row in marker.Markers)
                {
                    if (TooLong(row.Description, Rung, "a rung") is { } s2)
                    {
                        return s2;
                    }
                }
            }

            foreach (var routine in objective.Routines)
            {
                if (TooLong(routine.TaskName, RoutineTask, "a routine's task") is { } s1)
                {
                    return s1;
                }
            }
        }

        // Risks come only after every objective, so an overlong objective text is reported before
        // any risk.
        foreach (var risk in assessment.Risks)
        {
            if (TooLong(risk.Summary, RiskSummary, "a risk's one line") is { } s)
            {
                return s;
            }
        }

        return null;
    }

    private static string? TooLong(string? text, int max, string what)
    {
        // A null text passes, and a text of exactly its limit passes: 500 characters in a
        // statement is accepted, 501 is not.
        if (text is null || text.Length <= max)
        {
            return null;
        }

        // N0 formats with thousands separators for the current culture, so 1234 may read as 1,234.
        return $"{what} is {text.Length:N0} characters, over its {max:N0} limit "
             + $"(“{Opening(text)}”). Shorten it and everything saves.";
    }

    private static string Opening(string text)
    {
        // An empty separator array splits on whitespace, so runs of spaces and line breaks
        // collapse into single spaces.
        var words = string.Join(' ', text.Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries));
        // The quote ends at the first sentence break, and the full stop itself is left out.
        var end = words.IndexOf(". ", StringComparison.Ordinal);
        if (end > 0)
        {
            words = words[..end];
        }

        // A 60-character quote with its last space within the first 40 characters at index 35
        // becomes its first 35 characters plus "…". With no space after index 0, it is cut at
        // exactly 40.
        return words.Length <= 40 ? words : words[..(words.LastIndexOf(' ', 40) is > 0 and var at ? at : 40)] + "…";
    }
}
