namespace Raldalio.Core.Mail;

/// <summary>Links on a message, and what may be copied in as one.
/// <para>
/// A link is a person, a plan, a form, a policy or a thread, and one message carries at most
/// <see cref="MaxLinks"/> of them. A reference is its kind and the id of its record, and nothing
/// here touches what is being referred to.
/// </para></summary>
public static class MailLinkRules
{
    public const string Person = "person";
    public const string Plan = "plan";
    public const string Form = "form";
    public const string Policy = "policy";
    public const string Thread = "thread";

    /// <summary>The longest list of references a message carries.</summary>
    public const int MaxLinks = 5;

    /// <summary>The most references read back for one page, however many were asked for.</summary>
    public const int MaxRead = 24;

    public const int MaxOffered = 4;

    public static string TooManyLinks =>
        $"A message can have up to {MaxLinks} links.";

    /// <summary>The longest a stored kind is.</summary>
    public const int MaxKindLength = 20;

    /// <summary>The longest a stored key is.</summary>
    public const int MaxKeyLength = 40;

    /// <summary>A copied kind has fewer spaces than this.</summary>
    public const int MaxKindWords = 4;

    public const string LinkUnavailable = "One of those links cannot be used here.";

    /// <summary>A stored reference read back to the table it names.</summary>
    public const string PlanRecordKind = "Plan";

    /// <summary>A list of references that can be saved, in the order they were given.
    /// <para>
    /// Kinds are trimmed and lower-cased, keys trimmed. A duplicate - the same kind and the same
    /// key - keeps its first place.
    /// </para></summary>
    public static IReadOnlyList<(string Kind, string Key)> Clean(IEnumerable<(string? Kind, string? Key)> links)
    {
        var kept = new List<(string, string)>();
        var seen = new HashSet<(string, string)>();
        foreach (var (kind, key) in links ?? [])
        {
            var link = ((kind ?? string.Empty).Trim().ToLowerInvariant(), (key ?? string.Empty).Trim());
            if (seen.Add(link)) kept.Add(link);
        }
        return kept;
    }

    /// <summary>Whether a kind is one a message can link.</summary>
    public static bool IsKind(string? kind) =>
        kind is Person or Plan or Form or Policy or Thread;

    /// <summary>Which run of characters is an id, or none.
    /// <para>
    /// Anything but a positive whole number is an id that names nothing, whatever it was
    /// typed as.
    /// </para></summary>
    public static int? RecordId(string? key)
    {
        // At most ten digits with no leading zero; TryParse still turns down ten-digit values
        // above int.MaxValue, such as 9999999999.
        if (key is { Length: > 0 and <= 10 } && key[0] != '0'
            && key.All(c => c is >= '0' and <= '9')
            && int.TryParse(key, System.Globalization.CultureInfo.InvariantCulture, out var n)
            && n > 0) return n;
        return null;
    }

    /// <summary>The key a record of <paramref name="recordId"/> is, as a reference names it.</summary>
    public static string KeyOf(int recordId) =>
        recordId.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>The reference a copied "kind #id" names.
    /// <para>
    /// A trailing full stop is taken off, and only that one, so what is copied of a sentence is
    /// read the way a sentence is meant. A kind that is not one on offer says so.
    /// </para></summary>
    public static MailCopiedId ReadCopiedId(string? text)
    {
        // Every shape failure below returns this same value, with no kind and no key.
        var notProblem = new MailCopiedId(default, default, MailCopiedIdProblem.NotShape);
        var written = (text ?? string.Empty).Trim();
        // Only one trailing full stop goes, so "plan #12.." still fails.
        if (written.EndsWith('.'))
            written = written[..^1].TrimEnd();

        // exactly one #, and something before it
        var hash = written.IndexOf('#', StringComparison.Ordinal);
        // The # must come after some text and be the only one, which rules out "#12" and "a#b#3".
        if (hash <= 0 || hash != written.LastIndexOf('#')) return notProblem;

        // Runs of whitespace, tabs and line breaks included, collapse to single spaces, so a
        // reference copied across a line break still matches "staff member".
        var words = OneLine(written[..hash]);
        var digits = written[(hash + 1)..].Trim();

        // letters and spaces, and fewer spaces than a kind has room for
        if (words.Length == 0 || !words.All(c => char.IsLetter(c) || c == ' ')) return notProblem;
        // With MaxKindWords at 4, three spaces, which is four words, is already too many.
        if (words.Count(c => c == ' ') >= MaxKindWords)
            return notProblem;

        // a positive whole number of at most nine digits, and no decimals or group marks or signs
        if (digits.Length is 0 or > 9 || !digits.All(c => c is >= '0' and <= '9')
            || int.Parse(digits, System.Globalization.CultureInfo.InvariantCulture) <= 0)
            return notProblem;

        return KindOfWord(words) is { } kind
            ? new MailCopiedId(kind, KeyOf(int.Parse(digits,
                System.Globalization.CultureInfo.InvariantCulture)), MailCopiedIdProblem.None)
            : new MailCopiedId(null, null, MailCopiedIdProblem.NotOnOffer);
    }

