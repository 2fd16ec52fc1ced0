using Raldalio.Core.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Raldalio.Core.Roster;

/// <summary>
/// A routine of this agency's own. This agency picks the priority and, where the need is a
/// target rather than a one, what done looks like. The routine itself — being asked in a form,
/// and each time finding itself done, not done, or never coming round — lives in
/// <see cref="RoutineRules"/>. A missed routine concerns this agency alone, and only these.
/// </summary>
public static partial class RoutineTargets
{
	/// <summary>
	/// The fixed culture keeps day and month names in the shortfall text the same whatever the
	/// server's culture is.
	/// </summary>
	private static readonly CultureInfo En = CultureInfo.GetCultureInfo("en-NZ");

	/// <summary>Every fortnight begins on the same Monday as this one.</summary>
	public static readonly DateTime FortnightsFrom = new(2024, 1, 1);

	/// <summary>The furthest back a gauge keeps looking — twenty times done or not done.</summary>
	public const int MaxOutOf = 20;

	/// <summary>
	/// The shortfalls for a shift's routines, against what the agency wants done.
	/// <paramref name="marks"/> is every ticking the shift has, of every routine. One with no
	/// target — the ordinary run of things — has nothing to fall short of, and is not here.
	/// </summary>
	/// <param name="countFrom">The day the agency begins to count; a routine is never missed before that.</param>
	public static Shortfall Judge(RoutineRules.Routine routine, Target target,
		IReadOnlyCollection<RoutineMisses.Mark> marks, DateTime countFrom, DateTime now)
	{
		if (target is null || !target.IsSet || routine.Priority == MyPlanRoutinePriority.NotUsed)
		{
			return null;
		}
		// Only this routine's ticks count; the marks cover every routine on the shift.
		var earned = marks.Where(m => m.Routine.Id == routine.Id).ToList();

		if (target.IsGauge)
		{
			// The last n to have come round since counting began, and ended on or before now.
			var around = earned.Where(m => m.Day >= countFrom.Date && m.End <= now).OrderBy(m => m.Start)
				.TakeLast(target.OutOf.Value).ToList();
			var notDone = around.Count(m => !m.Hit);
			// The allowance is measured against OutOf, not against how many came round. A bar of
			// 16 of 20 allows 4 misses, so 3 runs that were all missed still pass.
			if (notDone <= target.OutOf.Value - target.Done.Value)
			{
				return null;
			}
			// At least one miss is certain here, because notDone is above an allowance of zero or
			// more, so Max never meets an empty list.
			var at = around.Where(m => !m.Hit).Max(m => m.End);
			return new Shortfall(routine.Id, $"Done {around.Count - notDone} of its last {around.Count} {(around.Count == 1 ? "time" : "times")}, gauge {GaugeWords(target)}", at);
		}

		// The period judged is the whole one before the period now falls in, never the one still
		// under way.
		var (start, end) = LastPeriod(target.Per.Value, now);
		// A routine is never missed for a period the agency wasn't counting; building the
		// library months before turning routines on must not read as months of misses.
		if (start < countFrom.Date)
		{
			// One day before counting began is enough to skip the whole period, so a partly
			// counted period never reads as a miss.
			return null;
		}
		// Being not-needed is not being done: a tick answered as not needed doesn't count
		// towards the target.
		var done = earned.Count(m => m.Hit && m.Answer?.Reason != RoutineNotDoneReason.NotNeeded
			&& m.Day >= start && m.Day < end);
		if (done >= target.Times.Value)
		{
			return null;
		}
		return new Shortfall(routine.Id,
			$"Done {done} {(done == 1 ? "time" : "times")} in the {PeriodWords(target.Per.Value)} to {end.AddDays(-1).ToString("ddd d MMM", En)}, target {TimesWords(target)}", end);
	}

	/// <summary>The half-open period just past, measured back from now — the same grid the rotation keeps.</summary>
	public static (DateTime Start, DateTime End) LastPeriod(MyPlanFrequencyPeriod per, DateTime now)
	{
		var today = now.Date;
		switch (per)
		{
			case MyPlanFrequencyPeriod.Day:
				return (today.AddDays(-1), today);
			case MyPlanFrequencyPeriod.Week:
			{
				// This steps back to Monday. Sunday (0) maps to 6 days back and Monday (1) to 0.
				var thisWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
				return (thisWeek.AddDays(-7), thisWeek);
			}
			case MyPlanFrequencyPeriod.Fortnight:
			{
				var n = (int)(today - FortnightsFrom).TotalDays;
				// This is a floor modulo, so dates before FortnightsFrom still land on the grid.
				// For n = -3, (-3 % 14 + 14) % 14 = 11, giving -14.
				var allocated = FortnightsFrom.AddDays(n - (n % 14 + 14) % 14);
				return (allocated.AddDays(-14), allocated);
			}
			default:
			{
				// Any other period value is treated as a month.
				var thisMonth = new DateTime(today.Year, today.Month, 1);
				return (thisMonth.AddMonths(-1), thisMonth);
			}
		}
	}

	/// <summary>What the agency wants done.</summary>
	/// <param name="Done">A gauge's bar — done this many times of the last <see cref="OutOf"/>.</param>
	/// <param name="Times">Or, a count of times — done this many times a period.</param>
	public sealed partial record Target(int? Done, int? OutOf, int? Times, MyPlanFrequencyPeriod? Per)
	{
		/// <summary>A gauge — a bar to look back across, rather than a count within a period.</summary>
		public bool IsGauge => OutOf is > 0 and <= MaxOutOf && Done > 0 && Done <= OutOf;

		/// <summary>Set when it reads as a gauge, or as a count of times a period.</summary>
		public bool IsSet => IsGauge || (Times > 0 && Per is not null);
	}

	/// <summary>Which routine, where, and for what it is short of.</summary>
	public sealed record Shortfall(int RoutineId, string Words, DateTime At);

	/// <summary>How the target reads — a gauge, or a count of times a period.</summary>
	public static string Words(Target target)
	{
		if (target is null || !target.IsSet)
		{
			return null;
		}
		return target.IsGauge ? GaugeWords(target) : TimesWords(target);
	}

	/// <summary>"at least 16 of its last 20 times" — a gauge: a bar to look back across.</summary>
	private static string GaugeWords(Target t) => $"at least {t.Done} of its last {t.OutOf} times";

	/// <summary>"twice a fortnight".</summary>
	private static string TimesWords(Target t) =>
		(t.Times.Value switch { 1 => "once", 2 => "twice", var n => $"{n} times" }) + " a " + PeriodWords(t.Per.Value);

	private static string PeriodWords(MyPlanFrequencyPeriod per) => per switch
	{
		MyPlanFrequencyPeriod.Day => "day",
		MyPlanFrequencyPeriod.Week => "week",
		MyPlanFrequencyPeriod.Fortnight => "fortnight",
		_ => "month"
	};
}
