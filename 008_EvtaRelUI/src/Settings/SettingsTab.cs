namespace EvtaRel.UI.Settings;

/// <summary>The tabs of the personal settings page.</summary>
public enum SettingsTab
{
    Preferences,
    ThisComputer,
    Linked,
    Feedback,
}
