namespace EvtaRel.UI.Session;

/// <summary>Why the locked session was ended.</summary>
public enum SessionEndReason
{
    TimedOut,
    TimedOutByRaldalio,
    OpenedElsewhere,
    Tries,
}
