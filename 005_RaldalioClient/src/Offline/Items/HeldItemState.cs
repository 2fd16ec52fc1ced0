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
    Waiting,
    ReadyToSend,
    Typed,
    SetAside,
}
