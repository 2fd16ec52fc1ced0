/*
 * Partial of a generic Blazor grid component: the parameters it takes from its host, the step that
 * opens the grid in a separate window, and the hand-built render trees for the Arrange tab, the
 * Columns tab and the view-naming form. Each tab reads component state (_group, _sort, _then,
 * _hidden, _dropped, _widths, _naming) and wires its controls to handlers that change that state.
 * The click and change callbacks are bound to this component, so each one leads to a re-render
 * that rebuilds these trees. Sequence numbers are hand-assigned in separate ranges per method, and
 * regions scope the helpers' own numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

public partial class DsDataGrid<TRow> : ComponentBase
{
    /// <summary>
    /// Defaults to an empty array, so the grid has a list to read when the host passes nothing.
    /// </summary>
    [Parameter] public IReadOnlyList<TRow> OptionRows { get; set; } = Array.Empty<TRow>();

    [Parameter] public string? Title { get; set; }
    [Parameter] public string? TableLabel { get; set; }
    [Parameter] public bool ShowTitle { get; set; }

    /// <summary>
    /// Toggle sets for the bar. Null means the host supplies none.
    /// </summary>
    [Parameter] public IReadOnlyList<GridToggle>? BarLifecycle { get; set; }

    [Parameter] public string? Tour { get; set; }

    [Parameter] public GridToolbar? Toolbar { get; set; }

    [Parameter] public bool JoinStrip { get; set; }

    [Parameter] public GridTiles<TRow>? Tiles { get; set; }

    [Parameter] public EventCallback<string> OnTileChange { get; set; }

    [Parameter] public IReadOnlyList<string>? Scopes { get; set; }

    [Parameter] public IReadOnlyList<GridToggle>? BarToggles { get; set; }

    [Parameter] public RenderFragment? BarExtras { get; set; }

    [Parameter] public string? BarNote { get; set; }

    [Parameter] public bool CopyRows { get; set; }

    /// <summary>
    /// Set when this grid is rendering inside a popout window.
    /// </summary>
    [CascadingParameter] public EvtaRel.UI.Services.PopoutWindowContext? PoppedWindow { get; set; }

    /// <summary>
    /// The window key: Title is preferred and StateKey is the fallback. When both are null,
    /// CanPopOut is false and PopOutAsync returns without opening anything.
    /// </summary>
    private string? PopKey => Title ?? StateKey;

    /// <summary>
    /// The popouts service, or null in a host that does not register one.
    /// </summary>
    private EvtaRel.UI.Services.IRecordPopout? GridPopout =>
        GridServices.GetService(typeof(EvtaRel.UI.Services.IRecordPopout))
            as EvtaRel.UI.Services.IRecordPopout;

    /// <summary>
    /// Worth showing at all: the gesture is on, there is a key for the window,
    /// this is not already a popout, and the popouts service can open one.
    /// </summary>
    private bool CanPopOut => PopOut
        && PopKey != null && PoppedWindow == null
        && (GridPopout?.CanPopOut ?? false);

    /// <summary>
    /// Opens this grid in a window of its own. The current URL goes with it.
    /// </summary>
    private async Task PopOutAsync()
    {
        // The key is read once so the checks and the OpenGrid call use the same value.
        var key = PopKey;
        // Stops quietly when there is no key, no popout service, or no NavigationManager in
        // GridServices, so a host without these never fails here.
        if (key == null || GridPopout is not { } popout
            || GridServices.GetService(typeof(NavigationManager)) is not NavigationManager nav) return;

        // Fallback place: ordinal 0 with no page and no tab. It is used when the script module is
        // absent or the interop call throws.
        var place = new GridPlace(0, null, null);
        try
        {
            // Only asks the browser for the grid's page, tab and ordinal once the module has been
            // loaded into _gridModule.
            if (_gridModule is not null)
                place = await _gridModule.InvokeAsync<GridPlace>("gridPlace", _root);
        }
        catch (JSException) { /* without the module there are no tabs to name */ }

        // PathAndQuery drops the scheme and host, so the window opens the same page and query. The
        // width floor is 0 when columns are kept or a Card layout is set; otherwise TrackFloor()
        // sets it.
        popout.OpenGrid(new Uri(nav.Uri).PathAndQuery, EvtaRel.UI.Shell.GridWindowRules.Title(place.Page, place.Tab, Title),
            key, ordinal: place.Ordinal, tab: place.Tab,
            minWidth: (KeepColumns || Card is not null) ? 0 : TrackFloor());
    }

    [Parameter] public string? SearchPlaceholder { get; set; }

    [Parameter] public string? StateKey { get; set; }

    [Parameter] public IReadOnlyList<GridView>? Views { get; set; }

    [Parameter] public string? ViewsKey { get; set; }

    [Parameter] public GridExportOptions? ExportRows { get; set; }

    /// <summary>
    /// Reads every loaded result for the export when the grid is paged.
    /// </summary>
    [Parameter] public Func<Task<IReadOnlyList<TRow>>>? ExportAllRows { get; set; }

    /// <summary>
    /// A named cascading value, so it binds only to a cascade that uses the name GridExportScope,
    /// not to just any cascaded string.
    /// </summary>
    [CascadingParameter(Name = "GridExportScope")] public string? ExportScope { get; set; }

    /// <summary>
    /// Bound by name in the same way, to a cascaded int named ExportSubjectId.
    /// </summary>
    [CascadingParameter(Name = "ExportSubjectId")] public int? ExportSubjectId { get; set; }

    /// <summary>
    /// True when this grid has an export to offer.
    /// </summary>
    private bool OffersExcel => ExportRows is not null
        || (Excel && (PageTotal is null || ExportAllRows is not null));

    /// <summary>
    /// Unnamed cascading parameter, matched by its ExportHub type.
    /// </summary>
    [CascadingParameter] public EvtaRel.UI.Services.ExportHub? Hub { get; set; }

    /// <summary>
    /// The Arrange tab: how rows are grouped, grouped again inside each group,
    /// and sorted.
    /// </summary>
    private void RenderArrangeTab(RenderTreeBuilder builder)
    {
        // GroupFields is read once so the count check and both loops work from the same list.
        var groupFields = GroupFields;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dsg-shtab");
        // With no groupable fields, neither grouping card is drawn and the tab shows only sorting.
        if (groupFields.Count > 0)
        {
            // An empty or null _group means rows are not grouped.
            var grouped = !string.IsNullOrEmpty(_group);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "dsg-card");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "dsg-cardh");
            builder.AddMarkupContent(6, "<span>Group rows by</span>");
            if (grouped)
                builder.AddMarkupContent(7, "<span class=\"dsg-carda\">Grouped</span>");
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "dsg-ops");
            builder.AddAttribute(10, "role", "radiogroup");
            builder.AddAttribute(11, "aria-label", "Group rows by");
            // "No grouping" is the selected choice exactly when no group field is set, so one
            // choice in the radio group is always marked.
            RenderChoice(builder, 12, !grouped, "No grouping",
                EventCallback.Factory.Create<MouseEventArgs>(this, StopGrouping));
            // Every field choice shares sequence 13. RenderChoice opens a region, so each
            // iteration's inner sequences stay separate.
            foreach (var field in groupFields)
            {
                // The key is copied into a local that the click lambda captures for this choice.
                var key = field.Key;
                RenderChoice(builder, 13, _group == key, field.Label,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseGroupAsync(key)));
            }
            builder.CloseElement();
            builder.CloseElement();

            // The nested card needs at least two fields, because the first-level field is left out
            // of its choices.
            if (grouped && NestedGroupingOffered && groupFields.Count > 1)
            {
                // EffectiveGroup2 is an empty string when there is no second level. That empty
                // value marks "Nothing" as chosen.
                var second = EffectiveGroup2;
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "dsg-card");
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "dsg-cardh");
                builder.AddMarkupContent(18, "<span>Then group by</span>");
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "dsg-carda");
                // Names the outer field, for example "Inside each " plus the noun for a Status
                // field.
                builder.AddContent(21, "Inside each " + Noun(FieldFor(_group)));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "dsg-ops");
                builder.AddAttribute(24, "role", "radiogroup");
                builder.AddAttribute(25, "aria-label", "Then group by");
                RenderChoice(builder, 26, second.Length == 0, "Nothing",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => { ChooseGroup2(string.Empty); }));
                // Leaves out the first-level field. With fields Status, Owner and Site grouped by
                // Status, the choices are Nothing, Owner and Site.
                foreach (var field in groupFields.Where(f => f.Key != _group))
                {
                    var key = field.Key;
                    RenderChoice(builder, 27, second == key, field.Label,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => { ChooseGroup2(key); }));
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        // The sort card appears only when at least one field can be sorted.
        if (SortFields.Count > 0)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "dsg-card");
            builder.AddMarkupContent(30, "<div class=\"dsg-cardh\"><span>Sort rows by</span></div>");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "dsg-sortb");
            // The primary picker; choosing its empty option means rows stay in the order they
            // arrive.
            RenderSortRow(builder, _sort, SortFields, "Order they arrive in", true);
            builder.CloseElement();
            // The "Then by" row needs a primary sort to refine. It is left out when sorting is
            // done by the server.
            if (_sort is not null && !ServerSort)
            {
                var sortKey = _sort.Key;
                // A secondary sort on the same key as the primary is shown as none, since it could
                // not change the order.
                var then = _then is not null && _then.Key != sortKey ? _then : null;
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "dsg-sortb");
                builder.AddMarkupContent(35, "<span class=\"dsg-sortl\">Then by</span>");
                // The primary key is taken out of the pool so the secondary picker cannot repeat
                // it.
                RenderSortRow(builder, then, SortFields.Where(f => f.Key != sortKey).ToList(), "Nothing", false);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// One round choice in a radio group: its mark, its label and the click that picks it.
    /// </summary>
    private void RenderChoice(RenderTreeBuilder builder, int sequence, bool on, string label,
        EventCallback<MouseEventArgs> onClick)
    {
        // The region lets callers reuse one sequence number inside loops, while numbers 0 to 13
        // below stay local to each choice.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "dsg-op");
        builder.AddAttribute(3, "role", "radio");
        builder.AddAttribute(4, "aria-checked", on ? "true" : "false");
        // A null value leaves data-on off the button entirely, instead of writing data-on with an
        // empty value.
        builder.AddAttribute(5, "data-on", on ? "1" : null);
        builder.AddAttribute(6, "onclick", onClick);
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "dsg-opm");
        builder.AddAttribute(9, "data-shape", "round");
        // The filled dot is drawn only for the selected choice.
        if (on)
            builder.AddMarkupContent(10, "<i></i>");
        builder.CloseElement();
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "dsg-opl");
        builder.AddContent(13, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A sort picker with, once a field is chosen, the two directions it can run in.
    /// </summary>
    private void RenderSortRow(RenderTreeBuilder builder, GridSort? current, List<Field> pool, string none, bool primary)
    {
        // The field is looked up only when a sort is set. If the key matches no field, no
        // direction buttons are drawn.
        var field = current is null ? null : FieldFor(current.Key);
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "dsg-sortr");
        builder.OpenElement(102, "span");
        builder.AddAttribute(103, "class", "dsg-sel");
        builder.OpenElement(104, "select");
        builder.AddAttribute(105, "aria-label", primary ? "Sort rows by" : "Then by");
        // An empty value selects the leading "none" option when no sort is set.
        builder.AddAttribute(106, "value", current?.Key ?? string.Empty);
        // One handler serves both pickers; the primary flag tells ChooseSortAsync whether to set
        // the first or the second sort.
        builder.AddAttribute(107, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => ChooseSortAsync(e.Value?.ToString() ?? string.Empty, primary)));
        builder.OpenElement(108, "option");
        // A value attribute with no content gives this option an empty value, so picking it sends
        // an empty key.
        builder.AddAttribute(109, "value");
        // With server sorting and a sort already chosen, the primary picker cannot go back to
        // unsorted.
        builder.AddAttribute(110, "disabled", primary && ServerSort && current is not null);
        builder.AddContent(111, none);
        builder.CloseElement();
        foreach (var choice in pool)
        {
            builder.OpenElement(112, "option");
            builder.AddAttribute(113, "value", choice.Key);
            // Marks the option that matches the current key as selected, alongside the select's
            // own value.
            builder.AddAttribute(114, "selected", current?.Key == choice.Key);
            builder.AddContent(115, choice.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(116, "<span class=\"dsg-selc\" aria-hidden=\"true\"><svg width=\"10\" height=\"10\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M4 6.2 8 10l4-3.8\"></path></svg></span>");
        builder.CloseElement();
        // Direction buttons need both a current sort and a known field, because their labels come
        // from that field.
        if (field is not null && current is not null)
        {
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "dsg-md dsg-dir");
            builder.AddAttribute(119, "role", "group");
            builder.AddAttribute(120, "aria-label", "Direction");
            // Two buttons in fixed order, ascending then descending. The one matching
            // current.Descending is pressed.
            foreach (var descending in new[] { false, true })
            {
                builder.OpenElement(121, "button");
                builder.AddAttribute(122, "type", "button");
                builder.AddAttribute(123, "aria-pressed", current.Descending == descending ? "true" : "false");
                builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => ChooseDirectionAsync(primary, descending)));
                // Direction gives the field's own wording for the chosen direction, with its first
                // letter made a capital.
                builder.AddContent(125, Capital(Direction(field, descending)));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The Columns tab: which columns show, their order, and the ways back to the
    /// full, fitted or original set.
    /// </summary>
    private void RenderColumnsTab(RenderTreeBuilder builder)
    {
        // Drawable is read once so the count, the loop and the last-row check use the same list.
        var columns = Drawable;
        // Counts columns that are neither hidden nor dropped for lack of room. With 8 columns, 3
        // hidden and 2 dropped, the header reads "3 of 8".
        var shown = columns.Count(c => !_hidden.Contains(c.Key) && !_dropped.Contains(c.Key));
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "dsg-shtab");
        builder.OpenElement(202, "div");
        builder.AddAttribute(203, "class", "dsg-card");
        builder.OpenElement(204, "div");
        builder.AddAttribute(205, "class", "dsg-cardh");
        builder.AddMarkupContent(206, "<span>Columns shown</span>");
        builder.OpenElement(207, "span");
        builder.AddAttribute(208, "class", "dsg-carda");
        builder.AddContent(209, $"{shown} of {columns.Count}");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "class", "dsg-ops");
        builder.AddAttribute(212, "role", "group");
        builder.AddAttribute(213, "aria-label", "Columns shown");
        builder.AddAttribute(214, "tabindex", "-1");
        // Keeps a reference to the list element in _columnsList so code can reach it later.
        builder.AddElementReferenceCapture(215, element => _columnsList = element);
        for (var index = 0; index < columns.Count; index++)
        {
            var column = columns[index];
            var dropped = _dropped.Contains(column.Key);
            // The first column is pinned and its checkbox disabled, unless it was dropped for lack
            // of room.
            var pinned = index == 0 && !dropped;
            // Dropped columns always show as off. The first column shows as on even when it is in
            // _hidden.
            var on = !dropped && (index == 0 || !_hidden.Contains(column.Key));
            builder.OpenElement(216, "div");
            builder.AddAttribute(217, "class", "dsg-oprow");
            // Keying each row by column key makes Blazor move existing rows when the order
            // changes, instead of rewriting their contents in place.
            builder.SetKey(column.Key);
            builder.OpenElement(218, "button");
            builder.AddAttribute(219, "type", "button");
            builder.AddAttribute(220, "class", "dsg-op");
            builder.AddAttribute(221, "role", "checkbox");
            builder.AddAttribute(222, "aria-checked", on ? "true" : "false");
            builder.AddAttribute(223, "data-on", on ? "1" : null);
            builder.AddAttribute(224, "disabled", pinned);
            // One click handler for every column, so the kind of toggle is up to ToggleColumn.
            builder.AddAttribute(225, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => { ToggleColumn(column.Key); }));
            builder.OpenElement(226, "span");
            builder.AddAttribute(227, "class", "dsg-opm");
            builder.AddContent(228, on ? "✓" : "");
            builder.CloseElement();
            builder.OpenElement(229, "span");
            builder.AddAttribute(230, "class", "dsg-opl");
            builder.AddContent(231, column.Label);
            builder.CloseElement();
            if (pinned)
                builder.AddMarkupContent(232, "<span class=\"dsg-opn\">Always</span>");
            else if (dropped)
                builder.AddMarkupContent(233, "<span class=\"dsg-opn\">No room</span>");
            builder.CloseElement();
            // The first column gets no move buttons, since it stays first.
            if (index > 0)
            {
                builder.OpenElement(234, "button");
                builder.AddAttribute(235, "type", "button");
                builder.AddAttribute(236, "class", "dsg-opmove");
                builder.AddAttribute(237, "aria-label", "Move " + column.Label + " up");
                builder.AddAttribute(238, "title", "Move " + column.Label + " up");
                // Moving up is marked unavailable on the second row because only the pinned first
                // column is above it. aria-disabled does not block the click, so MoveColumnBy
                // still receives it.
                builder.AddAttribute(239, "aria-disabled", index == 1 ? "true" : null);
                builder.AddAttribute(240, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => { MoveColumnBy(column.Key, -1); }));
                builder.AddContent(241, "↑");
                builder.CloseElement();
                builder.OpenElement(242, "button");
                builder.AddAttribute(243, "type", "button");
                builder.AddAttribute(244, "class", "dsg-opmove");
                builder.AddAttribute(245, "aria-label", "Move " + column.Label + " down");
                builder.AddAttribute(246, "title", "Move " + column.Label + " down");
                // Moving down is likewise marked unavailable on the last row.
                builder.AddAttribute(247, "aria-disabled", index == columns.Count - 1 ? "true" : null);
                builder.AddAttribute(248, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => { MoveColumnBy(column.Key, 1); }));
                builder.AddContent(249, "↓");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        // The note appears only when some columns did not fit.
        if (_dropped.Count > 0)
            builder.AddMarkupContent(250, "<div class=\"dsg-shnote\">This window has no room for every column. Tick one to add it, and the list scrolls sideways if it needs to.</div>");
        // Each link is offered only when it has something to undo: hidden or dropped columns,
        // custom widths, or a changed arrangement.
        if (_hidden.Count > 0 || _dropped.Count > 0)
            RenderColumnsLink(builder, 251, "Show every column", ShowEveryColumn);
        if (_widths.Count > 0)
            RenderColumnsLink(builder, 252, "Fit every column", FitEveryColumn);
        if (ColumnsChanged)
            RenderColumnsLink(builder, 253, "Reset columns", ResetColumns);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A link under the column list that changes the columns without losing the scroll place.
    /// </summary>
    private void RenderColumnsLink(RenderTreeBuilder builder, int sequence, string label, Action change)
    {
        // The region keeps sequence numbers 0 to 4 local, so three links can sit at sequences 251
        // to 253.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "dsg-shlink");
        // Passes the change through AndKeepPlaceAsync rather than calling it directly, so the
        // scroll place is kept.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => AndKeepPlaceAsync(change)));
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The small form that names the current arrangement as a view.
    /// </summary>
    private void RenderNameForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(300, "form");
        builder.AddAttribute(301, "class", "dsg-vname");
        // Saving runs on form submit, so pressing Enter in the field saves just as the Save button
        // does.
        builder.AddAttribute(302, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, SaveNamedAsync));
        // Stops the browser's default form submission, which would otherwise reload or navigate
        // away.
        builder.AddEventPreventDefaultAttribute(303, "onsubmit", true);
        builder.OpenElement(304, "input");
        // _naming holds the name being typed.
        builder.AddAttribute(305, "value", _naming);
        builder.AddAttribute(306, "placeholder", "Name this view");
        builder.AddAttribute(307, "aria-label", "View name");
        builder.AddAttribute(308, "maxlength", "60");
        // Updates _naming on every keystroke, so the Save button's disabled state tracks the text
        // as it is typed.
        builder.AddAttribute(309, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => { _naming = e.Value?.ToString() ?? string.Empty; }));
        // Keeps the input in _nameInput so code can reach it later.
        builder.AddElementReferenceCapture(310, element => _nameInput = element);
        builder.CloseElement();
        builder.OpenElement(311, "button");
        builder.AddAttribute(312, "type", "submit");
        // A blank or whitespace-only name cannot be saved.
        builder.AddAttribute(313, "disabled", string.IsNullOrWhiteSpace(_naming));
        builder.AddContent(314, "Save");
        builder.CloseElement();
        builder.OpenElement(315, "button");
        builder.AddAttribute(316, "type", "button");
        builder.AddAttribute(317, "class", "dsg-vcancel");
        // Cancel sets _naming to null rather than to an empty string.
        builder.AddAttribute(318, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => { _naming = null; }));
        builder.AddContent(319, "Cancel");
        builder.CloseElement();
        builder.CloseElement();
    }
}
