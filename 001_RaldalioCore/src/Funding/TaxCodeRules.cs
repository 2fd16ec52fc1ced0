namespace Raldalio.Core.Funding;

/// <summary>
/// The New Zealand PAYE tax codes, and which of them carry the student-loan deduction.
/// </summary>
public static class TaxCodeRules
{
    /// <summary>The everyday codes.</summary>
    public static readonly IReadOnlyList<string> Primary = ["M", "M SL", "ME", "ME SL"];

    /// <summary>Codes for a worker's second or other job, with and without the student loan.</summary>
    public static readonly IReadOnlyList<string> Secondary = ["SB", "SB SL", "S", "S SL", "SH", "SH SL", "ST", "ST SL", "SA", "SA SL"];

    /// <summary>
    /// Special-purpose codes with no student-loan variant.
    /// </summary>
    public static readonly IReadOnlyList<string> Special = ["WT", "CAE", "EDW", "NSW", "ND"];

    /// <summary>
    /// Order here is the order shown in the dropdown.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [.. Primary, .. Secondary, .. Special];

    /// <summary>Dropdown choices, with a leading not-set entry for a code the rows don't yet carry.</summary>
    public static IReadOnlyList<string> Options(string notSetLabel = "Not set") =>
        [notSetLabel, .. All];

    /// <summary>Whether <paramref name="code"/> is one we recognise, once cleaned.</summary>
    public static bool IsKnown(string code) =>
        Normalise(code) is { Length: > 0 } normalised && All.Contains(normalised, StringComparer.Ordinal);

    /// <summary>
    /// Tidies a code typed or pasted in: upper case, hyphens and underscores read as spaces, single
    /// spaces. A student-loan suffix written without a space ("MSL") is split off when the code before
    /// it is a listed one, so "MSL" maps to "M SL". Any other code is passed through as cleaned.
    /// </summary>
    public static string Normalise(string code)
    {
        if (string.IsNullOrWhiteSpace(code)) return string.Empty;

        // Splitting with RemoveEmptyEntries then rejoining collapses runs of spaces, so "m - sl"
        // becomes "M SL".
        var normalised = string.Join(' ', code.Trim().ToUpperInvariant()
            .Replace('-', ' ').Replace('_', ' ')
            .Split(' ', StringSplitOptions.RemoveEmptyEntries));

        // Length above two stops a bare "SL" from being split into an empty code.
        if (!normalised.Contains(' ') && normalised.Length > 2
            && normalised.EndsWith("SL", StringComparison.Ordinal))
        {
            string primary = normalised[..^2];
            // Only listed Primary or Secondary codes are split, so a Special or unknown code
            // ending in SL is left as typed.
            if (Primary.Contains(primary, StringComparer.Ordinal)
                || Secondary.Contains(primary, StringComparer.Ordinal))
                return primary + " SL";
        }
        return normalised;
    }

    /// <summary>
    /// Checks the spaced suffix after cleaning, so "MSL" and "m-sl" both count.
    /// </summary>
    public static bool HasStudentLoan(string code) =>
        Normalise(code).EndsWith(" SL", StringComparison.Ordinal);
}
