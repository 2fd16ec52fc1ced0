using System.Globalization;
using System.Xml.Linq;
using Raldalio.Core.Entities.Tenant.Roster;

namespace Raldalio.Core.Roster;

/// <summary>Reads a recurrence rule saved by the older tool as XML attributes. Shapes read:
///
/// Type 0 (weekdays): Interval and a WeekDays mask; optionally an end date or a count.
/// Type 1 (weekly): Interval and WeekDays; optionally an end date or a count.
/// Type 2 (monthly): Interval, and either WeekOfMonth with WeekDays or a DayNumber.
/// Type 3 (yearly): DayNumber with Month, every year.</summary>
public static class LegacyRecurrence
{
    public static LegacyRecurrence.Rule Parse(string xml, DateTime? originalOccurrenceEnd = null)
    {
        // Empty or whitespace input yields no rule, and so does XML that fails to parse.
        if (string.IsNullOrWhiteSpace(xml)) return null;
        XElement root;
        try { root = XDocument.Parse(xml).Root; } catch { return null; }
        // A missing or non-numeric attribute falls back to the given default rather than failing.
        int Int(string name, int fallback) => int.TryParse(root.Attribute(name)?.Value, out var v) ? v : fallback;

        var type = Int("Type", 0);
        var range = Int("Range", 0);
        // An interval below 1 is raised to 1, so a zero or negative Periodicity still repeats
        // every period.
        var interval = (short)Math.Max(1, Int("Periodicity", 1));
        // Only the low seven bits of the mask are kept, one per weekday; 0xFF becomes 0x7F.
        var weekDays = (byte)(Int("WeekDays", 0) & 0x7F);
        var dayNumber = Int("DayNumber", 0);
        var weekOfMonth = Int("WeekOfMonth", 0);
        var month = Int("Month", 0);
        // The end only counts when Range is non-zero. If End does not parse, the occurrence end
        // passed in is used, but only when its year is after 1900.
        var end = range != 0
            ? (TryDate(root.Attribute("End")?.Value, out var endDate) ? endDate
                : originalOccurrenceEnd is { Year: > 1900 } original ? original
                : (DateTime?)null)
            : null;
        var count = Int("OccurrenceCount", 0);
        int? occurrenceCount = count > 0 ? count : null;
        // Any unknown Type yields no rule. Monthly with WeekOfMonth above 0 is read as relative;
        // otherwise it uses DayNumber.
        return type switch
        {
            0 => new Rule(SeriesRuleType.Daily, interval, weekDays, null, null, null, end, occurrenceCount),
            1 => new Rule(SeriesRuleType.Weekly, interval, weekDays, null, null, null, end, occurrenceCount),
            // every N months
            2 when weekOfMonth > 0 => new Rule(SeriesRuleType.MonthlyByWeekday, interval, weekDays, null, (byte)weekOfMonth, null, end, occurrenceCount),
            2 => new Rule(SeriesRuleType.MonthlyByDate, interval, 0, dayNumber > 0 ? (byte)dayNumber : null, null, null, end, occurrenceCount),
            3 => new Rule(SeriesRuleType.Yearly, 1, 0, dayNumber > 0 ? (byte)dayNumber : null, null, month > 0 ? (byte)month : null, end, occurrenceCount),
            _ => null
        };
    }

    /// <summary>The last day of the series: the end date (the day before, when the end falls before the slot's start time)
    /// or the date of the last counted occurrence, whichever comes first.</summary>
    public static DateTime? EndDate(Rule rule, ApptSeries series, ApptSeriesVersion version)
    {
        // An end at 09:00 for a 10:00 slot gives the day before, because that day's slot would
        // start after the end.
        DateTime? endDate = rule.End?.TimeOfDay >= version.StartTime ? rule.End.Value.Date : rule.End?.Date.AddDays(-1);
        DateTime? countEndDate = null;
        if (rule.Count is { } count)
        {
            // The occurrence is counted on a copy holding only the id and start date, expanded
            // with this one version.
            var countSeries = new ApptSeries { Id = series.Id, StartDate = series.StartDate };
            var countVersions = new ApptSeriesVersion[] { version };
            // The search looks 20 years ahead, and Skip(count - 1) lands on the count-th
            // occurrence. With count 3, two are skipped.
            var occurrence = SeriesRules.Expand(countSeries, countVersions, series.StartDate, series.StartDate.AddYears(20)).Skip(count - 1).FirstOrDefault();
            // When fewer occurrences fall in that span, the series start date is used.
            countEndDate = occurrence?.Date ?? series.StartDate;
        }
        // The earlier of the two wins, and either one alone is returned when the other is null.
        return endDate is not null && countEndDate is not null && endDate >= countEndDate ? countEndDate : endDate ?? countEndDate;
    }

    private static bool TryDate(string s, out DateTime value) =>
        DateTime.TryParseExact(s, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out value)
        || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);

    public sealed record Rule(SeriesRuleType Type, short Interval, byte WeekDays, byte? DayOfMonth, byte? WeekOfMonth, byte? Month, DateTime? End, int? Count);
}
