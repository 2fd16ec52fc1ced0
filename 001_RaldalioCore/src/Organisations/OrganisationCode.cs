namespace Raldalio.Core.Organisations;

/// <summary>
/// The short name an organisation is known by. It is the database's name after <see cref="DatabasePrefix"/>, so it cannot be changed once it exists.
/// </summary>
public static class OrganisationCode
{
    /// <summary>The shortest one is 3 letters.</summary>
    public const int MinLength = 3;
    /// <summary>The longest one is 20 letters.</summary>
    public const int MaxLength = 20;
    /// <summary>The pattern an organisation code must match, written out as a regular expression.</summary>
    public const string Pattern = "^[a-z0-9]{3,20}$";
    /// <summary>
    /// Every organisation's database name is this prefix plus its code. Changing it breaks the link
    /// between each existing code and its database.
    /// </summary>
    public const string DatabasePrefix = "raldaliodb_";
    /// <summary>
    /// This text and the limits above are kept in step with Pattern by hand. Matches checks the
    /// characters itself and does not use Pattern.
    /// </summary>
    public const string Hint = "3 to 20 lower-case letters and numbers. It names the organisation's database and cannot be changed later.";

    /// <summary>
    /// Refusal checks the pattern first, so a code gets this reason only if it is well formed. A
    /// reserved word that is too long or has capitals gets PatternRefusal instead. The reserved
    /// lookup ignores case, but Matches already allows only lower-case.
    /// </summary>
    public const string ReservedRefusal = "That code is kept for Raldalio's own use.";
    /// <summary>
    /// DatabaseNameFor throws with this text for a code that does not match. It does not check
    /// reserved codes, so callers use IsAllowed first.
    /// </summary>
    public const string PatternRefusal = "The code must be 3 to 20 lower-case letters and numbers, with no spaces, hyphens or other characters.";

    /// <summary>Whether <paramref name="code"/> is otherwise allowed to be one: is lower-case letters and numbers, within the length limits.</summary>
    public static bool Matches(
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)]
        string? code) =>
        code is not null
        && code.Length is >= MinLength and <= MaxLength
        && code.All(c => c is >= 'a' and <= 'z' or >= '0' and <= '9');

    /// <summary>Whether <paramref name="code"/> is one of the codes kept for Raldalio's own use.</summary>
    public static bool IsReserved(
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)]
        string? code) =>
        code is not null && ReservedCodes.Contains(code);

    /// <summary>
    /// why <paramref name="code"/> cannot be used, or <c>null</c> if it can.
    /// </summary>
    public static string? Refusal(string? code) =>
        !Matches(code) ? PatternRefusal : IsReserved(code) ? ReservedRefusal : null;

    /// <summary>Whether <paramref name="code"/> can be used for an organisation.</summary>
    public static bool IsAllowed(
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)]
        string? code) => Refusal(code) is null;

    /// <summary>The database a code names, given that <paramref name="code"/> is what an organisation has been asked to be known by.</summary>
    public static string DatabaseNameFor(string code) =>
        Matches(code)
            ? DatabasePrefix + code
            : throw new ArgumentException(PatternRefusal, nameof(code));

    /// <summary>The codes that may not be taken.</summary>
    public static IReadOnlyList<string> Reserved { get; }
        = ["renaissance", "demo", "help", "training", "valranix", "master", "test", "www", "api", "admin", "helpdemo"];
    /// <summary>The reserved codes, looked up without regard to case.</summary>
    private static readonly HashSet<string> ReservedCodes
        = new(Reserved, StringComparer.OrdinalIgnoreCase);
}
