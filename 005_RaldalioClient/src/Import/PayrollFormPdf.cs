namespace Raldalio.Client.Import;

// The Payroll Information Form ("PAYROLL INFORMATION") — the form every person paid through
// payroll fills in. Its details go onto the person's record, so the next pay run no longer
// starts from an empty form. The form's own final line covers that: "For RALDALIO User ONLY".

/// <summary>
/// One Payroll Information Form, read off its page. Every value is the text the person typed —
/// nothing here is derived or guessed, and a field the form left blank is null or empty rather
/// than an invented value.
/// </summary>
public class PayrollFormPdf
{
    /// <summary>
    /// False when the file is not a payroll form at all — then <see cref="RejectionReason"/>
    /// says why, and importing stops rather than reading whatever the file happens to be.
    /// </summary>
    public bool IsPayrollForm { get; set; }
    /// <summary>
    /// Set only when IsPayrollForm is false.
    /// </summary>
    public string? RejectionReason { get; set; }

    public string? Title { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? PreferredName { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public string? StreetAddress { get; set; }
    public string? Suburb { get; set; }
    public string? City { get; set; }
    public string? Postcode { get; set; }
    public string? Email { get; set; }
    public string? Mobile { get; set; }
    public string? HomePhone { get; set; }
    public string? ResidencyStatus { get; set; }
    public string? Languages { get; set; }
    public string? Ethnicity { get; set; }
    public string? IrdNumber { get; set; }
    public string? TaxCode { get; set; }
    public string? BankName { get; set; }
    public string? AccountNumber { get; set; }
    public string? LicenceType { get; set; }
    public string? LicenceNumber { get; set; }
    public DateTime? LicenceExpiry { get; set; }

    /// <summary>
    /// Left empty rather than null when the form has no next-of-kin block, so callers can check
    /// HasAnything without a null check.
    /// </summary>
    public PayrollNextOfKin NextOfKin { get; set; } = new();

    /// <summary>Files attached to the form — ID, driver's licence copies, and the like.</summary>
    public List<string> AttachedFiles { get; set; } = new();

    /// <summary>Required fields the form has no entry for — shown to the user to add manually.</summary>
    public List<string> MissingLabels { get; set; } = new();
}

public class PayrollNextOfKin
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Relationship { get; set; }
    public string? StreetAddress { get; set; }
    public string? Suburb { get; set; }
    public string? City { get; set; }
    public string? Postcode { get; set; }
    public string? Phone { get; set; }
    /// <summary>Emergency/Alternative Contact Number — "N/A" where there is none.</summary>
    public string? AlternativeContact { get; set; }

    /// <summary>
    /// Trimmed so that a missing first or last name leaves no stray space.
    /// </summary>
    public string Name => $"{FirstName} {LastName}".Trim();
    /// <summary>
    /// An address or relationship alone does not count: a kin entry needs a name or a phone number.
    /// </summary>
    public bool HasAnything => !string.IsNullOrWhiteSpace(FirstName) || !string.IsNullOrWhiteSpace(LastName) || !string.IsNullOrWhiteSpace(Phone);
}
