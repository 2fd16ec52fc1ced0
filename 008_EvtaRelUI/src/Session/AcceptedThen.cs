namespace EvtaRel.UI.Session;

/// <summary>What follows an accepted password on the lock cover.</summary>
public enum AcceptedThen
{
    Unlock,
    Resume,
    HoldForPress,
}
