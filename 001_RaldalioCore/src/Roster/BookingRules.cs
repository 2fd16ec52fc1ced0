using Raldalio.Core.Enums;

namespace Raldalio.Core.Roster;

/// <summary>Rules for booking shifts (task 104)</summary>
public static class BookingRules
{
	/// <summary>One shift, at most (task 104)</summary>
	public const int MaxMinutes = 1440;

	/// <summary>A gap longer than travel by more than this is a long gap</summary>
	public const int LongGapMinutes = 30;

	/// <summary>The minutes beyond travel a gap needs before it counts as spare</summary>
	public const int RoomGapMinutes = 5;

	/// <summary>How far the service calendar extends, in weeks (task 104)</summary>
	public const int HorizonWeeks = 12;

	/// <summary>How far ahead, at most, clashes are looked for</summary>
	public const int ClashAheadYears = 10;

	/// <summary>The booked span: start to end, rolling over midnight when the end is at or before the start</summary>
	///
	/// <remarks>PARITY (task 71): what <c>BookingService</c> did inline, an end at
	/// or before the start becomes the same time the next day.</remarks>
	public static (DateTime Start, DateTime End) Span(DateTime start, DateTime end)
	{
		// An end equal to the start becomes a full 24 hours, so "9:00 to 9:00" means a whole day
		// and never a zero-length shift.
		return end <= start ? (start, end.AddDays(1)) : (start, end);
	}

	/// <summary>Whether a span ends on a later calendar day than it starts</summary>
	public static bool Overnight(DateTime start, DateTime end)
	{
		// True only when the end is after midnight at the close of the start's day; an end of
		// exactly 12am the next day still counts as the same day.
		return end > start.Date.AddDays(1D);
	}

	/// <summary>Whether a shift type runs overnight by nature, so it may end after midnight</summary>
	public static bool IsOvernightKind(WorkCategory category)
	{
		return category == WorkCategory.Sleepover;
	}

	/// <summary>Why the two times aren't a shift that could be booked</summary>
	public static string? TimesProblem(DateTime start, DateTime end)
	{
		if (start == default || end == default)
		{
			return "Set a start and end time.";
		}

		if (end <= start)
		{
			return "End must be after the start.";
		}

		// Exactly 24 h is allowed; anything longer is rejected.
		return (end - start).TotalMinutes > MaxMinutes ? "One shift runs at most 24 h." : null;
	}

	/// <summary>Whether the start and the length are on the board's steps, when it insists</summary>
	public static string? StepsProblem(DateTime start, DateTime end, RosterSettings s)
	{
		// A step of zero or less is treated as 1, which avoids a modulo by zero and lets any whole
		// minute through.
		int startStep = Math.Max(1, s.StartStepMinutes);
		if ((start.Second != 0) || (start.Millisecond != 0) || (start.Minute % startStep != 0))
		{
			return $"Starts sit on {startStep} minutes.";
		}

		double minutes = (end - start).TotalMinutes;
		int durationStep = Math.Max(1, s.DurationStepMinutes);
		// Fractional minutes never divide evenly, so seconds in the length fail here as well.
		return minutes % durationStep == 0
			? null
			: $"The length must be in {durationStep} minute steps so it rounds to .25, .5 or .75 of an hour.";
	}

	/// <summary>Whether a shift crosses midnight in a way its kind won't have (task 131)</summary>
	///
	/// <remarks>An overnight kind has to end after midnight, and one that can't
	/// mustn't. Returned rather than thrown, so the editors can show it inline.</remarks>
	public static string? OvernightProblem(string? kindName, bool overnightKind, DateTime start, DateTime end, out bool warnOnly)
	{
		warnOnly = false;
		bool overnight = Overnight(start, end);

		// With no kind known the overnight case can't be judged, so it is only a warning, and
		// warnOnly is set only on this path.
		if (kindName is null)
		{
			warnOnly = overnight;
			return !overnight ? null : "Ends at " + SeriesRules.Clock(end)
				+ " the next day. Check it is meant to run overnight; only overnight types can.";
		}

		if (overnightKind && !overnight)
		{
			return kindName + " runs overnight. Set an end after midnight, on " + Day(start.Date.AddDays(1D)) + ".";
		}

		return overnightKind || !overnight
			? null
			: kindName + " cannot run past midnight. End it by 12am, or choose an overnight type. "
				+ "For someone awake all night, book two shifts, one ending at 12am and one starting at 12am, and group them as a joined shift.";
	}

