using System.Globalization;
using System.Text.RegularExpressions;
using Raldalio.Core;

namespace Raldalio.Client.Import;

/// <summary>What a taxi booking confirmation said — the bits the import rows have to carry.</summary>
public sealed record TaxiConfirmation(
    string? BookingName, DateTime? StartDate, DateTime? EndDate, IReadOnlyList<DayOfWeek> Days,
    TimeSpan? PickupTime, TimeSpan? ReturnPickupTime, string? PickupAddress, string? Destination,
    string? Account, string? Reference, string? Holidays, string? ContactNumber,
    bool MentionsTotalMobility);

/// <summary>
/// A taxi booking confirmation as its PDF says it.
/// </summary>
public static class TaxiConfirmationParser
{
    private static readonly CultureInfo Nz = NzCulture.Nz;

    private static readonly HashSet<string> Opening =
    [
        "template name", "start date", "end date", "booking name", "pick up address", "destination", "pick up time",
    ];

    private static readonly string[] DayFormats =
    [
        "d MMMM yyyy", "d MMM yyyy", "dddd d MMMM yyyy", "dddd, d MMMM yyyy", "d/M/yyyy", "d/MM/yyyy", "dd/MM/yyyy",
    ];

    private static readonly DayOfWeek[] MondayFirst =
    [DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday];

    private static readonly Regex Word = new("[a-z]+", RegexOptions.CultureInvariant);

    // Anything weaker than a dash between two named days is a comma list, not a range.
    private static readonly Regex Range =
        new(@"^\s*(to|through|till|until|-|–|—)\s*$", RegexOptions.CultureInvariant);

