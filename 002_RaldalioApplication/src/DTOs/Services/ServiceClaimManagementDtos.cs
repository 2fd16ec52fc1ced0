using Raldalio.Core.Enums;
using System;

namespace Raldalio.Application.DTOs.Services;

public class CreateServiceClaimRequest
{
    public int ServiceDocumentId { get; set; }

    /// <summary>
    /// Carries the caller's request to bypass the claim rules; which rules it lifts is decided
    /// where the request is handled.
    /// </summary>
    public bool OverrideRules { get; set; }

    public DateTime Date { get; set; }

    public DateTime ClaimStartDate { get; set; }

    public DateTime ClaimEndDate { get; set; }

    public decimal Amount { get; set; }

    public FundingPurpose FundingPurpose { get; set; }

    public bool IsAdministrationFee { get; set; }

    public int? PaymentInformationId { get; set; }

    public string? Reference { get; set; }

    public string? Notes { get; set; }

    public string? AdminNotes { get; set; }

    public bool PayInAdvance { get; set; }

    public bool HasProofOfPayment { get; set; }

    /// <summary>
    /// An invoice is RAISED with the claim — a self-entered claim
    /// run against an external invoice carries its reference, GST and addressee
    /// rather than going round the generator.
    ///
    /// <para><b>NULL</b> raises none — a payment, a credit, or a Home Care Package
    /// Package Support claim, which is paid from the <c>HcpPurchaseOrder</c> rather
    /// than invoiced.</para>
    /// </summary>
    public bool? HasInvoice { get; set; }

    /// <summary>
    /// Null, like HasInvoice, leaves the GST question unanswered instead of answering no.
    /// </summary>
    public bool? InvoiceGstShown { get; set; }

    /// <summary>
    /// A plain enum, not nullable, so a claim that raises no invoice still sends the enum's default
    /// value.
    /// </summary>
    public InvoiceAddressedTo InvoiceAddressedTo { get; set; }

    public string? InvoiceBankAccount { get; set; }

    /// <summary>
    /// The claim-card invoice the line belongs to.
    ///
    /// <para><b>REQUIRED for a HAND-raised period</b> — whose amount nothing
    /// generates, so the office names its own. A day-in-arrears claim on an
    /// advance-booked pot, say.</para>
    ///
    /// <para>For a GENERATED period leave it null and it lands on the card the
    /// run put it on — which is what makes an addition look like part of what
    /// was invoiced, where a separate invoice only lists what WAS raised.</para>
    /// </summary>
    public int? OwnRosterInvoiceId { get; set; }
}

/// <summary>
/// A credit carries only an amount and notes; the claim it is raised against is identified outside
/// this body.
/// </summary>
public class CreditClaimRequest
{
    public decimal Amount { get; set; }

    public string? Reference { get; set; }

    public string? AdminNotes { get; set; }
}

public class DeleteServiceClaimRequest
{
    public string? Reason { get; set; }
}

/// <summary>
/// What a deleted claim was at the moment it went: its status, amount, reference and paid date,
/// with DatePaid null for an unpaid claim.
/// </summary>
public sealed record ServiceClaimDeletion(
    ServiceClaimStatus Status,
    decimal Amount,
    string? Reference,
    DateTime? DatePaid);
