using System.Globalization;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Teams;
using Raldalio.Core;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Funding;

/// <summary>
/// How funding figures are written. One place because the same number is read several ways on
/// several pages, and they all have to say it the same way.
/// </summary>
public static class FundingText
{
    /// <summary>Written over an empty date. Never a sentinel like 1899: that is a 4-digit year in the grid.</summary>
    public const string NotRecorded = "Not recorded";

    /// <summary>Written where a field does not exist yet.</summary>
    public const string NoField = "No field exists yet";

    /// <summary>Why a credit is not a debit: an invoice run's credit is carried on, not owed back.</summary>
    public const string NotOwedWhy = "An invoice run's credit was carried on. The funder has paid it.";

    /// <summary>The word a credit is shown with, named in one place.</summary>
    public const string CreditWord = "Credit";

    /// <summary>
    /// A dollar amount, rounded to whole dollars, in New Zealand: "$79,871", "−$1,233".
    /// </summary>
    public static string Money(decimal value) =>
        (value < 0 ? "−" : string.Empty) + "$" + Math.Abs(Math.Round(value)).ToString("N0", NZ);

    /// <summary>A dollar amount to the cent: "$1,233.00".</summary>
    public static string Cents(decimal value) =>
        (value < 0 ? "−" : string.Empty) + "$" + Math.Abs(value).ToString("N2", NZ);

    /// <summary>"$123.45 not owed": the balance a funder carried on rather than owing back.</summary>
    public static string NotOwed(decimal notOwed) => Cents(notOwed) + " not owed";

    /// <summary>
    /// Whether a negative position is owed rather than carried on: what is left and what was
    /// carried on, together, below zero.
    /// </summary>
    public static bool Owed(decimal left, decimal notOwed) => left + notOwed < 0;

    /// <summary>
    /// A funding line's balance: what is left, and what was carried on unowed when there is any.
    /// </summary>
    public static string Left(decimal left, decimal notOwed) =>
        notOwed > 0 ? Cents(left) + " left, " + NotOwed(notOwed) : Cents(left) + " left";

    /// <summary>
    /// Whether what came in paid what was invoiced: what is still short, or what it is over by.
    /// </summary>
    public static string PaidAgainstInvoiced(decimal invoiced, decimal paid) =>
        paid > invoiced ? Cents(paid - invoiced) + " over" : Cents(invoiced - paid) + " short";

    /// <summary>How much of a funding was spent, as a sub-line under the amount spent.</summary>
    public static string SpentSub(decimal allocation, decimal spent) =>
        $"of {Money(allocation)} · {Percent(spent, allocation)}%";

    /// <summary>A share as a percentage, whole, rounded away from zero; none of a zero whole.</summary>
    public static int Percent(decimal part, decimal whole) =>
        whole > 0 ? (int)Math.Round(part / whole * 100, MidpointRounding.AwayFromZero) : 0;

    /// <summary>
    /// A weekly share is no pace at all once no weeks are left, so it is named rather than shown.
    /// </summary>
    public static string WeeklySub(int weeksLeft, decimal weeklyShare) =>
        weeksLeft > 0 ? Money(weeklyShare) + " weekly share" : "nothing left to spend";

    /// <summary>
    /// A funding's variance: a dash for an ended funding, otherwise on track, over or under.
    /// </summary>
    public static string Variance(decimal variance, bool ended) =>
        ended ? "—"
            : variance == 0 ? "On track"
            : variance > 0 ? "+" + Money(variance) + " over"
            : "−" + Money(-variance) + " under";

    /// <summary>
    /// The tone a pace status is worn as: the one mapping, so every place that shows a pace
    /// agrees. Anything else wears the neutral tone.
    /// </summary>
    public static FundingTone PaceTone(FundingPaceStatus status) => status switch
    {
        FundingPaceStatus.OnTrack => FundingTone.Good,
        FundingPaceStatus.Behind => FundingTone.Bad,
        FundingPaceStatus.Underspend => FundingTone.Warn,
        FundingPaceStatus.Closed => FundingTone.Muted,
        _ => FundingTone.Neutral,
    };