    private static readonly Regex AccountLine = new(
        @"\baccount\s*(?:no\.?|number)?\s*[:#]?\s*(?<v>[A-Za-z0-9-]*\d[A-Za-z0-9-]*)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex ReferenceLine = new(
        @"\bref(?:erence)?\.?\s*[:#]\s*(?<v>.+)$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static readonly Regex TotalMobility = new(@"\bTM\b|total\s+mobility", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// This is measured in the same X units as PdfRow cells.
    /// </summary>
    private const double ColumnSlack = 20;

    public static TaxiConfirmation? Parse(IReadOnlyList<PdfRow> rows)
    {
        var table = Table(rows);
        // No opening label was found, so the rows are not taken as a confirmation at all.
        if (table.Count == 0)
        {
            return null;
        }

        var payment = Lines(k => k == "payment method");
        var holidays = Lines(k => k.StartsWith("is this including", StringComparison.Ordinal) || k.Contains("public holiday"));

        // The booking sheet names the notice "template name", the confirmation "booking name";
        // they are the same name.
        var name = Cell("booking name") ?? Cell("template name");

        var start = Day(Cell("start date"));

        var end = Day(Cell("end date"));

        // An absent label gives the default tuple, whose Lines is null, so Days receives null and
        // returns an empty list.
        var days = table.FirstOrDefault(e => e.Key.StartsWith("days", StringComparison.Ordinal)).Lines;

        var times = Raldalio.Client.Profile.TaxiRules.ReadTime(Cell("pick up time"));
        var returnTimes = Raldalio.Client.Profile.TaxiRules.ReadTime(Cell("return pick up time"));
        return new TaxiConfirmation(name, start, end, Days(days is null ? null : string.Join(" ", days)), times, returnTimes,
            Cell("pick up address"), Cell("destination"),
            payment.Select(l => AccountLine.Match(l)).Where(m => m.Success).Select(m => (string?)m.Groups["v"].Value).FirstOrDefault(),
            payment.Select(l => ReferenceLine.Match(l)).Where(m => m.Success).Select(m => (string?)m.Groups["v"].Value.Trim()).FirstOrDefault(),
            holidays.Count == 0 ? null : string.Join(" / ", holidays), Cell("contact number"), payment.Any(l => TotalMobility.IsMatch(l)));

        // A label with no value lines reads as null, the same as a missing label.
        string? Cell(string key) =>
            table.FirstOrDefault(e => e.Key == key).Lines is { Count: > 0 } c ? string.Join(" ", c).Trim() : null;

        IReadOnlyList<string> Lines(Func<string, bool> key) =>
            table.FirstOrDefault(e => key(e.Key)).Lines ?? [];
    }

    /// <summary>The confirmation's opening block: a label at the left edge, its value to the right.</summary>
    internal static List<(string Key, List<string> Lines)> Table(IReadOnlyList<PdfRow> rows)
    {
        var entries = new List<(string Key, List<string> Lines)>();
        var locked = false;

        // The table starts at the first row whose first cell is a known opening label. A row
        // belongs to it only if its first cell sits at the label or value column; a value is any
        // cell to the label's right. A blank-labelled row's text is appended to the previous
        // label's, and a label without its closing colon runs on into the next row's label.
        double labelX = 0, valueX = 0;
        var page = 0;
        var cut = 0;
        foreach (var row in rows)
        {
            if (row.Cells.Count == 0)
            {
                continue;
            }

            if (!locked)
            {
                // The opening row needs a second cell, because its X fixes the value column. Its
                // label must also end in ':' or '?'.
                if (row.Cells.Count < 2 || !Ends(row.Cells[0].Text) || !Opening.Contains(Key(row.Cells[0].Text)))
                {
                    continue;
                }

                (labelX, valueX) = (row.Cells[0].X, row.Cells[1].X);
                (page, locked) = (row.Page, true);
            }

            // A new page resets the count of stray rows; the table ends at the second one.
            if (row.Page != page)
            {
                (page, cut) = (row.Page, 0);
            }

            // A row whose first cell is near neither column counts as stray. The table ends at the
            // second stray row on one page, and any kept row resets the count.
            if (Math.Abs(row.Cells[0].X - labelX) > ColumnSlack && Math.Abs(row.Cells[0].X - valueX) > ColumnSlack)
            {
                if (++cut >= 2)
                {
                    break;
                }

                continue;
            }

            // Cells left of the value column, less the slack, are label text; the rest is value. A
            // label cell that drifts slightly right is taken as value.
            var label = string.Join(" ", row.Cells.Where(c => c.X < valueX - ColumnSlack).Select(c => c.Text.Trim())).Trim();
            var value = string.Join(" ", row.Cells.Where(c => c.X >= valueX - ColumnSlack).Select(c => c.Text.Trim())).Trim();
            // This is read before the branches below change the last entry. It decides whether
            // this row's label joins an unfinished label instead of starting a new one.
            var open = entries.Count > 0 && !Ends(entries[^1].Key);
            if (label.Length == 0 && value.Length > 0 && entries.Count > 0)
            {
                entries[^1].Lines.Add(value);
                cut = 0;
            }
            else if (label.Length > 0 && open)
            {
                entries[^1] = (entries[^1].Key + " " + label, entries[^1].Lines);
                if (value.Length > 0)
                {
                    entries[^1].Lines.Add(value);
                }

                cut = 0;
            }
            else if (label.Length > 0 && (Ends(label) || value.Length > 0))
            {
                entries.Add((label, value.Length == 0 ? [] : [value]));
                cut = 0;
            }
            else if (++cut >= 2)
            {
                break;
            }
        }

        // Keys are normalised only here, because Ends needs the raw text with its closing colon
        // while the table is being built.
        return entries.Select(e => (Key(e.Key), e.Lines)).ToList();
    }

    private static bool Ends(string label) =>
        label.TrimEnd().EndsWith(':') || label.TrimEnd().EndsWith('?');

    /// <summary>
    /// Worked example: "Pick-up Time:" becomes "pick up time". Digits and punctuation turn into
    /// spaces, and "pickup" is split into "pick up" so both spellings match one key.
    /// </summary>
    public static string Key(string label) =>
        Regex.Replace(Regex.Replace(Regex.Replace(label.ToLowerInvariant().Replace('-', ' '), "[^a-z ]", " "), @"\bpickup\b", "pick up"), @"\s+", " ").Trim();

    public static DateTime? Day(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Ordinal suffixes are removed, so "21st" becomes "21" before the exact formats are tried.
        var s = Regex.Replace(text.Trim(), @"(\d)(st|nd|rd|th)\b", "$1", RegexOptions.IgnoreCase);
        // The time part is dropped. Text matching none of the formats gives null, not an
        // exception.
        return DateTime.TryParseExact(s, DayFormats, Nz, DateTimeStyles.AllowWhiteSpaces, out var day) ? day.Date : null;
    }

    /// <summary>
    /// "Monday to Friday", "every day", "Tuesday, Thursday". A range runs from the first-named
    /// day forwards, wrapping round Sunday ("Saturday to Tuesday"); two named days with anything
    /// else between them are a list. Unnamed, the days of the booking are as none.
    /// </summary>
    public static IReadOnlyList<DayOfWeek> Days(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return [];
        }

        var s = text.ToLowerInvariant();
        // "weekday" also catches "weekdays". It is checked before the every-day phrases, so text
        // with both gives Monday to Friday.
        if (s.Contains("weekday"))
        {
            return MondayFirst[..5];
        }

        if (s.Contains("every day") || s.Contains("daily") || s.Contains("7 days"))
        {
            return MondayFirst;
        }

        // Any word of three letters or more that starts a day's name counts as that day.
        var found = new List<(int From, int To, DayOfWeek Day)>();
        foreach (Match word in Word.Matches(s))
        {
            // Two-letter words are skipped so short words like "to" can't count as a day; "tue",
            // "thu" and "sat" still match.
            if (word.Length < 3)
            {
                continue;
            }

            // The cast to nullable lets a miss come back as null. Without it, FirstOrDefault would
            // return default(DayOfWeek), which is Sunday.
            var hit = MondayFirst.Cast<DayOfWeek?>().FirstOrDefault(
                d => d!.Value.ToString().ToLowerInvariant() is var n
                    && (n.StartsWith(word.Value, StringComparison.Ordinal) || word.Value == n + "s"));
            if (hit is { } day)
            {
                found.Add((word.Index, word.Index + word.Length, day));
            }
        }

        // A range needs exactly two day words with only a range word between them. Three or more
        // day words, or any other text between two, fall through to the list.
        if (found is [var first, var second] && Range.IsMatch(s[first.To..second.From]))
        {
            var from = Array.IndexOf(MondayFirst, first.Day);
            // Worked example: "Saturday to Tuesday" gives from 5 and span (1 - 5 + 7) % 7 = 3, so
            // Saturday, Sunday, Monday and Tuesday. The same day named twice gives span 0, which
            // is that one day.
            var span = (Array.IndexOf(MondayFirst, second.Day) - from + 7) % 7;
            var all = Enumerable.Range(0, span + 1).Select(i => MondayFirst[(from + i) % 7]).ToHashSet();
            // The result is always in Monday-first order, whatever order the range named the days
            // in, so Saturday to Tuesday comes back as Mon, Tue, Sat, Sun.
            return MondayFirst.Where(all.Contains).ToList();
        }

        return MondayFirst.Where(d => found.Any(f => f.Day == d)).ToList();
    }
}
