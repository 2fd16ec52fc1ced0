using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Entities.Tenant.Authorization;

namespace Raldalio.Core;

/// <summary>
/// What is decided about asking for access: the lengths a request can be for (a row is seeded
/// for tenants that are already running), who decides it, and what the person is shown.
/// </summary>
public static class AccessRequestRules
{
    /// <summary>0 asks for access that stays until somebody takes it back.</summary>
    public const int UntilWithdrawn = 0;
    /// <summary>
    /// The seeded request length, in days; a stored length that is not offered is read as this one.
    /// </summary>
    public const int SeedLength = 7;

    public const string NobodyDecides = "Nobody in your organisation decides access requests yet. Ask an administrator.";

    public const string NobodyDecidesThisPerson = "Nobody who decides access requests outranks this person. Ask an administrator.";

    /// <summary>A lack of access carries to the end of the day unless another length is chosen.</summary>
    public const ReasonAccessLength SeedReasonLength = ReasonAccessLength.RestOfDay;

    /// <summary>Until midnight.</summary>
    public const int SeedEndOfDayHour = 24;

    public static AccessRequestSettings Seed() => new()
    {
        Id = 1,
        DeciderMustOutrank = true,
        EveryDecider = false,
        Length = SeedLength,
        ReasonLength = SeedReasonLength,
        EndOfDayHour = SeedEndOfDayHour,
    };

    /// <summary>What the card calls a length of a lack of access.</summary>
    public static string Label(ReasonAccessLength length) => length switch
    {
        ReasonAccessLength.ThirtyMinutes => "30 minutes",
        ReasonAccessLength.OneHour => "1 hour",
        ReasonAccessLength.RestOfDay => "Rest of the day",
        _ => "Until signed out",
    };

    /// <summary>What the card calls the hour a day ends at.</summary>
    public static string EndOfDayLabel(int hour)
        => hour switch
        {
            SeedEndOfDayHour => "Midnight",
            12 => "12:00 pm",
            _ when hour > 12 => $"{hour - 12}:00 pm",
            _ => $"{hour}:00 am",
        };

    /// <summary>When a lack of access ends, read at the moment somebody asks; null is
    /// until they sign out.</summary>
    public static DateTime? ReasonUntil(DateTime now, ReasonAccessLength length, int endOfDayHour)
    {
        // Any other value, UntilSignedOut among them, falls through to null, so the lack of access
        // lasts until the person signs out.
        switch (length)
        {
            case ReasonAccessLength.ThirtyMinutes:
                return now.AddMinutes(30);
            case ReasonAccessLength.OneHour:
                return now.AddHours(1);
            case ReasonAccessLength.RestOfDay:
                // Only this length depends on the end-of-day hour; the other two count from now.
                return RestOfDayEnd(now, endOfDayHour);
        }

        return null;
    }

    /// <summary>"Rest of the day" runs until the hour decided on the card, and once that
    /// hour has gone is until it next comes round.</summary>
    private static DateTime RestOfDayEnd(DateTime now, int endOfDayHour)
    {
        // An hour not on the card is read as midnight, so a bad stored value cannot give an odd
        // end.
        var hour = EndOfDayHours.Contains(endOfDayHour) ? endOfDayHour : SeedEndOfDayHour;
        // Hour 24 added to the date gives the next midnight, so "Midnight" needs no special case.
        var end = now.Date.AddHours(hour);
        // Asking at 19:30 with the day ending at 18 gives 18:00 the next day; asking exactly at
        // the hour also rolls over to the next day.
        return now < end ? end : end.AddDays(1);
    }

    /// <summary>
    /// Null when both the length and the end-of-day hour are ones the card offers; otherwise the
    /// message to show.
    /// </summary>
    public static string? ValidateReason(ReasonAccessLength length, int endOfDayHour)
    {
        if (!AllReasonLengths.Contains(length))
        {
            return "That is not one of the lengths the card offers.";
        }

        return EndOfDayHours.Contains(endOfDayHour) ? null : "Pick the end of the day from the times offered.";
    }

    /// <summary>The lengths a request can be asked for.</summary>
    public static readonly IReadOnlyList<int> AllLengths = [1, SeedLength, 30, 90, UntilWithdrawn];

    /// <summary>
    /// Listed in the order the card offers them.
    /// </summary>
    public static readonly IReadOnlyList<ReasonAccessLength> AllReasonLengths =
    [
        ReasonAccessLength.ThirtyMinutes,
        ReasonAccessLength.OneHour,
        ReasonAccessLength.RestOfDay,
        ReasonAccessLength.UntilSignedOut,
    ];

    /// <summary>The ends of the day the card offers.</summary>
    public static readonly IReadOnlyList<int> EndOfDayHours = [17, 18, 19, 20, 22, 24];

    /// <summary>
    /// Days as the card shows them; 0 reads as no end date.
    /// </summary>
    public static string Label(int days)
        => days switch
        {
            UntilWithdrawn => "No end date",
            1 => "1 day",
            _ => $"{days} days",
        };

    /// <summary>A stored value that is not one of the offered lengths is read as a week.</summary>
    public static int Read(int stored)
        => AllLengths.Contains(stored) ? stored : SeedLength;

    /// <summary>What a request tells the person who made it, once it is approved.</summary>
    public static string OnceApproved(int days) => days == UntilWithdrawn
        ? "Open with no end date once approved"
        : "Open for " + Label(days) + " once approved";

    /// <summary>A length as something to order by: no end date comes after every period.</summary>
    public static int Order(int days) => days == UntilWithdrawn ? int.MaxValue : days;

    /// <summary>The periods an answer is given the choice between: each of the lengths not
    /// longer than the one that was asked for, and the one that was asked for, each once,
    /// shortest first.</summary>
    public static IReadOnlyList<int> Gives(int asked)
        => AllLengths
            .Where(d => Order(d) <= Order(asked))
            .Append(asked)
            .Distinct()
            .OrderBy(Order)
            .ToList();

    /// <summary>How long an approved request runs, with the period the person asked for
    /// added when it was given a different one.</summary>
    public static string HowLong(int days, int? askedDays)
        => askedDays is not { } asked || asked == days
            ? Label(days)
            : Label(days) + " (asked " + Label(asked) + ")";

    /// <summary>When an approved request stops being in force: its period counted from the
    /// moment it was approved, or <see cref="OpenEnd"/> when that period is no end date.</summary>
    public static DateTime ExpiresAt(DateTime at, int days)
        => days == UntilWithdrawn ? OpenEnd : at.AddDays(days);

    /// <summary>Kept past any reading, so a period with no end date is stored and compared
    /// like any date rather than as a special case; nobody sees it.</summary>
    public static readonly DateTime OpenEnd = new(9999, 12, 31, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Null when the length is offered; 0, no end date, is one of the offered lengths.
    /// </summary>
    public static string? Validate(int length)
        => AllLengths.Contains(length) ? null : "That is not one of the lengths the card offers.";
}
