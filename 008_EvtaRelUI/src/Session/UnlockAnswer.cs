namespace EvtaRel.UI.Session;

/// <summary>What the service said to the password typed on the lock cover.</summary>
public enum UnlockAnswer
{
    Accepted,
    WrongPassword,
    NotChecked,
    Paused,
}
