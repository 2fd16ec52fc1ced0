/*
 * Defines the grid layouts an invoice-run record view uses: column sets for invoice lines,
 * left-out items, shifts and claims, plus the default sorts for the line, shift and claim grids.
 * Each column is built once as a static field and reused across several lists, so an "answered"
 * list is its base list with the funder column placed just before the record id. Two columns draw
 * their cells with hand-written render-tree calls that stack a main value over optional secondary
 * lines. Every list ends with a record id column keyed on the row's Id.
 */
using System.IO.Compression;
using ValraNix.DocumentStorage;
using Raldalio.Application;
using Raldalio.Client.Funding;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace EvtaRel.UI.Payments;

public partial class InvoiceRunRecordView : ComponentBase, IDisposable
{
    /// <summary>
    /// Each sort key has to match a column Key in its grid: "amount" is in every line list, and
    /// "start" is the service date column in _claimColumns. The boolean flag differs between the
    /// two sorts.
    /// </summary>
    private static readonly GridSort _lineSort = new("amount", true), _claimSort = new("start", false);

    /// <summary>
    /// The funder column can be filtered and grouped, and it draws its own cell: an outer pi-stack
    /// span holding the answer and, when there is one, a secondary line.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _funderColumn = new()
    {
        Key = "funder", FilterSection = "Status", Label = "Funder's answer", Width = "minmax(240px,1.2fr)",
        Value = r => r.Funder, Sub = r => r.FunderSub, Filter = true, Groupable = true,
        Noun = "funder's answer", AllLabel = "Any answer",
        Render = row => __b => { __b.OpenElement(655, "span"); __b.AddAttribute(656, "class", "pi-stack");
            // The tone is "good" when FunderTone is Good and otherwise "warn" when ToDecide is
            // set, so Good wins if both hold. A row that is neither gets null. Sequence numbers
            // are fixed literals, as render-tree diffing expects, and each call site keeps its own
            // number.
            __b.OpenElement(657, "span"); __b.AddAttribute(658, "class", "dsg-v"); __b.AddAttribute(659, "data-tone", row.FunderTone == FundingTone.Good ? "good" : row.ToDecide ? "warn" : null); __b.AddAttribute(660, "title", row.Funder); __b.AddContent(661, row.Funder); __b.CloseElement();
            // Secondary line only when FunderSub is non-empty; FunderSub must not be null, because
            // Length is read directly. Its sequence numbers 662–665 let the diff tell when the
            // span comes and goes.
            if (row.FunderSub.Length > 0) { __b.OpenElement(662, "span"); __b.AddAttribute(663, "class", "dsg-k"); __b.AddAttribute(664, "title", row.FunderSub); __b.AddContent(665, row.FunderSub); __b.CloseElement(); }
        // Closes the pi-stack span opened at sequence 655; every open in the delegate must be
        // matched by a close.
        __b.CloseElement(); }
    };
    /// <summary>
    /// Sorts on WeekSort rather than the display text. Unlike the other filterable columns, it has
    /// no filter section.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _weekColumn = new()
    {
        Key = "week", Label = "Service week", Width = "minmax(240px,1.3fr)",
        Value = r => r.Week, Sub = r => r.WeekSub, Mono = true,
        Noun = "service week", SortValue = r => r.WeekSort,
        Render = row => __b => { __b.OpenElement(666, "span"); __b.AddAttribute(667, "class", "pi-stack");
            // The title repeats the text, so hovering shows it as a tooltip.
            __b.OpenElement(668, "span"); __b.AddAttribute(669, "class", "dsg-v"); __b.AddAttribute(670, "title", row.Week); __b.AddContent(671, row.Week); __b.CloseElement();
            // The drawn cell uses WeekWas and WeekOverlap for its lower lines, not the WeekSub
            // passed as Sub. This line is added only when WeekWas is non-empty.
            if (row.WeekWas.Length > 0) { __b.OpenElement(672, "span"); __b.AddAttribute(673, "class", "dsg-k"); __b.AddAttribute(674, "title", row.WeekWas); __b.AddContent(675, row.WeekWas); __b.CloseElement(); }
            // Overlap line in warn tone, prefixed with a triangle added as markup. The title holds
            // only the overlap text, without the triangle.
            if (row.WeekOverlap.Length > 0) { __b.OpenElement(676, "span"); __b.AddAttribute(677, "class", "dsg-k"); __b.AddAttribute(678, "data-tone", "warn"); __b.AddAttribute(679, "title", row.WeekOverlap); __b.AddMarkupContent(680, "▲ "); __b.AddContent(681, row.WeekOverlap); __b.CloseElement(); }
        __b.CloseElement(); }
    };
    /// <summary>
    /// Client column with a picker filter, shared by every line list.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _clientColumn = new()
    {
        Key = "client", FilterSection = "Who", Label = "Client", Width = "minmax(160px,1fr)",
        Value = r => r.Client, Sub = r => r.ClientSub, FilterKind = GridFilterKind.Picker, Groupable = true,
        Noun = "client"
    };
    /// <summary>
    /// Shows the preformatted Amount string, but sorts, range-filters and sums on the numeric
    /// AmountSort. FundingText.Cents formats the footer total labelled "invoiced".
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _amountColumn = new()
    {
        Key = "amount", FilterSection = "Money", Label = "Amount", Width = "160px",
        Value = r => r.Amount, Sub = r => r.AmountSub, Align = "end", Mono = true,
        Noun = "amount", SortValue = r => r.AmountSort, SortLabels = ("smallest first", "largest first"),
        FilterKind = GridFilterKind.Range, RangeKind = GridRangeKind.Number, RangeValue = r => r.AmountSort,
        Sum = true, SumLabel = "invoiced", SumValue = r => r.AmountSort, SumFormat = FundingText.Cents
    };
    /// <summary>
    /// Uses the key "subject", the same key as the service type column in _silLineColumns, and both
    /// read Subject. The two never appear in the same list.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _authorisationColumn = new()
    {
        Key = "subject", FilterSection = "What", Label = "Service authorisation", Width = "minmax(150px,0.9fr)",
        Value = r => r.Subject, Filter = true, Groupable = true,
        Noun = "service authorisation", AllLabel = "Any service authorisation"
    };
    /// <summary>
    /// Sums ClaimsSort with format N0, which groups digits by culture; in en-US a total of 1234
    /// shows as "1,234".
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _claimsColumn = new()
    {
        Key = "claims", Label = "Claims", Width = "110px",
        Value = r => r.Claims, Align = "end", Mono = true,
        Noun = "claim count", SortValue = r => r.ClaimsSort, SortLabels = ("fewest first", "most first"),
        Sum = true, SumLabel = "claims", SumValue = r => r.ClaimsSort, SumFormat = n => n.ToString("N0")
    };
    /// <summary>
    /// RangeValue turns a ServicePeriodSort of 0 into null, so the range filter never sees 0 as a
    /// date value. Sorting still uses the raw 0.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _servicePeriodColumn = new()
    {
        Key = "period", FilterSection = "When", Label = "Service period", Width = "minmax(200px,1fr)",
        Value = r => r.ServicePeriod, Sub = r => r.FundingPeriod, Mono = true,
        Noun = "service period", SortValue = r => r.ServicePeriodSort,
        FilterKind = GridFilterKind.Range, RangeValue = r => r.ServicePeriodSort == 0 ? null : r.ServicePeriodSort
    };

