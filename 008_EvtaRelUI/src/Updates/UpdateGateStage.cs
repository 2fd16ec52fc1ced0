namespace EvtaRel.UI.Updates;

/// <summary>What the update gate is doing.</summary>
public enum UpdateGateStage
{
    Idle,
    Checking,
    Downloading,
    Installing,
}