	/// <summary>One service line: its status, its start and its end, and whether it is the primary one</summary>
	public sealed record Line(int Id, ServiceLineStatus Status, DateTime StartDate, DateTime EndDate, bool Primary)
	{
		/// <summary>Whether this line stops covering when its authorisations do</summary>
		public bool StopsAtDocumentEnd { get; init; }

		/// <summary>Its authorised spans (task 25)</summary>
		public IReadOnlyList<(DateTime Start, DateTime End)> Authorisations { get; init; } = [];

		/// <summary>The holds laid over it (task 100)</summary>
		public IReadOnlyList<HoursRules.Hold> Holds { get; init; } = [];

		/// <summary>The last day an exited line still covers</summary>
		public DateTime? LastDay { get; init; }
	}

	/// <summary>A line and the period it covers, for the lines a service has in one place</summary>
	public sealed record LineSpan(int Id, DateTime Start, DateTime End, bool Primary);

	/// <summary>Why a specific shift is not on a service line's plan</summary>
	public enum LineStop
	{
		/// <summary>On the plan</summary>
		None,

		/// <summary>The line is finished</summary>
		Exited,

		/// <summary>Before the line starts</summary>
		NotStarted,

		/// <summary>On hold that day</summary>
		OnHold,

		/// <summary>No authorisation covers the day on a line that stops with its authorisations</summary>
		AuthorisationEnded,
	}

	/// <summary>Why a shift is not on the plan that day, naming the reason</summary>
	public static LineStop StopOn(Line line, DateTime on)
	{
		var day = on.Date;

		// An exited line with no last day stops covering at once; one with a last day still covers
		// up to and including that day.
		if (line.Status == ServiceLineStatus.Exited && (line.LastDay is null || day > line.LastDay.Value.Date))
		{
			return LineStop.Exited;
		}

		if (day < line.StartDate.Date)
		{
			return LineStop.NotStarted;
		}

		// A hold is checked before authorisations, so a day that is both on hold and unauthorised
		// reports OnHold.
		if (HoldOn(line, day) is not null)
		{
			return LineStop.OnHold;
		}

		// A line that stops with its authorisations covers only the days one of them covers
		if (line.StopsAtDocumentEnd && !line.Authorisations.Any(a => a.Start.Date <= day && a.End.Date >= day))
		{
			return LineStop.AuthorisationEnded;
		}

		return LineStop.None;
	}

	/// <summary>Whether a shift can go on a service line's plan on a date</summary>
	public static bool Qualifies(Line line, DateTime on)
	{
		return StopOn(line, on) is LineStop.None;
	}

	/// <summary>The hold over a line on a day, if any; a hold without an end runs on</summary>
	public static HoursRules.Hold? HoldOn(Line line, DateTime day)
	{
		// With overlapping holds, the first in the list is returned.
		return line.Holds.FirstOrDefault(h => h.Start.Date <= day.Date && (h.End is null || h.End.Value.Date >= day.Date));
	}

	/// <summary>The last day of the latest authorisation that ended before a day, if any</summary>
	public static DateTime? EndedOn(Line line, DateTime day)
	{
		return line.Authorisations
			.Where(a => a.Start.Date <= day.Date && a.End.Date < day.Date)
			.Select(a => (DateTime?)a.End.Date)
			.Max();
	}

