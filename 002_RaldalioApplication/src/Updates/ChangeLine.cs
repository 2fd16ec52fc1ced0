using System.Reflection;
using System.Text.RegularExpressions;
using Raldalio.Application.Help;
using Raldalio.Core;

namespace Raldalio.Application.Updates;

/// <summary>How one change relates to the guides.</summary>
public enum ChangeKind
{
    /// <summary>Not sorted: the line has no tag, or one that is none of the kinds.</summary>
    Unsorted,

    /// <summary>Told through a guide.</summary>
    Told,

    /// <summary>To be told through a guide that has not been written yet.</summary>
    Held,

    /// <summary>Needs no guide; it may name one.</summary>
    Looks,

    /// <summary>Plumbing: a refactor, a dependency, a schema check.</summary>
    None,

    /// <summary>Another application of the suite.</summary>
    App,
}

/// <summary>
/// One line of the changelog: the sentence itself and, at the end, which guide tells
/// people about it.
/// </summary>
/// <remarks>
/// The tag in brackets at the end of the line is one of: [&lt;guide&gt;] or
/// [&lt;guide&gt; +KEY ...] (told), [held &lt;guide&gt; ...] (held), [looks] or
/// [looks &lt;guide&gt;], [none], or [app:&lt;name&gt;].
/// </remarks>
public sealed partial record ChangeLine(string Text, ChangeKind Kind, string? Guide = null, string? Narrow = null, string? App = null)
{
    /// <summary>The applications of the suite an [app:&lt;name&gt;] tag may name.</summary>
    public static readonly IReadOnlyList<string> Apps = ["pharmacy", "terminal", "visitor-log", "web", "community", "forms"];

    /// <summary>
    /// The words, besides a permission, that may narrow who among a guide's readers a
    /// line is for: Help's own words (<see cref="Help.HelpReader.Words"/>) without
    /// "own" and "record".
    /// </summary>
    public static readonly IReadOnlyList<string> NarrowWords = [.. Help.HelpReader.Words.Where(w => w is not ("own" or "record"))];

    /// <summary>
    /// Gathers every string constant in Permissions and in all its nested types. It is built once,
    /// on first use, and compared ordinally, so case matters.
    /// </summary>
    private static readonly Lazy<HashSet<string>> PermissionKeys = new(
        () => SelfAndNested(typeof(Permissions))
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
            .Where(f => f.IsLiteral && f.FieldType == typeof(string))
            .Select(f => (string)f.GetRawConstantValue()!)
            .ToHashSet(StringComparer.Ordinal));

    /// <summary>
    /// The lazy text group stops at the last bracketed group, and a tag may not hold brackets, so
    /// only a bracket group at the very end counts: "a [b] c [d]" gives text "a [b] c" and tag "d".
    /// </summary>
    [GeneratedRegex(@"^(?<text>.*?)\s*\[(?<tag>[^\[\]]*)\]\s*$", RegexOptions.CultureInvariant)]
    private static partial Regex TaggedLine();

    /// <summary>
    /// A guide id needs at least one hyphen: "team-setup" matches, "teams" does not. Because of
    /// this, a guide can never be spelled "looks", "none" or "held".
    /// </summary>
    [GeneratedRegex(@"^[a-z0-9]+(-[a-z0-9]+)+$", RegexOptions.CultureInvariant)]
    private static partial Regex GuideId();

    /// <summary>
    /// An optional leading "!" marks a negated part. After it, the part must start with a letter.
    /// </summary>
    [GeneratedRegex(@"^!?[A-Za-z][A-Za-z0-9_-]*$", RegexOptions.CultureInvariant)]
    private static partial Regex NarrowPart();

    /// <summary>
    /// Reads a line with its tag at the end, if it has one.
    /// </summary>
    public static ChangeLine Parse(string line)
    {
        var whole = (line ?? string.Empty).Trim();
        var match = TaggedLine().Match(whole);
        if (!match.Success)
        {
            // Untagged: the line has not been sorted yet.
            return new ChangeLine(whole, ChangeKind.Unsorted);
        }
        // Only a recognised tag is cut off. An unsorted line keeps the whole trimmed line, bad tag
        // included, so nothing is lost when it is written back.
        var text = match.Groups["text"].Value.Trim();
        // A tag that is none of the kinds leaves the whole line unsorted.
        return Read(match.Groups["tag"].Value) is { } kinded
            ? kinded with { Text = text }
            : new ChangeLine(whole, ChangeKind.Unsorted);
    }

