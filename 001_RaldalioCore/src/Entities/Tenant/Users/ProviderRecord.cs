using System;
using System.Linq;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// The business a contractor invoices as. Not a user: the
/// identity fields a person-table would impose on it - a required birthdate,
/// a required GivenName, an address role that says always Physical
/// - describe a natural person, and a business is not
/// one. The person being paid is the linked User.
/// </summary>
public class ProviderRecord
{
    public int Id { get; set; }

    /// <summary>The User behind the account the payment is made to, one provider per contractor.</summary>
    public int ContractorUserId { get; set; }

    public string LegalName { get; set; } = string.Empty;
    public string? TradingName { get; set; }

    public string? Nzbn { get; set; }

    public string? IrdNumber { get; set; }

    public bool GstRegistered { get; set; }

    /// <summary>Copied from the return, never derived from it; corrections to the source need not reach this.</summary>
    public string? RegisteredAddress { get; set; }

    public string? BankAccountName { get; set; }

    public string? BankAccount { get; set; }

    /// <summary>The account's own bank, which names it at a glance.</summary>
    public string? BankName { get; set; }

    /// <summary>What appears on the contractor's own statement of the particulars the organisation writes - the payee reference.</summary>
    public string? StatementNarration { get; set; }

    /// <summary>Who verified the account. A payment made before this pairs the account as entered with what the return says, and counts what does not match.</summary>
    public int? VerifiedById { get; set; }

    public DateTime? VerifiedOn { get; set; }

    public string? RemittanceEmail { get; set; }

    public string? AccountsPhone { get; set; }

    public string? InvoiceReferenceTemplate { get; set; }

    /// <summary>Who ran the last edit and when, for the staff row on the provider form.</summary>
    public int? ModifiedById { get; set; }

    public DateTime? ModifiedOn { get; set; }

    /// <summary>Coarse scope of the last edit - account, person or address - which is all the database kept of what it changed, per the row's own note.</summary>
    public string? ModifiedScope { get; set; }
}