	/// <summary>Which line a shift belongs to when the client's lines are told apart (task 104)</summary>
	///
	/// <remarks>The line asked for, then the series' saved line, when it qualifies;
	/// otherwise the only qualifying line, or none.</remarks>
	public static int? PickLine(int? asked, int? seriesLine, IReadOnlyCollection<int> qualifying)
	{
		if (asked is int chosen && qualifying.Contains(chosen))
		{
			return chosen;
		}

		if (seriesLine is int remembered && qualifying.Contains(remembered))
		{
			return remembered;
		}

		// With nothing asked or remembered that qualifies, a choice is made only when exactly one
		// line qualifies; none or several give null.
		return qualifying.Count == 1 ? qualifying.First() : null;
	}

	/// <summary>The one of a client's lines a shift belongs under on a day (task 104)</summary>
	///
	/// <remarks>The one line covering the day alone; otherwise the primary one when
	/// exactly one covering line is primary; otherwise none.</remarks>
	public static int? LineOnDay(IEnumerable<LineSpan> lines, DateTime day)
	{
		var covering = lines.Where(l => l.Start.Date <= day.Date && l.End.Date >= day.Date).ToList();
		if (covering.Count == 1)
		{
			return covering[0].Id;
		}

		var primary = covering.Where(l => l.Primary).ToList();
		// Several covering lines with no primary, or with more than one primary, give null so the
		// caller has to choose.
		return primary.Count == 1 ? primary[0].Id : null;
	}

	/// <summary>The minutes a gap leaves beyond travel, or <c>null</c> when that is under <see cref="RoomGapMinutes"/> or over <see cref="LongGapMinutes"/></summary>
	public static int? SpareMinutes(int gapMinutes, int travelMinutes)
	{
		int spare = gapMinutes - travelMinutes;
		// Both bounds are inclusive: with 20 minutes of travel, gaps of 25 to 50 minutes give 5 to
		// 30 spare.
		return spare is >= RoomGapMinutes and <= LongGapMinutes ? spare : null;
	}

	/// <summary>How travel fits in a gap, or <c>null</c> where there is no travel or the gap is long</summary>
	public static TravelFit? FitOf(int gapMinutes, int travelMinutes, int minimumGap)
	{
		if (travelMinutes <= 0)
		{
			return null;
		}

		int spare = gapMinutes - travelMinutes;

		// A gap longer than travel by over LongGapMinutes gets no verdict, the same as one with no
		// travel.
		if (spare > LongGapMinutes)
		{
			return null;
		}

		// A gap under the minimum counts as too tight even when travel fits in it; a spare time of
		// 0 to 4 minutes counts as just right.
		return spare < 0 || gapMinutes < minimumGap
			? TravelFit.Tight
			: spare >= RoomGapMinutes ? TravelFit.Spare : TravelFit.Right;
	}

	/// <summary>How many minutes of travel a gap can't cover, or 0 where it can</summary>
	public static int ShortMinutes(int gapMinutes, int travelMinutes)
	{
		// A negative gap from overlapping shifts counts as 0, so all of the travel is short.
		return Math.Max(0, travelMinutes - Math.Max(gapMinutes, 0));
	}

	/// <summary>A gap judged by the travel a drive needs; where the travel is inside a shift no minimum applies</summary>
	public static Gap GapOf(int gapMinutes, int driveMinutes, RosterSettings s, bool travelInside = false)
	{
		int travel = ShiftRules.TravelMinutes(driveMinutes, s);
		// Travel inside a shift has a minimum gap of 0, and the Gap record skips its long and
		// tight verdicts as well.
		return new Gap(gapMinutes, travel, travelInside ? 0 : ShiftRules.MinimumGapMinutes(travel, s), travelInside);
	}

	/// <summary>The travel figures a gap is judged by, and its own verdicts on those figures (tasks 97, 109)</summary>
	public sealed record Gap(int GapMinutes, int TravelMinutes, int MinimumGap, bool Inside = false)
	{
		/// <summary>Under the minimum</summary>
		public bool TooShort => GapMinutes < MinimumGap;

