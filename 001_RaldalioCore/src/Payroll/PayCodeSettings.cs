using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Raldalio.Core.Entities.Tenant.Roster;

namespace Raldalio.Core.Payroll;

/// <summary>
/// Roster settings that say which pay code a kind of shift, a leave type or a holiday
/// case is paid under, each dated from when it applies.
/// </summary>
public static class PayCodeSettings
{
	public const string KindPrefix = "KindPayCode.";
	public const string LeavePrefix = "LeavePayCode.";

	// The holiday and stand-down cases that have a pay code of their own.
	public const string HolidayWorked = "PayCode.HolidayWorked";
	public const string HolidayTaken = "PayCode.HolidayTaken";
	public const string SleepoverHolidayWorked = "PayCode.SleepoverHolidayWorked";
	public const string SleepoverHolidayTaken = "PayCode.SleepoverHolidayTaken";
	public const string StoodDown = "PayCode.StoodDown";

	public static string KindKey(int kindId) => KindPrefix + kindId.ToString(CultureInfo.InvariantCulture);

	public static string LeaveKey(int leaveTypeId) => LeavePrefix + leaveTypeId.ToString(CultureInfo.InvariantCulture);

	/// <summary>
	/// The value at `date`: the latest row for the key dated on or before it. Null where
	/// nothing is set, or where the value set is not a positive code.
	/// </summary>
	public static int? On(IEnumerable<ApptSetting> rows, string key, DateTime date)
	{
		// Only the date part of both sides is compared, so a row effective later on the same day
		// already applies at midnight.
		var row = rows
			.Where(r => r.Key == key && r.EffectiveFrom.Date <= date.Date)
			.OrderByDescending(r => r.EffectiveFrom)
			.FirstOrDefault();
		// Zero and negative values read as "not set", so setting 0 clears a code from that date
		// on.
		return row is { IntValue: > 0 } ? row.IntValue : null;
	}
}
