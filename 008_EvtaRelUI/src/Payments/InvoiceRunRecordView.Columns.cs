// Another copy of the invoice run record's confirmations, sorts and column lists (BillingManager.Views.cs
// holds the built copy under the same names), written over row members the built rows do not carry.
// Listed under Repeats in EvtaRel.UI.csproj.
using System.ComponentModel;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Plans;
using Raldalio.Application.DTOs.Payments;
using Raldalio.Application.Models;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Payments;

public partial class InvoiceRunRecordView : ComponentBase, IDisposable
{

    /// <summary>
    /// The confirmations the record view tells apart. None is listed first, so it is the enum's
    /// zero value and the value a field of this type holds until it is set.
    /// </summary>
    private enum Confirm
    {
        None,
        Write,
        Undo,
        Transfer,
        Recover,
    }


    /// <summary>
    /// One key only: line rows are ordered by SortOrder, lowest first. The field is static and
    /// readonly, so every instance of the view shares this one sort object.
    /// </summary>
    private static readonly GridSort _lineSort = new(
        new[] { new GridSortDescriptor(nameof(InvoiceLineRow.SortOrder), ListSortDirection.Ascending) });
    /// <summary>
    /// Orders claim rows by ClaimDate, earliest raised first.
    /// </summary>
    private static readonly GridSort _claimSort = new(
        new[] { new GridSortDescriptor(nameof(InvoiceLineRow.ClaimDate), ListSortDirection.Ascending) });



