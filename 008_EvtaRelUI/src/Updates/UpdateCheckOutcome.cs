namespace EvtaRel.UI.Updates;

/// <summary>What a check for an update found.</summary>
public enum UpdateCheckOutcome
{
    UpToDate,
    Available,
    Unreachable,
    Failed,
    Disabled,
}
