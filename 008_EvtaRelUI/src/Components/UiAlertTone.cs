namespace EvtaRel.UI.Components;

/// <summary>How a <see cref="UiAlert"/> reads.</summary>
public enum UiAlertTone
{
    Info,
}
