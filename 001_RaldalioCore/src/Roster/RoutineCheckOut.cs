using Raldalio.Core.Enums;
using Raldalio.Core.Plan;

namespace Raldalio.Core.Roster;

/// <summary>Where a shift ends: what the worker answers before leaving it.
///
/// <para>Each routine that came due during the shift gets a choice rather than an
/// assumption — done, or not done and why — and the answers go to the shift.</para>
///
/// <para>No framework type: the dialog reads this and the tests assert on it.</para></summary>
public static class RoutineCheckOut
{
    /// <summary>The words for each reason, so the dialog and anything that prints a shift
    /// turn a value into its sentence one way.</summary>
    public static string ReasonWords(RoutineNotDoneReason reason) => reason switch
    {
        RoutineNotDoneReason.ClientDeclined => "Client declined",
        RoutineNotDoneReason.NotNeeded => "Not needed this time",
        RoutineNotDoneReason.NotEnoughTime => "Not enough time",
        RoutineNotDoneReason.SomeoneElseDid => "Someone else did it",
        _ => "Other",
    };

    /// <summary>What may be asked about, in the order it is asked.</summary>
    public static readonly IReadOnlyList<RoutineNotDoneReason> Reasons = Enum.GetValues<RoutineNotDoneReason>();

    /// <summary>One routine that came due during the shift, carried with its window.</summary>
    public sealed record Due(RoutineRules.Routine Routine, DateTime? WindowStart, DateTime? WindowEnd)
    {
        /// <summary>"As needed" has no window.</summary>
        public bool AsNeeded => WindowStart is null;
    }

    /// <summary>What was found out, and why, for one routine: the outcome, and then a
    /// reason and a word when it was not done.</summary>
    public sealed record Answer(RoutineOutcome? Outcome, RoutineNotDoneReason? Reason, string? Note);

    /// <summary>The routines that come due between <paramref name="start"/> and
    /// <paramref name="end"/>: each one on a day it is due whose window overlaps the shift,
    /// with that window, ordered by window and then priority; the "as needed" routines follow,
    /// with no window.</summary>
    public static IReadOnlyList<Due> DueIn(IEnumerable<RoutineRules.Routine> routines,
                                    DateTime start, DateTime end)
    {
        // Routines ordered once, rather than per day.
        var ordered = routines.OrderBy(r => r.Priority).ThenBy(r => r.Id).ToList();
        var due = new List<Due>();
        // Every calendar day the shift touches is checked, so a shift that runs past midnight
        // picks up routines from both days. A routine due on both days can appear twice, once for
        // each window.
        foreach (var day in RoutineRules.DaysTouched(start, end))
            foreach (var r in ordered)
            {
                // "As needed" routines are skipped here so they are added once, at the end,
                // whatever days the shift covers.
                if (r.When is MyPlanPreferredTime.AsNeeded || !RoutineRules.OnDay(r.Days, day))
                    continue;
                // A null span means no window that day, and the routine is left out.
                var span = RoutineRules.Span(r, day);
                // The overlap is strict at both ends. For a shift from 08:00 to 16:00, a window
                // from 16:00 to 17:00 is not due, but one from 15:30 to 16:30 is.
                if (span is { } s && s.Item1 < end && s.Item2 > start)
                    due.Add(new Due(r, s.Item1, s.Item2));
            }

        // Window first, and priority within it — the order the dialog reads its rows in.
        due = due.OrderBy(d => d.WindowStart).ThenBy(d => d.Routine.Priority)
                 .ThenBy(d => d.Routine.Id).ToList();

        // "As needed" goes on the end: there is no window to put it in.
        due.AddRange(ordered.Where(r => r.When is MyPlanPreferredTime.AsNeeded)
                            .Select(r => new Due(r, null, null)));
        // Timed rows come first, sorted by window start, then priority, then id. The "as needed"
        // rows follow, in priority and id order.
        return due;
    }

    /// <summary>What is still wrong with one row, or null when it is answered.
    ///
    /// <para>A row that is not required needs no answer, and a reason that is Other is
    /// accepted only with the worker's words behind it.</para></summary>
    public static string? Problem(string name, bool required, Answer? answer)
    {
        // A missing answer and a missing outcome are treated alike. Only a required row asks for
        // one.
        if (answer?.Outcome is not { } outcome)
            return required ? $"Say whether {name} was done." : null;

        // Done needs nothing more, and any reason or note given with it is not checked.
        if (outcome == RoutineOutcome.Done) return null;

        // IsDefined catches a value cast to the enum that names no reason, so it is asked for
        // again rather than printed as "Other".
        if (answer.Reason is not { } r || !Enum.IsDefined(r))
            return $"Choose why {name} was not done.";

        // "Other" is the one that cannot be sorted, so it is not accepted unwritten.
        return r is RoutineNotDoneReason.Other && string.IsNullOrWhiteSpace(answer.Note)
            ? $"Say why {name} was not done." : null;
    }

    /// <summary>The window a routine runs in, in words, as <c>RoutineWindows.Words</c> says it.</summary>
    public static string WindowWords(MyPlanPreferredTime when, MyPlanPreferredTime? until = null) =>
        RoutineWindows.Words(when, until);

    /// <summary>
    /// Uses the routine's own Until, which may be null, so a single-slot routine reads the same as
    /// the two-argument call with no end.
    /// </summary>
    public static string WindowWords(RoutineRules.Routine r) => WindowWords(r.When, r.Until);
}
