namespace Raldalio.Client.Profile;

/// <summary>
/// The HR credential documents a person files against himself: police check, driver licence,
/// work visa, and the identity document, which is a passport or a birth certificate. There are
/// also two paperwork documents, the employment paperwork and the payroll form.
/// </summary>
public static class HrCredentialFiles
{
    /// <summary>
    /// Entity name the credential categories below are filed against.
    /// </summary>
    public const string Entity = "User";

    /// <summary>
    /// These category strings are matched exactly by Label, AttachPrompt and PaperworkEmptyLine; an
    /// unknown string falls to the generic text in each rather than failing.
    /// </summary>
    public const string PoliceCheck = "PoliceCheck";
    public const string DriverLicence = "DriverLicence";
    public const string WorkVisa = "WorkVisa";
    /// <summary>
    /// A null or unknown document type lands here through IdentityCategory, so the passport
    /// category doubles as the identity category when nothing is recorded.
    /// </summary>
    public const string Passport = "Passport";
    public const string BirthCertificate = "BirthCertificate";

    /// <summary>
    /// The two paperwork categories: the employment paperwork, and the payroll form.
    /// </summary>
    public const string Employment = "Employment";
    /// <summary>
    /// PayrollForm and Employment are the only categories PaperworkEmptyLine has copy for;
    /// Paperwork lists them with the payroll form first.
    /// </summary>
    public const string PayrollForm = "PayrollForm";

    /// <summary>
    /// The identity-document category a recorded document type files under: a birth certificate
    /// files under its own category, anything else under the passport one.
    /// </summary>
    public static string IdentityCategory(Core.Enums.IdentityDocumentType? type)
        => type == Core.Enums.IdentityDocumentType.BirthCertificate ? BirthCertificate : Passport;

    /// <summary>Sentence-case label for a credential, read back in copy.</summary>
    public static string Label(string category) => category switch
    {
        PoliceCheck => "Police check",
        DriverLicence => "Driver licence",
        WorkVisa => "Work visa",
        Passport => "Passport",
        BirthCertificate => "Birth certificate",
        Employment => "Employment paperwork",
        PayrollForm => "Payroll form",
        _ => "Document"
    };

    /// <summary>"No identity document attached." — the line a panel reads when nothing is attached.</summary>
    public static string EmptyLine(string credential) => $"No {credential.ToLowerInvariant()} document attached.";

    /// <summary>The prompt a panel's upload carries for the given category.</summary>
    public static string AttachPrompt(string category) => category switch
    {
        PoliceCheck => "Attach the vetting result",
        DriverLicence => "Attach a scan of the licence",
        WorkVisa => "Attach the visa enquiry (VisaView) or the visa approval",
        Passport => "Attach the passport's identity page or the birth certificate",
        BirthCertificate => "Attach the birth certificate or the passport's identity page",
        PayrollForm => "Attach the payroll form",
        Employment => "Attach employment paperwork",
        _ => "Attach a file"
    };

    /// <summary>
    /// The empty-state copy for a paperwork panel — a payroll form that hasn't been filed yet
    /// is a state the system can be in, not an error.
    /// </summary>
    public static string PaperworkEmptyLine(string category) => category switch
    {
        PayrollForm => "No payroll form filed. One is filed here on its own when a staff member is created from it.",
        Employment => "No employment paperwork filed. The offer letter, the signed IEA and the IR330 go here.",
        _ => "Nothing filed under this heading."
    };

    /// <summary>The paperwork categories.</summary>
    public static readonly IReadOnlyList<string> Paperwork = [PayrollForm, Employment];
}

/// <summary>
/// The passport-or-birth-certificate rule as pure functions — which document type a person has
/// filed, what its card is called, what its label reads in copy, and which number belongs to it.
/// </summary>
public static class IdentityDocumentRules
{
    /// <summary>Label for the passport's document type in copy — sentence case, one word.</summary>
    public const string PassportLabel = "Passport";

    /// <summary>Label for the birth certificate's document type in copy.</summary>
    public const string BirthCertificateLabel = "Birth certificate";

    /// <summary>
    /// Which identity document a person has filed: the recorded
    /// <see cref="Application.DTOs.Users.StaffDetailsDto.IdentityDocumentType"/> when the
    /// record has one, falling back to a passport when a passport number is on record, and
    /// otherwise not yet known.
    /// </summary>
    public static Core.Enums.IdentityDocumentType? Held(Application.DTOs.Users.StaffDetailsDto? staff)
    {
        // A recorded type wins even when a passport number is also on record; an enum value
        // outside the two known types yields null rather than falling through to the
        // passport-number check.
        if (staff?.IdentityDocumentType is { } recorded)
        {
            return recorded switch
            {
                Core.Enums.IdentityDocumentType.Passport => Core.Enums.IdentityDocumentType.Passport,
                Core.Enums.IdentityDocumentType.BirthCertificate => Core.Enums.IdentityDocumentType.BirthCertificate,
                _ => null
            };
        }
        // Only reached when no type is recorded. A blank or whitespace-only passport number counts
        // as absent, so an empty string still leaves the document unknown.
        return string.IsNullOrWhiteSpace(staff?.PassportNumber)
            ? null
            : Core.Enums.IdentityDocumentType.Passport;
    }

    /// <summary>The name the identity-document card carries for the held document.</summary>
    public static string CardName(Core.Enums.IdentityDocumentType? held) => held switch
    {
        Core.Enums.IdentityDocumentType.Passport => PassportLabel,
        Core.Enums.IdentityDocumentType.BirthCertificate => BirthCertificateLabel,
        _ => "Passport or birth certificate"
    };

    /// <summary>The sentence-case label a document type reads in copy.</summary>
    public static string TypeLabel(Core.Enums.IdentityDocumentType type) => type switch
    {
        Core.Enums.IdentityDocumentType.BirthCertificate => BirthCertificateLabel,
        _ => PassportLabel
    };

    /// <summary>
    /// Exact, case-sensitive match on the two labels, so "passport" or "Birth Certificate" returns
    /// null. It inverts TypeLabel for the two known types, so the labels must stay in step with it.
    /// </summary>
    public static Core.Enums.IdentityDocumentType? FromLabel(string? label) => label switch
    {
        PassportLabel => Core.Enums.IdentityDocumentType.Passport,
        BirthCertificateLabel => Core.Enums.IdentityDocumentType.BirthCertificate,
        _ => null
    };

    /// <summary>
    /// The number the record carries for the held document: the birth certificate number for a
    /// birth certificate, the passport number otherwise.
    /// </summary>
    public static string? NumberOf(Application.DTOs.Users.StaffDetailsDto? staff, Core.Enums.IdentityDocumentType? held)
        => held == Core.Enums.IdentityDocumentType.BirthCertificate
            ? staff?.BirthCertificateNumber
            : staff?.PassportNumber;

    /// <summary>
    /// Must match PassportLabel and BirthCertificateLabel character for character, or a picked
    /// option will not map back through FromLabel.
    /// </summary>
    public static readonly IReadOnlyList<string> TypeOptions = ["Passport", "Birth certificate"];
}
