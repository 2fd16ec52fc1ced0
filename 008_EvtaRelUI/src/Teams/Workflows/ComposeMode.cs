namespace EvtaRel.UI.Teams.Workflows;

/// <summary>Which way a new team is made from existing ones.</summary>
public enum ComposeMode
{
    Clone,
    Merge,
    Split,
}
