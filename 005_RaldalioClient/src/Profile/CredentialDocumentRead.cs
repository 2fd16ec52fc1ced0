using Raldalio.Core.Enums;

namespace Raldalio.Client.Profile;

/// <summary>
/// What could be read from one credential document (or several, merged) dropped on an HR card:
/// the facts that fill its form, the name and birth date printed on it for the identity check,
/// and notes for the person where something read did not add up. Every fact is null where
/// nothing was read.
/// </summary>
public sealed record CredentialDocumentRead
{
    /// <summary>The <see cref="HrCredentialFiles"/> category the document was read as.</summary>
    public required string Category { get; init; }

    /// <summary>A passport or a birth certificate, for an identity document.</summary>
    public IdentityDocumentType? DocumentType { get; init; }

    /// <summary>The document's number: the vetting reference, licence number, passport or registration number.</summary>
    public string? Reference { get; init; }

    public DriversLicenceType? LicenceClass { get; init; }

    /// <summary>The police check's outcome.</summary>
    public PoliceCheckStatus? Outcome { get; init; }

    public ImmigrationStatus? ImmigrationStatus { get; init; }

    /// <summary>The day the check was made: the vetting result's or the visa enquiry's date.</summary>
    public DateTime? Checked { get; init; }

    /// <summary>The issuing country, as its ISO alpha-3 code.</summary>
    public string? Country { get; init; }

    public DateTime? Issued { get; init; }

    public DateTime? Expires { get; init; }

    /// <summary>The surname printed on the document.</summary>
    public string? Surname { get; init; }

    /// <summary>The given names printed on the document.</summary>
    public string? GivenNames { get; init; }

    public DateTime? DateOfBirth { get; init; }

    /// <summary>What the person should check by hand.</summary>
    public IReadOnlyList<string> Notes { get; init; } = [];

    /// <summary>Whether any fact that fills the form was read.</summary>
    public bool HasAny =>
        DocumentType is not null || Reference is not null || LicenceClass is not null || Outcome is not null
        || ImmigrationStatus is not null || Checked is not null || Country is not null || Issued is not null
        || Expires is not null;

    /// <summary>
    /// Several reads as one, under <paramref name="category"/>: each fact is the first read's that
    /// has it, and the notes are all of theirs, each once.
    /// </summary>
    public static CredentialDocumentRead Merge(string category, IEnumerable<CredentialDocumentRead> reads)
    {
        var all = reads.ToList();
        T? First<T>(Func<CredentialDocumentRead, T?> fact) where T : class => all.Select(fact).FirstOrDefault(v => v is not null);
        T? FirstValue<T>(Func<CredentialDocumentRead, T?> fact) where T : struct => all.Select(fact).FirstOrDefault(v => v.HasValue);
        return new CredentialDocumentRead
        {
            Category = category,
            DocumentType = FirstValue(r => r.DocumentType),
            Reference = First(r => r.Reference),
            LicenceClass = FirstValue(r => r.LicenceClass),
            Outcome = FirstValue(r => r.Outcome),
            ImmigrationStatus = FirstValue(r => r.ImmigrationStatus),
            Checked = FirstValue(r => r.Checked),
            Country = First(r => r.Country),
            Issued = FirstValue(r => r.Issued),
            Expires = FirstValue(r => r.Expires),
            Surname = First(r => r.Surname),
            GivenNames = First(r => r.GivenNames),
            DateOfBirth = FirstValue(r => r.DateOfBirth),
            Notes = all.SelectMany(r => r.Notes).Distinct().ToList(),
        };
    }

    /// <summary>
    /// What <paramref name="incoming"/> adds to what <paramref name="sitting"/> already read: its
    /// facts where the sitting has none, and its notes the sitting does not hold.
    /// </summary>
    public static CredentialDocumentRead Gaps(CredentialDocumentRead sitting, CredentialDocumentRead incoming) => incoming with
    {
        DocumentType = sitting.DocumentType is null ? incoming.DocumentType : null,
        Reference = sitting.Reference is null ? incoming.Reference : null,
        LicenceClass = sitting.LicenceClass is null ? incoming.LicenceClass : null,
        Outcome = sitting.Outcome is null ? incoming.Outcome : null,
        ImmigrationStatus = sitting.ImmigrationStatus is null ? incoming.ImmigrationStatus : null,
        Checked = sitting.Checked is null ? incoming.Checked : null,
        Country = sitting.Country is null ? incoming.Country : null,
        Issued = sitting.Issued is null ? incoming.Issued : null,
        Expires = sitting.Expires is null ? incoming.Expires : null,
        Surname = sitting.Surname is null ? incoming.Surname : null,
        GivenNames = sitting.GivenNames is null ? incoming.GivenNames : null,
        DateOfBirth = sitting.DateOfBirth is null ? incoming.DateOfBirth : null,
        Notes = incoming.Notes.Except(sitting.Notes).ToList(),
    };
}
