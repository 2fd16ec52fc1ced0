using System.Globalization;
using System.Text.RegularExpressions;

namespace EvtaRel.UI.Components;

/// <summary>
/// One set of date rules for the whole system: reading what was typed, the mask a
/// date field shows, and the words and grid the calendar paints.
/// </summary>
public static class DatePickRules
{
    /// <summary>
    /// The en-NZ culture with every short month name three letters long, September
    /// as "Sep" included.
    /// </summary>
    static CultureInfo ThreeLetterMonths()
    {
        CultureInfo ci = (CultureInfo)CultureInfo.GetCultureInfo("en-NZ").Clone();
        string[]    m2 = ["Jan", "Feb", "Mar", "Apr", "May", "Jun",
                          "Jul", "Aug", "Sep", "Oct", "Nov", "Dec", ""];

        // The thirteenth, empty name is the slot the calendar keeps for a thirteenth month; the
        // genitive names get the same list so "d MMM" formats and parses with the three-letter
        // forms too.
        ci.DateTimeFormat.AbbreviatedMonthNames         = m2;
        ci.DateTimeFormat.AbbreviatedMonthGenitiveNames = m2;
        // Frozen before it is shared, so no caller can alter month names that every parse and
        // format here relies on.
        return CultureInfo.ReadOnly(ci);
    }

    /// <summary>Frozen, so nothing can change the shared culture.</summary>
    static readonly CultureInfo En = ThreeLetterMonths();

    public static readonly DateTime FirstDay = new(2000, 1, 1), LastDay = new(2099, 12, 31);

    public static readonly DateTime FieldFirstDay = new(1900, 1, 1);

    static readonly string[] Formats =
    [
        "d/M/yyyy", "d/M/yy", "d-M-yyyy", "d.M.yyyy", "d M yyyy", "yyyy-M-d",
        "d MMM yyyy", "d MMMM yyyy", "ddd d MMM yyyy", "dddd d MMMM yyyy",
        "MMM d yyyy", "MMMM d yyyy", "d MMM, yyyy", "MMM d, yyyy", "d MMM yy", "d MMMM yy"
    ];

    static readonly string[] YearlessFormats = ["d/M", "d MMM", "d MMMM", "ddd d MMM", "MMM d", "MMMM d"];

    public static readonly IReadOnlyList<string> WeekHeads =
        new[] { "Mo", "Tu", "We", "Th", "Fr", "Sa", "Su" };