		/// <summary>Longer than travel by more than half an hour</summary>
		public bool LongGap => !Inside && !TooShort && GapMinutes > TravelMinutes + LongGapMinutes;

		/// <summary>Shorter than the travel it needs</summary>
		public bool Tight => !Inside && !TooShort && GapMinutes < TravelMinutes;
	}

	/// <summary>Where a shift may start so travel just fits in after the shift whose end stops it (task 151)</summary>
	public static DateTime EarliestStart(DateTime previousEnd, int minimumGap, RosterSettings s)
	{
		var earliest = previousEnd.AddMinutes(minimumGap);
		long step = TimeSpan.FromMinutes(Math.Max(1, s.StartStepMinutes)).Ticks;
		// Rounds the time of day up to the next start step, counted from midnight; with 15-minute
		// steps a gap ending at 9:07 gives 9:15, and 9:15 stays 9:15.
		return earliest.Date.AddTicks((earliest.TimeOfDay.Ticks + step - 1) / step * step);
	}

	public static DateTime LatestStart(DateTime nextStart, int minutes, int minimumGap, RosterSettings s)
	{
		var latest = nextStart.AddMinutes(-minimumGap - minutes);
		long step = TimeSpan.FromMinutes(Math.Max(1, s.StartStepMinutes)).Ticks;
		// Rounds down to the start step, so the shift still ends a full minimum gap before the
		// next one; with 15-minute steps 10:52 gives 10:45.
		return latest.Date.AddTicks(latest.TimeOfDay.Ticks / step * step);
	}

	/// <summary>How long a shift may run and still leave the gap before the next shift (task 151)</summary>
	public static DateTime? LatestEnd(DateTime start, DateTime nextStart, int minimumGap, RosterSettings s)
	{
		int step = Math.Max(1, s.DurationStepMinutes);
		// Whole minutes up to the gap before the next start, cut down to a multiple of the
		// duration step; 100 minutes with 15-minute steps gives 90.
		int limit = (int)Math.Floor((nextStart.AddMinutes(-minimumGap) - start).TotalMinutes) / step * step;
		// A shift shorter than one step can't be booked, so no end is offered once the room left
		// is under a step.
		return limit >= step ? start.AddMinutes(limit) : null;
	}

	/// <summary>
	/// What a weekly series cycles over, in weeks, together with the other weekly intervals (task 20),
	/// capped at <see cref="HorizonWeeks"/>.
	/// </summary>
	public static int CycleWeeks(int interval, IEnumerable<int> otherWeeklyIntervals)
	{
		int cycle = Math.Max(1, interval);
		foreach (int other in otherWeeklyIntervals.Where(i => i > 0).Distinct())
		{
			// Least common multiple built up one interval at a time; dividing before multiplying
			// keeps the product small, so 2 and 3 give 6 and then 4 gives 12.
			cycle = cycle / Gcd(cycle, other) * other;
			// Stops as soon as the cycle reaches the horizon, so many intervals can't push the
			// product past int range.
			if (cycle >= HorizonWeeks)
			{
				return HorizonWeeks;
			}
		}

		return Math.Min(cycle, HorizonWeeks);
	}

	/// <summary>The last day a service line's clashes are checked across (task 20)</summary>
	public static DateTime CheckUntil(SeriesRuleType rule, DateTime first, int interval, IEnumerable<int> otherWeeklyIntervals)
	{
		// A weekly series is checked across one full common cycle; other rules use the whole
		// horizon; 12 weeks is days 0 to 83.
		return first.Date.AddDays(7 * (rule == SeriesRuleType.Weekly ? CycleWeeks(interval, otherWeeklyIntervals) : HorizonWeeks) - 1);
	}

	/// <summary>The last day a service line's calendar is computed to (task 20): 12 weeks from its first shift</summary>
	public static DateTime HorizonEnd(DateTime first)
	{
		return first.Date.AddDays(7 * HorizonWeeks - 1);
	}

