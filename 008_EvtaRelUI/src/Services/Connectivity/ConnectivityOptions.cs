using Microsoft.Extensions.Configuration;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>Options for the connection state.</summary>
public sealed class ConnectivityOptions
{
    /// <summary>
    /// Configuration key for FailFastWhenNotConnected; AddConnectionState never reads it and
    /// registers options with the default off.
    /// </summary>
    public const string FailFastSetting = "Offline:FailFastWhenNotConnected";

    /// <summary>Whether a call fails at once when the device is not connected; default off.</summary>
    public bool FailFastWhenNotConnected { get; init; }
}
