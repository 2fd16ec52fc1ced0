namespace Raldalio.Application.DTOs.Funding;

/// <summary>What's on a provider's record — company, bank account, contact —
/// with what each was last changed, so a provider can tell whether their
/// requested change made it through.</summary>
public class ProviderRecordDto
{
    public int Id { get; set; }
    /// <summary>
    /// The user the provider record belongs to, as distinct from the record's own Id.
    /// </summary>
    public int ContractorUserId { get; set; }
    public string LegalName { get; set; } = string.Empty;
    public string? TradingName { get; set; }
    public string? Nzbn { get; set; }
    public string? IrdNumber { get; set; }
    public bool GstRegistered { get; set; }
    public string? RegisteredAddress { get; set; }
    public string? BankAccountName { get; set; }
    public string? BankAccount { get; set; }
    public string? BankName { get; set; }
    /// <summary>
    /// The text put on the provider's bank statement for payments.
    /// </summary>
    public string? StatementNarration { get; set; }
    public string? VerifiedByName { get; set; }
    /// <summary>
    /// Who last confirmed the bank account and when; both are empty until someone has.
    /// </summary>
    public DateTime? VerifiedOn { get; set; }
    public string? RemittanceEmail { get; set; }
    public string? AccountsPhone { get; set; }
    /// <summary>
    /// The pattern provider invoice references are built from.
    /// </summary>
    public string? InvoiceReferenceTemplate { get; set; }
    public string? ModifiedByName { get; set; }
    public DateTime? ModifiedOn { get; set; }
    /// <summary>
    /// Which part of the record, such as company, bank or contact, the last change touched.
    /// </summary>
    public string? ModifiedScope { get; set; }
    /// <summary>People served, whose payment goes into this account.</summary>
    public int ClientsHolding { get; set; }
    /// <summary>People served with no account of their own, so about to be paid
    /// into this one.</summary>
    public int ClientsWithout { get; set; }
    /// <summary>Submitted invoices not yet marked paid under this payee.</summary>
    public int PendingClaims { get; set; }
    /// <summary>
    /// Whether the current user may edit this record; the form should show it read only when false.
    /// </summary>
    public bool CanEdit { get; set; }
}
