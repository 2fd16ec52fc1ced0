/*
 * Renders a search box, optional saved-view chips, a filterable column of group checkboxes and a
 * column of item checkboxes, all driven by a set of ticked item ids that the parent owns. The
 * component never changes Ticked itself. Each toggle or clear builds a new set, through TickRules
 * or a fresh HashSet, and hands it to TickedChanged, so the screen changes only once the parent
 * passes that set back in. OnParametersSet rebuilds an id lookup of Items, which group state,
 * counts and group toggles read while rendering. Typing updates the local filter at once and, when
 * OnSearch is bound, fires it only after a 250ms pause.
 */
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>
/// Two lists — groups and a flat list — filtered in place, each group an indeterminate
/// tick.
/// </summary>
public class DsTickList : ComponentBase
{
    [Parameter] public IReadOnlyList<TickGroup> Groups { get; set; } = Array.Empty<TickGroup>();
    [Parameter] public IReadOnlyList<TickItem> Items { get; set; } = Array.Empty<TickItem>();
    /// <summary>Ticked items.</summary>
    [Parameter] public IReadOnlySet<int> Ticked { get; set; } = new HashSet<int>();
    /// <summary>
    /// Receives a new set on every toggle or clear; unless the parent binds it back into Ticked,
    /// clicks change nothing on screen.
    /// </summary>
    [Parameter] public EventCallback<IReadOnlySet<int>> TickedChanged { get; set; }

    [Parameter] public string GroupsLabel { get; set; } = "Groups";
    [Parameter] public string ItemsLabel { get; set; } = "Items";
    [Parameter] public string SearchPlaceholder { get; set; } = "Search";

    /// <summary>The page's natural id for the search box — the page owns its labels.</summary>
    [Parameter] public string? SearchId { get; set; }

    /// <summary>
    /// Saved views — named ticked sets. Empty is the default, and when empty the chips do
    /// not render. Counts are what the parent computes.
    /// </summary>
    [Parameter] public IReadOnlyList<TickSaved> Saved { get; set; } = Array.Empty<TickSaved>();
    [Parameter] public string SavedLabel { get; set; } = "Saved";

    /// <summary>
    /// Fires once the search has gone quiet for 250ms, rather than on every keystroke. The
    /// box still filters as you type; the caller that fetches waits for you to stop.
    /// </summary>
    [Parameter] public EventCallback<string> OnSearch { get; set; }

    /// <summary>
    /// Open a saved view. Has to reach the <i>caller</i>: the ticked set is theirs.
    /// </summary>
    [Parameter] public EventCallback<string> OnUseSaved { get; set; }
    [Parameter] public EventCallback<string> OnDropSaved { get; set; }

    /// <summary>Beneath the lists — what the ticked set <i>means</i>, which this cannot know.</summary>
    [Parameter] public RenderFragment? Note { get; set; }