    /// <summary>
    /// A claim status's tone on a register.
    /// </summary>
    public static FundingTone ClaimTone(ServiceClaimStatus status) => status switch
    {
        ServiceClaimStatus.Paid => FundingTone.Good,
        ServiceClaimStatus.Hold => FundingTone.Neutral,
        ServiceClaimStatus.Pending => FundingTone.Neutral,
        ServiceClaimStatus.Changed => FundingTone.Warn,
        ServiceClaimStatus.Partial => FundingTone.Warn,
        ServiceClaimStatus.DidNotAttend => FundingTone.Warn,
        ServiceClaimStatus.Unpaid => FundingTone.Bad,
        ServiceClaimStatus.Cancelled => FundingTone.Bad,
        ServiceClaimStatus.Future => FundingTone.Muted,
        _ => FundingTone.Neutral,
    };

    /// <summary>
    /// A register's status word as a tone. Words not listed, and no word at all, wear the
    /// neutral tone.
    /// </summary>
    public static FundingTone MovementTone(string status) => status?.Trim() switch
    {
        "Posted" => FundingTone.Neutral,
        "Received" => FundingTone.Good,
        "Allocated" => FundingTone.Good,
        "Paid" => FundingTone.Good,
        "Refunded" => FundingTone.Neutral,
        CreditWord => FundingTone.Neutral,
        "Pending" or "Pending review" or "Awaiting review" or "Processing" => FundingTone.Warn,
        "On hold" => FundingTone.Bad,
        "Denied" or "Declined" => FundingTone.Bad,
        "Future" => FundingTone.Muted,
        "Written off" => FundingTone.Muted,
        "Not claimed yet" => FundingTone.Muted,
        _ => FundingTone.Neutral,
    };

    /// <summary>A claim's pay review as a tone, worn on its money sub-line on the Funding tab.</summary>
    public static FundingTone PaymentReviewTone(PaymentReviewStatus status) => status switch
    {
        PaymentReviewStatus.Correct => FundingTone.Good, // confirmed
        PaymentReviewStatus.Pending => FundingTone.Warn, // waiting on
        PaymentReviewStatus.NotApplicable => FundingTone.Neutral,
        PaymentReviewStatus.OnHold => FundingTone.Bad, // revisit
        PaymentReviewStatus.Written => FundingTone.Muted, // Written off
        _ => FundingTone.Neutral,
    };

    /// <summary>
    /// A claim's tone with its review counted: a cancelled, paid or held claim wears its status;
    /// any other wears its review, or its status where the review says nothing.
    /// </summary>
    public static FundingTone ClaimTone(ClaimReviewStatus review, ServiceClaimStatus status) =>
        status is ServiceClaimStatus.Cancelled or ServiceClaimStatus.Paid or ServiceClaimStatus.Hold
            ? ClaimTone(status)
            : review switch
            {
                ClaimReviewStatus.OnHold => FundingTone.Warn,
                ClaimReviewStatus.InProgress => FundingTone.Neutral,
                ClaimReviewStatus.Passed => FundingTone.Good,
                ClaimReviewStatus.Failed => FundingTone.Muted,
                _ => ClaimTone(status),
            };

    /// <summary>A plain date reading for a grid or a card: "d MMM yy"; a blank date, not a date (a sentinel is a 4-digit year on screen).</summary>
    public static string Day(DateTime date) =>
        date.Year > 1900 ? date.ToString("d MMM yy", NZ) : NotRecorded;

    /// <summary>A moment as New Zealand time.</summary>
    public static string Stamp(DateTime moment) =>
        moment.Year > 1900 ? Raldalio.Core.Time.NzStamp.ToStamp(moment, "d MMM yy") : NotRecorded;