    /// <summary>The short month names for the month list.</summary>
    public static readonly IReadOnlyList<string> MonthHeads =
        new[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

    /// <summary>
    /// What a date field holds while nothing is typed: two places for the day, two for the
    /// month and four for the year.
    /// </summary>
    public const string Mask = "--/--/----";

    public const string MaskHelp =
        "Type the date as day, month and year in numbers, for example 16 11 2026. Alt and Down arrow opens the calendar.";

    public const string TypeHow = "Type the date as dd/mm/yyyy, like 16/11/2026, or pick one.";

    static readonly Regex MaskShape = new(
        @"^(?<d>[0-9-]{2})/(?<m>[0-9-]{2})/(?<y>[0-9-]{4})$",
        RegexOptions.Compiled);

    /// <summary>
    /// Reads a typed date: today, yesterday and tomorrow, day-first numbers and month names,
    /// and a day without a year as one in today's year. <c>null</c> when it is not a date.
    /// </summary>
    public static DateTime? Parse(string? text, DateTime today)
    {
        string t = (text ?? string.Empty).Trim();
        if (t.Length == 0) return null;

        switch (t.ToLowerInvariant())
        {
            case "today":     return today.Date;
            case "yesterday": return today.Date.AddDays(-1);
            case "tomorrow":  return today.Date.AddDays(1);
        }

        // One space after every comma and between words, none before a comma.
        t = string.Join(' ', t.Replace(",", ", ").Split(' ', StringSplitOptions.RemoveEmptyEntries)).Replace(" ,", ",");

        // "Sept" is read as "Sep", which the formats know.
        t = Regex.Replace(t, @"(?i)\bsept\b", "Sep");

        if (DateTime.TryParseExact(t, Formats, En, DateTimeStyles.AllowWhiteSpaces, out var full))
        {
            // A two-digit year such as "d/M/yy" or "d MMM yy" can be read below 100, so it is
            // lifted into the 2000s: "16/11/26" becomes 16 Nov 2026.
            if (full.Year < 100) full = full.AddYears(2000);
            return full.Date;
        }

        if (!DateTime.TryParseExact(t, YearlessFormats, En, DateTimeStyles.AllowWhiteSpaces, out var part))
            return null;

        // A yearless day is placed in today's year, so 29 Feb typed in a year that is not a leap
        // year has no date and reads as none.
        try { return new DateTime(today.Year, part.Month, part.Day); }
        catch (ArgumentOutOfRangeException) { return null; }
    }

    /// <summary>A date the way the mask shows it: 16/11/2026.</summary>
    public static string MaskText(DateTime d) => d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

    /// <summary>
    /// Takes the mask off what a date field holds. An empty mask gives an empty string; a day and
    /// month give "d/m", with the year "d/m/y". Anything else comes back as it was.
    /// </summary>
    public static string UnMask(string? text)
    {
        static string Digits(string part) => part.Replace("-", string.Empty);

        string t = (text ?? string.Empty).Trim();
        Match match = MaskShape.Match(t);
        if (!match.Success) return t;

        string day   = Digits(match.Groups["d"].Value);
        string month = Digits(match.Groups["m"].Value);
        string year  = Digits(match.Groups["y"].Value);

        if (day.Length + month.Length + year.Length == 0) return string.Empty;
        // A year without a day or month cannot be read, so the masked text comes back as it was
        // and fails to parse.
        if (day.Length == 0 || month.Length == 0) return t;
        if (year.Length != 0) return $"{day}/{month}/{year}";
        return day + "/" + month;
    }

    /// <summary>
    /// Where the caret goes after a press into the mask. <paramref name="part"/> is the segment the press
    /// landed in: 0 day, 1 month, 2 year. While an earlier segment still has an empty place, no segment comes
    /// back and the caret goes to the first empty place.
    /// </summary>
    public static (int? Part, int Caret) MaskPress(string? text, int part)
    {
        string raw = (text ?? Mask).Replace("/", string.Empty);
        // Text of the wrong length, once the slashes are gone, is treated as the bare mask.
        if (raw.Length != DatePickRules.Mask.Replace("/", string.Empty).Length)
            raw = DatePickRules.Mask.Replace("/", string.Empty);

        int[] start = { 0, 2, 4 };
        // Out-of-range segment numbers are held to day or year rather than failing.
        int p = Math.Clamp(part, 0, start.Length - 1);

        int vacant = raw.IndexOf('-');
        // A mask with no digits at all sends the caret to the start with no segment.
        if (vacant == 0 && raw.All(c => c == '-'))
            return (null, 0);
        // A press past an earlier empty place is pulled back to it, so the day and month fill in
        // order.
        if (vacant >= 0 && vacant < start[p])
            return (null, vacant);

        return (p, start[p]);
    }

    /// <summary>A date typed into the mask: the mask comes off first, then it is read like any other.</summary>
    public static DateTime? ParseTyped(string? text, DateTime today) => Parse(UnMask(text), today);

    /// <summary>Reads an ISO date, or failing that, whatever <see cref="Parse"/> takes.</summary>
    public static DateTime? FromIso(string? text, DateTime today)
    {
        string t = (text ?? string.Empty).Trim();
        if (t.Length == 0) return null;
        // Only the first ten characters are tried as ISO, so a timestamp such as
        // "2026-11-16T09:00" still yields its date.
        if (t.Length >= 10 && DateTime.TryParseExact(t[..10], "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var d))
            return d.Date;
        return Parse(t, today);
    }

    /// <summary>What it sends back out.</summary>
    public static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>A date the way a field shows it: 16 Nov 2026.</summary>
    public static string FieldText(DateTime d) => d.ToString("d MMM yyyy", En);

    /// <summary>A short weekday, the day and the month, without the year: "Fri 2 Aug".</summary>
    public static string DayWords(DateTime d) => d.ToString("ddd d MMM", En);

    /// <summary>
    /// A span in words, in order whichever way round it was given. The year is written only when the span
    /// crosses years or is not in this one: "2 Aug", "29 Jul – 3 Aug", "2 – 9 Aug" or "16 Feb – 16 Jul 2026".
    /// </summary>
    public static string SpanWords(DateTime from, DateTime to, DateTime today)
    {
        var (a, b) = from.Date <= to.Date ? (from.Date, to.Date) : (to.Date, from.Date);
        // The year is written when the span crosses years or lies outside today's year; otherwise
        // it is left off.
        bool full = a.Year != b.Year || a.Year != today.Year;

        if (a == b) return a.ToString(full ? "d MMM yyyy" : "d MMM", En);
        if (full)
        {
            // Within one month only the first day number is written, as in "2 – 9 Aug 2026".
            if (a.Year != b.Year || a.Month != b.Month)
                return a.ToString(a.Year == b.Year ? "d MMM" : "d MMM yyyy", En)
                       + " – " + b.ToString("d MMM yyyy", En);
            return $"{a.Day} – {b.ToString("d MMM yyyy", En)}";
        }
        if (a.Month != b.Month)
            return a.ToString("d MMM", En) + " – " + b.ToString("d MMM", En);
        return $"{a.Day} – {b.ToString("d MMM", En)}";
    }

    /// <summary>How many days a span covers, both ends counted: "1 day", "7 days".</summary>
    public static string DaysWord(DateTime from, DateTime to)
    {
        // Both ends count, and the order does not matter: 2 Aug to 9 Aug gives 8 days.
        int n = Math.Abs((to.Date - from.Date).Days) + 1;
        string number = n.ToString();
        return number + (n == 1 ? " day" : " days");
    }

    public sealed record Choice(string Label, DateTime From, DateTime To);

    /// <summary>The ready-made spans offered beside the calendar.</summary>
    public static IReadOnlyList<Choice> QuickChoices(DateTime today)
    {
        var t = today.Date;
        var month = new DateTime(t.Year, t.Month, 1);
        return new[]
        {
            new Choice("Today", t, t),
            new Choice("Past 7 days", t.AddDays(-6), t),
            new Choice("Past 30 days", t.AddDays(-29), t),
            new Choice("This month", month, t),
            new Choice("Last month", month.AddMonths(-1), month.AddDays(-1)),
            new Choice("This year", new DateTime(t.Year, 1, 1), t)
        };
    }

    public static string? QuickName(DateTime from, DateTime to, DateTime today) =>
        QuickChoices(today).FirstOrDefault(c => c.From == from.Date && c.To == to.Date)?.Label;

    /// <summary>The month's days in weeks from Monday, with null before the first day and after the last to fill the weeks.</summary>
    public static IReadOnlyList<DateTime?> MonthCells(int year, int month)
    {
        var first = new DateTime(year, month, 1);
        // DayOfWeek counts from Sunday at 0, so adding 6 mod 7 puts Monday at 0: a Sunday first
        // leaves six blank cells.
        int lead = ((int)first.DayOfWeek + 6) % 7; // Monday first
        int days = DateTime.DaysInMonth(year, month);
        var cells = new List<DateTime?>(42);
        for (int i = 0; i < lead; i++) cells.Add(null);
        for (int d = 1; d <= days; d++) cells.Add(new DateTime(year, month, d));
        while (cells.Count % 7 != 0) cells.Add(null);
        return cells;
    }

    public static string MonthWords(DateTime month) => month.ToString("MMMM yyyy", En);

    /// <summary>
    /// Put two clicks or two typed dates in chronological order, and shorten a range that is longer than
    /// <paramref name="maxDays"/> by moving its end. <c>Trimmed</c> says whether the result differs from what was given.
    /// </summary>
    public static (DateTime From, DateTime To, bool Trimmed) Commit(DateTime from, DateTime to, int? maxDays)
    {
        var (lo, hi) = from.Date <= to.Date ? (from.Date, to.Date) : (to.Date, from.Date);
        // A null, zero or negative limit leaves the span as long as it was.
        if (maxDays is > 0)
        {
            // The span counts both ends; with maxDays 7, 1 Aug to 20 Aug ends up as 1 Aug to 7
            // Aug.
            int span = (hi - lo).Days + 1;
            if (span > maxDays.Value) hi = lo.AddDays(maxDays.Value - 1);
        }
        // Swapping the ends alone also counts as trimmed, since the result then differs from what
        // was given.
        return (lo, hi, lo != from.Date || hi != to.Date);
    }

    /// <summary>The status line under the calendar: what to click next, or how long the span is.</summary>
    public static string Hint(DateTime? from, DateTime? to, DateTime? hover, string? most)
    {
        if (from is null) return "Click the first day, or type it.";
        if (to is null)
        {
            if (hover is null || hover.Value.Date == from.Value.Date)
                return FieldText(from.Value) + " picked. Click the last day.";
            return FieldText(from.Value) + " picked. Click the last day: " + DaysWord(from.Value, hover.Value) + ".";
        }
        string span = DaysWord(from.Value, to.Value);
        return most is { Length: > 0 } ? span + ", at most " + most + "." : span + ".";
    }

    /// <summary>Whether a span, both ends counted, is longer than <paramref name="maxDays"/>; zero or less sets no limit.</summary>
    public static bool TooLong(DateTime from, DateTime to, int maxDays) =>
        maxDays > 0 && Math.Abs((to.Date - from.Date).Days) + 1 > maxDays;

    public static string TooLongWords(DateTime from, DateTime to, string most) =>
        DaysCount(Math.Abs((to.Date - from.Date).Days) + 1) + " is longer than " + most + ", the most this shows. Pick a shorter span.";

    /// <summary>A count of days with thousands separators: "1 day", "1,200 days".</summary>
    public static string DaysCount(int n) =>
        n.ToString("N0", En) + (n == 1 ? " day" : " days");

    /// <summary>Whether a date lies within <paramref name="min"/> and <paramref name="max"/>.</summary>
    public static bool Takes(DateTime d, DateTime min, DateTime max) =>
        d.Date >= min.Date && d.Date <= max.Date;

    /// <summary>Why a typed date was refused: out of range, or not a date at all.</summary>
    public static string Refused(string? text, DateTime today, DateTime min, DateTime max)
    {
        var d = Parse(text, today);
        // Text that reads as a date but lies outside the range names the years; anything else gets
        // the typing example.
        return d is { } x && !Takes(x, min, max)
            ? $"Only {min.Year} to {max.Year}."
            : "Type a date like 14 Oct 2026, or pick one.";
    }

    /// <summary>The first year of the twelve-year block the year falls in.</summary>
    public static int YearBlockStart(int year) => year - ((year % 12) + 12) % 12;

    /// <summary>A year block in words: "2016 – 2027".</summary>
    public static string YearBlockWords(int year)
    {
        int a = YearBlockStart(year);
        return $"{a} – {a + 11}";
    }

    /// <summary>Whether any day of the month lies within <paramref name="min"/> and <paramref name="max"/>.</summary>
    public static bool TakesMonth(int year, int month, DateTime min, DateTime max)
    {
        int last = DateTime.DaysInMonth(year, month);
        // The month is taken when its last day is not before min and its first day is not after
        // max.
        return new DateTime(year, month, last) >= min.Date && new DateTime(year, month, 1) <= max.Date;
    }

    public static bool TakesYear(int year, DateTime min, DateTime max) =>
        year >= min.Year && year <= max.Year;
}
