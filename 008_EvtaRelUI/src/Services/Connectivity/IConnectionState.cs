using System;
using System.Threading.Tasks;
using Raldalio.Client;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>What the device knows about its connection to the server right now.</summary>
public interface IConnectionState
{
    /// <summary>The current status.</summary>
    public ConnectionStatus Status { get; }

    /// <summary>Which part of the connection the status concerns.</summary>
    public ConnectionSide Side { get; }

    /// <summary>Since when the status has been like this.</summary>
    public DateTimeOffset Since { get; }

    /// <summary>Whether polling should be held off.</summary>
    public bool PausesPolls { get; }

    /// <summary>Whether the device holds a session it has ended without telling the server.</summary>
    public bool HoldsEndedSession { get; }

    /// <summary>Raised when anything a screen reads changes.</summary>
    public event Action? Changed;

    /// <summary>The screen's own re-check.</summary>
    Task TryNowAsync();

    /// <summary>Why the server turned this client away.</summary>
    public SessionOverReason SignedOutReason => SessionOverReason.Unspecified;

    /// <summary>When the server expects its maintenance to end, if it is down for maintenance.</summary>
    public DateTime? MaintenanceEndsUtc => null;

    /// <summary>The maintenance window is over.</summary>
    public void HardWindowOver() { }

    /// <summary>The person in front of this device has just come into sight.</summary>
    public void CameIntoSight() { }

    /// <summary>The person in front of this device has gone.</summary>
    public void Asleep() { }

    /// <summary>The person has come back — lets the polls run again after
    /// <see cref="Asleep"/>.</summary>
    public void Awake() { }
}
