using System.Globalization;
using Raldalio.Core;

namespace EvtaRel.UI.Payroll;

/// <summary>The words the pay changes card says about claims paid at an average rate and what changed in it.</summary>
public static class BaselineWords
{
    /// <summary>The word for each of PayChanges.Flags.</summary>
    public static IReadOnlyDictionary<string, string> AccountWord { get; } = new Dictionary<string, string>
    {
        ["Rate"] = "Rate",
        ["Hours"] = "Hours",
        ["Allowance"] = "Allowance",
    };

    /// <summary>"the average rates", or at the start of a clause the claims paid at one, with the verb for their count ("is" or "are").</summary>
    public static string AveragesFor(string verb, bool start = false) =>
        start ? $"{(verb == "is" ? "the claim" : "the claims")} that {verb} paid at an average rate" : "the average rates";

    /// <summary>As <see cref="AveragesFor(string, bool)"/>, for any number of claims.</summary>
    public static string AveragesFor(bool start) => AveragesFor("are", start);

    /// <summary>"Ordinary rate changed": the account whose rate changed.</summary>
    public static string Changed(string account) => (account.Length == 0 ? "The rate" : account) + " changed";

    /// <summary>What changed, as a clause: "rate and hours".</summary>
    public static string KindClause(IEnumerable<int> kinds) =>
        kinds.Distinct().Order().Where(k => k >= 0 && k < Raldalio.Core.Payroll.PayChanges.Flags.Count)
            .Select(k => AccountWord[Raldalio.Core.Payroll.PayChanges.Flags[k]].ToLowerInvariant()).ToPhrase();
}

/// <summary>One expense to be paid, as a row says it: its amount and pay code.</summary>
public sealed record PayrollExpenseLine(string Amount, string? PayCode)
{
    public override string ToString() => PayCode is { Length: > 0 } code ? $"{Amount} ({code})" : Amount;
}

/// <summary>An amount as the payroll cards say it.</summary>
public static class Money
{
    /// <summary>"$12.50" for NZD; other currencies carry their code: "AUD 12.50".</summary>
    public static string For(decimal amount, string? currency) =>
        currency is null or "" or "NZD" ? amount.ToString("C", NzCulture.Nz) : currency + " " + amount.ToString("N2", CultureInfo.InvariantCulture);
}

/// <summary>A list said as a phrase.</summary>
public static class PhraseExtensions
{
    /// <summary>"a", "a and b", "a, b and c".</summary>
    public static string ToPhrase<T>(this IEnumerable<T> items)
    {
        var words = items.Select(i => i?.ToString() ?? "").ToList();
        return words.Count <= 1 ? string.Join("", words) : string.Join(", ", words.Take(words.Count - 1)) + " and " + words[^1];
    }
}
