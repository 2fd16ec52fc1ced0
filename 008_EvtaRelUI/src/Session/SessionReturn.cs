namespace EvtaRel.UI.Session;

/// <summary>What coming back to the session did to the lock cover.</summary>
public enum SessionReturn
{
    Nothing,
    Covered,
    AlreadyCovered,
    Ended,
}
