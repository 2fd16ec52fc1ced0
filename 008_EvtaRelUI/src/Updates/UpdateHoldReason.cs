namespace EvtaRel.UI.Updates;

/// <summary>What holds an update back.</summary>
public enum UpdateHoldReason
{
    None,
    Checking,
    OpenForms,
    UnconfirmedWrite,
    WaitingItems,
    Decline,
}
