using System.Globalization;
using System.Text;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.People;

namespace Raldalio.Client.Profile;

/// <summary>Which dropped credential files are refused before they are attached.</summary>
public static class CredentialDropRules
{
    /// <summary>
    /// The refusal for a document that reads as out of date on <paramref name="today"/> (today's
    /// date when not given): its printed expiry is behind the day, or, for a police check, its
    /// check date is more than <paramref name="policeCheckYears"/> back. Null when it is current
    /// or nothing says when it runs out.
    /// </summary>
    public static string? ExpiredRefusal(CredentialDocumentRead? read, string fileName, DateTime? today = null,
        int policeCheckYears = PoliceCheckRules.SeedYears)
    {
        if (read is null)
            return null;
        var day = (today ?? DateTime.Today).Date;
        var ranOut = read.Expires
            ?? (read.Category == HrCredentialFiles.PoliceCheck
                ? PoliceCheckRules.Expires(PoliceCheckStatus.Current, read.Checked, policeCheckYears)
                : null);
        return ranOut is { } end && end.Date < day
            ? $"{fileName} is a {HrCredentialFiles.Label(read.Category).ToLowerInvariant()} that ran out on {end.ToString("d MMM yyyy", NzCulture.Nz)}. Attach a current one."
            : null;
    }
}

/// <summary>Whether the person a credential document names is the person on the record.</summary>
public static class CredentialIdentityCheck
{
    /// <summary>
    /// A warning for each way the name or birth date printed on the document differs from the
    /// record's; nothing where either side is missing. Case, accents and spacing do not count as a
    /// difference, and the record's first name need only be one of the document's given names.
    /// </summary>
    public static IEnumerable<string> Warnings(CredentialDocumentRead read, string? firstName, string? lastName, DateTime? dateOfBirth)
    {
        if (read.Surname is { } surname && !string.IsNullOrWhiteSpace(lastName) && Plain(surname) != Plain(lastName))
            yield return $"The surname on the document, {surname}, is not the record's {lastName}.";
        if (read.GivenNames is { } given && Plain(firstName ?? string.Empty).Split(' ').FirstOrDefault(n => n.Length > 0) is { } first
            && !Plain(given).Split(' ').Contains(first))
            yield return $"The given names on the document, {given}, do not include the record's {firstName}.";
        if (read.DateOfBirth is { } born && dateOfBirth is { } recorded && born.Date != recorded.Date)
            yield return $"The date of birth on the document, {born.ToString("d MMM yyyy", NzCulture.Nz)}, is not the record's {recorded.ToString("d MMM yyyy", NzCulture.Nz)}.";
    }

    /// <summary>A name without case, accents, hyphens or runs of spaces.</summary>
    private static string Plain(string name)
    {
        var decomposed = name.Normalize(NormalizationForm.FormD);
        var letters = decomposed.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            .Select(c => c is '-' or '\'' ? ' ' : char.ToLowerInvariant(c));
        return string.Join(' ', new string(letters.ToArray()).Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }
}
