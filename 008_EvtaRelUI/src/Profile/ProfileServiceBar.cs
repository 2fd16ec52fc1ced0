namespace EvtaRel.UI.Profile;

/// <summary>
/// A chip in the bar of the profile's employment sub-tab.
/// </summary>
public sealed record ServiceBarChip(
    string Key,
    string Name,
    string Dates,
    string Line,
    string Short,
    bool Picked,
    string? Lead = null,
    string? Hover = null,
    bool Current = true);

/// <summary>
/// An item in the profile's service bar.
/// </summary>
public sealed record ServiceBarItem(
    string Key,
    string Title,
    string Line,
    bool Picked = false);