	/// <summary>How many days a series takes to come round to the same weekday, or <c>null</c> for other rules (task 104)</summary>
	public static int? RoundDays(SeriesRuleType rule, int interval)
	{
		int step = Math.Max(1, interval);
		return rule switch
		{
			SeriesRuleType.Daily => step / Gcd(step, 7) * 7,
			SeriesRuleType.Weekly => 7 * step,
			_ => null,
		};
	}

	/// <summary>The last day clashes are looked for (task 225)</summary>
	///
	/// <remarks>The earlier of the two ends where either is set; otherwise the
	/// common round of both series past the later of the settled day and the start,
	/// at most 1461 days. Never past <see cref="ClashAheadYears"/> from the start.</remarks>
	public static DateTime ClashAheadUntil(DateTime from, DateTime? end, DateTime? otherEnd, DateTime settled, int? roundDays, int? otherRoundDays)
	{
		var horizon = from.Date.AddYears(ClashAheadYears);

		if (end is not null || otherEnd is not null)
		{
			// With only one end set, that end is the one used; with both set, the earlier one.
			var e = new[] { end, otherEnd }.OfType<DateTime>().Min().Date;
			return e < horizon ? e : horizon;
		}

		// The two series line up again after the least common multiple of their rounds, for
		// example 21 and 14 give 42; 1461 days, four years with one leap day, is the limit, and is
		// used whenever either round is unknown.
		int cap = roundDays is int r && otherRoundDays is int o ? Math.Min(1461, r / Gcd(r, o) * o) : 1461;
		// The common round is counted from whichever is later, the settled day or the start.
		var d = (settled.Date > from.Date ? settled.Date : from.Date).AddDays(cap);
		return d < horizon ? d : horizon;
	}

	/// <summary>The days a cycle's shifts are checked on (task 20)</summary>
	///
	/// <remarks>A day that is not kept stays; for a kept one, the next day a whole
	/// cycle on that is not kept and on which the series falls, up to the horizon,
	/// and none where there is no such day.</remarks>
	public static IReadOnlyList<DateTime> CheckDates(IEnumerable<DateTime> cycle, int cycleDays, DateTime horizonEnd, Func<DateTime, bool> falls, IReadOnlySet<DateTime> kept)
	{
		// A sorted set, so two kept days that lead to the same later day give it only once, and
		// the result comes out in date order.
		var result = new SortedSet<DateTime>();
		var step = Math.Max(1, cycleDays);

		foreach (var day in cycle.Select(d => d.Date))
		{
			if (!kept.Contains(day))
			{
				result.Add(day);
				continue;
			}

			// Looks a whole cycle at a time, up to the horizon, for a day that isn't kept and that
			// the series falls on; if none turns up, the kept day adds nothing.
			for (var d = day.AddDays(step); d <= horizonEnd.Date; d = d.AddDays(step))
			{
				if (!kept.Contains(d) && falls(d))
				{
					result.Add(d);
					break;
				}
			}
		}

		return [.. result];
	}

	/// <summary>How a set's replaced dates read out (task 104)</summary>
	public static string ReplacesWords(IEnumerable<DateTime> replaced)
	{
		var days = replaced.Select(d => d.Date).Distinct().Order().ToList();

		return days.Count switch
		{
			0 => "",
			1 => "replaces the change set from " + Day(days[0]),
			_ => "replaces the change sets from " + Names(days.Select(Day).ToList()),
		};
	}

	/// <summary>Greatest common divisor, for deciding how long two cycles take to line up</summary>
	private static int Gcd(int a, int b)
	{
		// Callers pass positive numbers, so the recursion ends; a 0 in the first place returns the
		// other number.
		return b == 0 ? a : Gcd(b, a % b);
	}

	/// <summary>How a week's hours read out (task 97)</summary>
	public static string WeekWords(double hours, double? target)
	{
		// A target that is null, zero or negative gives the plain total with no "of".
		return target is not > 0 ? Figure(hours) + " h booked this week" : Figure(hours) + " of " + Figure(target.Value) + " h this week";
	}

