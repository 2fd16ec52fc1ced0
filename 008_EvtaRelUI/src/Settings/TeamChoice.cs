namespace EvtaRel.UI.Settings;

/// <summary>
/// One team an account can open, by its id and its name.
/// </summary>
public sealed record TeamChoice(int? TeamId, string Name);
