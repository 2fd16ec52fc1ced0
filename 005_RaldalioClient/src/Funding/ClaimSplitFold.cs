using System.Globalization;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Funding;

/// <summary>
/// A split claim is two payments: an amount owed to the client net of tax, and the
/// tax withheld from it. They are two rows, because one claim is one payment.
///
/// The money list folds each pair back into the single claim it already is, because
/// a claim is one thing to a reader - the full amount, once, with its tax shown as
/// part of that amount. The part that went to IRD is the row's route, and its rate
/// is a part rather than a separate claim.
///
/// The folded fields are the own row's, copied rather than mutated, and the rows
/// that do the paying are found again through IrdPartRow - which is why the totals
/// card, the register, the route sentence and the per-row dialogs still see two
/// payments while the money list sees one claim.
/// </summary>
public static class ClaimSplitFold
{
    /// <summary>The route word a folded row is paid under.</summary>
    public const string SplitRouteWord = "Payee direct + IRD";

    /// <summary>
    /// Returns the input in its original order. Each IRD row that is absorbed is removed, and its
    /// own row takes its place as the folded copy. Rows that do not form a pair pass through
    /// unchanged.
    /// </summary>
    public static List<FundingClaimRowDto> Fold(IEnumerable<FundingClaimRowDto> rows)
    {
        var all = rows.ToList();
        var byId = new Dictionary<int, FundingClaimRowDto>();
        // TryAdd keeps the first row when ids repeat, so a duplicate id does not throw.
        foreach (var r in all) byId.TryAdd(r.Id, r);

        // The IRD row, keyed by the own row it belongs to. Only an own row is read:
        // reading the pair link from the IRD row too would fold the same pair twice.
        var folds = new Dictionary<int, FundingClaimRowDto>();
        foreach (var r in all)
        {
            if (r.IrdClaim) continue;
            if (r.IrdPart.HasValue) continue;                  // already a folded row
            if (r.PairClaimId is not { } pair) continue;
            if (!byId.TryGetValue(pair, out var ird)) continue;
            if (!ird.IrdClaim) continue;                       // a split has no other rows
            if (!Together(r, ird)) continue;                   // the halves have parted
            folds[r.Id] = ird;
        }

        // With nothing to fold, the copied list is returned as it is.
        if (folds.Count == 0) return all;

        var absorbed = folds.Values.Select(i => i.Id).ToHashSet();

        return all.Where(r => !absorbed.Contains(r.Id))
                  .Select(r => folds.TryGetValue(r.Id, out var ird) ? Folded(r, ird) : r)
                  .ToList();
    }

    /// <summary>
    /// The row a claim detail page is about, folded - so the page and the row the
    /// reader clicked never disagree about the amount.
    /// </summary>
    public static FundingClaimRowDto? One(IEnumerable<FundingClaimRowDto> rows, int claimId)
        => Fold(rows).FirstOrDefault(r =>
            r.Id == claimId || r.IrdPartRow is { } p && p.Id == claimId);

    /// <summary>The row ids that folding removed; empty when nothing was folded.</summary>
    public static HashSet<int> Absorbed(IEnumerable<FundingClaimRowDto> folded)
        => folded.Where(r => r.IrdPartRow is not null).Select(r => r.IrdPartRow!.Id).ToHashSet();

    // Both rows have to agree on the money track and the status. A split that is
    // mid-way through an approval, or has had one half disputed, is two claims that
    // happen to share a pair link - folding it would say the wrong thing.
    private static bool Together(FundingClaimRowDto own, FundingClaimRowDto ird)
        => own.Payment.State == ird.Payment.State && own.Status == ird.Status;

    /// <summary>
    /// Amounts add together, for example 800 own + 200 IRD = 1000 shown. The amount excluding GST
    /// is derived from the combined total minus the own row's GST, unless the GST was left unsplit.
    /// </summary>
    private static FundingClaimRowDto Folded(FundingClaimRowDto own, FundingClaimRowDto ird)
    {
        var shown = own.Copy();
        shown.Amount = own.Amount + ird.Amount;
        shown.AmountExcludingGst = own.GstUnsplit ? shown.Amount : shown.Amount - own.Gst;
        shown.PairInvoiced = shown.Amount;
        shown.IrdPart = ird.Amount;
        shown.IrdPartRow = ird;
        return shown;
    }

    /// <summary>The rate as it is shown - "20%", or "part" for one that predates rates being kept.</summary>
    public static string Rate(FundingClaimRowDto row)
    {
        // A stored rate takes precedence. Otherwise the rate is derived from the part, for example
        // 200 / 1000 * 100 = 20.0. A zero amount gives "part" rather than a division by zero.
        var rate = row.IrdRate
            ?? (row.IrdPart is { } part && row.Amount != 0
                ? Math.Round(part / row.Amount * 100, 1, MidpointRounding.AwayFromZero)
                : (decimal?)null);

        return rate is { } r ? $"{r.ToString("0.##", CultureInfo.InvariantCulture)}%" : "part";
    }

    /// <summary>The route a row is paid under, in a word; a folded row is paid under <see cref="SplitRouteWord"/>.</summary>
    public static string RouteWord(FundingClaimRowDto row)
        => row.IrdPart is null ? RouteWord(row.Payment.Route) : SplitRouteWord;

    /// <summary>
    /// Any route not named here, including values added later, reads as "Internal".
    /// </summary>
    public static string RouteWord(DirectCreditRoute route) => route switch
    {
        DirectCreditRoute.DirectToOtherParty => "Payee direct",
        DirectCreditRoute.ClientAccount      => "Client's account",
        DirectCreditRoute.InlandRevenue      => "IRD",
        _                                    => "Internal",
    };

    public static string RouteSub(FundingClaimRowDto row)
    {
        // A folded row always describes its IRD share by rate, whatever route its own payment
        // carries.
        if (row.IrdPart is not null) return $"{Rate(row)} to IRD in their name";
        return row.Payment.Route switch
        {
            DirectCreditRoute.ClientAccount      => string.Empty,
            DirectCreditRoute.InlandRevenue      => "to IRD in their name, at their request",
            DirectCreditRoute.DirectToOtherParty => "their own account",
            _                                    => row.Payment.RouteSub,
        };
    }

    /// <summary>The IRD row's amount as a labelled line, or null for an unsplit claim.</summary>
    public static string? IrdLine(FundingClaimRowDto row)
        => row.IrdPart is { } part ? $"{FundingText.Cents(part)} to IRD" : null;

    /// <summary>What is owed to the payee itself, net of tax.</summary>
    public static decimal OwnPart(FundingClaimRowDto row) => row.Amount - (row.IrdPart ?? 0m);
}
