using Raldalio.Core.Funding;

namespace Raldalio.Core.Hcss;

/// <summary>
/// The names an office may correct on a contractor's record, and the IRD number they may hold.
/// </summary>
public static class ContractorEditRules
{
    /// <summary>
    /// The longest company name a contractor may have. Longer than a person's own names.
    /// </summary>
    public const int CompanyMax = 200;

    /// <summary>
    /// What a person is warned before saving: every claim to them follows the name.
    /// </summary>
    public const string PastClaimsLine =
        "Every claim already entered, paid ones included, reads the new name.";

    /// <summary>
    /// Shown when the record being edited is the provider's own.
    /// </summary>
    public const string ProviderRefusal =
        "The provider's own record is edited from its own Edit, not as a contractor.";

    /// <summary>
    /// The "shared" line, from how many other clients' records are paid to this one. 
    /// </summary>
    public static string? SharedLine(int clients) =>
        clients > 0
            ? (clients == 1
                ? "Paid for 1 client. This changes it there too."
                : $"Paid for {clients:N0} clients. This changes it on all of them.")
            : null;

    /// <summary>
    /// Why the submitted identity cannot be saved, or null.
    /// </summary>
    public static string? IdentityRefusal(bool isCompany, string? company, string? first, string? last)
    {
        // A company name is checked only for a company, and a last name is required only for a
        // person, but first and last lengths are checked for both.
        if (isCompany)
        {
            if (string.IsNullOrWhiteSpace(company))
                return "A company needs its name.";
            // The length is measured after trimming, so surrounding spaces never count toward the
            // 200.
            if (company.Trim().Length > CompanyMax)
                return $"A company name can be at most {CompanyMax} characters.";
        }
        else if (string.IsNullOrWhiteSpace(last))
        {
            return "A person needs a last name.";
        }
        // The limit in the message is written here as 30, and must match the limit that
        // PayeeNameRules enforces.
        if (PayeeNameRules.NameRefusal(first) is not null)
            return $"A first name can be at most {30} characters.";
        if (PayeeNameRules.NameRefusal(last) is not null)
            return $"A last name can be at most {30} characters.";
        return null;
    }

    /// <summary>
    /// Why the IRD number cannot be taken — wrong shape, or someone else already holds it.
    /// </summary>
    /// <remarks>
    /// Refused here rather than by the database: the contractor fields are overwritten by every
    /// sync of their invoices, and a second record with the same IRD number would make that copy
    /// ambiguous. <paramref name="heldBy"/> is the holder's stored name, already resolved.
    /// </remarks>
    public static string? IrdRefusal(string? ird, string? heldBy)
    {
        // A blank IRD number is allowed; it is only checked when one is given.
        if (string.IsNullOrWhiteSpace(ird))
            return null;
        // A number already held is refused by name before its shape is checked, so the holder is
        // reported even when the form is otherwise valid.
        return heldBy is { Length: > 0 }
            ? $"This IRD number belongs to {heldBy}. Two contractors cannot hold one number."
            : IrdNumberRules.Refusal(ird, null);
    }

    /// <summary>A typed email that cannot be one — the form's own check, before the post. </summary>
    public static string? ContactRefusal(string? email) =>
        email is { Length: > 0 } e && e.Trim().Length > 0 && !e.Contains('@')
            ? "An email address has an @ in it."
            : null;
}
