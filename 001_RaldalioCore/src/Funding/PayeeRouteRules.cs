namespace Raldalio.Core.Funding;

/// <summary>The rules a payee's route puts on the account it is paid into.</summary>
public static class PayeeRouteRules
{
    /// <summary>
    /// Whether an account typed for a person names them: the name on the account holds their own
    /// name, or one of the names they go by, as a whole run of words. Case, spacing and
    /// punctuation between the words do not count; a blank name names no one.
    /// </summary>
    public static bool NameAppearsOnAccount(string? ownName, string? accountName, IReadOnlyList<string?> names)
    {
        var account = Words(accountName);
        if (account.Length == 0)
        {
            return false;
        }

        return names.Prepend(ownName)
            .Select(Words)
            .Where(name => name.Length > 0)
            .Any(name => Contains(account, name));
    }

    private static string[] Words(string? text) =>
        System.Text.RegularExpressions.Regex.Split(text ?? string.Empty, @"[^\p{L}\p{Nd}]+")
            .Where(w => w.Length > 0)
            .Select(w => w.ToUpperInvariant())
            .ToArray();

    private static bool Contains(string[] account, string[] name)
    {
        for (var i = 0; i + name.Length <= account.Length; i++)
        {
            if (account.AsSpan(i, name.Length).SequenceEqual(name))
            {
                return true;
            }
        }

        return false;
    }
}
