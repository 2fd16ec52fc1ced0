namespace Raldalio.Core.Funding.Invoicing;

using System;
using System.Collections.Generic;
using Raldalio.Core.Enums;

/// <summary>
/// A single editable billing line on the generated invoice screen — corresponds directly to one
/// row of the invoice detail table, with the same editable cells.
/// <para>
/// <see cref="Legs"/> carries a fractional service at its real value: a leg's hours convert
/// through the service's configured conversion factor, so Volume/Amount stay true while the
/// invoice writes minute-denominated service hours. Whole-hour appointments report no breakdown.
/// </para>
/// </summary>
public sealed record InvoiceDraftLine
{
    /// <summary>0 for uninvoiceable subjects (assessment rows).</summary>
    public required int ClientId { get; init; }
    /// <summary>
    /// Display name of the client as shown on the row; it is required, so assessment rows with a
    /// ClientId of 0 still have to supply one.
    /// </summary>
    public required string ClientName { get; init; }
    /// <summary>
    /// Optional; rows for uninvoiceable subjects may carry no NHI.
    /// </summary>
    public string? Nhi { get; init; }

    /// <summary>Service line context (editable).</summary>
    public int? ServiceLineId { get; init; }

    /// <summary>Service episode context (editable).</summary>
    public int? ServiceDocumentId { get; init; }

    /// <summary>Contract context (editable). With <see cref="ServiceLineId"/>, <see cref="ServiceDocumentId"/> and <see cref="ContractId"/> this fully identifies the billing table row.</summary>
    public int? ContractId { get; init; }

    /// <summary>
    /// Free-text label for what the row bills; it is optional and carries no identity, because the
    /// service line, episode and contract ids identify the row.
    /// </summary>
    public string? SubjectLabel { get; init; }

    /// <summary>Start date of the date range being billed on this row (editable).</summary>
    public required DateTime LineStart { get; init; }

    /// <summary>End date of the date range being billed on this row (editable).</summary>
    public required DateTime LineEnd { get; init; }

    /// <summary>Visits/sessions on this row (counts per-claim service items).</summary>
    public decimal Volume { get; init; }

    /// <summary>Rate billed on this row.</summary>
    public decimal? Rate { get; init; }

    /// <summary>Excess hours banked against this row (editable).</summary>
    public decimal? ExcessHoursBanked { get; set; }

    /// <summary>Final amount on this row.</summary>
    public required decimal Amount { get; init; }

    /// <summary>HCF or excess hours.</summary>
    public InvoiceLineDisposition Disposition { get; init; }

    /// <summary>Why this work is billed hours the subsidy does not cover. Empty for HCF.</summary>
    public string? Why { get; init; }

    /// <summary>The coordinator who made the HCF-vs-excess-hours call; null when nothing was decided.</summary>
    public int? DecidedBy { get; init; }

    /// <summary>When the call was made; null when nothing was decided.</summary>
    public DateTime? DecidedAt { get; init; }

    /// <summary>Hours a client's pooled credit funded on this row. Null or zero when the row was free.</summary>
    public decimal? TakenFromCredit { get; init; }

    /// <summary>Service hours delivered against a contract that produced no funding.</summary>
    public decimal? OverFunding { get; init; }

    /// <summary>Hours of a contract's agreement settled on this row.</summary>
    public decimal? ShortfallSettled { get; init; }

    /// <summary>The (contract claim, service items) pairs this row will write on creation.</summary>
    public List<(int ClaimId, decimal ServiceItems)> Claims { get; init; } = new();

    /// <summary>The (appointment, hours) pairs this row writes as whole-appointment service lines; empty when the row writes no whole-appointment lines.</summary>
    public List<(int AppointmentId, decimal Hours)> Appointments { get; init; } = new();

    /// <summary>The (per-visit service line id, minutes) pairs this fractional leg writes; empty on whole-appointment rows.</summary>
    public List<(int ServiceLineId, decimal Minutes)> Legs { get; init; } = new();

    /// <summary>The contract claims that funded this row out of pooled credit. Empty when nothing came from credit.</summary>
    public List<int> CreditClaimIds { get; init; } = new();
}

/// <summary>
/// A cross-cutting alert raised when some money remains unaccounted for on the invoice being drafted.
/// </summary>
public sealed record InvoiceDraftAlert(int? ClientId, string What, string Why, decimal? Amount = null)
{
    /// <summary>The hours the alert is about, where it is about hours rather than money.</summary>
    public decimal? HoursAffected { get; init; }

    /// <summary>The doc this alert concerns — null for household-level alerts.</summary>
    public int? ServiceDocumentId { get; init; }

    /// <summary>What the coordinator does about it; null means a notice with no action.</summary>
    public InvoiceAlertAction? Action { get; init; }
}
