namespace Raldalio.Client.Import;

/// <summary>
/// The client a service authorisation file is attached to.
/// </summary>
public record AuthorisationClient(
    int Id,
    string FirstName,
    string LastName,
    string? Nhi,
    DateTime? DateOfBirth,
    string? AlsoKnownAs = null)
{
    /// <summary>First and last name together.</summary>
    public string DisplayName => (FirstName + " " + LastName).Trim();

    /// <summary>The other name the client is known by, trimmed; null when there is none.</summary>
    public string? LegalName =>
        string.IsNullOrWhiteSpace(AlsoKnownAs) ? null : AlsoKnownAs.Trim();

    /// <summary>Every name the record answers to.</summary>
    public IEnumerable<string> KnownNames
    {
        get
        {
            // A record with both names blank yields no display name, so KnownNames can be empty.
            if (DisplayName.Length > 0) yield return DisplayName;
            // The other name follows the display name, so callers reading the first known name get
            // the display name when there is one.
            if (LegalName is { } legal) yield return legal;
        }
    }
}