    /// <summary>Reads what is inside the brackets, or null if it is none of the kinds.</summary>
    private static ChangeLine? Read(string tag)
    {
        // Splits on spaces only, so words separated by tabs stay joined and the tag is then
        // rejected.
        var words = tag.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (words.Length == 0)
        {
            return null;
        }
        var first = words[0];
        // The fixed kinds are tried before the told fallback, and each needs an exact word count.
        // "[looks a-b c]" matches none of them and, since "looks" is not a guide id, yields null.
        if (words.Length == 1 && first.Equals("looks", StringComparison.OrdinalIgnoreCase))
        {
            return new ChangeLine(string.Empty, ChangeKind.Looks);
        }
        if (words.Length == 2 && first.Equals("looks", StringComparison.OrdinalIgnoreCase))
        {
            var looksGuide = words[1].ToLowerInvariant();
            return GuideId().IsMatch(looksGuide)
                ? new ChangeLine(string.Empty, ChangeKind.Looks, looksGuide)
                : null;
        }
        if (words.Length == 1 && first.Equals("none", StringComparison.OrdinalIgnoreCase))
        {
            return new ChangeLine(string.Empty, ChangeKind.None);
        }
        if (words.Length == 1 && first.StartsWith("app:", StringComparison.OrdinalIgnoreCase))
        {
            // Drops the "app:" prefix and rejects an empty name. The name is not checked against
            // Apps here; Problem does that.
            var app = first[4..].ToLowerInvariant();
            return app.Length > 0
                ? new ChangeLine(string.Empty, ChangeKind.App, App: app)
                : null;
        }

        var kind = ChangeKind.Told;
        if (first.Equals("held", StringComparison.OrdinalIgnoreCase))
        {
            kind = ChangeKind.Held;
            // "held" is only a prefix, so "[held]" alone has no guide and is rejected.
            words = words[1..];
            if (words.Length == 0)
            {
                return null;
            }
        }
        var guide = words[0].ToLowerInvariant();
        if (!GuideId().IsMatch(guide))
        {
            return null;
        }
        var narrow = new List<string>();
        foreach (var word in words[1..])
        {
            // Every word after the guide must be "+" followed by a well-shaped part. One bad word
            // rejects the whole tag, e.g. "[a-b foo]".
            if (word.Length < 2 || word[0] != '+' || !NarrowPart().IsMatch(word[1..]))
            {
                return null;
            }
            narrow.Add(word[1..]);
        }
        // Parts are stored joined by "+", and GuideTag splits them back: tag words "+x +!y" become
        // Narrow "x+!y" and then "a-b +x +!y" again.
        return new ChangeLine(string.Empty, kind, guide, narrow.Count == 0 ? null : string.Join('+', narrow));
    }

    /// <summary>The tag on it: what would go back inside the brackets. Empty if the line is not sorted.</summary>
    public string Tag => Kind switch
    {
        ChangeKind.Told => GuideTag(),
        ChangeKind.Held => "held " + GuideTag(),
        ChangeKind.Looks => Guide is { Length: > 0 } looks ? "looks " + looks : "looks",
        ChangeKind.None => "none",
        ChangeKind.App => "app:" + App,
        _ => string.Empty,
    };

    string GuideTag() => Narrow is { Length: > 0 }
        ? Guide + " " + string.Join(' ', Narrow.Split('+').Select(p => "+" + p))
        : Guide ?? string.Empty;

    /// <inheritdoc />
    override public string ToString()
    {
        // An unsorted line's Text already holds whatever tag it had, so nothing is appended.
        return Kind == ChangeKind.Unsorted ? Text : $"{Text} [{Tag}]";
    }

    /// <summary>Whether the line is told through a guide.</summary>
    public bool IsTold => Kind == ChangeKind.Told;

    /// <summary>The guide a told, held or looks line names, if Help has it.</summary>
    public HelpGuide? HelpGuide => Kind is ChangeKind.Told or ChangeKind.Held or ChangeKind.Looks
        ? Help.HelpGuides.Find(Guide)
        : null;

