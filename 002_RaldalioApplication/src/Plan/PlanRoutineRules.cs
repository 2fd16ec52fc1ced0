using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;
using Raldalio.Core.Plan;

namespace Raldalio.Application.Plan;

/// <summary>
/// What a plan routine may be edited to say, and the ceilings it is written to.
/// </summary>
public static class PlanRoutineRules
{
    /// <summary>The longest reason a deletion may give.</summary>
    public const int ReasonLimit = 500;

    /// <summary>
    /// The score and its out-of as the gauge the page shows, or none: only a
    /// task that is not Must do and has a set time is scored, out of at most
    /// twenty, with a score above zero and no higher than its out-of.
    /// </summary>
    public static (int? Done, int? OutOf) GaugeFor(
        MyPlanRoutinePriority priority,
        MyPlanPreferredTime time,
        int? done,
        int? outOf)
    {
        // The 20 ceiling matches the cap in PlanRoutineGauge.OutOf, and a task with no set time is
        // counted by TimesFor instead.
        var scored = priority != MyPlanRoutinePriority.MustDo
            && time != MyPlanPreferredTime.AsNeeded
            && outOf is > 0 and <= 20
            && done is > 0;
        // A score above its out-of drops the whole gauge rather than capping it, so 12 of 10
        // becomes no gauge.
        return scored && done <= outOf ? (done, outOf) : (null, null);
    }

    /// <summary>
    /// The count of times a task is due, as it is kept: only on a task with no
    /// set time that is not Must do, and only from one to thirty-one.
    /// </summary>
    public static int? TimesFor(MyPlanRoutinePriority priority, MyPlanPreferredTime time, int? times)
        => priority != MyPlanRoutinePriority.MustDo
           && time == MyPlanPreferredTime.AsNeeded
           && times is > 0 and <= 31
            ? times
            : null;

    /// <summary>Which window the count is counted in, only where a count is kept.</summary>
    public static MyPlanFrequencyPeriod? PeriodFor(
        MyPlanRoutinePriority priority,
        MyPlanPreferredTime time,
        int? times,
        MyPlanFrequencyPeriod? period)
        => TimesFor(priority, time, times) is null ? null : period ?? MyPlanFrequencyPeriod.Week;

    /// <summary>
    /// Why a routine may not be said this way, or <c>null</c> if it may.
    /// </summary>
    public static string? Refusal(UpdatePlanRoutineRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Name))
        {
            return "Say what the task is.";
        }

        // The length is measured after trimming, so surrounding spaces do not count against the
        // limit.
        if (request.Name.Trim().Length > PlanTextLimits.RoutineTask)
        {
            return $"The task is longer than {PlanTextLimits.RoutineTask} characters.";
        }

        // This catches out-of-range numbers sent as the enum, which a cast alone would let
        // through.
        if (!Enum.IsDefined(request.Priority))
        {
            return "Choose a priority.";
        }

        if (!Enum.IsDefined(request.PreferredTime))
        {
            return "Choose when it can be done.";
        }

        // An end window is optional, but when one is given it must be a window that RoutineWindows
        // knows.
        if (request.PreferredTimeUntil is { } until && !RoutineWindows.IsWindow(until))
        {
            return "Choose when it can be done.";
        }

        return null;
    }

    /// <summary>
    /// What a request may actually record: choosing every window is no window
    /// at all, so it is recorded as <see cref="MyPlanPreferredTime.AsNeeded"/>.
    /// </summary>
    public static (MyPlanPreferredTime, MyPlanPreferredTime?) WindowsFor(
        MyPlanPreferredTime time, MyPlanPreferredTime? until)
    {
        // A pair that cannot be normalised is kept as sent. Only a pair that covers every window
        // becomes AsNeeded.
        var normal = RoutineWindows.Normal(time, until);
        return normal is null || RoutineWindows.Ticked(time, normal).Count != RoutineWindows.Order.Count
            ? (time, normal)
            : (MyPlanPreferredTime.AsNeeded, null);
    }

    /// <summary>
    /// Replaces a request's pair of windows with <see cref="WindowsFor"/>.
    /// </summary>
    public static void Normalise(UpdatePlanRoutineRequest request)
    {
        (request.PreferredTime, request.PreferredTimeUntil) = WindowsFor(request.PreferredTime, request.PreferredTimeUntil);
    }

    /// <summary>A reason is required, no longer than <see cref="ReasonLimit"/>.</summary>
    public static string? Refusal(DeletePlanRoutineRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.Reason))
        {
            return "Say why the routine is being deleted.";
        }

        // The reason is trimmed before it is measured, just like the task name.
        return request.Reason.Trim().Length <= ReasonLimit
            ? null
            : $"The reason is longer than {ReasonLimit} characters.";
    }
}
