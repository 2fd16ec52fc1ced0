using System.Collections.Generic;
using System.Linq;
using Raldalio.Client.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The funding half of the Money tab — the TDA this participant draws from, the
/// standard rates it manages, the plans sitting against it, and what each ledger
/// line says happened and why.
///
/// <para>Reached only from the Money tab's own left rail. The Money tab opens on
/// Spending; everything here was one tab in the old layout and is a sub-pane now.
/// The TDA selected above Money still picks which funding this reads.</para>
///
/// <para>Every figure is <see cref="FundingText" /> formatted — the ledger's own
/// money and date shapes — and where the API handed back a structured field the
/// rendering reads that field rather than splitting one back apart.</para>
/// </summary>
public partial class ProfileFundingTab
{
    // The ledger columns, listed once. Money (_ledgerColumnsNoBalance) drops Balance
    // because it carries the plan-versus-actual drawdown instead — one shared list would give
    // that pane a column it never shows.

    private static readonly IReadOnlyList<GridColumn<LedgerGridRow>> _ledgerColumns =
    [
        new()
        {
            // Rank orders the ledger columns from 1 to 10, each value used once. The Money pane
            // filters out Balance (rank 8) from this same list, so the rest keep their ranks and
            // simply have a gap at 8. A new ledger column needs a rank no other column holds. The
            // Amount column's export writes three totalled figures. Each one totals through
            // AmountOf rather than the sheet text. "Including GST" totals ClaimValue plus ClaimGst
            // row by row, so its footer always equals the other two footers added together.
            Key = "entered", Label = "Entered", Rank = 1, Width = "164px", Noun = "entry date",
            Value = r => r.EnteredDate, SortValue = r => r.EnteredSort,
            Mono = true, Tone = "muted",
        },
        new()
        {
            Key = "date", Label = "Paid", Rank = 7, Width = "164px", Noun = "paid date",
            Value = r => r.Paid, SortValue = r => r.DateSort,
            Mono = true, Tone = "muted",
        },
        new()
        {
            Key = "kind", Label = "Kind", Rank = 6, Width = "128px", Noun = "kind",
            Value = r => r.Kind, FilterSection = "What", Filter = true, Groupable = true,
            AllLabel = "Any kind",
            Render = r => (RenderTreeBuilder b) =>
            {
                // The sequence numbers 0 to 3 are literals on purpose. Blazor diffs render trees
                // by sequence, so they must stay fixed and in source order across renders, not be
                // computed. The same span shape, with a "dstat" class and a tone key in data-s,
                // recurs in every status-like column below.
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "dstat");
                b.AddAttribute(2, "data-s", r.KindToneKey);
                b.AddContent(3, r.Kind);
                b.CloseElement();
            },
        },
        new()
        {
            Key = "counterparty", Label = "Paid to", Rank = 4,
            Width = "minmax(170px,1.3fr)", Noun = "payee", AllLabel = "Any payee",
            Value = r => r.Counterparty, FilterSection = "Who", Filter = true, Groupable = true,
        },
        new()
        {
            Key = "paidinto", Label = "Paid into", Rank = 9, Width = "160px", Noun = "route",
            AllLabel = "Any route",
            Value = r => r.PaidInto, Sub = r => r.PaidIntoSub, Tone = "muted",
            FilterSection = "Money", Filter = true, Groupable = true,
        },
        new()
        {
            Key = "purpose", Label = "Purpose", Rank = 2,
            Width = "minmax(150px,1fr)", Noun = "purpose", AllLabel = "Any purpose",
            Value = r => r.Purpose, Sub = r => r.Period, Tone = "muted",
            FilterSection = "Money", Filter = true, Groupable = true,
        },
        new()
        {
            Key = "amount", Label = "Amount", Rank = 3, Width = "162px", Noun = "amount", Align = "end",
            Value = r => r.Amount, Sub = r => r.GstLine,
            Mono = true,
            SortValue = r => r.AmountSort, SortLabels = ("smallest first", "largest first"),
            Sum = true, SumLabel = "claims", SumValue = r => r.ClaimValue,
            SumFormat = FundingText.Cents,
            SumParts =
            [
                new("claims", r => r.ClaimValue),
                new("GST", r => r.ClaimGst),
                new("incl. GST", r => r.ClaimValue + r.ClaimGst),
            ],
            // Three spreadsheet numbers, each worth adding at the bottom — so the footer reads
            // as three labelled totals in the sheet. "Amount (detail)" carries the text
            // breakdown beside them and is not totalled.
            ExportAs =
            [
                new("Amount", r => GridXlsx.Typed(r.Amount, out _), TwoPlaces: true, Sum: true, Total: r => r.ClaimValue),
                new("GST", r => r.GstFigure, TwoPlaces: true, Sum: true, Total: r => r.ClaimGst),
                new("Including GST", r => r.IncludingGstFigure, TwoPlaces: true, Sum: true, Total: r => r.ClaimValue + r.ClaimGst),
                new("Amount (detail)", r => r.GstLine ?? string.Empty),
            ],
        },
        new()
        {
            Key = "status", Label = "Status", Rank = 5, Width = "136px", Noun = "status",
            AllLabel = "Any status",
            Value = r => r.Status, FilterSection = "Status", Filter = true, Groupable = true,
            Render = r => (RenderTreeBuilder b) =>
            {
                // Status uses its own tone key, separate from Kind's, so the same word can be
                // toned differently in the two columns.
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "dstat");
                b.AddAttribute(2, "data-s", r.StatusToneKey);
                b.AddContent(3, r.Status);
                b.CloseElement();
            },
        },
        new()
        {
            Key = "balance", Label = "Balance", Rank = 8, Width = "132px", Noun = "balance",
            Align = "end", Value = r => r.Balance,
            Mono = true,
            SortValue = r => r.BalanceSort, SortLabels = ("lowest first", "highest first"),
        },
        new()
        {
            Key = "reference", Label = "Reference", Rank = 10,
            Width = "minmax(120px,1fr)", Noun = "reference",
            Value = r => r.Reference, Sub = r => r.Note,
            Mono = true, Tone = "muted",
            SortLabels = ("A–Z", "Z–A"),
        },
        GridColumn<LedgerGridRow>.RecordId(r => OpenRecords.StoredId(r.Id), "ID"),
    ];

    /// <summary>Money — the same ledger without the balance, which on the pane it
    /// shares is the drawdown chart's job.</summary>
    private static readonly IReadOnlyList<GridColumn<LedgerGridRow>> _ledgerColumnsNoBalance =
        _ledgerColumns.Where(c => c.Key != "balance").ToList();

    /// <summary>Deposit — its one movement figure already carries its own sign, and the
    /// balance column is the point of this table, so neither joins the shared list.</summary>
    private static readonly IReadOnlyList<GridColumn<DepositGridRow>> _depositColumns =
    [
        new()
        {
            // Deposit columns carry no Rank and no footer Sum. The Amount text is already signed,
            // so its sort labels read out-first or in-first instead of smallest or largest.
            Key = "date", Label = "Date", Width = "118px", Noun = "date",
            Value = r => r.When, SortValue = r => r.DateSort,
            Mono = true, Tone = "muted",
        },
        new()
        {
            Key = "what", Label = "What happened", Width = "minmax(220px,1.5fr)",
            Noun = "movement", AllLabel = "Anything",
            Value = r => r.What, Sub = r => r.Detail,
            FilterSection = "What", Filter = true, Groupable = true,
        },
        new()
        {
            Key = "reference", Label = "Reference", Width = "minmax(140px,1fr)", Noun = "reference",
            Value = r => r.Reference, Sub = r => r.BankNote,
            Mono = true, Tone = "muted",
            SortLabels = ("A–Z", "Z–A"),
        },
        new()
        {
            Key = "amount", Label = "Amount", Width = "132px", Noun = "amount", Align = "end",
            Value = r => r.Amount,
            Mono = true,
            SortValue = r => r.AmountSort, SortLabels = ("out first", "in first"),
        },
        new()
        {
            Key = "balance", Label = "Deposit after", Width = "140px", Noun = "balance",
            Align = "end", Value = r => r.Balance,
            Mono = true, Tone = "muted",
            SortValue = r => r.BalanceSort, SortLabels = ("lowest first", "highest first"),
        },
        GridColumn<DepositGridRow>.RecordId(r => OpenRecords.StoredId(r.Id), "ID"),
    ];

    /// <summary>
    /// Admin — the administration bills drawn against the funding, one row per bill,
    /// with the drawn amounts summed at the foot.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<FundingClaimRow>> _adminClaimColumns =
    [
        new()
        {
            // The draw date shows Paid but sorts on PaidSort, so the shown text never decides the
            // order.
            Key = "date", Label = "Drawn", Width = "170px", Noun = "draw date",
            Value = r => r.Paid, SortValue = r => r.PaidSort,
            Mono = true, Tone = "muted",
        },
        new()
        {
            Key = "period", Label = "Period", Width = "minmax(160px,1.2fr)", Noun = "period",
            Value = r => r.Period, SortValue = r => r.PeriodSort,
            Mono = true,
        },
        new()
        {
            Key = "payee", Label = "Paid to", Width = "minmax(160px,1fr)", Noun = "payee",
            Value = r => r.Payee, Sub = r => r.PayeeSub, Tone = "muted",
        },
        new()
        {
            Key = "amount", Label = "Administration", Width = "140px", Noun = "amount", Align = "end",
            Value = r => r.Amount,
            Mono = true,
            SortValue = r => r.AmountSort, SortLabels = ("smallest first", "largest first"),
            Sum = true, SumLabel = "administration", SumValue = r => r.Counted,
            SumFormat = FundingText.Cents,
        },
        new()
        {
            Key = "status", Label = "Status", Width = "132px", Noun = "status",
            AllLabel = "Any status",
            Value = r => r.Status, FilterSection = "Status", Filter = true,
            Render = r => (RenderTreeBuilder b) =>
            {
                // Admin status can be filtered but not grouped, unlike the ledger's. The footer
                // sums r.Counted through SumValue, not the Amount text shown in the cell.
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "dstat");
                b.AddAttribute(2, "data-s", r.ToneKey);
                b.AddContent(3, r.Status);
                b.CloseElement();
            },
        },
        new()
        {
            Key = "reference", Label = "Invoice number", Width = "minmax(120px,1fr)",
            Noun = "invoice number",
            Value = r => r.Reference,
            Mono = true, Tone = "muted",
            SortLabels = ("A–Z", "Z–A"),
        },
        GridColumn<FundingClaimRow>.RecordId(r => (object)r.Id, "ID"),
    ];

    /// <summary>
    /// Payees, one row per payment route. Contact and Bank account are not sortable.
    /// ProfileFunding.Contact(r) is called separately for the email Value and the telephone Sub,
    /// once for each.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<FundingPaymentRow>> _paymentColumns =
    [
        new()
        {
            // With no AllLabel or Filter set, the payee shows in the grid but never appears in the
            // filter panel.
            Key = "payee", Label = "Paid to", Width = "minmax(180px,1.3fr)", Noun = "payee",
            Value = r => r.Payee, Sub = r => r.PayeeSub,
        },
        new()
        {
            Key = "contact", Width = "minmax(170px,1fr)", Label = "Contact", Noun = "contact",
            Value = r => ProfileFunding.Contact(r).Email,
            Sub = r => ProfileFunding.Contact(r).Phone,
            Tone = "muted", Sortable = false,
        },
        new()
        {
            Key = "type", Label = "Account", Width = "142px", Noun = "account type",
            AllLabel = "Any account",
            Value = r => r.AccountType, Tone = "muted",
            FilterSection = "Money", Filter = true, Groupable = true,
        },
        new()
        {
            Key = "account", Label = "Bank account", Width = "minmax(180px,1.1fr)",
            Value = r => r.Account, Sub = r => r.AccountSub,
            Mono = true, Tone = "muted", Sortable = false,
        },
        new()
        {
            Key = "purpose", Label = "Purpose", Width = "minmax(120px,0.9fr)", Noun = "purpose",
            AllLabel = "Any purpose",
            Value = r => r.Purpose, Tone = "muted",
            FilterSection = "Money", Filter = true,
        },
        new()
        {
            Key = "rate", Label = "Rate", Width = "128px", Noun = "rate", Align = "end",
            Value = r => r.Rate, Sub = r => r.RateSub,
            Mono = true,
            SortValue = r => r.RateSort, SortLabels = ("lowest first", "highest first"),
        },
        new()
        {
            Key = "gst", Label = "GST registered", Width = "116px", Noun = "GST registration",
            AllLabel = "Either",
            Value = r => r.Gst, Tone = "muted",
            FilterSection = "Money", Filter = true,
        },
        new()
        {
            Key = "direct", Label = "Paid direct", Width = "104px", Noun = "direct payment",
            AllLabel = "Either",
            Value = r => r.Direct, Tone = "muted",
            FilterSection = "Money", Filter = true,
        },
        new()
        {
            Key = "state", Label = "Status", Width = "132px", Noun = "status",
            AllLabel = "Any status",
            Value = r => r.State, Tone = "muted",
            FilterSection = "Status", Filter = true,
            Render = r => (RenderTreeBuilder b) =>
            {
                // The payee State column is muted by Tone, but the chip still takes its colour
                // from ToneKey.
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "dstat");
                b.AddAttribute(2, "data-s", r.ToneKey);
                b.AddContent(3, r.State);
                b.CloseElement();
            },
        },
        GridColumn<FundingPaymentRow>.RecordId(r => (object)r.Id, "ID"),
    ];

    /// <summary>Provider-style funding holds the service authorisation ledger, one row per movement.</summary>
    private static readonly IReadOnlyList<GridColumn<AccrualRow>> _accrualColumns =
    [
        new()
        {
            // Dates sort on DateSort, not on the displayed text. The Service authorisation and
            // Reason columns have no SortValue and no filter.
            Key = "date", Label = "Date", Width = "178px", Noun = "date",
            Value = r => r.Date, SortValue = r => r.DateSort,
            Mono = true, Tone = "muted",
        },
        new()
        {
            Key = "period", Label = "Service authorisation", Width = "196px", Noun = "service authorisation",
            Value = r => r.Period,
            Tone = "muted",
        },
        new()
        {
            Key = "note", Label = "Reason", Width = "minmax(240px,2fr)", Noun = "reason",
            Value = r => r.Reason,
        },
        new()
        {
            Key = "credit", Label = "Credit", Width = "126px", Noun = "credit", Align = "end",
            Value = r => r.Credit ?? "—", Mono = true,
            SortValue = r => r.SignedSort > 0 ? r.SignedSort : 0,
            SortLabels = ("smallest first", "largest first"),
            Render = r => (RenderTreeBuilder b) =>
            {
                // The credit cell carries data-credit only when a credit exists, and data-dash
                // only when it doesn't. Blazor leaves out an attribute whose value is null, so
                // each row ends up with exactly one of the two. The stylesheet can then tone a
                // real credit and a placeholder dash differently from the same "fmov" span.
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "fmov");
                b.AddAttribute(2, "data-credit", r.Credit is null ? null : "1");
                b.AddAttribute(3, "data-dash", r.Credit is null ? "1" : null);
                b.AddContent(4, r.Credit ?? "—");
                b.CloseElement();
            },
        },
        new()
        {
            Key = "debit", Label = "Debit", Width = "126px", Noun = "debit", Align = "end",
            Value = r => r.Debit ?? "—", Mono = true,
            SortValue = r => r.SignedSort < 0 ? -r.SignedSort : 0,
            SortLabels = ("smallest first", "largest first"),
            Render = r => (RenderTreeBuilder b) =>
            {
                // Debits get the dash marker but no data-credit, so a debit shows in the neutral
                // "fmov" tone. The credit column's SortValue keeps only a positive SignedSort and
                // the debit column's keeps only a negated negative one. A row with SignedSort -500
                // therefore sorts as 0 under Credit and 500 under Debit, and its credit cell shows
                // "—".
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "fmov");
                b.AddAttribute(2, "data-dash", r.Debit is null ? "1" : null);
                b.AddContent(3, r.Debit ?? "—");
                b.CloseElement();
            },
        },
        new()
        {
            Key = "balance", Label = "Balance", Width = "132px", Noun = "balance", Align = "end",
            Value = r => r.Balance, Mono = true,
            SortValue = r => r.BalanceSort, SortLabels = ("lowest first", "highest first"),
        },
        GridColumn<AccrualRow>.RecordId(r => (object)r.Id, "ID"),
    ];

    /// <summary>
    /// The planned purchases, one row per catalogue item, with its category, amount,
    /// life domain and state.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<PlannedRow>> _plannedColumns =
    [
        new()
        {
            // Name has no SortValue, so it sorts on its displayed text, and it is neither
            // filterable nor groupable.
            Key = "name", Label = "Purchase", Width = "minmax(200px,1.6fr)", Noun = "purchase",
            Value = r => r.Name, Sub = r => r.NameSub,
        },
        new()
        {
            Key = "category", Label = "Category", Width = "minmax(150px,1fr)", Noun = "category", AllLabel = "Any category",
            Value = r => r.Category, Tone = "muted",
            FilterSection = "What", Filter = true, Groupable = true,
        },
        new()
        {
            Key = "amount", Label = "Amount", Width = "126px", Noun = "amount", Align = "end",
            Value = r => r.Amount, Sub = r => r.AmountSub,
            Mono = true,
            SortValue = r => r.AmountSort, SortLabels = ("smallest first", "largest first"),
        },
        new()
        {
            Key = "domain", Label = "Life domain", Width = "minmax(150px,1fr)", Noun = "life domain",
            AllLabel = "Any domain",
            Value = r => r.Domain, Tone = "muted",
            FilterSection = "What", Filter = true, Groupable = true,
        },
        new()
        {
            Key = "active", Label = "State", Width = "116px", Noun = "state", AllLabel = "Any state",
            Value = r => r.State, Tone = "muted",
            FilterSection = "Status", Filter = true,
            Render = r => (RenderTreeBuilder b) =>
            {
                // The planned purchase state chip follows the same fixed-sequence span pattern as
                // the other status columns.
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "dstat");
                b.AddAttribute(2, "data-s", r.ToneKey);
                b.AddContent(3, r.State);
                b.CloseElement();
            },
        },
        new()
        {
            Key = "created", Label = "Added", Width = "120px", Noun = "date added",
            Value = r => r.Added,
            Mono = true, Tone = "muted",
            SortValue = r => r.AddedSort,
        },
        GridColumn<PlannedRow>.RecordId(r => (object)r.Id, "ID"),
    ];

    // ------------------------------------------------------------------ exports ---

    /// <summary>
    /// A printed sheet's answer when the pane behind it has not loaded — said plainly,
    /// rather than printing an empty sheet that reads as "none". The wording is
    /// <see cref="FundingExportSheets" />'; this only names which sheet was asked for and
    /// where it is read from.
    /// </summary>
    private static RecordExportRequest NotReady(string scope, (string title, string source) view) =>
        FundingExportSheets.NotReady(view.title, scope, view.source,
            "This pane is still being read, so there is nothing to print yet. Close this and export again in a moment.");

    /// <summary>
    /// A printed sheet's answer when its pane did not arrive — saying so, rather than an
    /// empty sheet that reads as "none". The wording is <see cref="FundingExportSheets" />'; this
    /// only names which sheet was asked for.
    /// </summary>
    private static RecordExportRequest NotReady(
        string what, string scope,
        (string title, string source) view) =>
        FundingExportSheets.NotReady(view.title, scope, view.source, FundingExportSheets.DidNotLoad(what));
}
