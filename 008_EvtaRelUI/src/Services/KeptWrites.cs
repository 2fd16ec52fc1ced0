using System.Linq;
using Raldalio.Client;

namespace EvtaRel.UI.Services;

/// <summary>
/// Watches every request the app makes, and marks the kept lists that are about
/// what it asked.
///
/// A list the app keeps must not survive a change the app itself made: an abandoned
/// offline save runs in the background, and a task approved or a note saved by
/// anyone ought to be there the next time the list is opened. The dialog that made
/// the change knows which list it belongs to; this does not, so it keeps the rule
/// here instead — any write the rules below do not name marks the empty key, which
/// every kept list's key starts with.
/// </summary>
public sealed class KeptWrites : IRequestSteps
{
    /// <summary>
    /// Raised once per key a write touches; a listener clears kept lists whose key starts with it.
    /// </summary>
    public event Action<string>? Wrote;

    public void Called(string Method, string Route, int? Status, long Ms)
    {
        try
        {
            // A request with no status counts as zero, so it still marks lists as a write that may
            // have landed.
            var code = Status ?? 0;
            // A client error changed nothing on the server, so nothing kept is marked.
            if (code is >= 400 and < 500)
            {
                return;
            }
            foreach (var touched in Touches(Method, Route))
            {
                Wrote?.Invoke(touched);
            }
        }
        catch
        {
            // Marking kept lists must never break the request being reported.
        }
    }

    /// <summary>
    /// What a request is about, as kept-list keys.
    ///
    /// "platform." stands for the lists about the platform itself — the people in it,
    /// who they are, what their profiles and permissions say — and those keys all
    /// start with the same word, so one mark covers them however many there are.
    /// </summary>
    public static IReadOnlyList<string> Touches(string method, string route)
    {
        // Reads never mark anything, whatever their route.
        if (method is "GET" or "HEAD" or "OPTIONS")
        {
            return [];
        }
        // These change nothing anyone else can see: the app's own recordings, and
        // the appearance a person sets for themselves. Neither is about anything a
        // screen lists, so neither may clear what is kept.
        if (CallFlightHandler.IsBackground(method, route))
        {
            return [];
        }
        // Checked before the route rules, so a read-by-POST under any route leaves kept lists
        // alone.
        if (ReadsByPost(route))
        {
            return [];
        }
        if (route.StartsWith("api/userpreferences", StringComparison.OrdinalIgnoreCase))
        {
            return [];
        }
        if (route.StartsWith("api/crashreports", StringComparison.OrdinalIgnoreCase) ||
            route.StartsWith("api/crash-reports", StringComparison.OrdinalIgnoreCase) ||
            route.StartsWith("api/appfeedback", StringComparison.OrdinalIgnoreCase) ||
            route.StartsWith("api/app-feedback", StringComparison.OrdinalIgnoreCase))
        {
            // Reports and feedback touch only platform lists, so only keys starting with
            // "platform." are marked.
            return ["platform."];
        }
        // The empty key is a prefix of every key, so any unnamed write clears all kept lists.
        return [""];
    }

    /// <summary>
    /// Whether a POST only reads. Some of the app's reads send their question as a
    /// POST whose last word says what it is — "check", "preview", "suggest" — and
    /// one of these clearing what is kept would throw the whole list away for a
    /// look that changed nothing.
    /// </summary>
    public static bool ReadsByPost(string route)
    {
        // Placeholder parts such as "{id}" and "…" are skipped, so "api/forms/check/{id}" still
        // ends in "check"; a route with no usable part gives "" and is not a read.
        var last = route.Split('/', StringSplitOptions.RemoveEmptyEntries)
            .LastOrDefault(s => !s.StartsWith('{') && s != "…") ?? "";
        // EndsWith also matches longer words, so "spellcheck" and "autosuggest" count as reads;
        // "many" and "export-log" must match exactly.
        return last.EndsWith("check", StringComparison.OrdinalIgnoreCase)
            || last.EndsWith("preview", StringComparison.OrdinalIgnoreCase)
            || last.EndsWith("suggest", StringComparison.OrdinalIgnoreCase)
            || last.EndsWith("search", StringComparison.OrdinalIgnoreCase)
            || last.Equals("many", StringComparison.OrdinalIgnoreCase)
            || last.Equals("export-log", StringComparison.OrdinalIgnoreCase);
    }
}