    /// <summary>
    /// Raw, untrimmed text of the box; both columns filter on it during each render, so a keystroke
    /// narrows the lists without waiting for OnSearch.
    /// </summary>
    private string _q = "";
    /// <summary>
    /// The pending debounce delay, replaced by each keystroke that reaches the OnSearch path.
    /// </summary>
    private CancellationTokenSource? _wait;
    /// <summary>
    /// Id-to-item lookup read by group state, counts, tickability and group toggles.
    /// </summary>
    private IReadOnlyDictionary<int, TickItem> _items = new Dictionary<int, TickItem>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ds-tick");

        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "class", "ds-input ds-tick-q");
        builder.AddAttribute(4, "id", SearchId);
        builder.AddAttribute(5, "type", "search");
        builder.AddAttribute(6, "value", _q);
        // Each input event runs TypedAsync, which sets _q first; the re-render after the handler
        // applies the filter.
        builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, TypedAsync));
        builder.AddAttribute(8, "placeholder", SearchPlaceholder);
        builder.AddAttribute(9, "aria-label", SearchPlaceholder);
        builder.AddAttribute(10, "autocomplete", "off");
        builder.AddAttribute(11, "spellcheck", "false");
        builder.CloseElement();

        if (Saved.Count > 0)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "ds-tick-saved");
            builder.AddAttribute(14, "role", "group");
            builder.AddAttribute(15, "aria-label", SavedLabel);
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "ds-tick-saved-l");
            builder.AddAttribute(18, "aria-hidden", "true");
            builder.AddContent(19, SavedLabel);
            builder.AddContent(20, ":");
            builder.CloseElement();
            foreach (var view in Saved)
            {
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "ds-tick-save");
                // Keyed by name so each chip keeps its identity when views are added or removed.
                builder.SetKey(view.Name);

                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "type", "button");
                builder.AddAttribute(25, "class", "ds-tick-save-use");
                builder.AddAttribute(26, "title",
                    $"Show {view.Name}: {view.Count} {(view.Count == 1 ? "person" : "people")}");
                builder.AddAttribute(27, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OnUseSaved.InvokeAsync(view.Name)));
                builder.AddContent(28, view.Name);
                builder.CloseElement();
                builder.AddMarkupContent(29, "\n");

                builder.OpenElement(30, "button");
                builder.AddAttribute(31, "type", "button");
                builder.AddAttribute(32, "class", "ds-tick-save-x");
                builder.AddAttribute(33, "aria-label", "Remove the view " + view.Name);
                builder.AddAttribute(34, "title", "Remove");
                builder.AddAttribute(35, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDropSaved.InvokeAsync(view.Name)));
                builder.AddMarkupContent(36, "✕");
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "ds-tick-cols");

        // The groups column exists only when groups were passed; once it exists, a search that
        // filters out every group shows a message instead of removing the column.
        if (Groups.Count > 0)
        {
            // Groups match on name alone, with no sub-line, unlike items below.
            var groups = Groups.Where(g => TickRules.Matches(_q, g.Name, null)).ToList();
            builder.OpenElement(39, "section");
            builder.AddAttribute(40, "class", "ds-tick-col");
            builder.AddAttribute(41, "aria-label", GroupsLabel);
            builder.OpenElement(42, "h3");
            builder.AddAttribute(43, "class", "ds-tick-h");
            builder.AddContent(44, GroupsLabel);
            builder.CloseElement();
            builder.AddMarkupContent(45, "\n");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "ds-tick-list");
            foreach (var group in groups)
            {
                // State is worked out from the full lookup and ticked set, not from the
                // search-filtered items. All renders as checked, Some as indeterminate, and any
                // other state as clear.
                var state = TickRules.State(group, _items, Ticked);
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "ds-tick-row");
                builder.AddAttribute(50, "data-group", "1");
                builder.SetKey(group.Key);
                builder.OpenComponent<DsInputCheckbox>(51);
                builder.AddComponentParameter(52, "Label", group.Name);
                builder.AddComponentParameter(53, "Checked", state == TickState.All);
                builder.AddComponentParameter(54, "Indeterminate", state == TickState.Some);
                // A group for which TickRules.Tickable yields nothing is disabled.
                builder.AddComponentParameter(55, "Disabled", !TickRules.Tickable(group, _items).Any());
                // The new checkbox value is ignored; TickRules.Toggle decides the next set from
                // the group, the lookup and the current ticks.
                builder.AddComponentParameter(56, "CheckedChanged",
                    EventCallback.Factory.Create<bool>(this, (bool _) => ToggleAsync(group)));
                builder.AddAttribute(57, "ChildContent", (RenderFragment)(sub =>
                {
                    sub.OpenElement(58, "span");
                    sub.AddAttribute(59, "class", "ds-tick-sub");
                    // The sub-line shows TickRules.Count for the group against the current ticks.
                    sub.AddContent(60, TickRules.Count(group, _items, Ticked));
                    sub.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (groups.Count == 0)
            {
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "ds-tick-none");
                builder.AddContent(63, "No ");
                // With the default label this reads "No groups match".
                builder.AddContent(64, GroupsLabel.ToLowerInvariant());
                builder.AddContent(65, " match");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(66, "section");
        builder.AddAttribute(67, "class", "ds-tick-col");
        builder.AddAttribute(68, "aria-label", ItemsLabel);
        builder.OpenElement(69, "h3");
        builder.AddAttribute(70, "class", "ds-tick-h");
        builder.AddContent(71, ItemsLabel);
        builder.AddMarkupContent(72, "\n");
        builder.OpenElement(73, "span");
        builder.AddAttribute(74, "class", "ds-tick-n");
        builder.AddAttribute(75, "role", "status");
        // Counts the whole ticked set, including ids the search hides.
        builder.AddContent(76, Ticked.Count);
        builder.AddContent(77, " ticked");
        builder.CloseElement();
        // Clear appears only when something is ticked, and it sends a fresh empty set rather than
        // emptying Ticked.
        if (Ticked.Count > 0)
        {
            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "type", "button");
            builder.AddAttribute(80, "class", "ds-btn-text ds-tick-clear");
            builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
            builder.AddContent(82, "Clear");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(83, "\n");

        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "ds-tick-list");
        // Items match on name and sub-line.
        var shown = Items.Where(i => TickRules.Matches(_q, i.Name, i.Sub)).ToList();
        foreach (var item in shown)
        {
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "ds-tick-row");
            // Blazor leaves out an attribute whose value is null, so only locked rows carry
            // data-locked.
            builder.AddAttribute(88, "data-locked", item.Locked ? "1" : null);
            builder.SetKey(item.Id);
            builder.OpenComponent<DsInputCheckbox>(89);
            builder.AddComponentParameter(90, "Label", item.Name);
            // A locked item always renders unchecked and disabled, even when its id is in Ticked.
            builder.AddComponentParameter(91, "Checked", !item.Locked && Ticked.Contains(item.Id));
            builder.AddComponentParameter(92, "Disabled", item.Locked);
            // As with groups, the event's value is ignored and TickRules.Toggle derives the next
            // set from the item.
            builder.AddComponentParameter(93, "CheckedChanged",
                EventCallback.Factory.Create<bool>(this, (bool _) => ToggleAsync(item)));
            builder.AddAttribute(94, "ChildContent", (RenderFragment)(sub =>
            {
                sub.OpenElement(95, "span");
                sub.AddAttribute(96, "class", "ds-tick-sub");
                // A locked item shows its LockedWhy reason and falls back to Sub when no reason is
                // given.
                sub.AddContent(97, item.Locked ? item.LockedWhy ?? item.Sub : item.Sub);
                sub.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        if (shown.Count == 0)
        {
            builder.OpenElement(98, "span");
            builder.AddAttribute(99, "class", "ds-tick-none");
            // Trimmed so a query of only spaces counts as no query: "  " reads "Nobody to list",
            // not "Nobody found".
            builder.AddContent(100, _q.Trim().Length > 0 ? "Nobody found" : "Nobody to list");
            builder.CloseElement();
        }
        // The Note sits inside the items list, after the rows or the empty message.
        builder.AddContent(101, Note);
        builder.CloseElement();

        // These close the items section, the columns and the outer div, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Items that share an id collapse to the first: ids 3, 3, 5 give a lookup with keys 3 and 5,
    /// holding the first item with id 3.
    /// </summary>
    protected override void OnParametersSet() =>
        // On any change, not only the first, for the same reason the ticked set is taken
        // per-frame in the caller: what can be ticked is data that arrives.
        _items = Items.GroupBy(i => i.Id).ToDictionary(g => g.Key, g => g.First());

    private async Task TypedAsync(ChangeEventArgs e)
    {
        // The filter text is stored before any early return, so local filtering works even when
        // OnSearch is unbound.
        _q = e.Value?.ToString() ?? "";
        // Without a listener there is nothing to debounce, so no token is created.
        if (!OnSearch.HasDelegate) return;

        // Supersede, do not queue: a query that has been overtaken must not run after.
        _wait?.Cancel();
        // The local copy is the token this call waits on, because _wait may be replaced by a later
        // keystroke in the meantime.
        var wait = _wait = new CancellationTokenSource();
        // Example: typing "a" and then "ab" 100ms later cancels the first wait, and only "ab"
        // reaches OnSearch, about 250ms after the second keystroke.
        try { await Task.Delay(250, wait.Token); }
        catch (TaskCanceledException) { return; }
        // Reads _q when the delay ends and trims it, so " ab " is sent as "ab".
        await OnSearch.InvokeAsync(_q.Trim());
    }

    /// <summary>
    /// Group toggles also pass the id lookup; item toggles need only the item and the current set.
    /// </summary>
    private Task ToggleAsync(TickGroup g) => TickedChanged.InvokeAsync(TickRules.Toggle(g, _items, Ticked));
    private Task ToggleAsync(TickItem i)  => TickedChanged.InvokeAsync(TickRules.Toggle(i, Ticked));
    private Task ClearAsync()              => TickedChanged.InvokeAsync(new HashSet<int>());
}
