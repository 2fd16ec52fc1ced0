using Raldalio.Core.Enums;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Payroll;

/// <summary>Where a public holiday that falls on a weekend is taken instead — New Year's Day, the day after it, Waitangi Day, Anzac Day, Boxing Day and Christmas Day (<see cref="PublicHolidayType"/>), and a fixed-date observance flagged as moving.</summary>
public static class MondayisedHolidays
{
	/// <summary>Whether a holiday of this <paramref name="type"/> is observed on a weekday when its own date falls at the weekend: one of the six listed above.</summary>
	public static bool Moves(PublicHolidayType type) => type switch
	{
		PublicHolidayType.NewYearsDay
			or PublicHolidayType.DayAfterNewYearsDay
			or PublicHolidayType.WaitangiDay
			or PublicHolidayType.AnzacDay
			or PublicHolidayType.BoxingDay
			or PublicHolidayType.ChristmasDay => true,
		_ => false
	};

	/// <summary>Whether a holiday of this <paramref name="type"/> is observed on a weekday instead: one of the six, or a <see cref="PublicHolidayType.FixedDate"/> holiday that is <paramref name="flagged"/> as moving.</summary>
	public static bool Moves(PublicHolidayType type, bool flagged) => Moves(type) || (flagged && type == PublicHolidayType.FixedDate);

	/// <summary>The weekday each of <paramref name="moving"/>'s weekend dates is observed on instead, keyed by its calendar date; weekday dates are left out. A Saturday or a Sunday moves to the Monday after it; when that day is already one of <paramref name="holidays"/>, already taken by an earlier moved date, or a weekend day, the next day is tried, so no two holidays are observed on one date.</summary>
	public static IReadOnlyDictionary<DateTime, DateTime> Of(IEnumerable<DateTime> moving, IReadOnlySet<DateTime> holidays)
	{
		Dictionary<DateTime, DateTime> observed = [];

		var taken = new HashSet<DateTime>();

		// Dates are handled earliest first so an earlier holiday claims its Monday before a later
		// one; duplicates count once.
		foreach (var at in moving.Select(d => d.Date).Distinct().Order())
		{
			if (at.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday))
				continue;

			// A Saturday goes two days on and a Sunday one, both to the Monday. Christmas on
			// Saturday and Boxing Day on Sunday give Monday to Christmas, then Boxing Day steps on
			// to Tuesday.
			var day = at.AddDays(at.DayOfWeek is DayOfWeek.Saturday ? 2 : 1);
			
			// Holiday dates are compared as given, so entries carrying a time of day never match.
			while (holidays.Contains(day) || taken.Contains(day) 
				|| day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday)
			{
				day = day.AddDays(1);
			}

			observed[at] = day;
			// Recorded so a later moved date cannot take the same day.
			taken.Add(day);
		}

		return observed;
	}
}
