using Raldalio.Core.Enums;

namespace Raldalio.Application.Plan;

/// <summary>
/// The checker's level of attention on a routine task, and the words that say it.
/// </summary>
public static class PlanRoutineGauge
{
    /// <summary>
    /// Applied when no number has been written.
    /// </summary>
    public const int DefaultDone = 8;
    /// <summary>
    /// Together with DefaultDone this gives the gauge a default of 8 of 10.
    /// </summary>
    public const int DefaultOutOf = 10;

    /// <summary>
    /// Applied when a task's count of times is left blank.
    /// </summary>
    public const int DefaultTimes = 1;

    /// <summary>
    /// What a task's priority becomes when Must do is switched on or off:
    /// switching it off leaves the task optional, and any other priority is
    /// left as it was.
    /// </summary>
    public static MyPlanRoutinePriority Switched(bool mustDo, MyPlanRoutinePriority was) =>
        mustDo
            ? MyPlanRoutinePriority.MustDo
            : was == MyPlanRoutinePriority.MustDo
                ? MyPlanRoutinePriority.NiceToHave
                : was;

    /// <summary>
    /// A gauge from what was typed: empty, not a number, or not above zero is
    /// no gauge, and a number beyond twenty is treated as twenty.
    /// </summary>
    public static int? OutOf(object? value) => Whole(value, 20);

    /// <summary>
    /// The score is capped at its own out-of, or at 20 when there is none. For example, typing 12
    /// against an out-of of 10 keeps 10.
    /// </summary>
    public static int? Done(object? value, int? outOf) => Whole(value, outOf ?? 20);

    /// <summary>
    /// Blank text, text that is not a number, zero and negatives all give null rather than zero.
    /// </summary>
    private static int? Whole(object? value, int cap)
        => int.TryParse(value?.ToString(), out var n) && n > 0
            ? Math.Min(n, cap)
            : null;

    /// <summary>
    /// Whether the gauge asks for every time, so every miss tells the team leader.
    /// </summary>
    public static bool EveryMiss(int? done, int? outOf)
        => outOf is > 0 && done == outOf;

    /// <summary>
    /// This is only meant for a gauge where EveryMiss holds. At 10 of 10, for example, it reads "At
    /// 10 of 10".
    /// </summary>
    public static string EveryMissWords(int outOf)
        => $"At {outOf} of {outOf}, every miss tells the team leader. Should this be Must do? Must do also brings the pop-up.";

    /// <summary>
    /// What a critical task is, said under the switch while it is on. A task
    /// with no set time also says how it is missed.
    /// </summary>
    public static string MustDoWords(MyPlanPreferredTime time) => time switch
    {
        MyPlanPreferredTime.AsNeeded =>
            "Critical. Every miss tells the client's team leader straight away, with a pop-up. With no set time it must be done once on each of its days; a day that ends without it is a miss.",
        _ => "Critical. Every miss tells the client's team leader straight away, with a pop-up.",
    };

    /// <summary>
    /// Whether a missed task tells the team leader: Must do always; any other task only while a
    /// gauge or a count is in force, as RuleWords reads them.
    /// </summary>
    public static bool Tells(MyPlanRoutinePriority priority, MyPlanPreferredTime time, int? done, int? outOf, int? times) =>
        priority == MyPlanRoutinePriority.MustDo
        || PlanRoutineRules.GaugeFor(priority, time, done, outOf) is ({ }, { })
        || PlanRoutineRules.TimesFor(priority, time, times) is not null;

    /// <summary>
    /// The rule under a task, in the words the checker works from.
    /// </summary>
    public static string RuleWords(
        MyPlanRoutinePriority priority,
        MyPlanPreferredTime time,
        int? done,
        int? outOf,
        int? times,
        MyPlanFrequencyPeriod? period)
    {
        // Must do overrides any gauge or count that is stored on the task.
        if (priority == MyPlanRoutinePriority.MustDo)
        {
            return "Every miss tells the team leader straight away";
        }

        // The gauge is checked before the count, and GaugeFor and TimesFor never both return a
        // value, because one needs a set time and the other needs none.
        var (scored, scoredOf) = PlanRoutineRules.GaugeFor(priority, time, done, outOf);
        if (scored is { } doneOf && scoredOf is { } out_)
        {
            return $"Tells the team leader when done fewer than {doneOf} of its last {out_} times";
        }

        if (PlanRoutineRules.TimesFor(priority, time, times) is { } t)
        {
            // A missing or unknown period reads as a week, matching the default in PeriodFor.
            var unit = period switch
            {
                MyPlanFrequencyPeriod.Day => "day",
                MyPlanFrequencyPeriod.Fortnight => "fortnight",
                MyPlanFrequencyPeriod.Month => "month",
                _ => "week",
            };
            return $"Tells the team leader when done fewer than {t} {(t == 1 ? "time" : "times")} a {unit}";
        }

        // This covers optional tasks with neither a valid gauge nor a count, such as a gauge with
        // a score above its out-of.
        return "Tracked only, nobody is told";
    }
}
