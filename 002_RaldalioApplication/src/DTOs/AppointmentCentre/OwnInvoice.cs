/*
 * Holds invoice data for own-roster work: a header with client, contractor, period, totals, state
 * and payment links, its per-shift lines, and a request that returns an invoice with a reason.
 * State uses OwnInvoiceState from Raldalio.Core.Roster.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class OwnInvoiceDto
{
    public int Id { get; set; }
    public string Number { get; set; } = "";
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public int ContractorId { get; set; }
    public string ContractorName { get; set; } = "";

    public DateTime PeriodFrom { get; set; }
    public DateTime PeriodTo { get; set; }
    public decimal Hours { get; set; }

    /// <summary>
    /// Gst is kept as its own decimal, apart from Amount.
    /// </summary>
    public decimal Amount { get; set; }
    public decimal Gst { get; set; }
    public OwnInvoiceState State { get; set; }
    public DateTime SentAt { get; set; }
    /// <summary>
    /// DecidedAt is nullable, unlike SentAt, so it stays null until it is set.
    /// </summary>
    public DateTime? DecidedAt { get; set; }

    public string? ReturnReason { get; set; }
    public int? ServiceClaimId { get; set; }
    public bool Paid { get; set; }
    public DateTime? PaidOn { get; set; }
    public int? PaymentInformationId { get; set; }
    public int? ServiceLineId { get; set; }
    public OwnLineChoiceDto? Line { get; set; }
    public List<OwnInvoiceLineDto> Lines { get; set; } = new();
}

public sealed class OwnInvoiceLineDto
{
    public int ShiftId { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public decimal Hours { get; set; }
    /// <summary>
    /// Falls back to "Support" when no type name is assigned.
    /// </summary>
    public string TypeName { get; set; } = "Support";

    /// <summary>
    /// Rate may be null, while Amount always holds a value.
    /// </summary>
    public decimal? Rate { get; set; }

    public decimal Amount { get; set; }
}

public sealed class OwnInvoiceReturnRequest
{
    /// <summary>
    /// Defaults to an empty string.
    /// </summary>
    public string Reason { get; set; } = "";
}
