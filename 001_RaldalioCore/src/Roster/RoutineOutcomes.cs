using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Roster;

// Reconciling the day's routine stock with what was recorded against it: "the Weekly-plan row shows the tally
// and the top Daily-log reason". `RoutineRules.Day` works one day at a time; this runs it over a range and
// turns each item's day-state (`RoutineItemState`: Done, NotDone, NotRecorded) into the counts and reasons the
// roster rows show — asked, done, not done, not answered, no shift — and which reasons lay over the range.
// Synchronous, no I/O; the caller loads the visits, the recorded answers, and the stock.
//
// An item not recorded counts as not answered (or as no shift, when nobody was on it) only when it sits in a
// time-of-day window; other not-recorded items stay off this range's asked tally.
public static class RoutineOutcomes
{
    /// <summary>The tally for one routine stock line over a range: items done, not done, not answered, or with no shift in their window; reasons laid by count, ties by reason; not-done answers newest first.</summary>
    public sealed record Tally(
        int RoutineId,
        int Done,
        int NotDone,
        int NotAnswered,
        int NoShift,
        IReadOnlyList<(RoutineNotDoneReason Reason, int Count)> Reasons,
        IReadOnlyList<RoutineRules.Recorded> NotDoneAnswers)
    {
        /// <summary>
        /// NoShift stays out of Asked, since nobody could have been asked. For example, Done 3,
        /// NotDone 1, NotAnswered 1 and NoShift 2 give Asked 5.
        /// </summary>
        public int Asked => Done + NotDone + NotAnswered;
    }

    /// <summary>Reconciles the stock (<paramref name="routines"/>) over <c>from.date..to.date</c>: only a timed item falls open when not recorded. <paramref name="now"/> is the instant the caller reads this, passed on to `Day`.</summary>
    public static IReadOnlyList<Tally> Over(
        IReadOnlyList<RoutineRules.Routine> routines, IReadOnlyCollection<RoutineRules.Visit> visits, IReadOnlyCollection<RoutineRules.Recorded> recorded,
        DateTime from, DateTime to, DateTime now)
    {
        var items = new List<RoutineRules.Item>();
        var timed = new HashSet<RoutineRules.Item>(ReferenceEqualityComparer.Instance); // each item here is distinct, so reference equality is exact.
        // Both ends are taken by date and the range includes them. When from falls after to, no
        // day runs and every count is zero.
        for (var day = from.Date; day <= to.Date; day = day.AddDays(1))
            foreach (var window in RoutineRules.Day(day, routines, visits, now, recorded))
                foreach (var item in window.Items)
                {
                    items.Add(item);
                    if (window.Start is not null) timed.Add(item); // time-of-day window.
                }

        // There is one tally per stock line, in stock order, even when a line had no items. Two
        // stock lines sharing an Id each count the same items.
        return routines.Select(r =>
        {
            var of = items.Where(i => i.Routine.Id == r.Id).ToList();
            // A NotDone item with no Record is left out of every count, so NotDone counts recorded
            // not-done answers only.
            var answers = of.Where(i => i.State == RoutineItemState.NotDone && i.Record is not null).Select(i => i.Record!).ToList();
            // A not-recorded item outside a time-of-day window falls into no count at all, not
            // even NoShift.
            var fallOpen = of.Where(i => i.State == RoutineItemState.NotRecorded && timed.Contains(i)).ToList();
            // Answers without a reason still count in NotDone but drop out of Reasons, so the
            // reason counts can sum to less than NotDone.
            return new Tally(
                r.Id,
                Done: of.Count(i => i.State == RoutineItemState.Done),
                NotDone: answers.Count,
                NotAnswered: fallOpen.Count(i => i.By is not null),
                NoShift: fallOpen.Count(i => i.By is null),
                Reasons: answers.Where(a => a.Reason is not null).GroupBy(a => a.Reason!.Value).Select(g => (Reason: g.Key, Count: g.Count())).OrderByDescending(g => g.Count).ThenBy(g => g.Reason).ToList(),
                NotDoneAnswers: answers.OrderByDescending(a => a.At).ToList());
        }).ToList();
    }

    /// <summary>The reasons that don't leave their need met: SomeoneElseDid covers it; every other reason, or none, leaves it unmet.</summary>
    public static bool LeavesNeedUnmet(RoutineNotDoneReason? reason) => reason is not RoutineNotDoneReason.SomeoneElseDid;

    /// <summary>One line per routine stock line: "Done a of b" over the asked stock (b = done + not done + not answered), with the not-done and not-answered counts when there are any; "Not asked in this time" alone when nothing was asked; "No shift in its window in this time" alone when nothing was asked but a window had no shift.</summary>
    public static string Words(Tally t)
    {
        // NoShift shows only when nothing was asked; once Asked is above zero the line never
        // mentions it.
        if (t.Asked == 0) return t.NoShift > 0 ? "No shift in its window in this time" : "Not asked in this time";
        // With the example above this reads "Done 3 of 5 · 1 not done · 1 not answered".
        var line = $"Done {t.Done} of {t.Asked}";
        if (t.NotDone > 0) line += $" · {t.NotDone} not done";
        if (t.NotAnswered > 0) line += $" · {t.NotAnswered} not answered";
        return line;
    }

    /// <summary>The not-done breakdown for a routine, each reason with its count, or null when there are none.</summary>
    public static string? ReasonsWords(Tally t) => t.Reasons.Count == 0
        ? null
        : string.Join(" · ", t.Reasons.Select(r => $"{RoutineCheckOut.ReasonWords(r.Reason)} {r.Count}"));

    /// <summary>The Weekly-plan row's warn treatment: a high-priority routine has a not-done answer whose reason leaves its need unmet.</summary>
    public static bool Warns(Tally t, Raldalio.Core.Enums.MyPlanRoutinePriority priority)
        => priority == Raldalio.Core.Enums.MyPlanRoutinePriority.MustDo && t.NotDoneAnswers.Any(a => LeavesNeedUnmet(a.Reason));
}
