using Raldalio.Core.Roster;
namespace Raldalio.Core.Payroll;

/// <summary>
/// An employment's annual holiday anniversaries: the day each year its leave falls due.
///
/// An entitlement first arises after a full year of employment, so an anniversary
/// less than 365 days after the employment began is not counted.
///
/// An anniversary on or after <see cref="CountFrom"/> is moved past any
/// <see cref="Breaks"/> of unpaid leave it falls in; one before it stays on its
/// adjusted date, since it happened before the pay record began.
/// </summary>

public sealed record AnnualYear(
	DateTime EmploymentStart,
	IReadOnlyList<LeaveStatutoryRules.UnpaidBreak> Breaks,
	DateTime CountFrom)
{
	/// <summary>The real annual holiday anniversary in <paramref name="year"/>. This is when the entitlement falls due; see <see cref="LeaveAdjustmentRules"/>.</summary>
	public DateTime Due(int year)
	{
		DateTime anniversary = LeaveAdjustmentRules.GetAdjustedAnniversaryDate(EmploymentStart, year);

		// Compared with the date part of CountFrom, so an anniversary on that day itself is moved
		// past breaks.
		return anniversary < CountFrom.Date
			? anniversary
			: LeaveStatutoryRules.MovedTo(Breaks, CountFrom, anniversary);
	}

	public IEnumerable<DateTime> DueIn(DateTime from, DateTime to)
	{
		// Years run to one past the end year, because a date moved past a break can fall due later
		// than its nominal year.
		for (int year = EmploymentStart.Year + 1; year <= to.Year + 1; year++)
		{
			// The 365-day test uses the adjusted date, not the moved one, so breaks never decide
			// whether an anniversary counts.
			if ((LeaveAdjustmentRules.GetAdjustedAnniversaryDate(EmploymentStart, year) - EmploymentStart.Date).TotalDays < 365)
				continue;

			var due = Due(year);
			if (due >= from && due <= to)
				yield return due;
		}
	}

	public DateTime? LastOnOrBefore(DateTime on)
	{
		// Starts one year past the given date, since a moved anniversary from the year before can
		// land on or before it. Gives null when no anniversary after the first year is due by
		// then.
		for (int year = on.Year + 1; year > EmploymentStart.Year; year--)
		{
			var due = Due(year);
			if (due <= on.Date)
				return due;
		}
		return null;
	}

	public DateTime NextOnOrAfter(DateTime on)
	{
		// Starts two years back, as an earlier anniversary moved by a long break may still be the
		// first due on or after the given date. The loop has no bound and ends only when one is
		// found.
		for (int year = Math.Max(EmploymentStart.Year + 1, on.Year - 2); ; year++)
		{
			var due = Due(year);
			if (due >= on.Date)
				return due;
		}
	}
}