    /// <summary>
    /// Plain claim lines: client, authorisation, period, claims, amount and id.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLineRow>> _claimLineColumns =
    [
        _clientColumn, _authorisationColumn, _servicePeriodColumn, _claimsColumn, _amountColumn,
        GridColumn<InvoiceLineRow>.RecordId(r => r.Id),
    ];
    /// <summary>
    /// Same as _claimLineColumns, with the funder's answer added before the id.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLineRow>> _answeredLineColumns =
    [
        _clientColumn, _authorisationColumn, _servicePeriodColumn, _claimsColumn, _amountColumn, _funderColumn,
        GridColumn<InvoiceLineRow>.RecordId(r => r.Id),
    ];
    /// <summary>
    /// Re-invoice lines swap authorisation and period for the service week and carry no funder
    /// column.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLineRow>> _reinvoiceLineColumns =
    [
        _clientColumn, _weekColumn, _claimsColumn, _amountColumn,
        GridColumn<InvoiceLineRow>.RecordId(r => r.Id),
    ];

    /// <summary>
    /// The dates column reuses Week and WeekSort but takes DatesSub as its secondary line. Its
    /// range filter passes WeekSort through unchanged, with no mapping of 0 to null. The "days"
    /// column is labelled Hours: a total of 7.5 shows as "7.50 hrs". The excess total uses one
    /// decimal, so 12.46 shows as "12.5 hrs".
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLineRow>> _silLineColumns =
    [
        _clientColumn,
        new()
        {
            Key = "subject", FilterSection = "What", Label = "Service type", Width = "minmax(130px,0.7fr)",
            Value = r => r.Subject, Filter = true, Groupable = true, Noun = "service type", AllLabel = "Any service type"
        },
        new()
        {
            Key = "dates", FilterSection = "When", Label = "Service dates", Width = "minmax(190px,1fr)",
            Value = r => r.Week, Sub = r => r.DatesSub, Mono = true,
            Noun = "service dates", SortValue = r => r.WeekSort,
            FilterKind = GridFilterKind.Range, RangeValue = r => r.WeekSort
        },
        new()
        {
            Key = "days", Label = "Hours", Width = "110px",
            Value = r => r.Days, Align = "end", Mono = true,
            Noun = "hours", SortValue = r => r.DaysSort, SortLabels = ("fewest first", "most first"),
            Sum = true, SumLabel = "hrs", SumValue = r => r.DaysSort, SumFormat = n => n.ToString("N2") + " hrs"
        },
        new()
        {
            Key = "excess", Label = "Excess hours banked", Width = "180px",
            Value = r => r.Excess, Sub = r => r.ExcessSub, Align = "end", Mono = true,
            Noun = "excess hours", SortValue = r => r.ExcessSort, SortLabels = ("fewest first", "most first"),
            Sum = true, SumLabel = "hrs banked", SumValue = r => r.ExcessSort, SumFormat = n => n.ToString("0.0") + " hrs"
        },
        _amountColumn,
        GridColumn<InvoiceLineRow>.RecordId(r => r.Id),
    ];
    /// <summary>
    /// Takes every column except the last (the record id), adds _funderColumn, then puts the last
    /// column back, so the funder column sits just before the id. Static initialisers in one file
    /// run in textual order, so this field has to stay below _silLineColumns or it would read null.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLineRow>> _silAnsweredLineColumns =
        [.. _silLineColumns.Take(_silLineColumns.Count - 1), _funderColumn, _silLineColumns[^1]];

