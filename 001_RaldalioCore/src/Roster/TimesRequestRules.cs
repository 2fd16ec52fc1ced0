using System.Text.Json;

namespace Raldalio.Core.Roster;

/// <summary>
/// Asking people for their times.
/// </summary>
/// <remarks>
/// The organisation sets a date, the due date, by which each person has to
/// have confirmed the times they can work. This is the shape of the answer,
/// how it is checked, and how it reads in words.
/// </remarks>
public static class TimesRequestRules
{
    /// <summary>
    /// The longest an explanation can be, in characters.
    /// </summary>
    public const int MessageMax = 500;

    /// <summary>
    /// The longest a per-day note can be, in characters.
    /// </summary>
    public const int NoteMax = 500;

    /// <summary>
    /// The most times anybody can give on one day.
    /// </summary>
    public const int PeriodsMax = 4;

    /// <summary>
    /// Asked of somebody who gives split shifts. The answer is refused
    /// without it.
    /// </summary>
    public const string SplitNoteWords = "Say why you would like split shifts.";

    /// <summary>
    /// Asked of somebody who mixes the two.
    /// </summary>
    public const string LunchNoteWords = "Say which clients you would like to have lunch with.";

    /// <summary>
    /// Shown beside the lunch answer, so the person knows what they are
    /// choosing between.
    /// </summary>
    public const string LunchWords = "You can choose to have a paid lunch break with your client, staying with them and continuing to provide support, or take an unpaid lunch break away from your client, when the time is your own. As your shifts vary, your lunch break may be at a different time each day. If you would like a mix of both, please add a note confirming which clients you would like to have lunch with. You can request a change at any time in writing.";

    /// <summary>
    /// Words saying nobody has promised them a shift.
    /// </summary>
    public const string DisclaimerWords = "Requesting these times does not guarantee shifts, as this depends on client availability and finding a suitable match. Your current shifts will not be affected.";

    /// <summary>
    /// Indexed by day minus one, so day 1 is Mon and day 7 is Sun; DayName relies on this order.
    /// </summary>
    private static readonly string[] DayNames =
        ["Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun"];

    /// <summary>
    /// Which day, by name. A number it does not know is an empty word
    /// rather than an error.
    /// </summary>
    public static string DayName(int day)
        => day is < 1 or > 7 ? "" : DayNames[day - 1];

    /// <summary>
    /// Whether somebody gave more than one stretch on any day, which is
    /// what asking the split-shifts question is for.
    /// </summary>
    public static bool Splits(TimesAnswer answer)
        => answer.Days
            .Where(d => d.Kind == TimesDayKind.CanWork)
            .GroupBy(d => d.Day)
            .Any(g => g.Count() > 1);

    /// <summary>
    /// Why an answer is not one we can keep, or `null` when it is.
    /// </summary>
    /// <remarks>
    /// The two notes must be here when the answer needs them: an
    /// explanation for split shifts, and which clients somebody would like
    /// to have lunch with.
    /// </remarks>
    public static string? Problem(TimesAnswer answer)
    {
        foreach (var d in answer.Days)
        {
            // Checked before grouping so the day names used in later messages always come from a
            // real day.
            if (d.Day is < 1 or > 7) return "That is not a day of the week.";
            if (!Enum.IsDefined(d.Kind)) return "Say whether you can or cannot work each day you mark.";

            // Only days someone can work carry times; a cannot-work entry's minutes are never
            // checked. A range may end at 1440, the midnight the day ends at, but never start
            // before 0.
            if (d.Kind == TimesDayKind.CanWork && (d.FromMinutes < 0 || d.ToMinutes > 1440 || d.ToMinutes <= d.FromMinutes))
                return $"{DayName(d.Day)}: the time you can work to must be after the time you can work from.";
        }

        // Grouping by day lets one day hold several stretches; that is how split shifts are given.
        foreach (var group in answer.Days.GroupBy(d => d.Day))
        {
            var on = group.ToList();

            // A day marked cannot-work has to stand alone; mixed with any other entry for that day
            // it reads as the day given twice.
            if (on.Count > 1 && on.Any(d => d.Kind == TimesDayKind.CannotWork))
                return "A day is in the answer twice.";

            if (on.Count > PeriodsMax)
                return $"{DayName(group.Key)}: give at most {PeriodsMax} times a day.";

            // Sorted by start so each stretch only needs checking against the one before it. A
            // stretch that starts exactly when the last ends, such as 9am–12pm then 12pm–3pm, is
            // allowed.
            var times = on.OrderBy(d => d.FromMinutes).ToList();

            for (var i = 1; i < times.Count; i++)
            {
                if (times[i].FromMinutes < times[i - 1].ToMinutes)
                    return $"{DayName(group.Key)}: two of the times overlap.";
            }
        }

        // A lunch value read from stored JSON may be a number the enum does not name.
        if (answer.Lunch is { } lunch && !Enum.IsDefined(lunch))
            return "Pick how you take your lunch break.";

        // A mix and a single choice are two different answers; both at once cannot be kept.
        if (answer.LunchMix && answer.Lunch is not null)
            return "Pick how you take your lunch break.";

        // Length is checked before the missing-note checks, so an over-long note is reported even
        // when it is also required.
        if ((answer.SplitNote?.Length ?? 0) > NoteMax || (answer.LunchNote?.Length ?? 0) > NoteMax)
            return $"A note can be at most {NoteMax} characters.";

        // The split note is only asked for once the times themselves are known to be valid, so
        // Splits counts well-formed stretches.
        if (Splits(answer) && string.IsNullOrWhiteSpace(answer.SplitNote))
            return SplitNoteWords;

        if (answer.LunchMix && string.IsNullOrWhiteSpace(answer.LunchNote))
            return LunchNoteWords;

        return null;
    }

