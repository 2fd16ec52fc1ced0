namespace Raldalio.Client.Import;

public static partial class ClaimReadReportRules
{
    /// <summary>
    /// Two names agree when both are given and they hold the same words, whatever their case,
    /// punctuation or order ("Acme Limited" and "ACME LTD." agree).
    /// </summary>
    public static bool NamesAgree(string? a, string? b)
        => !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b) && NameSet(a).SetEquals(NameSet(b));

    private static HashSet<string> NameSet(string text) =>
        [.. text.Split([' ', ',', '.', '·', '—', '-', '(', ')', '[', ']', '/', ':'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(t => t.ToUpperInvariant())
                .Select(t => t == "LIMITED" ? "LTD" : t)];
}
