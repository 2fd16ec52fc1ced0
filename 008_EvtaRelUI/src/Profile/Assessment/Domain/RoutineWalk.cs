using EvtaRel.UI.Profile;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// The pure rules of walking the routines, kept apart from the page that walks them.
///
/// The question that recurs is which routine you are working on, and whether it holds written
/// content or is the blank placeholder a new routine opens on.
/// </summary>
public static class RoutineWalk
{
    /// <summary>
    /// These keys are what Changes puts on each row and what Apply looks for among the ticked ones,
    /// so a key renamed here must match on both sides.
    /// </summary>
    public const string WhenKey = "when";
    public const string HowKey = "how";
    public const string SafeKey = "safe";

    /// <summary>A routine with nothing written is a placeholder that opens the blank page, not content.</summary>
    public static bool IsBlank(PlanAssessmentRoutineDto r)
        => string.IsNullOrWhiteSpace(r.TaskName) && string.IsNullOrWhiteSpace(r.Instructions) && string.IsNullOrWhiteSpace(r.Safeguards);

    /// <summary>The first placeholder left on an objective, which is where a write-first objective starts.</summary>
    public static int? BlankIndex(PlanAssessmentObjectiveDto o)
    {
        for (int i = 0; i < o.Routines.Count; i++)
            if (IsBlank(o.Routines[i])) return i;
        return null;
    }

    /// <summary>
    /// The placeholder to write into, else a new one added at the end. The flag says whether a new
    /// routine was added.
    /// </summary>
    public static (int index, bool created) NewOrBlank(PlanAssessmentObjectiveDto o)
    {
        // A routine already left blank is reused, so repeated asks never stack up several empty
        // placeholders on one objective.
        if (BlankIndex(o) is { } i) return (i, false);

        // Category is what ties a routine to the objective in the sections the supporter files them in.
        o.Routines.Add(new PlanAssessmentRoutineDto { IsNew = true, Category = o.Category, Priority = MyPlanRoutinePriority.High, PreferredTime = MyPlanPreferredTime.Early });
        // The new routine is always last, so its index is the count less one.
        return (o.Routines.Count - 1, true);
    }

    /// <summary>What a routine is called for a heading. A new one says so rather than showing a blank.</summary>
    public static string Name(PlanAssessmentRoutineDto r)
        => string.IsNullOrWhiteSpace(r.TaskName) ? "New routine" : r.TaskName.Trim();

    /// <summary>
    /// The clean lines of a written text. A list the supporter typed is kept, trailing spaces dropped
    /// and blank lines removed.
    /// </summary>
    public static string Lines(string? text)
        => string.Join('\n', (text ?? string.Empty).Split('\n').Select(l => l.TrimEnd()).Where(l => l.Trim().Length > 0));

    /// <summary>
    /// The index is zero-based and the heading counts from one: index 0 of 3 reads "Routine 1 of
    /// 3".
    /// </summary>
    public static string Of(int index, int count) => $"Routine {index + 1} of {count}";

    /// <summary>
    /// Why there is no new routine behind the one being worked, or <c>null</c> when a new one can be
    /// taken now. The page states it rather than doing nothing.
    /// </summary>
    public static string? NewOff(PlanAssessmentObjectiveDto o, int index)
        => index >= 0 && index < o.Routines.Count && IsBlank(o.Routines[index])
            ? "Write this routine first. A new one starts once it has a task, instructions or safeguards."
            : null;

    /// <summary>
    /// The when as the supporter reads it: the time, the days and whether it can be deferred.
    /// </summary>
    public static string WhenLine(MyPlanPreferredTime when, MyPlanDaysOfWeek days, bool canDefer, MyPlanPreferredTime? until = null)
        => DomainVocab.WhenLabel(when, until) + " · " + DomainVocab.DaysLabel(days) + (canDefer ? " · can defer" : " · cannot defer");

    /// <summary>The rows a suggested routine is shown with.</summary>
    public static IReadOnlyList<(string Label, string Value)> SuggestionRows(PlanDraftRoutineDto s)
    {
        var rows = new List<(string Label, string Value)>
        {
            ("Task", s.TaskName),
            ("Must do", DomainVocab.PriorityLabel(s.Priority).Length > 0 ? "Yes, every miss is told" : "No"),
            ("When", DomainVocab.WhenLabel(s.PreferredTime) + " · " + DomainVocab.DaysLabel(s.Days)),
            ("Defer", s.CanDefer ? "Can defer to next shift" : "Cannot defer")
        };
        if (!string.IsNullOrWhiteSpace(s.Instructions)) rows.Add(("Instructions", s.Instructions.Trim()));
        if (!string.IsNullOrWhiteSpace(s.Safeguards)) rows.Add(("Safeguards", s.Safeguards.Trim()));
        return rows;
    }

