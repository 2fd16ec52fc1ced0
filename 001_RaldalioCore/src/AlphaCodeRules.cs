namespace Raldalio.Core;

/// <summary>
/// A person's Alpha ID, as the add drawer previews it: three letters of the last name, then the
/// first name to four, in capitals. The service makes it unique on creation (a number goes on the
/// end when the code is taken).
/// </summary>
public static class AlphaCodeRules
{
    /// <summary>The code before it is made unique; empty when neither name has a letter.</summary>
    public static string Stem(string? first, string? last) =>
        (Letters(last, 3) + Letters(first, 4)).ToUpperInvariant();

    private static string Letters(string? name, int most) =>
        new string((name ?? string.Empty).Where(char.IsLetter).Take(most).ToArray());
}
