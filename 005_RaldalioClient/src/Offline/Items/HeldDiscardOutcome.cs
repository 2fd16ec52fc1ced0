namespace Raldalio.Client.Offline.Items;

/// <summary>The held discard outcome values its users name.</summary>
public enum HeldDiscardOutcome
{
    NotAllowed,
    BeingSent,
    Gone,
    Rewritten,
    Failed,
    Done = Gone,
    Busy = BeingSent,
}
