using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components;

/// <summary>
/// Single-pick dropdown: a trigger button that opens a <c>popover</c> panel listing grouped
/// options, optionally in several columns and with a search box that filters them in place.
/// <para>
/// The component owns the popover's id, so a consumer supplies only the options. Searching is
/// component state: typing filters the rows, and toggling the panel or picking an option resets it.
/// </para>
/// </summary>
public partial class DsPick : ComponentBase
{
    /// <summary>The current value, matched against <see cref="Option.Key"/>. Two-way.</summary>
    [Parameter] public string? Value { get; set; }

    /// <summary>Raised with the chosen option's key.</summary>
    [Parameter] public EventCallback<string?> ValueChanged { get; set; }

    /// <summary>The label prefixed in the closed pick, when there is one.</summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>
    /// Overrides the displayed value outright, ahead of either the matched option's label or
    /// <c>—</c>.
    /// </summary>
    [Parameter] public string? Text { get; set; }

    /// <summary>When set, the root carries <c>data-name="1"</c>.</summary>
    [Parameter] public bool Name { get; set; }

    /// <summary>The search box's placeholder and <c>aria-label</c>; the box is omitted when it is unset.</summary>
    [Parameter] public string? SearchLabel { get; set; }

    /// <summary>
    /// Foot text for the panel, when there is some. Unset, the foot zone is not rendered.
    /// </summary>
    [Parameter] public string? Foot { get; set; }

    /// <summary>Extra classes for the root.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Text for a plain text trigger that replaces the closed pick entirely; it still opens the panel.
    /// </summary>
    [Parameter] public string? Action { get; set; }

    /// <summary>The trigger's title, also the panel's accessible name.</summary>
    [Parameter] public string Title { get; set; } = "Pick";

    /// <summary>
    /// Panel columns for the option list (<c>data-cols</c>, rendered only above 1). Default 1.
    /// </summary>
    [Parameter] public int Columns { get; set; } = 1;

    /// <summary>
    /// The options, in groups. Groups without options are not rendered; a group with no
    /// <see cref="Group.Heading"/> renders without a heading.
    /// <para><see cref="Match"/> is case-insensitive: a group whose heading matches is kept whole,
    /// otherwise its options are tested against their label.</para>
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<Group> Groups { get; set; } = Array.Empty<Group>();

    /// <summary>Status text shown when no option matches.</summary>
    [Parameter] public string? NoMatch { get; set; } = "Nothing matches the search.";

    /// <summary>
    /// Each instance gets its own popover id so several picks on one page open only their own
    /// panel; eight hex digits of a new GUID keep the id short.
    /// </summary>
    private readonly string _id = "ds-pick-" + Guid.NewGuid().ToString("N").Substring(0, 8);

    private string _q = string.Empty;

    /// <summary>
    /// Takes the first option, across all groups, whose key equals Value; a null Value matches an
    /// option only if its key is null.
    /// </summary>
    private Option? Picked => Groups.SelectMany(g => g.Options).FirstOrDefault(o => o.Key == Value);

    /// <summary>
    /// Text wins even when it is empty, because only null falls through to the matched label and
    /// then to the dash.
    /// </summary>
    private string Shown => Text ?? Picked?.Label ?? "—";

    /// <summary>Filters the groups by the search text; empty groups are dropped.</summary>
    public static List<Group> Match(IReadOnlyList<Group> groups, string? search)
    {
        var q = (search ?? string.Empty).Trim();
        if (q.Length == 0)
        {
            // With no search text, groups still pass through this filter so empty groups are
            // dropped the same way as during a search.
            return groups.Where(g => g.Options.Count > 0).ToList();
        }

        // A heading match keeps the group's original record and every option; otherwise a copy is
        // made with only the label matches, so the caller's groups are never changed.
        return groups
            .Select(g => g.Heading is { } heading && heading.Contains(q, StringComparison.OrdinalIgnoreCase)
                ? g
                : g with { Options = g.Options.Where(o => o.Label.Contains(q, StringComparison.OrdinalIgnoreCase)).ToList() })
            .Where(g => g.Options.Count > 0)
            .ToList();
    }

    private void Toggled()
    {
        // The toggle event fires on both open and close, so the search is cleared whichever way
        // the panel changes.
        _q = string.Empty;
    }

    private Task PickAsync(string key)
    {
        // Cleared before raising the callback so that the re-render after the pick shows the full
        // list again.
        _q = string.Empty;
        return ValueChanged.InvokeAsync(key);
    }

    /// <summary>One pickable row.</summary>
    public sealed record Option(string Key, string Label, string? Note = null, string? Tone = null, string? Line = null);

    /// <summary>A bucket of options under an optional heading.</summary>
    public sealed record Group(string? Heading, IReadOnlyList<Option> Options);
}
