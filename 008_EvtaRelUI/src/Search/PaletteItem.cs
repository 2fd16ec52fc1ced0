namespace EvtaRel.UI.Search;

/// <summary>
/// One row in the global palette.
/// </summary>
/// <param name="Kind">What the row is.</param>
/// <param name="Section">The heading it files under.</param>
/// <param name="Icon">A CSS class for the row's icon.</param>
/// <param name="Primary">The main line of the row.</param>
/// <param name="Secondary">An optional line of context.</param>
/// <param name="Chip">A short tag; <c>null</c> when there is nothing to say.</param>
/// <param name="Route">The route the row leads to.</param>
/// <param name="CanOpen">Whether the row can be opened.</param>
/// <param name="ActionKey">Stable key for a fixed row's function. Empty for catalogue rows,
/// whose target lives in <see cref="Route"/>.</param>
public sealed record PaletteItem(
    PaletteItemKind Kind,
    string Section,
    string Icon,
    string Primary,
    string? Secondary = null,
    string? Chip = null,
    string Route = "",
    bool CanOpen = true,
    string ActionKey = "");
