using System;
using System.Collections.Generic;

namespace Raldalio.Core.Roster;

/// <summary>
/// What the Settings area needs to know about ONE roster cancellation
/// setting - its name, its number, and whether that number is sound - kept
/// in one place so the range check and the setting's rule can not drift
/// apart.
///
/// A service type's notice is the odd one out. There is no setting KEY for
/// it - no row in ValueOf's lookup or in SettingKeys - so it is recognised
/// through NoticeRules.ServiceOf and held to its own bound.
///
/// This owns the eight cancellation setting keys read by NoticeRules.
/// </summary>
public static class CancellationSettingRules
{
    /// <summary>Eight weeks, in hours: the most notice a setting may ask
    /// for.</summary>
    public const int MaxNoticeHours = 1344;

    /// <summary>The eight cancellation setting keys.</summary>
    public static readonly IReadOnlyList<string> SettingKeys = new[]
    {
        NoticeRules.NoticeSuggestHoursKey, NoticeRules.NoticeWorkingDaysKey,
        NoticeRules.NoticeCutoffMinutesKey,
        NoticeRules.HolidayNoticeOnKey, NoticeRules.HolidayNoticeFromKey,
        NoticeRules.HolidayNoticeToKey, NoticeRules.HolidayNoticeByKey,
        NoticeRules.ServiceNoticeOnKey
    };

    /// <summary>Each setting's name as the settings show it. A service
    /// type's notice has one shared name; a key that is not a setting is
    /// its own name.</summary>
    public static string Label(string key)
    {
        // This comes before the switch so that every service type's notice shares one name,
        // whatever its key.
        if (NoticeRules.ServiceOf(key) is not null)
            return "Notice for the service type";
        return key switch
        {
            NoticeRules.NoticeSuggestHoursKey => "Notice needed",
            NoticeRules.NoticeWorkingDaysKey => "Weekends and public holidays move it back",
            NoticeRules.NoticeCutoffMinutesKey => "Moved to this time",
            NoticeRules.HolidayNoticeOnKey => "Holiday period",
            NoticeRules.HolidayNoticeFromKey => "Period starts",
            NoticeRules.HolidayNoticeToKey => "Period ends",
            NoticeRules.HolidayNoticeByKey => "Cancel by",
            NoticeRules.ServiceNoticeOnKey => "Notice by service type",
            _ => key
        };
    }

    /// <summary>A setting's number: the three yes/no settings as 1 or 0,
    /// the hours, minutes and days as they are held. A key that is not a
    /// cancellation setting throws.</summary>
    public static int ValueOf(RosterSettings s, string key) => key switch
    {
        NoticeRules.NoticeSuggestHoursKey => s.NoticeSuggestHours,
        NoticeRules.NoticeWorkingDaysKey => s.NoticeWorkingDays ? 1 : 0,
        NoticeRules.NoticeCutoffMinutesKey => s.NoticeCutoffMinutes,
        NoticeRules.HolidayNoticeOnKey => s.HolidayNoticeOn ? 1 : 0,
        NoticeRules.HolidayNoticeFromKey => s.HolidayNoticeFrom,
        NoticeRules.HolidayNoticeToKey => s.HolidayNoticeTo,
        NoticeRules.HolidayNoticeByKey => s.HolidayNoticeBy,
        NoticeRules.ServiceNoticeOnKey => s.ServiceNoticeOn ? 1 : 0,
        _ => throw new ArgumentOutOfRangeException(nameof(key), key,
            "Not a cancellation setting")
    };

    /// <summary>Why a number can not be filed under a setting, or null
    /// when it can.
    ///
    /// A service type's notice is held to 0 to MaxNoticeHours; every other
    /// setting to its range in SettingRanges, and the three holiday days
    /// must also be a day NoticeRules.Date finds in the year 2024.
    /// </summary>
    public static string? RangeProblem(string key, int value)
    {
        // This is checked before SettingRanges because a service type's notice has no key in that
        // table. Without this check it would be reported as not a cancellation setting.
        if (NoticeRules.ServiceOf(key) is not null)
            return value is < 0 or > MaxNoticeHours
                ? "A service type's notice: choose 0 to " + MaxNoticeHours + " hours." : null;
        // Any key not in SettingRanges gets a message instead of an exception, unlike ValueOf,
        // which throws.
        if (!SettingRanges.TryGetValue(key, out var range))
            return key + " is not a cancellation setting.";

        // Both bounds are inclusive, matching SettingRanges.
        if (value < range.Min || value > range.Max)
            return Label(key) + ": choose " + range.Min + " to " + range.Max + ".";

        // Passing the range check is not enough for the three holiday days, since not every number
        // in the range is a real day. 2024 is a leap year, so a day that exists only in leap years
        // is still accepted.
        if (key == NoticeRules.HolidayNoticeFromKey || key == NoticeRules.HolidayNoticeToKey
            || key == NoticeRules.HolidayNoticeByKey)
            return NoticeRules.Date(2024, value) is null
                ? Label(key) + ": that is not a day of the year." : null;
        return null;
    }

    /// <summary>
    /// Why the cancel-by day can not stand: it falls inside the holiday
    /// period, both ends included. A period whose start comes after its end
    /// runs on over New Year.
    /// </summary>
    public static string? HolidayProblem(int from, int to, int by)
    {
        // When from is greater than to, the period wraps past the year end, so a day counts as
        // inside if it is on or after the start or on or before the end. When from equals to, only
        // that one day is inside.
        bool Inside(int d) => from > to ? d >= from || d <= to : d >= from && d <= to;

        // Both ends count as inside, so a cancel-by day equal to the start or the end is refused.
        return !Inside(by) ? null :
            "The cancel-by day must come before the holiday period starts.";
    }

    /// <summary>Each setting's range, both ends inclusive.</summary>
    public static readonly IReadOnlyDictionary<string, (int Min, int Max)> SettingRanges =
        new Dictionary<string, (int, int)>(System.StringComparer.Ordinal)
        {
            // This uses the same upper bound as a service type's notice in RangeProblem, so the
            // two stay equal if MaxNoticeHours changes.
            [NoticeRules.NoticeSuggestHoursKey] = (0, MaxNoticeHours),
            [NoticeRules.NoticeWorkingDaysKey] = (0, 1),
            [NoticeRules.NoticeCutoffMinutesKey] = (0, 1439),
            [NoticeRules.HolidayNoticeOnKey] = (0, 1),
            [NoticeRules.HolidayNoticeFromKey] = (101, 1231),
            [NoticeRules.HolidayNoticeToKey] = (101, 1231),
            [NoticeRules.HolidayNoticeByKey] = (101, 1231),
            [NoticeRules.ServiceNoticeOnKey] = (0, 1)
        };
}
