using System.Globalization;
using System.Text.RegularExpressions;
using Raldalio.Core;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Profile;

/// <summary>
/// Reads the text of a dropped credential document for the facts its form asks for: a police
/// vetting result, a driver licence, a visa enquiry (VisaView) or approval, a passport's data page
/// (its machine readable zone first) or a birth certificate. What is not found stays unread.
/// </summary>
public static partial class CredentialDocumentParser
{
    private static readonly string[] DateFormats =
    [
        "d/M/yyyy", "d-M-yyyy", "d.M.yyyy", "yyyy-M-d", "d MMM yyyy", "d MMMM yyyy", "d-MMM-yyyy",
        "MMM d yyyy", "MMMM d yyyy",
    ];

    /// <summary>
    /// What the text says, read as a document of <paramref name="category"/>; null when there is
    /// no text. A passport or birth certificate category reads whichever of the two the text is.
    /// </summary>
    public static CredentialDocumentRead? Parse(string category, string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        var read = category switch
        {
            HrCredentialFiles.PoliceCheck => PoliceCheck(text),
            HrCredentialFiles.DriverLicence => DriverLicence(text),
            HrCredentialFiles.WorkVisa => Visa(text),
            HrCredentialFiles.Passport or HrCredentialFiles.BirthCertificate => Identity(text),
            _ => new CredentialDocumentRead { Category = category },
        };
        return read with { Category = category };
    }

    private static CredentialDocumentRead PoliceCheck(string text)
    {
        // A result with nothing to release clears the person; one that releases information is
        // for the person to read before an outcome is set.
        var clear = Regex.IsMatch(text, @"no (criminal )?(record|convictions?|information)|nothing to (release|disclose)", RegexOptions.IgnoreCase);
        var released = !clear && Regex.IsMatch(text, @"conviction|information (is |was )?(held|released)", RegexOptions.IgnoreCase);
        return Named(text) with
        {
            Category = HrCredentialFiles.PoliceCheck,
            Reference = Value(text, @"(?:request|vetting|reference)\s*(?:id|no\.?|number|reference)?", @"[A-Z0-9][A-Z0-9\-/]{4,}"),
            Outcome = clear ? PoliceCheckStatus.Current : null,
            Checked = Date(text, "date of result", "result date", "date completed", "completed", "date processed", "date issued", "date"),
            Notes = released ? ["The vetting result releases information. Read it before you set the outcome."] : [],
        };
    }

    private static CredentialDocumentRead DriverLicence(string text)
    {
        // An NZ card prints each class with its stage, as 1F, 1R or 1L; a letter or scan may
        // only name the stage in words.
        var stage = ClassStage().Match(text) is { Success: true } m ? m.Groups[1].Value.ToUpperInvariant() : null;
        DriversLicenceType? licence = stage switch
        {
            "F" => DriversLicenceType.Full,
            "R" => DriversLicenceType.Restricted,
            "L" => DriversLicenceType.Learners,
            _ => Regex.IsMatch(text, @"\blearners?\b", RegexOptions.IgnoreCase) ? DriversLicenceType.Learners
                : Regex.IsMatch(text, @"\brestricted\b", RegexOptions.IgnoreCase) ? DriversLicenceType.Restricted
                : Regex.IsMatch(text, @"\bfull\b", RegexOptions.IgnoreCase) ? DriversLicenceType.Full
                : null,
        };
        return Named(text) with
        {
            Category = HrCredentialFiles.DriverLicence,
            Reference = LicenceNumber().Match(text) is { Success: true } number ? number.Value.ToUpperInvariant()
                : Value(text, @"licence\s*(?:no\.?|number)|5a", @"[A-Z0-9]{5,}"),
            LicenceClass = licence,
            Issued = Date(text, "date of issue", "issue date", "issued", "4a"),
            Expires = Date(text, "date of expiry", "expiry date", "expiry", "expires", "valid until", "valid to", "4b"),
        };
    }

    private static CredentialDocumentRead Visa(string text)
    {
        ImmigrationStatus? status =
            Regex.IsMatch(text, @"resident visa|permanent resident", RegexOptions.IgnoreCase) ? ImmigrationStatus.PermanentResident
            : Regex.IsMatch(text, @"student visa", RegexOptions.IgnoreCase) ? ImmigrationStatus.StudentVisa
            : Regex.IsMatch(text, @"partner", RegexOptions.IgnoreCase) ? ImmigrationStatus.PartnerVisa
            : Regex.IsMatch(text, @"work visa|work conditions|\bwork\b", RegexOptions.IgnoreCase) ? ImmigrationStatus.WorkVisa
            : Regex.IsMatch(text, @"visitor visa", RegexOptions.IgnoreCase) ? ImmigrationStatus.Other
            : null;
        return Named(text) with
        {
            Category = HrCredentialFiles.WorkVisa,
            Reference = Value(text, @"passport\s*(?:no\.?|number)", @"[A-Z0-9]{6,9}"),
            ImmigrationStatus = status,
            Checked = Date(text, "date of enquiry", "enquiry date", "date of search", "checked"),
            Issued = Date(text, "date of issue", "issue date", "approved", "issued"),
            Expires = Date(text, "visa expiry date", "expiry date", "visa expiry", "last day allowed", "expires", "valid until", "work until"),
            Country = CountryCode(Value(text, "nationality|country of passport|passport country", @"[A-Za-z][A-Za-z .'\-]+")),
        };
    }

