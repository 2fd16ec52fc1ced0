namespace EvtaRel.UI.Components;

/// <summary>How a <see cref="UiButton"/> looks: the page's one main action, or any other.</summary>
public enum UiButtonVariant
{
    Default,
    Primary,
}
