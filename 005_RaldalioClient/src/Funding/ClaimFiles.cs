namespace Raldalio.Client.Funding;

/// <summary>
/// The entity and categories a claim's documents are filed under.
/// </summary>
public static class ClaimFiles
{
    /// <summary>
    /// These strings are what documents are filed under, so changing one separates a claim from
    /// files already stored under the old value.
    /// </summary>
    public const string Entity = "ServiceClaim";
    public const string InvoiceCategory = "ClaimInvoice";
    public const string ProofOfPaymentCategory = "ClaimProofOfPayment";

    /// <summary>The label shown for each category.</summary>
    public static readonly IReadOnlyDictionary<string, string> Labels =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [InvoiceCategory] = "Invoice",
            [ProofOfPaymentCategory] = "Proof of payment"
        };
}
