using EvtaRel.UI.Manager;

namespace EvtaRel.UI.Appointments.Supervision;

/// <summary>
/// Whether a to-do row that wants to pop up may, while there is a supervision on.
/// A supervision is confidential, so a row that may name somebody else stays off
/// the screen while somebody is in it. What she is told instead, once, is
/// that there is something there.
/// </summary>
public sealed class SupervisionQuiet
{
    /// <summary>
    /// This holds the time each row key was last put off. Keys compare ordinally, so the same key
    /// in a different case counts as another row.
    /// </summary>
    private readonly Dictionary<string, DateTime> _putOff = new(StringComparer.Ordinal);

    /// <summary>What she is told instead of the row.</summary>
    public const string Title = "Something needs you now";
    public const string Body = "It is kept off the screen while you are in a supervision, as it may name somebody else.";
    public const string Show = "Show it";
    public const string NotNow = "Not now";

    /// <summary>
    /// The trailing slash plus the length check in OnPage mean the bare list route does not count.
    /// Only a route with something after the slash is a supervision page.
    /// </summary>
    const string Page = "/appointments/supervision/";

    /// <summary>Is this the page of a supervision.</summary>
    public static bool OnPage(string path)
        => path.StartsWith(Page, StringComparison.OrdinalIgnoreCase)
        && path.Length > Page.Length;

    /// <summary>
    /// Whether a supervision is on: the route is a supervision page, or the latest to-do rows
    /// hold one that says a supervision is on.
    /// </summary>
    public static bool On(string path, IReadOnlyList<ToDoListRow>? latest)
        => OnPage(path) || latest?.Any(r => r.What == "Supervision on") is true;

    /// <summary>
    /// A row held back, by its key. <c>AsksAgain</c> says whether, once put off, it asks again
    /// after <see cref="UrgentToDoListRows.AsksAgainAfter"/>.
    /// </summary>
    public readonly record struct Held(string Key, bool AsksAgain);

    /// <summary>Whether the popups may show right now, until the supervision ends.</summary>
    public bool LetThrough { get; private set; }

    /// <param name="urgent">The urgent rows that would pop up; each asks again once put off for long enough.</param>
    /// <param name="here">The rows showing in the other window, kept while they are fresh and not for this route.</param>
    /// <param name="visitor">The visitor call waiting, if any.</param>
    /// <param name="path">The window's own route.</param>
    /// <param name="now">Taken here, so the answer does not depend on when the popup asks.</param>
    public static IReadOnlyList<Held> Waiting(
        IReadOnlyList<ToDoListRow> urgent,
        IReadOnlyList<ToDoListRow> here,
        long? visitor,
        string path,
        DateTime now)
    {
        // Routes are unescaped on both sides before comparing, so an encoded route and a plain
        // route for the same page match.
        string at = Uri.UnescapeDataString(path);

        // Only urgent rows ask again after being put off. Visitor calls and rows from the other
        // window are asked about once.
        var waiting = urgent.Select(r => new Held(r.Key, true)).ToList();

        // The visitor key is prefixed so that it cannot clash with a to-do row key.
        if (visitor is { } id) waiting.Add(new("visitor:" + id, false));

        // Rows of the other window that are still popping up and are not for the page she is on.
        waiting.AddRange(here
            .Where(r => now - r.Since < SupervisionToDoListRows.PopsUpFor
                && !string.Equals(Uri.UnescapeDataString(r.Route), at, StringComparison.OrdinalIgnoreCase))
            .Select(r => new Held(r.Key, false)));

        return waiting;
    }

    /// <summary>Whether to ask: nothing is let through and a row waits that was not put off,
    /// or was put off long enough ago to ask again.</summary>
    public bool Asks(IReadOnlyList<Held> waiting, DateTime now)
        => !LetThrough && waiting.Any(h => !_putOff.TryGetValue(h.Key, out var asked)
            || h.AsksAgain && now - asked >= UrgentToDoListRows.AsksAgainAfter);

    /// <summary>She said not now: every row waiting is put off as of now.</summary>
    public void PutOff(IReadOnlyList<Held> waiting, DateTime now)
    {
        // Every waiting row takes the same time. A key put off earlier is moved forward to now.
        foreach (var held in waiting) _putOff[held.Key] = now;
    }

    /// <summary>She chose to see it: nothing is held back until the supervision ends.</summary>
    public void Shown()
        => LetThrough = true;

    /// <summary>The supervision is over: nothing is let through or put off any more.</summary>
    public void Ended()
    {
        // Both the choice to see popups and the put-off times reset, so the next supervision
        // starts by holding rows back and asking again.
        LetThrough = false;
        _putOff.Clear();
    }
}
