namespace EvtaRel.UI.Services;

/// <summary>
/// Whether a part of Raldalio can answer here, on the site terminal.
///
/// A part comes one of three ways. It is switched off for the organisation. It is
/// switched on and opens here. Or it is switched on but does not open on the site
/// terminal, and is opened on the PC instead; that answer says so in words.
///
/// Switched off takes precedence over both.
/// </summary>
public static class HostPlaces
{
    public const string ElsewhereLabel = "Open this on the PC";

    /// <summary>
    /// What a part that opens elsewhere says, in words:
    /// <paramref name="what"/> is not on the site terminal. Open this on the PC.
    /// </summary>
    public static string ElsewhereSaid(string what)
    {
        // The label is reused here so the sentence and the identifier's own line never drift
        // apart. For "Reports" the result is "Reports is not on the site terminal. Open this on
        // the PC."
        return what + " is not on the site terminal. " + ElsewhereLabel + ".";
    }

    /// <summary>The answer to an open here. Off takes precedence: a part the
    /// organisation has not switched on is off, whether it would open here or not.</summary>
    public static PlaceAnswer Answer(
        bool opens,
        string route,
        Raldalio.Core.Modules.ModuleSet modules)
    {
        // The route guard runs before opens is looked at, which is what makes Off win even for a
        // part that would open here.
        if (Raldalio.Client.Modules.ModuleRouteGuard.ForRoute(route, modules) == Raldalio.Client.Modules.RouteAnswer.Off)
        {
            return PlaceAnswer.Off;
        }

        return opens ? PlaceAnswer.Opens : PlaceAnswer.Elsewhere;
    }

    /// <summary>The identifier's own line: the label under Elsewhere, the
    /// switched-off sentence under Off, and nothing when the part opens here.</summary>
    public static string? Mark(PlaceAnswer answer)
    {
        // Off comes first in the chain, and Opens falls through to null so nothing is drawn beside
        // the identifier.
        return answer == PlaceAnswer.Off ? "This part of Raldalio is not switched on for your organisation." : answer == PlaceAnswer.Elsewhere ? ElsewhereLabel : null;
    }

    /// <summary>The press's line: the label said in a full sentence. Under Off
    /// the press says what the box says.</summary>
    public static string? Said(PlaceAnswer answer, string what)
    {
        // Under Off this returns the very same sentence as Mark, so the press and the box say one
        // thing.
        return answer == PlaceAnswer.Off ? "This part of Raldalio is not switched on for your organisation." : answer == PlaceAnswer.Elsewhere ? ElsewhereSaid(what) : null;
    }
}
