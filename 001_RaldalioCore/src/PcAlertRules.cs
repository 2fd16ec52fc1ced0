namespace Raldalio.Core;

/// <summary>
/// The kinds, tags and words of the pushes sent to a phone. Pushes of one tag collapse into one, so a
/// later push updates the earlier one rather than adding another.
/// </summary>
public static class PcAlertRules
{
    /// <summary>A visitor at reception.</summary>
    public const string Visitor = "visitor";

    /// <summary>Someone here for supervision.</summary>
    public const string Supervision = "supervision";

    /// <summary>A new message.</summary>
    public const string Message = "message";

    /// <summary>The one tag that message pushes share.</summary>
    public const string MessagesKey = "presence:messages";

    /// <summary>A visitor push's tag, by the notification's id.</summary>
    public static string KeyOfVisitor(long notificationId) => $"presence:visitor:{notificationId}";

    /// <summary>A supervision push's tag, by the tap's key.</summary>
    public static string KeyOfSupervision(string tapKey) => "presence:supervision:" + tapKey;

    /// <summary>A message push's tag, by the notification's id.</summary>
    public static string KeyOfMessage(long notificationId) => $"presence:message:{notificationId}";

    /// <summary>
    /// The title and the line a message's push carries — never a sender, a subject or a client, and the
    /// number of threads only when there are several.
    /// </summary>
    public static (string Title, string Body) MessageWords(int threads) => threads <= 1
        ? ("A new message in Skywire", "Open Raldalio to read it")
        : ("New messages in Skywire", $"On {threads} threads. Open Raldalio to read them");

    /// <summary>Where a message's push taps to: one thread is that thread's own route; otherwise the mail list.</summary>
    public static string MessageRoute(int threads, string? onlyRoute) =>
        threads == 1 && !string.IsNullOrEmpty(onlyRoute) ? onlyRoute : "/mail";

    /// <summary>Whether a tag is one of these pushes' own.</summary>
    public static bool IsPresence(string key) => key.StartsWith("presence:", StringComparison.Ordinal);

    /// <summary>
    /// The title and the line a visitor's or a supervision push carries. Names joined with " and " are said
    /// as a set; with no name, the push says someone is here.
    /// </summary>
    public static (string Title, string Body) Words(string kind, string? who = null, string? company = null)
    {
        // Blank or whitespace names count as unnamed, the same as null.
        var named = !string.IsNullOrWhiteSpace(who);
        // Compared ordinally and by exact case, so any kind that is not Supervision, unknown ones
        // included, gets the visitor words.
        if (kind == Supervision)
            return named
                ? (who!.Trim() + " " + (who.Contains(" and ", StringComparison.Ordinal) ? "are" : "is") + " here for supervision", "Open Raldalio to start it")
                : ("Someone is here for supervision", "Open Raldalio to see who");
        // Visitor wording is shared with the bell text, so the push and the bell cannot differ.
        return named
            ? (NotificationKinds.VisitorArrivedLine(who!.Trim()), NotificationKinds.VisitorArrivedSubject(company))
            : ("Someone is here to see you", "Open Raldalio to see who");
    }

    /// <summary>
    /// Names as one line: none, "A", or "A, B and C". Empty and white-space names are dropped, and a name
    /// given twice is said once.
    /// </summary>
    public static string? JoinNames(IEnumerable<string> names) => (
        from n in names where !string.IsNullOrWhiteSpace(n) select n.Trim()
    ).Distinct(StringComparer.Ordinal).ToList() switch
    {
        // The names are already trimmed and repeats removed, in first-seen order; for example
        // ["Ana", " Ben ", "Ana"] gives "Ana and Ben".
        [] => null,
        [var one] => one,
        var many => string.Join(", ", many.Slice(0, many.Count - 1)) + " and " + many[^1],
    };

    /// <summary>How long a request counts as fresh.</summary>
    public static readonly TimeSpan Fresh = TimeSpan.FromMinutes(30);

    /// <summary>How often it is applied again — well under <see cref="Fresh"/>.</summary>
    public static readonly TimeSpan Every = TimeSpan.FromMinutes(1);

    /// <summary>How long a message's push is kept for a phone that is off.</summary>
    public static readonly TimeSpan MessageKept = TimeSpan.FromHours(12);
}
