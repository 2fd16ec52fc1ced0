using Raldalio.Core.Documents;

namespace Raldalio.Core.Forms;

/// <summary>
/// Filing a form's file into the Documents tab. Which headings it offers,
/// and where a field's own rules say it MUST land instead.
/// </summary>
public static class FormFileFiling
{
    /// <summary>The field key of an accepted employment copy.</summary>
    public const string AcceptedCopyCategory = "employment-accepted";

    /// <summary>
    /// The headings a form's pick of WHERE to file offers. Key → label,
    /// key first because the key is what a definition stores.
    /// </summary>
    public static readonly IReadOnlyList<(string Key, string Label)> Categories =
    [
        ("General", "Documents tab"),
        ("Employment", "Employment paperwork"),
        ("PayrollForm", "Payroll form"),
        ("PoliceCheck", "Police check"),
        ("DriverLicence", "Driver licence"),
        ("WorkVisa", "Work visa"),
        ("Passport", "Passport"),
        ("BirthCertificate", "Birth certificate"),
    ];

    /// <summary>The label a category reads as on the Documents tab; null when the key is none.</summary>
    public static string? LabelOf(string category)
    {
        // A miss yields a default tuple whose Key is null, so the pattern gives null for an
        // unknown key.
        return Categories.FirstOrDefault(c => c.Key == category) is { Key: not null } c ? c.Label : null;
    }

    /// <summary>
    /// The permission needed to read a file filed from this field — null
    /// when none is.
    /// </summary>
    public static string? SecretKeyOf(string? fieldKey)
    {
        // Keys match case-insensitively; a null key needs no permission.
        return fieldKey?.ToLowerInvariant() switch
        {
            "ir330" or "ks2" or "irdletter" => "USERS_VIEW_HR_INFO",
            "proof" => "USERS_VIEW_BANK_DETAILS",
            _ => null,
        };
    }

    /// <summary>
    /// The heading a form files this field's file under — null when that
    /// heading is one the field may not sit under.
    /// </summary>
    public static string? PayrollHeading(string fieldKey)
    {
        // A field with no mapping falls back to General, which Problem may still refuse.
        var heading = fieldKey.ToLowerInvariant() switch
        {
            "ir330" or "ks2" or "irdletter" or AcceptedCopyCategory => "Employment",
            "proof" => "PayrollForm",
            "passport" => "Passport",
            _ => "General",
        };

        // Null rather than a heading the field may not sit under, so callers never file there.
        return Problem(fieldKey, heading) == null ? heading : null;
    }

    /// <summary>
    /// Whether <paramref name="category"/> is a heading a file of THIS
    /// field may sit under, and why not when it isn't. <c>null</c> when it
    /// is. The category must be one this version offers, identity
    /// documents go only under an identity heading, and a file that needs
    /// a permission to read goes only where that permission can read it.
    /// </summary>
    public static string? Problem(string? fieldKey, string category)
    {
        var label = LabelOf(category);
        if (label == null)
        {
            return "is filed under a heading this version does not offer.";
        }

        // Checked before permissions, so an identity document gets the identity message even when
        // it also needs a permission.
        if (DocumentCategories.IsSensitive(fieldKey) && !DocumentCategories.IsSensitive(category))
        {
            return "holds identity documents, so it files only under an identity heading, not " + label + ".";
        }

        var secret = SecretKeyOf(fieldKey);
        // The category must grant the read permission the field needs.
        if (secret != null && !DocumentCategories.PersonFileReadKeys(category, true).Contains(secret))
        {
            return "carries the bank account, so it files only as the payroll form, not " + label + ".";
        }

        return null;
    }
}
