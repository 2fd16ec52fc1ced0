namespace Raldalio.Core.Roster;

/// <summary>
/// The rules a place's planned time is held to. Kept free of the database
/// so the unit tests prove the limits rather than a browser.
/// </summary>
public static class PlannedTimeRules
{
    /// <summary>The longest a name may be.</summary>
    public const int NameMax = 100;

    /// <summary>How long a note a block may carry.</summary>
    public const int NotesMax = 2000;

    /// <summary>The span an entry split is kept to, which a client's time is always a whole number of.</summary>
    public const int StepMinutes = 15;

    /// <summary>How a planned block reads where hours are shown against the owner: there are no hours, the plan is what is asked.</summary>
    public const string CardWord = "Planned · not recorded";

    /// <summary>The longest a block of time may be.</summary>
    public static readonly TimeSpan Longest = TimeSpan.FromHours(24);

    /// <summary>A name with its words set one space apart and its ends cut off, so two ways of typing the same name are the one name.</summary>
    public static string Tidy(string? name) =>
        string.Join(' ', (name ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>Two names are the one when they read the same, whatever the capitals.</summary>
    public static bool Same(string? a, string? b) =>
        string.Equals(Tidy(a), Tidy(b), StringComparison.OrdinalIgnoreCase);

    /// <summary>What blocking time out may not do, and null where it may.</summary>
    public static string? Refusal(string? name, DateTime start, DateTime end, string? notes)
    {
        var tidy = Tidy(name);
        if (tidy.Length == 0) return "Give the time a name.";
        if (tidy.Length > NameMax) return $"Keep the name to {NameMax} characters.";
        if (end <= start) return "The finish must be after the start.";
        // A block of exactly 24 hours is allowed; one minute more is refused.
        if (end - start > Longest) return "Time blocked out can be up to a day long.";
        // Notes are counted untrimmed, unlike the name, so spaces count toward the limit.
        if ((notes?.Length ?? 0) > NotesMax) return $"Keep the notes to {NotesMax} characters.";
        return null;
    }

    /// <summary>
    /// The spans a list of minutes makes when set one after another from the
    /// start, each the span of one entry. Kept as the one arithmetic for it
    /// so what is checked here is what is stored.
    /// </summary>
    public static IReadOnlyList<(DateTime Start, DateTime End)> Spans(DateTime start, IEnumerable<int> minutes)
    {
        var spans = new List<(DateTime, DateTime)>();
        var begin = start;
        foreach (var span in minutes)
        {
            // Each span begins where the one before ended, so spans never overlap or leave gaps;
            // the minutes are not checked here.
            var finish = begin.AddMinutes(span);
            spans.Add((begin, finish));
            begin = finish;
        }
        return spans;
    }

    /// <summary>What is wrong with a set of entries, stepped and fitted, or null where they fit.</summary>
    public static string? EntriesRefusal(DateTime start, DateTime end, IReadOnlyList<int> minutes)
    {
        if (minutes.Count == 0) return "Add the clients you worked with.";
        // Zero, negative and off-step minutes all fail here, so 15, 30 and 45 pass but 0 or 20 do
        // not.
        if (minutes.Any(m => m < StepMinutes || m % StepMinutes != 0))
            return $"Each client's time is set in {StepMinutes} minute steps.";
        // Only overshoot is refused; entries that fall short are allowed, leaving a remainder that
        // LeftFrom reports.
        if (start.AddMinutes(minutes.Sum()) > end) return "The clients' time is more than the time blocked out.";
        return null;
    }

    /// <summary>What the stretch left over, where the entries do not use it up.</summary>
    public static DateTime? LeftFrom(DateTime start, DateTime end, IEnumerable<int> minutes)
    {
        var left = start.AddMinutes(minutes.Sum());
        // Null when the entries reach or pass the end, so an exact fit reports no remainder.
        return left < end ? left : null;
    }

    /// <summary>
    /// The clients' time set evenly over the stretch, in whole steps, dropping
    /// the time that is left over where it will not share out evenly.
    /// </summary>
    public static IReadOnlyList<int> Even(DateTime start, DateTime end, int clients, int each)
    {
        // Fractions of a minute are dropped by the cast.
        var available = (int)(end - start).TotalMinutes;
        var minutes = new List<int>();
        for (var i = 0; i < clients && available >= StepMinutes; i++)
        {
            // Each client gets the asked amount or what is left cut down to whole steps. 100
            // minutes for three at 45 gives 45, 45 and then 10 left, under a step, so only two
            // entries come back.
            var span = Math.Min(each, available - available % StepMinutes);
            minutes.Add(span);
            available -= span;
        }
        return minutes;
    }

    /// <summary>How long a span of time is, to the hundredth of an hour, for what a showing is billed on.</summary>
    public static double Hours(DateTime start, DateTime end) => Math.Round((end - start).TotalHours, 2);
}