    /// <summary>This change, held back if it was told.</summary>
    public ChangeLine Hold() => Kind == ChangeKind.Told ? this with { Kind = ChangeKind.Held } : this;

    /// <summary>This change, told through the guide named, narrowed if a narrowing is given.</summary>
    public ChangeLine TellThrough(string guide, string? narrow = null) => new(
        Text, ChangeKind.Told,
        Guide: guide.Trim().ToLowerInvariant(),
        Narrow: string.IsNullOrWhiteSpace(narrow) ? null : narrow.Trim());

    /// <summary>This change, told again if it was held, or told through the guide a looks line names; otherwise null.</summary>
    public ChangeLine? Restore() => Kind switch
    {
        // Held back: told again.
        ChangeKind.Held => this with { Kind = ChangeKind.Told },
        // A looks line that names a guide: told through it.
        ChangeKind.Looks when Guide is { Length: > 0 } => this with { Kind = ChangeKind.Told },
        _ => null,
    };

    /// <summary>What is wrong with a line, or null if nothing is.</summary>
    public static string? Problem(string line)
    {
        var parsed = Parse(line);
        switch (parsed.Kind)
        {
            case ChangeKind.Unsorted:
                // A bracket group can still match only when the line was left unsorted because its
                // tag was unrecognised, which tells a bad tag apart from a missing one.
                return TaggedLine().IsMatch(parsed.Text)
                    ? $"The change '{parsed.Text}' has a tag that is not one of [<guide>], [<guide> +KEY], [looks], [none] or [app:<name>]."
                    : $"The change '{parsed.Text}' does not say who is told: end it with [<guide>], [looks], [none] or [app:<name>].";

            case ChangeKind.App:
                return Apps.Contains(parsed.App!)
                    ? null
                    : $"The change '{parsed.Text}' names an app the sheets do not know ({parsed.App}): one of {string.Join(", ", Apps)}.";

            // Told, held and looks lines carry on to the guide and narrowing checks below. None
            // passes straight through as well.
            case ChangeKind.Told or ChangeKind.Held or ChangeKind.Looks when parsed.Guide == null || Help.HelpGuides.Find(parsed.Guide) is not null:
                break;
        }
        if (parsed.Guide != null && Help.HelpGuides.Find(parsed.Guide) is null)
        {
            return $"The change '{parsed.Text}' names the guide {parsed.Guide}, which Help does not have.";
        }
        return NarrowProblem(parsed.Narrow) is { } word
            ? $"The change '{parsed.Text}' is narrowed by {word}, which is neither a permission nor one of Help's words."
            : null;
    }

    /// <summary>The first part of a narrowing that is misshapen, or neither a permission nor one of <see cref="NarrowWords"/>; null if there is none.</summary>
    public static string? NarrowProblem(string? narrow)
        => (narrow ?? string.Empty)
            .Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault(part =>
            {
                // The "!" is stripped for the lookup, but the shape is checked on the whole part.
                var condition = part.StartsWith('!') ? part[1..] : part;
                return !NarrowPart().IsMatch(part) ||
                       (!NarrowWords.Contains(condition) &&
                        !PermissionKeys.Value.Contains(condition));
            });

    /// <summary>The first part of a narrowing that is not spelled like one, or null.</summary>
    public static string? NarrowMisshapen(string? narrow) =>
        (narrow ?? string.Empty)
        .Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .FirstOrDefault(part => !NarrowPart().IsMatch(part));

    /// <summary>Whether this is spelled like a guide's id.</summary>
    public static bool IsGuideId(string? id) => id is not null && GuideId().IsMatch(id);

    /// <summary>"chapter: the line itself", split apart: the part before the first ": " (if it is within 60 characters) and the rest behind it.</summary>
    public static (string? Kind, string Text) Split(string text)
    {
        var colon = text.IndexOf(": ", StringComparison.Ordinal);
        // A colon at position 0 or past 60 is not treated as a chapter. "Teams: added limits"
        // gives ("Teams", "added limits").
        return colon > 0 && colon <= 60
            ? (text[..colon], text[(colon + 2)..].Trim())
            : (null, text);
    }

    /// <summary>
    /// Recurses, so types nested at any depth are included, each after its parent.
    /// </summary>
    internal static IEnumerable<Type> SelfAndNested(Type type) =>
        type.GetNestedTypes().SelectMany(SelfAndNested).Prepend(type);
}
