using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Raldalio.Core.Clauses;

/// <summary>
/// The clause library's small rules: names, copies, merge tokens and where a clause is used, testable without a
/// page behind them.
/// </summary>
public static partial class ClauseRules
{
    /// <summary>
    /// The longest a clause's name may be.
    /// </summary>
    public const int MaxNameLength = 200;

    /// <summary>
    /// Why a duplicate title is rejected.
    /// </summary>
    public const string DuplicateTitle =
        "Make a copy of this clause to change. The copy is a new clause: no template uses it until you add it to one.";

    /// <summary>The name a half-made clause has.</summary>
    public const string AbandonedName = "New Clause";

    /// <summary>
    /// Token("CancellationNotice") gives "{{{CancellationNotice}}}", the form TokenPattern reads
    /// back.
    /// </summary>
    public static string Token(string key) => "{{{" + key + "}}}";

    /// <summary>
    /// Only word characters may sit inside the braces. A key with a hyphen or space is never found
    /// or converted.
    /// </summary>
    [GeneratedRegex(@"\{\{\{(\w+)\}\}\}", RegexOptions.Compiled)]
    private static partial Regex TokenPattern();

    /// <summary>
    /// The merge tokens a body of clause or section text carries, each once, in the order the text first names them.
    /// Recognised by the grammar a merge token is written in (<c>{{{key}}}</c>, word characters inside triple
    /// braces) rather than by checking each name against the registry.
    /// </summary>
    public static IReadOnlyList<string> TokensIn(string? content)
    {
        if (string.IsNullOrEmpty(content))
            return [];
        // Distinct keeps the first occurrence of each key, so the list follows the order the text
        // first names them.
        return TokenPattern().Matches(content).Select(m => m.Groups[1].Value).Distinct(StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// The clause editor's rendering of its own text: each <c>{{{key}}}</c> token written as ‹key›.
    /// </summary>
    public static string ToGuillemets(string? content) =>
        string.IsNullOrEmpty(content) ? string.Empty : TokenPattern().Replace(content, "‹$1›");

    /// <summary>
    /// The same \w rule as TokenPattern, so ToGuillemets and FromGuillemets undo each other for
    /// valid keys.
    /// </summary>
    [GeneratedRegex(@"‹(\w+)›", RegexOptions.Compiled)]
    private static partial Regex GuillemetPattern();

    /// <summary>
    /// The stored text's form of the rendering above: each ‹key› written back as <c>{{{key}}}</c>.
    /// </summary>
    public static string FromGuillemets(string? text) =>
        string.IsNullOrEmpty(text) ? string.Empty : GuillemetPattern().Replace(text, "{{{$1}}}");

    /// <summary>
    /// What a duplicate is called: "Copy of " and the source's name, trimmed to the limit rather than left
    /// longer than the validation will accept at save.
    /// </summary>
    public static string CopyName(string? name)
    {
        string copy = "Copy of " + (name ?? string.Empty).Trim();
        // The cut comes first and the trim after it, so a result can fall below the limit. A
        // 250-character name gives 200 characters, less any trailing spaces at the cut.
        return copy.Length > MaxNameLength ? copy[..MaxNameLength].TrimEnd() : copy.TrimEnd();
    }

    /// <summary>What a copy's panel says about itself, with the source named so nothing is written by accident.</summary>
    public static string CopyNote(string? name) =>
        $"A copy of {(name ?? string.Empty).Trim()}. Nothing is written until you save, and no template uses the copy until you add it to one.";

    /// <summary>
    /// Where a clause is used, as the editor's panel and the library's cards both say it.
    /// </summary>
    public static string WhereItIsUsed(int templates, int agreements)
    {
        // With no template, the agreement count is not shown, whatever it is.
        if (templates == 0)
            return "No template holds this clause yet, so editing it changes nothing that has been written.";
        return $"Held by {Plural(templates, "template")} · {Plural(agreements, "agreement")} " +
               $"{(agreements == 1 ? "has" : "have")} been generated with it. Editing it changes every agreement generated from now, and none already generated.";
    }

    /// <summary>"Also in 3 other templates" — the second half of <see cref="WhereItIsUsed"/>, on its own for a list row.</summary>
    public static string AlsoHeldBy(int otherTemplates, int agreements) => otherTemplates == 0
        ? "Only this template holds it · " + Plural(agreements, "agreement") + " generated with it"
        : $"Also in {Plural(otherTemplates, "other template")} · {Plural(agreements, "agreement")} {(agreements == 1 ? "has" : "have")} been generated with it";

    /// <summary>What saving a clause changes, for the editor.</summary>
    public static string SaveScope(int otherTemplates)
    {
        if (otherTemplates == 0)
            return "Saving changes the words in the clause library. Agreements already generated keep the words they were generated with.";
        return $"Saving changes the words in the clause library — {Plural(otherTemplates, "other template")} {(otherTemplates == 1 ? "holds" : "hold")} this clause. " +
               "Agreements already generated keep the words they were generated with.";
    }

    /// <summary>
    /// Whether a list entry is an abandoned page: the default name and no content.
    /// </summary>
    public static bool IsAbandoned(string? name, string? content) =>
        string.Equals(name?.Trim(), AbandonedName, StringComparison.OrdinalIgnoreCase)
            && string.IsNullOrWhiteSpace(StripHtml(content));

    /// <summary>
    /// The archive action's own title.
    /// </summary>
    public static string ArchiveTitle(int templates) => templates == 0
        ? "Stop offering this clause when a template section is added. Nothing holds it."
        : $"Stop offering this clause when a template section is added. The {Plural(templates, "template")} " +
          $"already holding it keep{(templates == 1 ? "s" : string.Empty)} it.";

    /// <summary>
    /// Whether a title reads as a name rather than a fragment of a finished sentence.
    /// </summary>
    public static bool IsUsableName(string? name)
    {
        if (string.IsNullOrEmpty(name))
            return false;
        string n = name.Trim();
        // This 80-character limit is stricter than MaxNameLength, so a name can save yet still not
        // read as usable.
        if (n.Length > 80 || n.Contains('\n'))
            return false;

        // A name carrying a merge token is not a name.
        if (n.Contains('‹') || n.Contains('{'))
            return false;

        // The split is on spaces only, so words joined by a tab or newline count as one. A newline
        // is already rejected above.
        int words = n.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
        return words >= 2 && words <= 8;
    }

    [GeneratedRegex(@"<[^>]+>", RegexOptions.Compiled)]
    private static partial Regex HtmlTag();

    [GeneratedRegex(@"\s+", RegexOptions.Compiled)]
    private static partial Regex Whitespace();

    /// <summary>The clause's words with the markup and the spaces between the words taken off — an editor's own empty paragraph is not content.</summary>
    public static string StripHtml(string? html)
    {
        if (string.IsNullOrEmpty(html))
            return string.Empty;
        // Tags become spaces so words in adjacent elements do not run together. Entities are
        // decoded after that, and non-breaking spaces folded in, so "<p>&nbsp;</p>" strips to
        // empty.
        return Whitespace().Replace(WebUtility.HtmlDecode(HtmlTag().Replace(html, " ")).Replace('\u00A0', ' '), " ").Trim();
    }

    /// <summary>
    /// N0 groups thousands in the current culture: 1200 gives "1,200 agreements". Only exactly 1
    /// stays singular, so 0 is plural.
    /// </summary>
    private static string Plural(int n, string noun) => $"{n:N0} {noun}{(n == 1 ? string.Empty : "s")}";
}
