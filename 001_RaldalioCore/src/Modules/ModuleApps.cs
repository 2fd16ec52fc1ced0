using Raldalio.Core.People;
using Raldalio.Core.Replay;

namespace Raldalio.Core.Modules;

/// <summary>
/// Which client application a request came from, as decided from the request
/// alone. Apps are a way of getting at the same
/// records, so each one answers to the same controls plus whatever switch is its
/// own.
/// </summary>
public static class ModuleApps
{
    /// <summary>The phone app.</summary>
    public const string Phone = "phone";

    /// <summary>The sign-in and sign-out terminal.</summary>
    public const string Terminal = "terminal";

    /// <summary>The visitor log (the date-stamped register).</summary>
    public const string VisitorLog = "visitor-log";

    /// <summary>The shared pharmacy app.</summary>
    public const string Pharmacy = "pharmacy";

    /// <summary>The forms site.</summary>
    public const string FormsSite = "forms-site";

    /// <summary>The meeting-room screen.</summary>
    public const string MeetingRoom = "meeting-room";

    /// <summary>
    /// The app a request came from: a request from a pharmacy seat is the
    /// pharmacy's whatever agent it is sent with, then the phone, then the sign-in
    /// terminal, then the visitor log by its agent; anything else names no app
    /// (null).
    /// </summary>
    public static string? Of(string? userAgent, string? appHeader, bool pharmacySeat = false, bool onPhone = false)
    {
        // A pharmacy seat decides first, so a seat whose agent also looks like a phone still
        // counts as the pharmacy.
        if (pharmacySeat)
        {
            return Pharmacy;
        }

        // The phone is checked before the terminal, so a request that passes both checks names the
        // phone.
        if (onPhone || ClientApps.IsPhone(appHeader) || SessionApps.App(userAgent) == "Phone")
        {
            return Phone;
        }

        if (AgencyLoginRules.IsTerminal(userAgent, appHeader))
        {
            return Terminal;
        }

        // Only a visitor-log agent names an app here; every other request names none and answers
        // to no app switch.
        return SessionApps.App(userAgent) == "Visitor log" ? VisitorLog : null;
    }

    /// <summary>
    /// The module whose switch stops an app, or null when it is on or the app
    /// has no switch (25m).
    /// </summary>
    public static string? OffFor(ModuleLookups map, ModuleSet set, string app)
    {
        // Map and set must be given; the app name is passed on to the map unchecked.
        ArgumentNullException.ThrowIfNull(map);
        ArgumentNullException.ThrowIfNull(set);
        var module = map.ModuleOfApp(app);
        // An app no module declares, or one declared by a module that is not switchable, gives
        // null and is never stopped.
        return module is null || set.IsOn(module) ? null : module;
    }
}
