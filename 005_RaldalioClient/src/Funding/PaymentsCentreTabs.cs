using Raldalio.Client.Modules;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Funding;

/// <summary>
/// The tabs of Payments Centre, in the order they read - the
/// Payments workspace's counterpart to <see cref="FundingCentreTabs"/>,
/// shaped the same way the chrome and the client both interpret.
///
/// Where Payments admits the office to <b>any</b> of its six tabs, so does
/// the Payments rail tab - it sits once <b>any</b> of those keys does,
/// which the workspace rule states and nothing here restates. Which of
/// them shows is a question for the module's menu.
///
/// <para>The payments workspace. <c>Generate</c> holds the batch tools
/// and opens to all three of their forms, which is what the old Payment
/// Management page did. The six views are layout only: every number is the
/// server's, and no tab recomputes a claim, a total or a tax line.</para>
/// </summary>
public static class PaymentsCentreTabs
{
    // The keys a payment tab admits, by what the page reads. The server
    // holds the same lists, so a key missing here is denial on the client
    // and 403 on the server.
    public static readonly string[] PaymentKeys = ["PAYMENTS_VIEW", "PAYMENTS_DECIDE", "PAYMENTS_RUN"];
    /// <summary>
    /// PAYMENTS_VIEW sits in every key list, so holding it alone opens all six tabs; the narrower
    /// keys each open only their own tab. AnyPaymentsKey is the union of these lists, so a key
    /// added to one tab's list also widens it.
    /// </summary>
    public static readonly string[] ClaimRunKeys = ["PAYMENTS_VIEW", "PAYMENTS_CLAIM_RUN"];

    /// <summary>
    /// Invoices posts a sales revenue invoice to the office's general
    /// ledger, so it holds on posting and not on preparation. The keys are
    /// the endpoints' own gates, not a guessed set.
    /// </summary>
    public static readonly string[] InvoiceKeys = ["PAYMENTS_VIEW", "PAYMENTS_INVOICE"];

    /// <summary>
    /// The two keys that decide whether the Invoices tab has anything to do
    /// with DSS: reading the sheets, and posting or reversing a run. Held
    /// apart from the sales invoice's own keys above, because holding one
    /// of these is not what lets the office invoice a funder.
    /// </summary>
    public static readonly string[] DssKeys = ["RESIDENTIAL_VIEW_DSS_SHEETS", "RESIDENTIAL_MANAGE_REGIONAL_DSS_SHEETS"];

    /// <summary>
    /// The Invoices tab, which is both things at once: it prepares and
    /// posts the sales invoices per funder, and it is what the DSS Sheets
    /// tab lived on before it folded in. The rail row opens where there is
    /// something here to do - <see cref="Reveals"/> holds those two keys
    /// as well, so a DSS reader lands on the tab rather than being turned
    /// away from a fourth rail item.
    /// </summary>
    public static readonly string[] InvoicesTabKeys = [.. InvoiceKeys.Union(DssKeys)];

    // Rates maintains what funders pay - schedules, EGL authorisations,
    // probe and AT/based rows, CDC fees. Listed apart from the payment keys
    // it shares with Generate, because generating claims is not what lets
    // the office change a price.
    public static readonly string[] RateKeys = ["PAYMENTS_VIEW", "PAYMENTS_RATES_CHANGE", "PAYMENTS_FUNDER_IDS_CHANGE"];

    /// <summary>Any one of them opens Payments Centre.</summary>
    public static readonly string[] AnyPaymentsKey = [.. PaymentKeys.Union(ClaimRunKeys).Union(InvoicesTabKeys).Union(RateKeys)];

    /// <summary>
    /// Whether the rail shows Payments Centre at all, of those keys - the
    /// same test the workspace rule applies to the straight surface, held
    /// once so the two cannot answer differently.
    /// </summary>
    public static bool Reveals(bool allAccess, Func<string, bool> holds, ModuleSet? modules = null) =>
        For(allAccess, holds, modules).Count > 0;

    /// <summary>
    /// The order here is reading order, and the landing rule depends on it: This fortnight sits
    /// first and is skipped, so the next entry is where an office lands. Moving a tab changes both
    /// what reads first and where offices land. Each call builds a new list.
    /// </summary>
    public static IReadOnlyList<PaymentsCentreTabItem> All =>
    [
        new(PaymentsCentreTab.Fortnight, "fortnight", "This fortnight", "the claims of this fortnight by funding stream", "calendar", PaymentKeys),
        new(PaymentsCentreTab.Queue, "queue", "Queue", "created, reviewed, waiting to be confirmed", "queue", PaymentKeys),
        new(PaymentsCentreTab.DirectCredits, "credits", "Direct credits", "draft, exported and paid", "run", PaymentKeys),
        new(PaymentsCentreTab.Generate, "generate", "Claim runs", "admin fees, support claims and setup fees", "generate", ClaimRunKeys),
        new(PaymentsCentreTab.Invoices, "invoices", "Invoices", "what the funder is invoiced for: QUAVAVAN, EGL, FFS, SIL, and the DSS sheets", "document", InvoicesTabKeys),
        new(PaymentsCentreTab.Rates, "rates", "Rates", "what funders pay, by version from a date", "money", RateKeys)
    ];

