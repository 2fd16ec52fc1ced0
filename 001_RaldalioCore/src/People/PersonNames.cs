namespace Raldalio.Core.People;

/// <summary>
/// The one way a person's name is put together for display: an organisation row shows its company
/// name; a person shows the preferred first and last names where set, otherwise the legal ones.
/// </summary>
public static class PersonNames
{
    /// <summary>Whether a row names a company rather than a person: it is an organisation and has a company name.</summary>
    public static bool IsCompany(bool? isOrganization, string? company) =>
        isOrganization == true && !string.IsNullOrWhiteSpace(company);

    public static string Of(string? first, string? last, string? preferredFirst, string? preferredLast,
        bool? isOrganization, string? company) =>
        IsCompany(isOrganization, company)
            ? company!.Trim()
            : $"{Pick(preferredFirst, first)} {Pick(preferredLast, last)}".Trim();

    private static string Pick(string? preferred, string? legal) =>
        !string.IsNullOrWhiteSpace(preferred) ? preferred.Trim() : legal?.Trim() ?? string.Empty;
}
