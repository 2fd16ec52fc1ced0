namespace Raldalio.Client.Offline;

/// <summary>The held item state values its users name.</summary>
public enum HeldItemState
{
    UpdateToSend,
    NeedsYou,
    Held,
    Expired,
    WaitingForHand,
    WaitingForRaldalio,
    Typed,
    SetAside,
    /// <summary>A new record and one whose send failed short of NeedsYou: held, to be sent.</summary>
    Waiting = Held,
    ReadyToSend = Held,
}