	/// <summary>How a week's hours read out when suggesting a member of staff</summary>
	public static string SuggestWords(double hoursWithThis, double? shownTarget, double? hiddenTarget, RosterSettings s)
	{
		if (shownTarget is > 0)
		{
			var left = shownTarget.Value - hoursWithThis;
			return Figure(hoursWithThis) + " / " + Figure(shownTarget.Value) + " h week" + (left > 0.001 ? " · needs " + Figure(left) + " h" : "");
		}

		var words = Figure(hoursWithThis) + " h this week";

		if (hiddenTarget is not > 0)
		{
			return words;
		}

		if (hoursWithThis >= hiddenTarget.Value)
		{
			return words + " · has enough hours";
		}

		// Under the staff threshold percentage of the hidden target the wording asks for more
		// hours; between that and the target nothing is added.
		return hoursWithThis < hiddenTarget.Value * s.StaffUnderPercent / 100D
			? words + " · wants more hours"
			: words;
	}

	/// <summary>The day's label in short form</summary>
	public static string Day(DateTime d) => d.ToString("ddd d MMM", NzCulture.Nz);

	/// <summary>The day's label and the span</summary>
	public static string When(DateTime start, DateTime end) => Day(start) + " " + SeriesRules.Span(start, end);

	/// <summary>The days a span runs over where it crosses midnight, "all day" for a whole day, else the span</summary>
	public static string SpanOrDays(DateTime start, DateTime end) => end > start.Date.AddDays(1D) ? Day(start) + " – " + Day(end.AddTicks(-1)) : start.TimeOfDay == TimeSpan.Zero && end == start.Date.AddDays(1D) ? "all day" : SeriesRules.Span(start, end);