    /// <summary>
    /// The amount column sorts and filters on AmountSort, but its footer total, labelled "off this
    /// invoice", sums OffInvoice. The record id is null for rows where IsZeroGroup is set.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLeftOutRow>> _outColumns =
    [
        new()
        {
            // Defined again here rather than reusing _clientColumn, because GridColumn is generic
            // over the row type and this grid holds InvoiceLeftOutRow.
            Key = "client", FilterSection = "Who", Label = "Client", Width = "minmax(160px,1fr)",
            Value = r => r.Client, Sub = r => r.ClientSub, FilterKind = GridFilterKind.Picker, Groupable = true,
            Noun = "client"
        },
        new()
        {
            Key = "kind", FilterSection = "What", Label = "Type", Width = "150px",
            Value = r => r.Kind, Filter = true, Groupable = true, Noun = "type", AllLabel = "Any type"
        },
        new()
        {
            Key = "why", FilterSection = "Status", Label = "Why it is not on the invoice", Width = "minmax(280px,2fr)",
            Value = r => r.Why, Sub = r => r.WhySub, Filter = true, Sortable = false, Noun = "reason", AllLabel = "Any reason"
        },
        new()
        {
            Key = "amount", FilterSection = "Money", Label = "Amount", Width = "180px",
            Value = r => r.Amount, Sub = r => r.AmountSub, Align = "end", Mono = true,
            Noun = "amount", SortValue = r => r.AmountSort, SortLabels = ("smallest first", "largest first"),
            FilterKind = GridFilterKind.Range, RangeKind = GridRangeKind.Number, RangeValue = r => r.AmountSort,
            Sum = true, SumLabel = "off this invoice", SumValue = r => r.OffInvoice, SumFormat = FundingText.Cents
        },
        new() { Key = "credit", Label = "Credit", Width = "minmax(170px,1fr)",
                Value = r => r.CreditNote, Tone = "muted", Sortable = false, Noun = "credit" },
        GridColumn<InvoiceLeftOutRow>.RecordId(r => r.IsZeroGroup ? null : r.Id),
    ];
    /// <summary>
    /// Picks columns from _outColumns by index: 0 client, 1 type, 2 reason, 3 amount and 5 record
    /// id. This leaves out 4, the credit column. Reordering _outColumns changes what this list
    /// shows. The service type and service dates columns are inserted between the picked ones.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLeftOutRow>> _silOutColumns =
    [
        _outColumns[0],
        new()
        {
            Key = "service", FilterSection = "What", Label = "Service type", Width = "minmax(130px,0.7fr)",
            Value = r => r.ServiceType, Filter = true, Groupable = true, Noun = "service type", AllLabel = "Any service type"
        },
        _outColumns[1], _outColumns[2],
        new()
        {
            Key = "dates", FilterSection = "When", Label = "Service dates", Width = "minmax(190px,1fr)",
            Value = r => r.ServiceDates, Mono = true,
            Noun = "service dates", SortValue = r => r.ServiceDatesSort,
            FilterKind = GridFilterKind.Range, RangeValue = r => r.ServiceDatesSort == 0 ? null : r.ServiceDatesSort
        },
        _outColumns[3], _outColumns[5],
    ];