    /// <summary>A date range for a grid or a card: "d MMM yy – d MMM yy", collapsing a one-day range. Either side may be blank.</summary>
    public static string Range(DateTime start, DateTime end)
    {
        // Only when both sides are blank is the range written as one NotRecorded; with one side
        // blank, that side reads NotRecorded inside the range, e.g. "Not recorded – 5 Mar 25".
        if (start.Year <= 1900 && end.Year <= 1900) return NotRecorded;
        // Times are dropped before comparing, so 1 Mar 09:00 to 1 Mar 17:00 collapses to a single
        // day.
        return start.Date == end.Date ? Day(start) : $"{Day(start)} – {Day(end)}";
    }

    /// <summary>A date as a number to sort on: 20260723 for the 23rd of July 2026.</summary>
    public static int Ordinal(DateTime date) => date.Year * 10000 + date.Month * 100 + date.Day;

    /// <summary>A timestamp's ordinal for the same sorting, or nothing where the field is blank.</summary>
    public static decimal? EnteredRange(DateTime entered) =>
        entered.Year > 1900 ? Ordinal(entered) : null;

    /// <summary>The credit cue for a credit, never on a status word that already says it.</summary>
    public static string? CreditTag(bool isCredit, string statusWord) =>
        isCredit && !string.Equals(statusWord, CreditWord, StringComparison.OrdinalIgnoreCase) ? CreditWord : null;

    /// <summary>"1 Oct – 31 Dec 2025", or "1 Oct 2025 – 31 Dec 2026" where the dates run past a year end.</summary>
    public static string PeriodLabel(DateTime from, DateTime to) =>
        from.Year == to.Year
            ? $"{from.ToString("d MMM", NZ)} – {to.ToString("d MMM yyyy", NZ)}"
            : $"{from.ToString("d MMM yyyy", NZ)} – {to.ToString("d MMM yyyy", NZ)}";

    /// <summary>The first of July on or before today: the start of the financial year.</summary>
    public static DateTime FinancialYearStart(DateTime today) =>
        new(today.Month >= 7 ? today.Year : today.Year - 1, 7, 1);

    /// <summary>Up to two initials for a name, from its first two words; "?" for no name.</summary>
    public static string Initials(string name)
    {
        // Runs of spaces give no empty words, so "  ana  lee " yields "AL"; a name of only spaces
        // gives "?". Only spaces split: a tab stays inside a word.
        string[] words = (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return words.Length == 0 ? "?" : string.Concat(words.Take(2).Select(p => char.ToUpperInvariant(p[0])));
    }

    /// <summary>"3 credits", "1 credit".</summary>
    public static string Plural(int n, string one, string many) => n == 1 ? $"1 {one}" : $"{n} {many}";

    /// <summary>A value, or a plain "Not recorded" where there is none.</summary>
    public static string Or(string? value) => string.IsNullOrWhiteSpace(value) ? NotRecorded : value.Trim();

    /// <summary>A team's rows against the scopes it holds right now: one rule, shared with the grid's scope filter.</summary>
    public static bool InScope(int[] teamIds, IReadOnlyList<string> scopeKeys) =>
        TeamScopeRules.InScope(teamIds, scopeKeys);

    /// <summary>The register's dates are New Zealand dates, not the machine's.</summary>
    private static readonly CultureInfo NZ = NzCulture.Nz;
}

/// <summary>The <see cref="FundingText"/> words read as members of the values they word.</summary>
public static class FundingTextReads
{
    public static string Money(this decimal value) => FundingText.Money(value);

    public static string Cents(this decimal value) => FundingText.Cents(value);

    public static int Ordinal(this DateTime date) => FundingText.Ordinal(date);

    public static string Or(this string? value) => FundingText.Or(value);

    /// <summary>The value, or <paramref name="otherwise"/> where it is blank.</summary>
    public static string Or(this string? value, string otherwise) =>
        string.IsNullOrWhiteSpace(value) ? otherwise : value.Trim();

    /// <summary>A date put into words by <paramref name="words"/>, or null where there is none.</summary>
    public static string? Map(this DateTime? date, Func<DateTime, string> words) => date is { } d ? words(d) : null;

    /// <summary>A date as a number by <paramref name="number"/>, or null where there is none.</summary>
    public static int? Map(this DateTime? date, Func<DateTime, int> number) => date is { } d ? number(d) : null;
}