    /// <summary>The routine takes the suggestion's words; everything else on it stays as it is.</summary>
    public static void Fill(PlanAssessmentRoutineDto r, PlanDraftRoutineDto s)
    {
        // Task and priority are taken whole, with no blank check, so an empty suggested task
        // empties the routine's task.
        r.TaskName = s.TaskName;
        r.Priority = s.Priority;
        r.PreferredTime = s.PreferredTime;
        // A window a suggestion does not name is cleared rather than kept, so an earlier window the
        // supporter set is not quietly carried over.
        r.PreferredTimeUntil = null;
        r.Days = s.Days;
        r.CanDefer = s.CanDefer;
        // Blank or whitespace text is stored as null, so Lines and IsBlank see no writing either
        // way.
        r.Instructions = string.IsNullOrWhiteSpace(s.Instructions) ? null : s.Instructions.Trim();
        r.Safeguards = string.IsNullOrWhiteSpace(s.Safeguards) ? null : s.Safeguards.Trim();
    }

    /// <summary>The routine as a suggestion is shaped, so a person's writing can be asked to be written properly.</summary>
    public static PlanDraftRoutineDto Draft(PlanAssessmentRoutineDto r) => new()
    {
        TaskName = r.TaskName ?? string.Empty,
        Instructions = r.Instructions,
        Safeguards = r.Safeguards,
        Priority = r.Priority,
        PreferredTime = r.PreferredTime,
        Days = r.Days,
        CanDefer = r.CanDefer
    };

    /// <summary>What the objective's other routines do, so a wording can be asked to lead somewhere new.</summary>
    public static List<string> OtherTasks(PlanAssessmentObjectiveDto o, int? except = null)
        => o.Routines.Where((r, i) => i != except && !string.IsNullOrWhiteSpace(r.TaskName)).Select(r => r.TaskName.Trim()).ToList();

    /// <summary>What a suggestion would change about a routine, a row for each part that differs.</summary>
    public static IReadOnlyList<Change> Changes(PlanAssessmentRoutineDto now, PlanDraftRoutineDto proposed)
    {
        var changes = new List<Change>();

        // Only the current reading carries the until window, so a routine with a window always
        // differs from the suggestion on when.
        var when = WhenLine(now.PreferredTime, now.Days, now.CanDefer, now.PreferredTimeUntil);
        var whenNew = WhenLine(proposed.PreferredTime, proposed.Days, proposed.CanDefer);
        // Time, days and defer are weighed together as one rendered line, so a change in any of
        // them gives a single When row.
        if (when != whenNew) changes.Add(new(WhenKey, "When", when, whenNew));

        // Differs ignores spaces at the ends of each line, so a suggestion that only pads the same
        // text adds no row.
        if (Differs(now.Instructions, proposed.Instructions)) changes.Add(new(HowKey, "How to support", Words(now.Instructions), Words(proposed.Instructions)));
        if (Differs(now.Safeguards, proposed.Safeguards)) changes.Add(new(SafeKey, "Safeguards", Words(now.Safeguards), Words(proposed.Safeguards)));

        return changes;
    }

    /// <summary>Takes the ticked parts of a suggestion into the routine, leaving the rest as they are.</summary>
    public static void Apply(PlanAssessmentRoutineDto r, PlanDraftRoutineDto proposed, IReadOnlyCollection<string> ticked)
    {
        // The when parts go as one group, matching the single When row, and the window is cleared
        // as Fill clears it.
        if (ticked.Contains(WhenKey))
        {
            r.PreferredTime = proposed.PreferredTime;
            r.PreferredTimeUntil = null;
            r.Days = proposed.Days;
            r.CanDefer = proposed.CanDefer;
        }
        if (ticked.Contains(HowKey)) r.Instructions = string.IsNullOrWhiteSpace(proposed.Instructions) ? null : proposed.Instructions.Trim();
        if (ticked.Contains(SafeKey)) r.Safeguards = string.IsNullOrWhiteSpace(proposed.Safeguards) ? null : proposed.Safeguards.Trim();
    }

    /// <summary>Which variants are ticked when they arrive, the first two of the set.</summary>
    public static IEnumerable<int> TickedAtFirst(int count) => Enumerable.Range(0, Math.Min(2, count));

    /// <summary>A routine behind every ticked variant, so left and right keep meaning for each one taken.</summary>
    public static void AddTicked(PlanAssessmentObjectiveDto o, IReadOnlyList<PlanDraftRoutineDto> suggested, IReadOnlyCollection<int> ticked)
    {
        // Walking the suggestions in order keeps the added routines in the order they were
        // offered, whatever order the ticks came in.
        for (int i = 0; i < suggested.Count; i++)
            if (ticked.Contains(i)) { var added = new PlanAssessmentRoutineDto { IsNew = true, Category = o.Category }; Fill(added, suggested[i]); o.Routines.Add(added); }
    }

    private static bool Differs(string? a, string? b) => Norm(a) != Norm(b);

    /// <summary>
    /// Unlike Lines, this keeps blank lines, so a text that only gains or loses an empty line still
    /// counts as changed.
    /// </summary>
    private static string Norm(string? text) => string.Join('\n', (text ?? string.Empty).Trim().Split('\n').Select(l => l.Trim()));

    /// <summary>
    /// What the sheet shows for an empty side; it is for display and never written back to a
    /// routine.
    /// </summary>
    private static string Words(string? text) => string.IsNullOrWhiteSpace(text) ? "Nothing written" : text.Trim();

    /// <summary>
    /// One change a suggestion would make, with both readings so the sheet shows what is there now and
    /// what it would become. The key is what Apply takes.
    /// </summary>
    public sealed record Change(string Key, string Label, string Now, string Proposed);
}