    /// <summary>
    /// Default shift sort on the "day" column key.
    /// </summary>
    private static readonly GridSort _shiftSort = new("day", false);

    /// <summary>
    /// Shift grid with day, time, staff member and hours. Only hours is summed, and it uses the
    /// same "N2 hrs" format as the SIL hours column.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceShiftRow>> _shiftColumns =
    [
        new()
        {
            // The day range filter maps a DaySort of 0 to null, as the period and date columns do.
            Key = "day", FilterSection = "When", Label = "Day", Width = "140px",
            Value = r => r.Day, Mono = true, Noun = "day",
            SortValue = r => r.DaySort, FilterKind = GridFilterKind.Range,
            RangeValue = r => r.DaySort == 0 ? null : r.DaySort
        },
        new() { Key = "time", Label = "Time", Width = "170px",
                Value = r => r.Time, Mono = true, Tone = "muted", Noun = "time" },
        new()
        {
            Key = "staff", FilterSection = "Who", Label = "Staff member", Width = "minmax(180px,1fr)",
            Value = r => r.Worker, FilterKind = GridFilterKind.Picker, Groupable = true,
            Noun = "staff member"
        },
        new()
        {
            Key = "hours", Label = "Hours", Width = "120px",
            Value = r => r.Hours, Align = "end", Mono = true, Noun = "hours",
            SortValue = r => r.HoursSort, SortLabels = ("fewest first", "most first"),
            Sum = true, SumLabel = "hrs", SumValue = r => r.HoursSort, SumFormat = n => n.ToString("N2") + " hrs"
        },
        GridColumn<InvoiceShiftRow>.RecordId(r => r.Id),
    ];

    /// <summary>
    /// Claim grid columns. Unlike the line amount column, this amount column has no filter section
    /// and no range filter; it only sorts and sums.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceClaimRow>> _claimColumns =
    [
        new() { Key = "ref", Label = "Claim", Width = "minmax(150px,1fr)",
                Value = r => r.Reference, Mono = true, Noun = "claim" },
        new()
        {
            Key = "purpose", FilterSection = "Money", Label = "Purpose", Width = "minmax(170px,1.1fr)",
            Value = r => r.Purpose, Filter = true, Groupable = true, Noun = "purpose", AllLabel = "Any purpose"
        },
        new()
        {
            Key = "payee", FilterSection = "Who", Label = "Paid to", Width = "minmax(170px,1.1fr)",
            Value = r => r.Payee, FilterKind = GridFilterKind.Picker, Groupable = true,
            Tone = "muted", Noun = "who is paid"
        },
        new()
        {
            Key = "start", FilterSection = "When", Label = "Service date", Width = "150px",
            Value = r => r.ServiceDate, Mono = true, Tone = "muted",
            Noun = "service date", SortValue = r => r.ServiceDateSort,
            FilterKind = GridFilterKind.Range, RangeValue = r => r.ServiceDateSort == 0 ? null : r.ServiceDateSort
        },
        new()
        {
            Key = "amount", Label = "Amount", Width = "150px",
            Value = r => r.Amount, Align = "end", Mono = true,
            Noun = "amount", SortValue = r => r.AmountSort, SortLabels = ("smallest first", "largest first"),
            Sum = true, SumLabel = "invoiced", SumValue = r => r.AmountSort, SumFormat = FundingText.Cents
        },
        GridColumn<InvoiceClaimRow>.RecordId(r => r.Id),
    ];

    /// <summary>
    /// As a sealed positional record, two Rung values with the same Number, Label, Meta and Done
    /// compare equal.
    /// </summary>
    private sealed record Rung(string Number, string Label, string Meta, bool Done);
}
