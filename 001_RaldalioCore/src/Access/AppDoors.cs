using Raldalio.Core.People;

namespace Raldalio.Core.Access;

// Which door a request touched: a terminal, the browser app, or else the desktop.
public static class AppDoors
{
    /// <summary>
    /// The terminal check runs first, so a terminal agent that also reads as "Web" counts as
    /// "Terminal".
    /// </summary>
    public static string DoorOf(string userAgent)
        => AgencyLoginRules.IsTerminal(userAgent, null) ? "Terminal"
           : SessionApps.App(userAgent) == "Web" ? "Web"
           : "Pc";

    /// <summary>
    /// Any door name other than "Web" or "Terminal" is judged by the desktop switch.
    /// </summary>
    public static bool IsOpen(string door, bool pcOn, bool? webOn, bool? terminalOn, bool clientSide)
        => door switch
        {
            "Web"      => AppAccessRules.WebOn(pcOn, webOn),
            "Terminal" => AppAccessRules.TerminalOn(pcOn, terminalOn, clientSide),
            _          => pcOn,
        };

    public static bool AnyComputerOpen(bool pcOn, bool? webOn, bool? terminalOn, bool clientSide)
        => pcOn || AppAccessRules.WebOn(pcOn, webOn) || AppAccessRules.TerminalOn(pcOn, terminalOn, clientSide);

    // The row a save should leave: matching the default CLEARS it.
    public static bool? OwnAfterSave(bool byDefault, bool? chosen, bool? stored)
        => chosen is not bool c ? stored
           : c == byDefault ? null
           : c;
}
