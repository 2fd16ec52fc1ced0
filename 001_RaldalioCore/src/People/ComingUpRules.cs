using System.Globalization;

namespace Raldalio.Core.People;

/// <summary>
/// Sanitises the settings a page reads back for the Coming up list. Values it does not offer fall
/// back to the Seed ones rather than failing, and those seeds are always members of the offered
/// lists.
/// </summary>
public static class ComingUpRules
{
    public const bool SeedShow = false;

    public const int SeedLookAheadDays = 30;
    public const int SeedChipLeadDays = 7;

    public static readonly IReadOnlyList<int> SeedYears = new[] { 1, 5, 10, 15, 20, 25, 30, 35, 40 };
    public static readonly IReadOnlyList<int> LookAheadDays = new[] { 7, 14, 30, 60, 90 };
    public static readonly IReadOnlyList<int> ChipLeadDays = new[] { 0, 3, 7, 14 };
    public static readonly IReadOnlyList<int> AllYears = new[] { 1, 2, 3, 5, 10, 15, 20, 25, 30, 35, 40 };

    // A window the page does not offer is treated as the seed rather than as an error: what
    // decides how much gets shown is what is in the cookie, and that belongs to whoever wrote
    // it.
    public static int LookAhead(int days)
        => LookAheadDays.Contains(days) ? days : SeedLookAheadDays;

    // A lead further away than the window is clipped rather than refused. The page cannot
    // show a chip for an anniversary it is not reaching, so there is nothing to contradict:
    // the name simply rests quietly near the top of the list instead.
    public static int ChipLead(int days, int lookAhead)
        => Math.Min(ChipLeadDays.Contains(days) ? days : SeedChipLeadDays, LookAhead(lookAhead));

    public static IReadOnlyList<int> Years(IEnumerable<int>? years)
    {
        // The order comes from AllYears, not from the caller, so duplicates and unknown numbers
        // drop out. Input { 40, 3, 3, 7 } gives [3, 40]. Null input or no match falls back to
        // SeedYears.
        var kept = AllYears.Where(y => years?.Contains(y) == true).ToList();
        return kept.Count > 0 ? kept : SeedYears;
    }

    /// <summary>
    /// Returns null when the settings may be saved, otherwise the first rule broken. The checks run
    /// in order, so a bad window is reported before a bad lead.
    /// </summary>
    public static string? Refusal(int lookAhead, int chipLead, IReadOnlyCollection<int> years)
        => !LookAheadDays.Contains(lookAhead)
            ? "Coming up must be 7, 14, 30, 60 or 90 days ahead."
            : !ChipLeadDays.Contains(chipLead)
            ? "Beside the name must be on the day, or 3, 7 or 14 days ahead."
            : chipLead > lookAhead
            ? "Beside the name cannot be further ahead than Coming up."
            : years.Count == 0
            ? "Pick at least one year that counts."
            : years.Any(y => !AllYears.Contains(y))
            ? "One of the years is not one the page offers."
            : null;

    public static string YearsText(IEnumerable<int> years)
        => string.Join(",", years.Distinct().Order());

    /// <summary>
    /// A piece that is not a number becomes 0. Since 0 is not in AllYears, Years drops it. "5, x,
    /// 10" gives [5, 10], and null or empty text gives SeedYears.
    /// </summary>
    public static IReadOnlyList<int> ParseYears(string? text)
        => Years((text ?? string.Empty).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Select(s => int.TryParse(s, out var year) ? year : 0));

    /// <summary>The next time a date comes round. A 29 February falls on the 28th in years
    /// that have no 29 February, which is how such a day is usually kept.</summary>
    public static DateTime NextOccurrence(DateTime date, DateTime today)
    {
        var t = today.Date;
        var onYear = OnYear(date, t.Year);
        // A date already passed this year moves to next year. Today itself counts as coming round,
        // so the result is never before today.
        return onYear >= t ? onYear : OnYear(date, t.Year + 1);
    }

    private static DateTime OnYear(DateTime date, int year)
        => new(year, date.Month, Math.Min(date.Day, DateTime.DaysInMonth(year, date.Month)));

    public static IReadOnlyList<ComingUpEvent> Events(
        DateTime? dateOfBirth, DateTime? startDate, DateTime today,
        int lookAhead, IReadOnlyCollection<int> years)
    {
        var t = today.Date;
        var window = LookAhead(lookAhead);
        var events = new List<ComingUpEvent>(2);

        // Falling today is not refused: the list is about what do I need to think about,
        // and the answer does not end at midnight.
        if (dateOfBirth is { } born && born.Date < t)
        {
            // NextOccurrence never returns a date before today, so Days is never negative.
            var at = NextOccurrence(born, t);
            events.Add(new ComingUpEvent(ComingUpKind.Birthday, at, (at - t).Days, at.Year - born.Year));
        }

        // Only a start strictly before today counts. Someone starting today has no anniversary,
        // and at least one year has always passed.
        if (startDate is { } began && began.Date < t)
        {
            var at = NextOccurrence(began, t);
            // This is the number of the coming anniversary, not the years served so far. Started
            // 10 March 2020 with today 1 March 2025 gives 2025 − 2020 = 5.
            var year = at.Year - began.Year;
            if (years.Contains(year))
                events.Add(new ComingUpEvent(ComingUpKind.Anniversary, at, (at - t).Days, year));
        }

        // An event is kept when Days equals the window, so a window of 7 reaches the seventh day.
        // On equal days the order of the enum values decides which comes first.
        return events.Where(e => e.Days <= window)
            .OrderBy(e => e.Days).ThenBy(e => e.Kind)
            .ToList();
    }

    public static string Key(ComingUpKind kind) => kind == ComingUpKind.Birthday ? "birthday" : "anniversary";

    public static ComingUpKind? Parse(string? key) => key?.Trim().ToLowerInvariant() switch
    {
        "birthday" or "birthdays" => ComingUpKind.Birthday,
        "anniversary" or "anniversaries" => ComingUpKind.Anniversary,
        _ => null,
    };

    public static string Word(ComingUpEvent e)
        => e.Kind == ComingUpKind.Anniversary ? e.Years == 1 ? "1 year" : $"{e.Years} years" : "Birthday";

    public static string Chip(ComingUpEvent e)
    {
        // Past tomorrow the chip names only the weekday. This is unambiguous because the lead is
        // clipped to at most 14 days, though the window can reach 90.
        var when = e.Days switch { 0 => "today", 1 => "tomorrow", _ => e.Date.ToString("ddd", CultureInfo.InvariantCulture) };
        return Word(e) + " " + when;
    }

    /// <summary>Where a chip sits on the list's own bar, for its colour. The names follow the CSS.</summary>
    public static string Tone(ComingUpEvent e) => e.Kind switch
    {
        ComingUpKind.Birthday => "birthday",
        _ when e.Years is { } years
            => years < 5 ? "early" : years < 20 ? "mid" : "long",
        _ => "early",
    };

    public static string LongDate(DateTime date)
        => date.ToString("ddd d MMM", CultureInfo.InvariantCulture);

    /// <summary>What reaches a home: a number the home does nothing but print, so the words
    /// are taken here, once, for every home to read the same way.</summary>
    public static string When(int days) => days switch
    {
        0 => "Today",
        1 => "Tomorrow",
        _ => $"In {days} days",
    };

    /// <summary>What a setting says about how far ahead it looks, for whoever is about to
    /// read the number back. The home prints this and nothing else.</summary>
    public static string LookAheadLabel(int days) => $"{days} days ahead";

    public static string ChipLeadLabel(int days) => days == 0 ? "On the day" : $"{days} days ahead";
}
