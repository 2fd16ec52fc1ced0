/*
 * Holds one claim to be paid by direct credit: the client, the service period, the payee's bank
 * details, the invoiced amounts and any sum withheld for IRD, plus the amount left for the payee.
 */
namespace Raldalio.Core.Funding;

/// <summary>
/// The last three parameters are optional, so callers may leave them out.
/// </summary>
public sealed record DirectCreditClaim(
    int ClaimId,
    int ServiceDocumentId,
    int ServiceClientId,
    string ClientName,
    string ServiceCode,
    string Purpose,
    int? PaymentInformationId,
    int? ContractorId,
    string PayeeName,
    DateTime ServiceStart,
    DateTime ServiceEnd,
    decimal AmountExcludingGst,
    decimal Gst,
    decimal Invoiced,
    string InvoiceNumber,
    string Particulars,
    string Code,
    string BankReference,
    string BankAccount,
    string BankAccountName,
    DirectCreditRoute Route,
    bool PayeeGstRegistered,
    decimal WithheldToIrd,
    string IrdParticulars,
    string IrdCode,
    bool InvoiceNumberAsReference = false,
    string ServiceTypeName        = "",
    string? CarriedOnKey          = null)
{
    /// <summary>
    /// Takes the amount withheld for IRD from the invoiced total and rounds to cents with banker's
    /// rounding, e.g. 115.005 minus 0 gives 115.00, and 115.00 minus 10.50 gives 104.50.
    /// </summary>
    public decimal ToTheParty => decimal.Round(Invoiced - WithheldToIrd, 2);
}
