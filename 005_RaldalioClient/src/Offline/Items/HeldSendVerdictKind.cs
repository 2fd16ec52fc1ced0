namespace Raldalio.Client.Offline.Items;

/// <summary>The held send verdict kind values its users name.</summary>
public enum HeldSendVerdictKind
{
    Sent,
    WaitForRaldalio,
    UpdateToSend,
    KeptOnBarred,
    NeedsYou,
    SpendAttempt,
    Stop,
}