    /// <summary>The tabs this office may hold - those whose keys it holds, and that the provider's modules admit - in reading order.</summary>
    public static IReadOnlyList<PaymentsCentreTabItem> For(bool allAccess, Func<string, bool> holds, ModuleSet? modules = null)
    {
        // With no module set given, every module counts as enabled, so only keys decide the tabs.
        var held = modules ?? ModuleSet.Everything;
        // A tab shows only when some one of its keys passes ModuleSurfaces.May and the payments
        // module also admits its route key. Both tests must hold, so a held key under a disabled
        // module still hides the tab, and the result keeps the order of All.
        return [.. All.Where(t => t.Keys.Any(key => ModuleSurfaces.May(allAccess, holds, held, key))
            && ModuleSurfaces.TabOn("payments", t.RouteKey, held))];
    }

    /// <summary>
    /// An unknown route key falls back to the landing tab of the whole list, not of what the office
    /// holds. For example "nope" resolves to Queue, the first entry after This fortnight, even for
    /// an office that cannot open Queue; the overload taking a held list is the one that respects
    /// permissions.
    /// </summary>
    public static PaymentsCentreTabItem Item(string routeKey) =>
        All.FirstOrDefault(t => t.RouteKey == routeKey) ?? Landing(All);

    /// <summary>
    /// The item behind an arriving route, landed where this office may
    /// reach from wherever it actually arrived: a held tab reads as
    /// itself, and one the office cannot open - a Payments workspace link
    /// that names a Generate the office does not hold, even the module's
    /// own landing - resolves by the same fallback as the sidebar, first
    /// held tab after This fortnight, or the first tab after This fortnight
    /// in the whole list when nothing is reachable.
    /// </summary>
    public static PaymentsCentreTabItem Item(string routeKey, IReadOnlyList<PaymentsCentreTabItem> held) =>
        held.FirstOrDefault(t => t.RouteKey == routeKey) ?? (held.Count > 0 ? Landing(held) : Landing(All));

    /// <summary>
    /// Lands on the first tab other than This fortnight; tabs[0] is reached only when every tab
    /// given is This fortnight. An empty list throws here, so callers pass All or a held list they
    /// have already checked is non-empty.
    /// </summary>
    private static PaymentsCentreTabItem Landing(IReadOnlyList<PaymentsCentreTabItem> tabs) =>
        tabs.FirstOrDefault(t => t.Key != PaymentsCentreTab.Fortnight) ?? tabs[0];

    /// <summary>
    /// A tab's summary-strip item: the total beside its label, a space when
    /// the office filters its rows - the same convention the funding hub's
    /// strip uses, so the hierarchy reads as one page across modules.
    /// </summary>
    public static string CountText(int? visible, int? total) => FundingCentreTabs.CountText(visible, total);

    /// <summary>
    /// What a tab is, for the line under its tabs. The money-out tabs say it
    /// is money out with GST shown; Generate says there is no GST because no
    /// money leaves the bank; Invoices says it is money in, invoiced one
    /// funder per run. Static text - no computation.
    /// </summary>
    public static string MetaLine(PaymentsCentreTab tab) => tab switch
    {
        PaymentsCentreTab.Generate => "Claims against each client's own funding · no GST · no money leaves the bank",
        PaymentsCentreTab.Invoices => "Money in · amounts are what the funder is invoiced for · one funder per run",
        PaymentsCentreTab.DirectCredits => "Money out · amounts include GST · one bank file for the whole provider",
        PaymentsCentreTab.Rates => "What funders pay · a version starts on its day and prices service authorisations saved after it",
        PaymentsCentreTab.Fortnight => "Money out · counts of claims, by funding stream · the whole provider",
        _ => "Money out · amounts include GST · the whole provider",
    };
}

/// <summary>
/// Keys is an array inside a record, so record equality compares it by reference. Two items built
/// from separate but equal arrays are not equal, while every item in All shares the static arrays
/// above.
/// </summary>
public sealed record PaymentsCentreTabItem(PaymentsCentreTab Key, string RouteKey, string Label, string Note, string Glyph, string[] Keys);
