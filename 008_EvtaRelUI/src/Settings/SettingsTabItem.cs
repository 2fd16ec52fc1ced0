using EvtaRel.UI;

namespace EvtaRel.UI.Settings;

/// <summary>
/// One line of the settings menu: which setting, where it lives as text, what it is called, what it is for, and
/// the small picture that stands for it.
/// </summary>
/// <param name="Icon">One character from the app's own symbol font, or none.</param>
/// <param name="Note">The line under the title.</param>
public sealed record SettingsTabItem(SettingsTab Key, string RouteKey, string Label, string Icon, string Note);
