namespace EvtaRel.UI.Updates;

/// <summary>When an update is being offered.</summary>
public enum UpdateMoment
{
    Launch,
    RestartNow,
}