    /// <summary>What was copied of a line, as one line.</summary>
    static string OneLine(string words) =>
        string.Join(' ', words.Split((string[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>The reference an <b>open record</b> becomes, or <c>null</c> for a kind or an id
    /// this does not take. The id is used as written.</summary>
    public static (string Kind, string Key)? FromOpenRecord(string? recordKind, string? id)
    {
        var key = (id ?? string.Empty).Trim();
        var kind = KindOfWord(OneLine(recordKind ?? string.Empty));
        // The id is kept exactly as written, not re-formatted, so it only passes if it is already
        // in the form RecordId accepts.
        return kind is null || RecordId(key) is null ? null : (kind, key);
    }

    /// <summary>
    /// A plan's key is the same as its person's id, which is why RouteOf sends a plan to
    /// /people/{key}.
    /// </summary>
    public static (string Kind, string Key)? PersonOf(string? kind, string? key) =>
        kind == Plan && RecordId(key) is not null ? (Person, key!) : null;

    /// <summary>The references a page's open records stand for, distinct and at most
    /// <see cref="MaxRead"/>.
    /// <para>
    /// Records other than people come first, in the order given, each plan followed by its
    /// person; the people come after.
    /// </para></summary>
    public static IReadOnlyList<(string Kind, string Key)> OnPage(
        IEnumerable<(string? Kind, string? Key)> open)
    {
        var read = new List<(string Kind, string Key)>();
        foreach (var (recordKind, id) in open ?? [])
            if (FromOpenRecord(recordKind, id) is { } reference) read.Add(reference);
        var pairs = new List<(string, string)>();
        var seen = new HashSet<(string, string)>();
        // The pass over everything but people goes first, so each plan's person sits right after
        // the plan; a person already added that way is not added again later.
        foreach (var pair in read.Where(r => r.Kind != Person))
        {
            if (seen.Add(pair)) pairs.Add(pair);
            if (PersonOf(pair.Kind, pair.Key) is { } person && seen.Add(person)) pairs.Add(person);
        }
        foreach (var pair in read.Where(r => r.Kind == Person))
            if (seen.Add(pair)) pairs.Add(pair);
        // The cut happens after de-duplication, so the count is of distinct references.
        return pairs.Count <= MaxRead ? pairs : pairs.GetRange(0, MaxRead);
    }

    /// <summary>Where a record's own page is, as a path and a query, or <c>null</c> for a key
    /// that is no id or a kind with no page.</summary>
    public static string? RouteOf(string kind, string? key) => RecordId(key) is null ? null : kind switch
    {
        Person => "/people/" + key,
        Plan => "/people/" + key + "?tab=plan",
        Form => "/forms?form=" + key,
        Policy => "/policies/" + key,
        Thread => "/mail/" + key,
        _ => null,
    };

    /// <summary>
    /// "client" and "staff member" are read as a person; any other word names nothing.
    /// </summary>
    static string? KindOfWord(string word) => word.ToLowerInvariant() switch
    {
        Person or "client" or "staff member" => Person,
        Plan => Plan,
        Form => Form,
        Policy => Policy,
        Thread => Thread,
        _ => null,
    };

    /// <summary>Every kind this names, one per kind.</summary>
    public static IReadOnlyList<string> Kinds { get; } =
        [Person, Plan, Form, Policy, Thread];
}
