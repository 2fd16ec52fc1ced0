using Microsoft.Extensions.Configuration;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>The switch that turns the connection-state screens on. Off by default.</summary>
public sealed class ConnectionScreens
{
    /// <summary>
    /// Configuration key read by From and IsOn; must be set to a literal "true" or "false" string
    /// to parse.
    /// </summary>
    public const string Setting = "Offline:ConnectionStateUi";

    /// <summary>Whether the screens are on. From <see cref="Setting"/>; default off.</summary>
    public bool On { get; init; }

    /// <summary>The screens as configured by <see cref="Setting"/>.</summary>
    public static ConnectionScreens From(IConfiguration configuration) =>
        IsOn(configuration)
            ? Shown
            : Off;

    /// <summary>Whether <see cref="Setting"/> is set to true; off when it is missing or not a boolean.</summary>
    public static bool IsOn(IConfiguration? configuration)
        => bool.TryParse(configuration?[Setting], out bool lit) && lit;

    /// <summary>
    /// Shared instances: From hands back one of these two, so nothing should mutate them.
    /// </summary>
    public static ConnectionScreens Off { get; } = new();
    public static ConnectionScreens Shown { get; } = new() { On = true };
}
