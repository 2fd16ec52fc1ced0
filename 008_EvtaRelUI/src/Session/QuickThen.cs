namespace EvtaRel.UI.Session;

/// <summary>What follows a quick sign-in on the lock cover.</summary>
public enum QuickThen
{
    Unlock,
    Resume,
    NotTheirs,
}