    /// <summary>
    /// How many hours the times come to in a week.
    /// </summary>
    public static double WeeklyHours(TimesAnswer answer)
        => answer.Days
            .Where(d => d.Kind == TimesDayKind.CanWork)
            .Sum(d => (d.ToMinutes - d.FromMinutes) / 60d);

    /// <summary>
    /// A minute of the day as the hour and minute somebody is shown, such
    /// as `9am`. A minute of 1,440 is the midnight the day ends at.
    /// </summary>
    public static string Clock(int minutes)
    {
        // The modulo 24 turns 1440 into hour 0, so the end of the day reads 12am, not 24.
        var hour = minutes / 60 % 24;
        var minute = minutes % 60;

        // Hours 0 and 12 both read as 12; for example 0 is 12am and 720 is 12pm.
        var twelve = hour % 12 == 0 ? 12 : hour % 12;
        var half = hour < 12 ? "am" : "pm";

        // Invariant culture keeps the digits the same whatever culture the server runs under. For
        // example 570 reads 9:30am.
        return twelve.ToString(System.Globalization.CultureInfo.InvariantCulture)
            + (minute == 0 ? "" : ":" + minute.ToString("00", System.Globalization.CultureInfo.InvariantCulture))
            + half;
    }

    /// <summary>
    /// What the times are, in words, for the due email and the screen.
    /// </summary>
    public static string Words(TimesAnswer answer)
    {
        var parts = new List<string>();

        foreach (var group in answer.Days.GroupBy(d => d.Day).OrderBy(g => g.Key))
        {
            var on = group.ToList();

            // A day with any cannot-work entry reads only as cannot work; Problem keeps such a day
            // to a single entry.
            var text = on.Any(d => d.Kind == TimesDayKind.CannotWork)
                ? "cannot work"
                : string.Join(", ", on.OrderBy(d => d.FromMinutes)
                      .Select(d => $"{Clock(d.FromMinutes)}–{Clock(d.ToMinutes)}"));

            parts.Add(DayName(group.Key) + " " + text);
        }

        // Days come out in Mon to Sun order, whatever order they were given in.
        var words = parts.Count == 0 ? "No days marked" : string.Join(" · ", parts);

        if (!string.IsNullOrWhiteSpace(answer.SplitNote))
            words += " · Split shifts: " + answer.SplitNote!.Trim();

        // LunchMix is only shown when no single lunch choice is set, matching the rule in Problem
        // that the two cannot both be given.
        if (answer.Lunch is { } lunch)
            words += " · Lunch: " + LunchRules.Words(lunch).ToLowerInvariant();
        else if (answer.LunchMix)
            words += " · Lunch: a mix of both";

        if (!string.IsNullOrWhiteSpace(answer.LunchNote))
            words += " · Lunch note: " + answer.LunchNote!.Trim();

        return words;
    }

    /// <summary>
    /// What goes in the email asking somebody for their times, with the
    /// organisation's name in it.
    /// </summary>
    public static string Opening(string organisation, DateTime due, bool overdue)
    {
        var name = string.IsNullOrWhiteSpace(organisation) ? "Your organisation" : organisation.Trim();
        // The date is written in the New Zealand form, such as 3 March 2025, whatever culture the
        // server runs under.
        var date = due.ToString("d MMMM yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-NZ"));

        return overdue
            ? $"{name} is updating your availability. Please confirm the days and times you are available to work. They were due by {date}."
            : $"{name} is updating your availability. Please confirm the days and times you are available to work by {date}.";
    }

    /// <summary>
    /// Stores an answer as it goes in the database.
    /// </summary>
    public static string ToJson(TimesAnswer answer) => JsonSerializer.Serialize(answer);

    /// <summary>
    /// Reads an answer back, or `null` when there is not one.
    /// </summary>
    public static TimesAnswer? FromJson(string? json)
    {
        // An empty or blank column means no answer was ever stored.
        if (string.IsNullOrWhiteSpace(json)) return null;

        // Stored text that no longer parses is treated as no answer, rather than stopping the
        // page.
        try { return JsonSerializer.Deserialize<TimesAnswer>(json); }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// Whether an answer is due and has not been given.
    /// </summary>
    /// <remarks>
    /// Only the dates are compared. So somebody is not overdue on the day
    /// itself, and they are the day after.
    /// </remarks>
    public static bool Overdue(DateTime due, DateTime today) => today.Date > due.Date;

    /// <summary>
    /// How a due date reads once sent: the day of the week first.
    /// </summary>
    public static string DueWords(DateTime due)
        => due.ToString("ddd d MMM", System.Globalization.CultureInfo.GetCultureInfo("en-NZ"));
}
