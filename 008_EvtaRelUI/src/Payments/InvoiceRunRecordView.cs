/*
 * Holds the state of a disposable Blazor component: nullable fields that stay empty until an item
 * or value is chosen, field groups for dates, amounts and adjustments, busy and error flags, and
 * two fixed explanatory texts.
 */
using System.ComponentModel;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Payments;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Payments;

public partial class InvoiceRunRecordView : ComponentBase, IDisposable
{
    private InvoiceLineDto? _writeOffBankLine;

    private bool _funderOpen;

    private string? _reinvoiceNumber;

    /// <summary>
    /// Only this field of the date group is nullable; the two DateTime fields below always hold a
    /// value, defaulting to DateTime.MinValue.
    /// </summary>
    private InvoiceLineRow? _datesLine;
    private DateTime _datesStart;
    private DateTime _datesEnd;

    private InvoiceLineRow? _amountLine;
    /// <summary>
    /// Kept as text rather than a number, so whatever is typed, numeric or not, can be held here.
    /// </summary>
    private string? _amountText;
    private string? _amountReason;

    private FundedAuthorisationDto? _adjustSubject;
    private AdjustmentMovement? _adjustMovement;
    private decimal? _adjustAmount;
    private int? _adjustAlertId;

    private const string HeldWhy = "Banked hours held for the next invoice. They come back on the next run.";

    private Confirm _confirm;

    private bool _busy;

    private string? _actError;

    private string? _topUpNumber;
    private string? _catchUpNumber;

    private string? _exported;
    private DateTime _eglDate;

    /// <summary>
    /// A TaskCompletionSource without a result type, so completing it signals only that something
    /// finished and carries no value.
    /// </summary>
    private TaskCompletionSource? _eglRendered;

    /// <summary>
    /// A new instance starts on the Claims view.
    /// </summary>
    private View _view = View.Claims;
    private InvoiceRunDetailDto? _shownRecord;

    private InvoiceLineRow? _line;

    private GridLoading _drillLoading;

    private string? _error;

    private FreshnessSource _freshnessSource = FreshnessSource.NotWatching;

    private IDisposable? _tracked;

    private InvoiceLineBreakdown _breakdown;

    /// <summary>
    /// Joining only literals with + keeps this a constant string.
    /// </summary>
    private const string OutNote = "Everything the period held that this invoice does not bill. " +
        "Excluded and Written off rows name who decided them. " +
        "Paid from the credit rows are paid from the client's credit instead of invoiced to the funder, " +
        "and return to the invoice when the credit is used up. Over the funding is claims past what " +
        "the service authorisation holds, and a rejection that cannot be recovered; both wait for a " +
        "transfer or a write-off. Settled from the credit is a credit that pays the claims to the cent; " +
        "the service authorisation closes when the run is invoiced.";
}
