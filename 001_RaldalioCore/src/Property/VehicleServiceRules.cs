namespace Raldalio.Core.Property;

/// <summary>
/// The service sense of a vehicle: whether a rule reads kilometres, months, or either,
/// the words it is said in, and the order a vehicle's cards are shown in.
/// </summary>
/// <remarks><c>Either</c> means whichever comes first.</remarks>
public static class VehicleServiceRules
{
    /// <summary>The seed for a named rule when none has been saved — whichever comes first.</summary>
    public const VehicleServiceRule SeedRule = VehicleServiceRule.Either;

    /// <summary>The seed for the kilometre warning when none has been saved.</summary>
    public const int SeedWarnKm = 1000;

    /// <summary>The seed for the day warning when none has been saved.</summary>
    public const int SeedWarnDays = 30;

    /// <summary>The seed for the kilometre cadence when none has been saved.</summary>
    public const int DefaultEveryKm = 10000;

    /// <summary>The seed for the month cadence when none has been saved.</summary>
    public const int DefaultEveryMonths = 12;

    /// <summary>Named choices for the kilometre warning.</summary>
    public static readonly int[] WarnKmChoices = { 500, 1000, 1500, 2000, 3000 };

    /// <summary>Named choices for the day warning.</summary>
    public static readonly int[] WarnDayChoices = { 14, 30, 60, 90 };

    /// <summary>Common month cadences to step through.</summary>
    public static readonly int[] MonthChoices = { 3, 6, 12, 24 };

    /// <summary>True when the rule reads kilometres at all.</summary>
    public static bool UsesKm(VehicleServiceRule rule) => rule != VehicleServiceRule.Time;

    /// <summary>True when the rule reads time at all.</summary>
    public static bool UsesTime(VehicleServiceRule rule) => rule != VehicleServiceRule.Distance;

    /// <summary>The name of a rule, said in the card's bottom line.</summary>
    public static string RuleWord(VehicleServiceRule rule) => rule switch
    {
        VehicleServiceRule.Distance => "Distance",
        VehicleServiceRule.Time     => "Time",
        _                            => "Whichever comes first",
    };

    /// <summary>A distance with invariant group separators, such as "10,000 km".</summary>
    public static string Km(int km) => $"{km.ToString("N0",
                                                System.Globalization.CultureInfo.InvariantCulture)} km";

    /// <summary>
    /// The "every … or every …" line for the cadences the rule reads — null when none is
    /// set, so the card names no cadence.
    /// </summary>
    public static string? EveryLine(VehicleServiceRule rule, int? everyKm, int? everyMonths)
    {
        var parts = new List<string>();
        // The pattern `is > 0` skips null, zero and negative cadences, so an unset or cleared
        // value names nothing.
        if (UsesKm(rule) && everyKm is > 0) parts.Add(Km(everyKm.Value));
        if (UsesTime(rule) && everyMonths is > 0)
            parts.Add($"{everyMonths} month{(everyMonths.Value == 1 ? "" : "s")}");
        // With both cadences set this reads "10,000 km or 12 months, whichever comes first"; with
        // one it is just that cadence.
        return parts.Count == 0
            ? null
            : string.Join(" or ", parts) + (parts.Count == 2 ? ", whichever comes first" : "");
    }

    /// <summary>
    /// A card's place in the list: overdue first, then by the days to the due date when the
    /// service answers by a date, else by the kilometres left (at a hundred kilometres a
    /// day, capped at the day warning's seed).
    /// </summary>
    public static int Order(VehicleServiceDue due, DateTime today)
    {
        // Overdue cards take -60, below any value a card that is not overdue is meant to get, so
        // they always lead the list.
        if (due.IsOverdue) return -60;
        DateTime at;
        // A time-read card with no due date falls through to kilometres like a distance card.
        if (due.ByTime && due.DueDate is { } d) at = d;
        else return Math.Min(SeedWarnDays, (due.KmLeft ?? 0) / 100);
        // For a date, the order is the plain day count, so a card due in 5 days sorts before one
        // due in 20.
        return PropertyRules.DaysFrom(today, at);
    }

    /// <summary>
    /// The next service of a vehicle against today: by kilometres, by months, or whichever
    /// comes first, as the rule reads. Null when the record gives nothing to count from.
    /// </summary>
    public static VehicleServiceDue? Next(VehicleServiceRecord record, VehicleServiceWarn warn, DateTime today)
    {
        int? nextKm = UsesKm(record.Rule) && record.EveryKm is > 0 && record.LastKm is { } lastKm
            ? lastKm + record.EveryKm.Value : null;
        int? kmLeft = nextKm - (record.OdometerKm ?? record.LastKm);
        DateTime? dueDate = UsesTime(record.Rule) && record.EveryMonths is > 0 && record.LastAt is { } lastAt
            ? lastAt.Date.AddMonths(record.EveryMonths.Value) : record.LegacyDue?.Date;
        if (nextKm is null && dueDate is null) return null;

        (string Word, string Tone)? byKm = kmLeft switch
        {
            null => null,
            < 0 => ($"Overdue by {Km(-kmLeft.Value)}", "error"),
            0 => ("Due now", "warn"),
            _ => ($"Due in {Km(kmLeft.Value)}", kmLeft <= warn.Km ? "warn" : ""),
        };
        (string Word, string Tone)? byTime = dueDate is { } due ? TimeWord(today, due, warn.Days) : null;
        // The stronger tone answers; with equal tones, whichever comes first (a hundred
        // kilometres a day, as Order reads it).
        bool useTime = byKm is null
            || (byTime is not null && (Rank(byTime.Value.Tone) > Rank(byKm.Value.Tone)
                || (Rank(byTime.Value.Tone) == Rank(byKm.Value.Tone)
                    && PropertyRules.DaysFrom(today, dueDate!.Value) <= (kmLeft ?? 0) / 100)));
        var (word, tone) = useTime ? byTime!.Value : byKm!.Value;
        var line = string.Join(" or ", new[]
        {
            nextKm is { } at ? $"at {Km(at)}" : null,
            dueDate is { } on ? $"on {PropertyRules.Day(on)}" : null,
        }.Where(s => s is not null));
        return new VehicleServiceDue(word, tone, "Next " + line, EveryLine(record.Rule, record.EveryKm, record.EveryMonths) ?? "",
            nextKm, kmLeft, dueDate, useTime);
    }

    /// <summary>The time said in words — the far case drops to a span, as the
    /// rest of the app does.</summary>
    private static (string, string) TimeWord(DateTime today, DateTime due, int warnDays)
    {
        var days = PropertyRules.DaysFrom(today, due);
        // Any date before today is overdue and takes the error tone, whatever the warning.
        if (days < 0) return ($"Overdue since {PropertyRules.Day(due)}", "error");
        // Due today always warns, even with a zero-day warning.
        if (days == 0) return ("Due today", "warn");
        // Up to 60 days is counted in days. Past that, the wording drops to a span.
        var word = days <= 60
            ? $"Due in {days} day{(days == 1 ? "" : "s")}"
            : $"Due in {PropertyRules.Span(today, today.AddDays(-days))}";
        // With the 30-day seed, a service due in 30 days warns and one due in 31 days is plain.
        return (word, days <= warnDays ? "warn" : "");
    }

    /// <summary>A tone's weight, for holding the strongest one forward.</summary>
    private static int Rank(string tone) => tone switch { "error" => 2, "warn" => 1, _ => 0 };
}