    /// <summary>
    /// The columns from here to _servicePeriodColumn are shared by the line lists below, so a
    /// change here shows in every list that holds them. They must stay above those lists: static
    /// initializers in one file run in text order, and a list declared earlier would capture null
    /// for them.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _funderColumn = GridColumn<InvoiceLineRow>.Text(
        nameof(InvoiceLineRow.EntityText), "Funder",
        description: "Who the authorisation is billed to");

    /// <summary>
    /// The description text is taken from NumberedClaimView, so this column explains Week No in the
    /// same words as that view.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _weekColumn = GridColumn<InvoiceLineRow>.Text(
        nameof(InvoiceLineRow.WeekNoText), "Week No", description: NumberedClaimView.WeekNoDoor);

    /// <summary>
    /// A plain text column with no description.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _clientColumn = GridColumn<InvoiceLineRow>.Text(
        nameof(InvoiceLineRow.ClientText), "Client");

    /// <summary>
    /// Zero returns null, which gives an empty cell instead of "0.00". Any other amount is
    /// formatted to two decimals with no grouping, so 1234.5 becomes "1234.50". "N2" is passed to
    /// the column as well.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _amountColumn = GridColumn<InvoiceLineRow>.Computed(
        r => r.Amount == 0 ? null : r.Amount.ToString("0.00"), "Amount", "N2");

    /// <summary>
    /// Bound to AuthorisationId by name, so renaming that row member without nameof would break the
    /// binding.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _authorisationColumn = GridColumn<InvoiceLineRow>.Number(
        nameof(InvoiceLineRow.AuthorisationId), "Authorisation");

    /// <summary>
    /// The number of claims the line carries.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _claimsColumn = GridColumn<InvoiceLineRow>.Number(
        nameof(InvoiceLineRow.ClaimCount), "Claims");

    /// <summary>
    /// The description separates the attended period from the raise date, which appears in its own
    /// Raised column.
    /// </summary>
    private static readonly GridColumn<InvoiceLineRow> _servicePeriodColumn = GridColumn<InvoiceLineRow>.Text(
        nameof(InvoiceLineRow.ServicePeriodText), "Service Period",
        description: "The attended period the claim pays for, not when it was raised");

    /// <summary>
    /// Columns for claim lines. Service is built fresh for each list. Then come the seven shared
    /// columns, and last the three date columns Raised, Starts and Ends, whose descriptions come
    /// from NumberedClaimView.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLineRow>> _claimLineColumns = new[]
    {
        GridColumn<InvoiceLineRow>.Text(nameof(InvoiceLineRow.ServiceText), "Service"),
        _funderColumn,
        _weekColumn,
        _clientColumn,
        _amountColumn,
        _authorisationColumn,
        _servicePeriodColumn,
        GridColumn<InvoiceLineRow>.Date(
            nameof(InvoiceLineRow.ClaimDate), "Raised", description: NumberedClaimView.ClaimDateDoor),
        GridColumn<InvoiceLineRow>.Date(
            nameof(InvoiceLineRow.ServiceStart), "Starts", description: NumberedClaimView.ServiceStartDoor),
        GridColumn<InvoiceLineRow>.Date(
            nameof(InvoiceLineRow.ServiceEnd), "Ends", description: NumberedClaimView.ServiceEndDoor),
    };

    /// <summary>
    /// The same first eight columns as the claim lines, but ending with the Answered number instead
    /// of the three dates.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLineRow>> _answeredLineColumns = new[]
    {
        GridColumn<InvoiceLineRow>.Text(nameof(InvoiceLineRow.ServiceText), "Service"),
        _funderColumn,
        _weekColumn,
        _clientColumn,
        _amountColumn,
        _authorisationColumn,
        _servicePeriodColumn,
        GridColumn<InvoiceLineRow>.Number(
            nameof(InvoiceLineRow.Answered), "Answered", description: NumberedClaimView.HoursDoor),
    };

    /// <summary>
    /// Holds two columns titled "Amount". The shared one shows the row's Amount. The one built here
    /// shows BasisText, the derived amount its description explains. Service Period comes last.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLineRow>> _reinvoiceLineColumns = new[]
    {
        GridColumn<InvoiceLineRow>.Text(nameof(InvoiceLineRow.ServiceText), "Service"),
        _funderColumn,
        _weekColumn,
        _clientColumn,
        _amountColumn,
        _authorisationColumn,
        GridColumn<InvoiceLineRow>.Text(nameof(InvoiceLineRow.BasisText), "Amount",
            description: "The funder amount each claim carries into the invoice: the ration period " +
                "priced at the rate the service authorisation sets for that service. This is the " +
                "number each claim's expected funding is measured against; it is derived, not stored."),
        _servicePeriodColumn,
    };

    /// <summary>
    /// Write-off lines. The first column reads RowKind: SilSource rows say "Written off source",
    /// and every other kind says "Written off outside". "At" shows AdjustmentPercent with no
    /// decimals, so 0.25 reads as 25 percent; a row with no Adjustment shows an empty string.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLineRow>> _silLineColumns = new[]
    {
        GridColumn<InvoiceLineRow>.Computed(r =>
            r.RowKind == InvoiceLineRowKind.SilSource ? "Written off source" : "Written off outside",
            "Where it landed"),
        GridColumn<InvoiceLineRow>.Computed(
            r => r.Adjustment == null ? "" : r.Adjustment.AdjustmentPercent.ToString("P0"), "At", todayThresholds: false),
        _funderColumn,
        _weekColumn,
        _clientColumn,
        _amountColumn,
        _authorisationColumn,
        _servicePeriodColumn,
        GridColumn<InvoiceLineRow>.Date(nameof(InvoiceLineRow.ClaimDate), "Dated"),
    };

    /// <summary>
    /// The same first nine columns as _silLineColumns, but ending with Answered instead of the
    /// Dated column.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLineRow>> _silAnsweredLineColumns = new[]
    {
        GridColumn<InvoiceLineRow>.Computed(r =>
            r.RowKind == InvoiceLineRowKind.SilSource ? "Written off source" : "Written off outside",
            "Where it landed"),
        GridColumn<InvoiceLineRow>.Computed(
            r => r.Adjustment == null ? "" : r.Adjustment.AdjustmentPercent.ToString("P0"), "At", todayThresholds: false),
        _funderColumn,
        _weekColumn,
        _clientColumn,
        _amountColumn,
        _authorisationColumn,
        _servicePeriodColumn,
        GridColumn<InvoiceLineRow>.Number(
            nameof(InvoiceLineRow.Answered), "Answered", description: NumberedClaimView.HoursDoor),
    };

    /// <summary>
    /// Left-out rows are a different row type, so the shared InvoiceLineRow columns cannot be
    /// reused and each column is built here. The with-expression copies the Amount column with Flex
    /// set, and only this list's Amount gets it. This list has no Client column.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLeftOutRow>> _outColumns = new[]
    {
        GridColumn<InvoiceLeftOutRow>.Text(nameof(InvoiceLeftOutRow.Section), "Section"),
        GridColumn<InvoiceLeftOutRow>.Text(nameof(InvoiceLeftOutRow.Heading), "Service",
            description: NumberedClaimView.ServiceDoor),
        GridColumn<InvoiceLeftOutRow>.Text(nameof(InvoiceLeftOutRow.EntityText), "Funder",
            description: "Who the authorisation is billed to"),
        GridColumn<InvoiceLeftOutRow>.Text(
            nameof(InvoiceLeftOutRow.WeekNoText), "Week No", description: NumberedClaimView.WeekNoDoor),
        GridColumn<InvoiceLeftOutRow>.Computed(
            r => r.Amount == 0 ? null : r.Amount.ToString("0.00"), "Amount", "N2") with { Flex = true },
        GridColumn<InvoiceLeftOutRow>.Date(
            nameof(InvoiceLeftOutRow.ClaimDate), "Raised", description: NumberedClaimView.ClaimDateDoor),
        GridColumn<InvoiceLeftOutRow>.Text(nameof(InvoiceLeftOutRow.WhereReading), "Where",
            description: "What is holding the part where it is"),
    };

    /// <summary>
    /// Left-out write-offs. Heading is titled "Source" here but keeps the ServiceDoor description.
    /// Unlike _outColumns, this list has a Client column, and its Amount column has no Flex.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceLeftOutRow>> _silOutColumns = new[]
    {
        GridColumn<InvoiceLeftOutRow>.Text(nameof(InvoiceLeftOutRow.Section), "Section"),
        GridColumn<InvoiceLeftOutRow>.Text(nameof(InvoiceLeftOutRow.Heading), "Source",
            description: NumberedClaimView.ServiceDoor),
        GridColumn<InvoiceLeftOutRow>.Computed(
            r => r.Adjustment == null ? "" : r.Adjustment.AdjustmentPercent.ToString("P0"), "At", todayThresholds: false),
        GridColumn<InvoiceLeftOutRow>.Text(nameof(InvoiceLeftOutRow.EntityText), "Funder",
            description: "Who the authorisation is billed to"),
        GridColumn<InvoiceLeftOutRow>.Text(
            nameof(InvoiceLeftOutRow.WeekNoText), "Week No", description: NumberedClaimView.WeekNoDoor),
        GridColumn<InvoiceLeftOutRow>.Text(nameof(InvoiceLeftOutRow.ClientText), "Client"),
        GridColumn<InvoiceLeftOutRow>.Computed(
            r => r.Amount == 0 ? null : r.Amount.ToString("0.00"), "Amount", "N2"),
        GridColumn<InvoiceLeftOutRow>.Text(nameof(InvoiceLeftOutRow.WhereReading), "Where",
            description: "The authorisation where the adjustment itself lands, outside the one run"),
    };

    /// <summary>
    /// Three keys, all ascending: funder first, then service within the same funder, then SortOrder
    /// within the same service. For two rows with the same Entity and services "A" and "B", the "A"
    /// row comes first.
    /// </summary>
    private static readonly GridSort _shiftSort = new(
        new[]
        {
            new GridSortDescriptor(nameof(InvoiceShiftRow.Entity), ListSortDirection.Ascending),
            new GridSortDescriptor(nameof(InvoiceShiftRow.ServiceType), ListSortDirection.Ascending),
            new GridSortDescriptor(nameof(InvoiceShiftRow.SortOrder), ListSortDirection.Ascending),
        });

    /// <summary>
    /// Quantity is shown under "Hours" and Movements under "Records". Only the sign-in range
    /// carries a description.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceShiftRow>> _shiftColumns = new[]
    {
        GridColumn<InvoiceShiftRow>.Text(nameof(InvoiceShiftRow.Entity), "Funder"),
        GridColumn<InvoiceShiftRow>.Text(nameof(InvoiceShiftRow.ServiceType), "Service"),
        GridColumn<InvoiceShiftRow>.Text(nameof(InvoiceShiftRow.FundingUnit), "Unit"),
        GridColumn<InvoiceShiftRow>.Text(nameof(InvoiceShiftRow.ClientRange), "Client"),
        GridColumn<InvoiceShiftRow>.Number(nameof(InvoiceShiftRow.Quantity), "Hours"),
        GridColumn<InvoiceShiftRow>.Number(nameof(InvoiceShiftRow.Movements), "Records"),
        GridColumn<InvoiceShiftRow>.Text(nameof(InvoiceShiftRow.ShiftRange), "Sign-in",
            description: NumberedClaimView.SignInDoor),
    };

    /// <summary>
    /// Fourteen columns for claim rows. Most take both title and description from
    /// NumberedClaimView's column entries so the headings match that view. Unit has a fixed title
    /// and no description, and Amount has a fixed title but takes AmountColumn's description.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<InvoiceClaimRow>> _claimColumns = new[]
    {
        GridColumn<InvoiceClaimRow>.Text(nameof(InvoiceClaimRow.Service), NumberedClaimView.ServiceColumn.Title, description: NumberedClaimView.ServiceColumn.Text),
        GridColumn<InvoiceClaimRow>.Text(nameof(InvoiceClaimRow.Entity), NumberedClaimView.FunderColumn.Title, description: NumberedClaimView.FunderColumn.Text),
        GridColumn<InvoiceClaimRow>.Text(nameof(InvoiceClaimRow.Unit), "Unit"),
        GridColumn<InvoiceClaimRow>.Text(nameof(InvoiceClaimRow.Week), NumberedClaimView.WeekNoColumn.Title, description: NumberedClaimView.WeekNoColumn.Text),
        GridColumn<InvoiceClaimRow>.Text(nameof(InvoiceClaimRow.Client), NumberedClaimView.ClientColumn.Title, description: NumberedClaimView.ClientColumn.Text),
        GridColumn<InvoiceClaimRow>.Number(nameof(InvoiceClaimRow.Amount), "Amount", description: NumberedClaimView.AmountColumn.Text),
        GridColumn<InvoiceClaimRow>.Number(nameof(InvoiceClaimRow.AuthorisationId), NumberedClaimView.AuthorisationColumn.Title, description: NumberedClaimView.AuthorisationColumn.Text),
        GridColumn<InvoiceClaimRow>.Text(nameof(InvoiceClaimRow.ServicePeriod), NumberedClaimView.ServicePeriodColumn.Title, description: NumberedClaimView.ServicePeriodColumn.Text),
        GridColumn<InvoiceClaimRow>.Date(nameof(InvoiceClaimRow.ClaimDate), NumberedClaimView.ClaimDateColumn.Title, description: NumberedClaimView.ClaimDateColumn.Text),
        GridColumn<InvoiceClaimRow>.Date(nameof(InvoiceClaimRow.ServiceStart), NumberedClaimView.ServiceStartColumn.Title, description: NumberedClaimView.ServiceStartColumn.Text),
        GridColumn<InvoiceClaimRow>.Date(nameof(InvoiceClaimRow.ServiceEnd), NumberedClaimView.ServiceEndColumn.Title, description: NumberedClaimView.ServiceEndColumn.Text),
        GridColumn<InvoiceClaimRow>.Number(nameof(InvoiceClaimRow.Answered), NumberedClaimView.HoursColumn.Title, description: NumberedClaimView.HoursColumn.Text),
        GridColumn<InvoiceClaimRow>.Text(nameof(InvoiceClaimRow.How), NumberedClaimView.HowColumn.Title, description: NumberedClaimView.HowColumn.Text),
        GridColumn<InvoiceClaimRow>.Number(nameof(InvoiceClaimRow.ClaimId), NumberedClaimView.ClaimColumn.Title, description: NumberedClaimView.ClaimColumn.Text),
    };
}
