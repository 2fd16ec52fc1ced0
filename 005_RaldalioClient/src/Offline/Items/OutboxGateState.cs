namespace Raldalio.Client.Offline.Items;

/// <summary>The outbox gate state values its users name.</summary>
public enum OutboxGateState
{
    Open,
    Starting,
    Off,
    Unreachable,
    SignedOut,
    Unanswered,
}
