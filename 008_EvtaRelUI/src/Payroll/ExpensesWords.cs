using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client.Funding;
using Raldalio.Core;

namespace EvtaRel.UI.Payroll;

/// <summary>Expense claims, read not decided.</summary>
public static class ExpensesWords
{
    /// <summary>The chart's tiles, in the words the page shows.</summary>
    public const string WaitingTile = "Waiting for approval", ToBePaidTile = "To be paid", PaidTile = "Paid", DeclinedTile = "Declined", OtherTile = "Other";

    public static string Tile(PayrollExpenseStanding s) => s switch
    {
        PayrollExpenseStanding.WaitingForApproval => WaitingTile,
        PayrollExpenseStanding.Approved => ToBePaidTile,
        PayrollExpenseStanding.Paid => PaidTile,
        PayrollExpenseStanding.Declined => DeclinedTile,
        _ => OtherTile,
    };

    public static string Tone(PayrollExpenseStanding s) => s switch
    {
        PayrollExpenseStanding.WaitingForApproval => "warn",
        PayrollExpenseStanding.Approved => "info",
        PayrollExpenseStanding.Paid => "good",
        PayrollExpenseStanding.Declined => "bad",
        _ => "muted",
    };

    /// <summary>What the company owes: what was approved, or what was claimed while no one has approved it.</summary>
    public static decimal Amount(PayrollExpenseDto c) => c.Approved ?? c.Claimed;

    /// <summary>"6 · $143.45", the count and total for one tile when there is anything to show.</summary>
    public static string CountAndTotal(IReadOnlyCollection<PayrollExpenseDto> claims) =>
        claims.Count == 0 ? "None" : claims.Count.ToString("N0", Nz) + " · " + FundingText.Cents(claims.Sum(Amount));

    /// <summary>Each tile's total under its name.</summary>
    public static IReadOnlyDictionary<string, string> TileSubs(IReadOnlyCollection<PayrollExpenseDto> claims) =>
        claims.GroupBy(c => Tile(c.Standing)).ToDictionary(g => g.Key,
            g => FundingText.Cents(g.Sum(Amount)));

    /// <summary>A day, or that none was recorded.</summary>
    public static string Day(DateTime? date) => date is not { } d ? "Not recorded" : d.ToString("d MMM yy", Nz);

    /// <summary>The receipt dates, as one day or a range.</summary>
    public static string Receipts(PayrollExpenseDto c)
    {
        // Without a first receipt the last one is not shown either.
        if (c.FirstReceipt is not { } first) return "Not recorded";
        // A missing last receipt or one on the same day gives a single day; a range drops the year
        // from its start, so 3 Mar to 9 Mar 25.
        return c.LastReceipt is not { } last || last.Date == first.Date ? Day(first)
            : first.ToString("d MMM", Nz) + " to " + last.ToString("d MMM yy", Nz);
    }

    /// <summary>
    /// An approved amount shows even on a declined claim; the Declined word appears only when no
    /// amount was set.
    /// </summary>
    public static string Approved(PayrollExpenseDto c) =>
        c.Approved is { } a ? FundingText.Cents(a) : c.Standing == PayrollExpenseStanding.Declined ? DeclinedTile : "Not yet";

    /// <summary>What a cut came to, beside what was claimed, or null when nothing was cut.</summary>
    public static string? ApprovedSub(PayrollExpenseDto c) =>
        c.Approved is { } a && a < c.Claimed ? FundingText.Cents(c.Claimed - a) + " less than claimed" : null;

    /// <summary>Where the claim stands.</summary>
    public static string Where(PayrollExpenseDto c) => c.Standing switch
    {
        PayrollExpenseStanding.Approved => "The next pay run",
        PayrollExpenseStanding.Paid => c.PaidIn is { } pn ? "Paid in the run for " + pn : PaidTile,
        _ when c.WaitingOn is { } on => c.Overdue ? on + " · overdue" : on,
        _ => c.Status,
    };

    public static string ReceiptsCount(int n) => n switch
    {
        0 => "None attached",
        1 => "1 receipt",
        var c => c.ToString("N0", Nz) + " receipts",
    };

    static readonly System.Globalization.CultureInfo Nz = NzCulture.Nz;

    /// <summary>The order the chart's banner and legend read in: the ones still to come first, the settled ones last.</summary>
    public static readonly IReadOnlyList<string> TileOrder = [ToBePaidTile, WaitingTile, PaidTile, DeclinedTile, OtherTile];
}
