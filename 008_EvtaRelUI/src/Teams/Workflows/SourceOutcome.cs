namespace EvtaRel.UI.Teams.Workflows;

/// <summary>What happens to a source team once it is merged into a new one.</summary>
public enum SourceOutcome
{
    Archive,
    KeepAsEmpty,
    KeepAsIs,
}
