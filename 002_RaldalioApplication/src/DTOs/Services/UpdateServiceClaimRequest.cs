/*
 * Carries the editable fields of an existing claim, mirroring the create request but adding Status
 * and leaving out the document id, rule override, invoice flag and roster invoice id.
 */
using Raldalio.Core.Enums;
using System;

namespace Raldalio.Application.DTOs.Services;

public class UpdateServiceClaimRequest
{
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

    /// <summary>
    /// The request sets the status directly, which the create request has no field for.
    /// </summary>
    public ServiceClaimStatus Status { get; set; }

    public bool HasProofOfPayment { get; set; }

    /// <summary>GST and the addressee, for an invoice-raising claim.
    /// See on <see cref="CreateServiceClaimRequest"/>.</summary>
    public bool? InvoiceGstShown { get; set; }

    /// <summary>
    /// Not nullable, so an omitted value binds to the enum's default rather than null.
    /// </summary>
    public InvoiceAddressedTo InvoiceAddressedTo { get; set; }

    public string? InvoiceBankAccount { get; set; }
}