	/// <summary>The length in hours: one decimal on a half hour, two otherwise</summary>
	public static string Length(int minutes)
	{
		double hours = Math.Round(minutes / 60D, 2);
		// Half hours show one decimal, so 90 minutes reads 1.5 h and 75 minutes reads 1.25 h.
		return (Math.Abs((hours * 2) - Math.Round(hours * 2)) < 0.000001 ? hours.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) : hours.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)) + " h";
	}

	/// <summary>Hours for a sentence: two decimals, trailing zeros dropped</summary>
	public static string Figure(double h) => Math.Round(h, 2).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

	/// <summary>Names as prose: one, two with "and", more with commas and the final "and"</summary>
	public static string Names(IReadOnlyList<string> names)
	{
		return names.Count switch
		{
			0 => "",
			1 => names[0],
			_ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1],
		};
	}

	/// <summary>The first name out of a display name, leaving a bracketed client number apart</summary>
	public static string First(string name)
	{
		var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// A name made only of bracketed parts falls back to its first part; a blank name is
		// returned unchanged.
		return parts.FirstOrDefault(w => !(w.StartsWith('[') && w.EndsWith(']'))) ?? parts.FirstOrDefault() ?? name;
	}

	/// <summary>What a period reads as: this week, a number of whole weeks, or this period</summary>
	public static string PeriodWords(DateTime from, DateTime to)
	{
		var days = (to.Date - from.Date).Days + 1;
		// Seven days read "this week", 14 read "this 2-week period", and anything not a whole
		// number of weeks reads "this period".
		return days % 7 != 0 || days <= 7 ? days == 7 ? "this week" : "this period" : $"this {days / 7}-week period";
	}

	/// <summary>A period's budget gone over: an administrator may book it with a reason, anyone else is told how to avoid it (task 97)</summary>
	public static string OverHoursWords(string name, double used, double withThis, double authorised, string period, bool series, bool admin)
	{
		// The 0.001 margin keeps rounding in the hour totals from marking a budget that is just
		// reached as not over.
		var over = used >= authorised - 0.001;
		var past = Math.Round(withThis - authorised, 2);
		var said = over
			? $"{name} already has {Figure(used)} h booked {period}, over the {Figure(authorised)} h authorised, and this adds {Figure(Math.Round(withThis - used, 2))} h."
			: $"This takes {name} to {Figure(withThis)} h {period}, {Figure(past)} h over the {Figure(authorised)} h authorised.";
		var then = admin
			? "As an administrator you can book it with a reason."
			: over
				? "Book it in another period, or ask an administrator."
				: series ? "Shorten the shifts or book fewer, or ask an administrator." : "Shorten it by " + Figure(past) + " h, or ask an administrator.";
		return said + " " + then;
	}

	/// <summary>A budget gone over only because of open shifts with nobody on them (task 166)</summary>
	public static string OpenHoursWords(string name, double withThis, double authorised, double open, string period)
	{
		var past = Math.Round(withThis - authorised, 2);
		return $"This takes {name} to {Figure(withThis)} h {period}, {Figure(past)} h over the {Figure(authorised)} h authorised, " +
			$"but only because of {Figure(open)} h of open shifts with nobody on them. " + LeavesWords(HoursRules.LeftToCover(withThis, open, authorised));
	}

	/// <summary>What is left to cover the open shifts</summary>
	private static string LeavesWords(double left) =>
		left > 0.001 ? "That leaves " + Figure(left) + " h to cover them." : "That leaves no hours to cover them.";

	/// <summary>What is left of a budget to cover a shift</summary>
	public static string LeftToCoverWords(double left) =>
		left > 0.001 ? Figure(left) + " h left to cover this" : "No hours left to cover this";

	/// <summary>The same figure where a short strip needs it: "No hours" for nothing left</summary>
	public static string LeftToCoverTag(double left) => left > 0.001 ? Figure(left) + " h left" : "No hours";

	/// <summary>A member of staff's hours left short of what a shift needs</summary>
	public static string CoverShortWords(string name, double need, double left, string period, bool admin) =>
		(left <= 0.001
			? $"{name} has no hours left to cover this {Figure(need)} h shift {period}."
			: $"{name} has only {Figure(left)} h left {period}, and this shift is {Figure(need)} h.") + CoverShortTail(admin);

	/// <summary>The same where the figures are not shown</summary>
	public static string CoverShortHiddenWords(string name, string period, bool admin) =>
		$"Covering this shift would take {name} past their authorised hours {period}." + CoverShortTail(admin);

	private static string CoverShortTail(bool admin) =>
		admin ? " Book it from the roster with a reason." : " Shorten it on the roster, or ask an administrator.";

	public static string OpenHoursHiddenWords(string name, string period) =>
		$"This goes past {name}'s authorised hours {period}, but only because of open shifts with nobody on them. Not all of them could then be covered.";

	public static string OverHoursHiddenWords(string name, string period, bool admin) =>
		$"This goes past {name}'s authorised hours {period}. " + (admin ? "As an administrator you can book it with a reason." : "Shorten it, or ask someone who manages their services.");

	public static string NoHoursHiddenWords(string name, string period) => name + ": no service authorisation in force " + period + ".";

	/// <summary>A change set's line, naming the shift's old pair (task 97)</summary>
	public static string MovedWords(DateTime oldStart, DateTime oldEnd, DateTime newStart)
	{
		return "Moved · was " + (oldStart.Date == newStart.Date ? SeriesRules.Span(oldStart, oldEnd) : When(oldStart, oldEnd));
	}

	/// <summary>What the catch-up line says about a shift changed on its own (task 97)</summary>
	public static string KeptWords(DateTime? changedOn, string what)
	{
		return (changedOn is DateTime on ? "Changed on its own on " + on.ToString("d MMM", NzCulture.Nz) : "Changed on its own") + " · " + what;
	}

	/// <summary>How far back a read reaches for shifts that may still run into a day: <c>MaxMinutes</c>, 12 hours and one more day</summary>
	public static readonly TimeSpan ShiftReadBack = TimeSpan.FromMinutes(MaxMinutes) + TimeSpan.FromHours(12) + TimeSpan.FromDays(1);
}
