namespace EvtaRel.UI.Components;

/// <summary>Whose contact line a <see cref="Contact"/> shows.</summary>
public enum ContactKind
{
    Client,
}