    private static CredentialDocumentRead Identity(string text)
    {
        if (PassportMrz.Find(text) is { } zone)
        {
            return new CredentialDocumentRead
            {
                Category = HrCredentialFiles.Passport,
                DocumentType = IdentityDocumentType.Passport,
                Reference = zone.Number,
                Country = CountryCode(zone.IssuingState.Length > 0 ? zone.IssuingState : zone.Nationality),
                Expires = zone.Expires,
                Issued = Date(text, "date of issue", "issue date", "issued"),
                Surname = zone.Surname,
                GivenNames = zone.GivenNames,
                DateOfBirth = zone.DateOfBirth,
            };
        }

        var birth = Regex.IsMatch(text, @"birth certificate|certificate of birth|registration number", RegexOptions.IgnoreCase);
        var passport = !birth && Regex.IsMatch(text, @"passport", RegexOptions.IgnoreCase);
        var read = Named(text) with
        {
            Category = HrCredentialFiles.Passport,
            DocumentType = birth ? IdentityDocumentType.BirthCertificate : passport ? IdentityDocumentType.Passport : null,
            Reference = birth
                ? Value(text, @"registration\s*(?:no\.?|number)", @"\d{4}/\d+|[A-Z0-9/\-]{4,}")
                : Value(text, @"passport\s*(?:no\.?|number)|document\s*(?:no\.?|number)", @"[A-Z0-9]{6,9}"),
            Country = CountryCode(Value(text, birth ? "country of birth" : "issuing (?:state|country|authority)|nationality", @"[A-Za-z][A-Za-z .'\-]+")),
            Issued = Date(text, "date of issue", "issue date", "issued", "date of registration"),
            Expires = birth ? null : Date(text, "date of expiry", "expiry date", "expiry", "expires"),
        };
        // A passport page whose zone was there but failed its check is read from its print, and
        // its number is worth a second look.
        return passport && Regex.IsMatch(text, @"^\s*P[A-Z<][A-Z<]{3}", RegexOptions.Multiline)
            ? read with { Notes = ["The passport's machine readable lines did not check out. Check the number against the page."] }
            : read;
    }

    /// <summary>The surname, given names and birth date printed beside their labels.</summary>
    private static CredentialDocumentRead Named(string text) => new()
    {
        Category = string.Empty,
        Surname = Value(text, "surname|family name|last name", NamePattern),
        GivenNames = Value(text, @"given names?|first names?|forenames?", NamePattern),
        DateOfBirth = Date(text, "date of birth", "dob", "born"),
    };

    private const string NamePattern = @"[A-Za-zÀ-ÿ][A-Za-zÀ-ÿ '\-]*";

    /// <summary>The value matching <paramref name="value"/> after the first <paramref name="label"/>, on its line or the next.</summary>
    private static string? Value(string text, string label, string value)
    {
        var match = Regex.Match(text, $@"\b(?:{label})\b[\s:#.\-]*?(?:\r?\n\s*)?({value})", RegexOptions.IgnoreCase);
        return match.Success && match.Groups[1].Value.Trim() is { Length: > 0 } found ? found : null;
    }

    /// <summary>The date after the first of <paramref name="labels"/> that has one.</summary>
    private static DateTime? Date(string text, params string[] labels)
    {
        foreach (var label in labels)
        {
            var match = Regex.Match(text, $@"\b{Regex.Escape(label)}\b[^\n\d]{{0,30}}?(?:\r?\n[^\n\d]{{0,30}}?)?({DatePattern})", RegexOptions.IgnoreCase);
            if (match.Success && ReadDate(match.Groups[1].Value) is { } date)
                return date;
        }
        return null;
    }

    private const string DatePattern =
        @"\d{1,2}[/.\-]\d{1,2}[/.\-]\d{4}|\d{4}-\d{1,2}-\d{1,2}|\d{1,2}[ \-][A-Za-z]{3,9}\.?[ \-]\d{4}|[A-Za-z]{3,9} \d{1,2},? \d{4}";

    /// <summary>A printed date, read day first as New Zealand prints it.</summary>
    private static DateTime? ReadDate(string printed)
    {
        // A full stop after a short month ("12 Jan. 2026") is dropped; one between numbers stays.
        var text = Regex.Replace(Regex.Replace(printed.Replace(",", string.Empty), @"(?<=[A-Za-z])\.", string.Empty), @"\s+", " ").Trim();
        return DateTime.TryParseExact(text, DateFormats, NzCulture.Nz, DateTimeStyles.AllowWhiteSpaces, out var date)
            || DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date)
            ? date.Date
            : null;
    }

    private static string? CountryCode(string? printed) => Countries.Find(printed?.Trim())?.Code;

    [GeneratedRegex(@"\b[1-6]\s?([FLR])\b")]
    private static partial Regex ClassStage();

    /// <summary>An NZ licence number: two letters and six digits.</summary>
    [GeneratedRegex(@"\b[A-Z]{2}\d{6}\b", RegexOptions.IgnoreCase)]
    private static partial Regex LicenceNumber();
}
