/*
 * Renders one tab of the property register as a single data grid, choosing the row type, columns,
 * first sort or grouping, and component key from the tab and the current lens. OnParametersSet
 * filters the lens's base items down to the picked kind and builds the row list that
 * BuildRenderTree then hands to the grid. Both methods switch on the same Reading value, so the
 * rows built always match the grid shown. Clicks leave through OnOpen as a PropFrame naming an
 * item, a holder or a booking. Kind picks and searches leave through OnPickKind and OnSearch, and
 * the parent changes the lens and sends it back.
 */
using Raldalio.Client.Property;
using Raldalio.Core.Property;
using EvtaRel.UI.Components;
using EvtaRel.UI.Property.Drawer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static Raldalio.Client.Property.PropertyExport;

namespace EvtaRel.UI.Property;

/// <summary>One tab of the property register: a <see cref="DsDataGrid{TRow}"/>
/// per tab, so search, sorting, hiding, resizing, the column menu, the export
/// and the remembered view all come from the one grid component; the register
/// keeps only what is its own, the columns, the rows, the open action, and the
/// kind tiles on the bar. Opening a row opens the item drawer; opening a holder
/// opens their account drawer.</summary>
public class PropertyListPane : ComponentBase
{
    /// <summary>
    /// Feeds the row builders and the empty titles, names kinds on the holder chips, and supplies
    /// Today for every time span.
    /// </summary>
    [Parameter, EditorRequired] public PropertyIndex Index { get; set; } = null!;
    /// <summary>
    /// Read for the query, kind id, office id and base item set. The pane only reads it. Changes
    /// come back through new parameters after a callback.
    /// </summary>
    [Parameter, EditorRequired] public PropertyLens Lens { get; set; } = null!;
    /// <summary>
    /// Receives frames of three shapes: "item" with an item id, "holder" with a user id, and
    /// "booking" with a booking id.
    /// </summary>
    [Parameter] public EventCallback<PropFrame> OnOpen { get; set; }
    [Parameter, EditorRequired] public PropertyKindTiles Kinds { get; set; } = null!;
    /// <summary>
    /// Gets whatever PropertyKindBar.KindOf makes of the picked tile value. It is typed int? so it
    /// can carry no kind at all.
    /// </summary>
    [Parameter] public EventCallback<int?> OnPickKind { get; set; }
    /// <summary>
    /// This is a nullable EventCallback, so a null value can be told apart from an unset callback.
    /// KindTiles uses that difference to decide whether to offer the new-kind action.
    /// </summary>
    [Parameter] public EventCallback? OnAddKind { get; set; }
    [Parameter] public RenderFragment? BarExtras { get; set; }
    /// <summary>
    /// BarExtras, BarToggles and BarNote go unchanged to whichever grid is shown.
    /// </summary>
    [Parameter] public IReadOnlyList<GridToggle>? BarToggles { get; set; }
    [Parameter] public EventCallback<string> OnSearch { get; set; }
    [Parameter] public string? BarNote { get; set; }

    /// <summary>
    /// Each branch uses its own range of sequence numbers (2–19, 20–38, 39–57, 58–76, 77–93). When
    /// the tab changes, the diff therefore never pairs one grid's parameters with another's.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "pp-gridslot");
        // The switch is on Reading, not Tab. With a kind picked, the "out" tab shows item rows
        // instead of holder rows.
        switch (Reading)
        {
            case "all":
                b.OpenComponent<DsDataGrid<PropertyItemRow>>(2);
                b.AddComponentParameter(3, "StateKey", "property.all"); b.AddComponentParameter(4, "Toolbar", GridToolbar.Full);
                b.AddComponentParameter(5, "Tiles", KindTiles<PropertyItemRow>()); b.AddComponentParameter(6, "BarExtras", BarExtras);
                b.AddComponentParameter(7, "BarToggles", BarToggles); b.AddComponentParameter(8, "BarNote", BarNote);
                // The cast matches the grid's parameter type. The list passed is the one
                // OnParametersSet just rebuilt.
                b.AddComponentParameter(9, "Columns", _allColumns); b.AddComponentParameter(10, "Rows", (IReadOnlyList<PropertyItemRow>)_items);
                b.AddComponentParameter(11, "RowKey", (Func<PropertyItemRow, object>)(r => r.Id));
                // The grid shows the lens's query. Each edit goes to OnSearch, and the text shown
                // changes only once the parent sends a new Lens.Query.
                b.AddComponentParameter(12, "SearchText", Lens.Query); b.AddComponentParameter(13, "OnSearchChanged", EventCallback.Factory.Create<string>(this, OnSearch));
                b.AddComponentParameter(14, "SearchPlaceholder", SearchWords); b.AddComponentParameter(15, "InitialSort", new GridSort("kind", false));
                b.AddComponentParameter(16, "OnRowClick", EventCallback.Factory.Create<PropertyItemRow>(this, r => Open(r.Id)));
                b.AddComponentParameter(17, "CountNoun", new GridCountNoun("item", "items"));
                b.AddComponentParameter(18, "EmptyTitle", PropertyRows.EmptyTitle("Nothing", "No property", Index, Lens));
                b.AddComponentParameter(19, "EmptyNote", PropertyRows.EmptyNote(Lens));
                // The key carries the kind, so picking another kind makes Blazor discard the grid
                // and build a fresh one instead of patching it. A null KindId adds nothing to the
                // string: no kind gives "all", and kind 3 gives "all3".
                b.SetKey("all" + Lens.KindId);
                b.CloseComponent();
                break;
            case "out":
                b.OpenComponent<DsDataGrid<PropertyHolderRow>>(20);
                b.AddComponentParameter(21, "StateKey", "property.out"); b.AddComponentParameter(22, "Toolbar", GridToolbar.Full);
                b.AddComponentParameter(23, "Tiles", KindTiles<PropertyHolderRow>()); b.AddComponentParameter(24, "BarExtras", BarExtras);
                b.AddComponentParameter(25, "BarToggles", BarToggles); b.AddComponentParameter(26, "BarNote", BarNote);
                b.AddComponentParameter(27, "Columns", _holderColumns); b.AddComponentParameter(28, "Rows", (IReadOnlyList<PropertyHolderRow>)_holders);
                // Holder rows have no item id, so they are told apart by their own Key.
                b.AddComponentParameter(29, "RowKey", (Func<PropertyHolderRow, object>)(r => r.Key));
                b.AddComponentParameter(30, "SearchText", Lens.Query); b.AddComponentParameter(31, "OnSearchChanged", EventCallback.Factory.Create<string>(this, OnSearch));
                // The first sort uses the "oldest" column, whose SortValue is the holder's
                // OldestDays.
                b.AddComponentParameter(32, "SearchPlaceholder", SearchWords); b.AddComponentParameter(33, "InitialSort", new GridSort("oldest", true));
                // The row click goes to OpenHolder, which picks the holder or item frame.
                b.AddComponentParameter(34, "OnRowClick", EventCallback.Factory.Create<PropertyHolderRow>(this, OpenHolder));
                b.AddComponentParameter(35, "CountNoun", new GridCountNoun("holder", "holders"));
                b.AddComponentParameter(36, "Note", "One row per person or office holding something. Click an item to open it.");
                b.AddComponentParameter(37, "EmptyTitle", PropertyRows.EmptyTitle("Nothing out", "Nothing is out", Index, Lens));
                b.AddComponentParameter(38, "EmptyNote", PropertyRows.EmptyNote(Lens));
                // The key is constant because this branch runs only when no kind is picked, so
                // there is no kind to add to it.
                b.SetKey("out");
                b.CloseComponent();
                break;
            case "outItems":
                b.OpenComponent<DsDataGrid<PropertyItemRow>>(39);
                b.AddComponentParameter(40, "StateKey", "property.outItems"); b.AddComponentParameter(41, "Toolbar", GridToolbar.Full);
                b.AddComponentParameter(42, "Tiles", KindTiles<PropertyItemRow>()); b.AddComponentParameter(43, "BarExtras", BarExtras);
                b.AddComponentParameter(44, "BarToggles", BarToggles); b.AddComponentParameter(45, "BarNote", BarNote);
                b.AddComponentParameter(46, "Columns", _outItemColumns); b.AddComponentParameter(47, "Rows", (IReadOnlyList<PropertyItemRow>)_items);
                b.AddComponentParameter(48, "RowKey", (Func<PropertyItemRow, object>)(r => r.Id));
                b.AddComponentParameter(49, "SearchText", Lens.Query); b.AddComponentParameter(50, "OnSearchChanged", EventCallback.Factory.Create<string>(this, OnSearch));
                b.AddComponentParameter(51, "SearchPlaceholder", SearchWords); b.AddComponentParameter(52, "InitialSort", new GridSort("out", true));
                b.AddComponentParameter(53, "OnRowClick", EventCallback.Factory.Create<PropertyItemRow>(this, r => Open(r.Id)));
                b.AddComponentParameter(54, "CountNoun", new GridCountNoun("item", "items"));
                b.AddComponentParameter(55, "Note", "One row per item out.");
                b.AddComponentParameter(56, "EmptyTitle", PropertyRows.EmptyTitle("Nothing out", "Nothing is out", Index, Lens));
                b.AddComponentParameter(57, "EmptyNote", PropertyRows.EmptyNote(Lens));
                // Adds the kind to the key, as in the "all" branch, so each kind gets a fresh
                // grid.
                b.SetKey("outItems" + Lens.KindId);
                b.CloseComponent();
                break;
            case "instore":
                b.OpenComponent<DsDataGrid<PropertyItemRow>>(58);
                b.AddComponentParameter(59, "StateKey", "property.instore"); b.AddComponentParameter(60, "Toolbar", GridToolbar.Full);
                b.AddComponentParameter(61, "Tiles", KindTiles<PropertyItemRow>()); b.AddComponentParameter(62, "BarExtras", BarExtras);
                b.AddComponentParameter(63, "BarToggles", BarToggles); b.AddComponentParameter(64, "BarNote", BarNote);
                b.AddComponentParameter(65, "Columns", _storeColumns); b.AddComponentParameter(66, "Rows", (IReadOnlyList<PropertyItemRow>)_items);
                b.AddComponentParameter(67, "RowKey", (Func<PropertyItemRow, object>)(r => r.Id));
                b.AddComponentParameter(68, "SearchText", Lens.Query); b.AddComponentParameter(69, "OnSearchChanged", EventCallback.Factory.Create<string>(this, OnSearch));
                b.AddComponentParameter(70, "SearchPlaceholder", SearchWords); b.AddComponentParameter(71, "InitialSort", new GridSort("kind", false));
                // The first grouping comes from PropertyRows.InStoreGroup, based on the office and
                // kind the lens has picked.
                b.AddComponentParameter(72, "InitialGroup", PropertyRows.InStoreGroup(Lens.OfficeId, Lens.KindId));
                b.AddComponentParameter(73, "OnRowClick", EventCallback.Factory.Create<PropertyItemRow>(this, r => Open(r.Id)));
                b.AddComponentParameter(74, "CountNoun", new GridCountNoun("item", "items"));
                b.AddComponentParameter(75, "EmptyTitle", PropertyRows.EmptyTitle("Nothing in store", "Nothing in store", Index, Lens));
                b.AddComponentParameter(76, "EmptyNote", PropertyRows.EmptyNote(Lens));
                // The "-" keeps keys from colliding. Kind 1 with office 23 gives "instore1-23" and
                // kind 12 with office 3 gives "instore12-3"; without it both would read
                // "instore123".
                b.SetKey("instore" + Lens.KindId + "-" + Lens.OfficeId);
                b.CloseComponent();
                break;
            // Covers the attention tab and any Tab value not matched above.
            default:
                b.OpenComponent<DsDataGrid<PropertyAttentionRow>>(77);
                b.AddComponentParameter(78, "StateKey", "property.attention"); b.AddComponentParameter(79, "Toolbar", GridToolbar.Full);
                b.AddComponentParameter(80, "Tiles", KindTiles<PropertyAttentionRow>()); b.AddComponentParameter(81, "BarExtras", BarExtras);
                b.AddComponentParameter(82, "BarToggles", BarToggles); b.AddComponentParameter(83, "BarNote", BarNote);
                b.AddComponentParameter(84, "Columns", _attentionColumns); b.AddComponentParameter(85, "Rows", (IReadOnlyList<PropertyAttentionRow>)_attention);
                // Attention rows are keyed by their need's id, not the item's, so two needs on one
                // item still get distinct keys.
                b.AddComponentParameter(86, "RowKey", (Func<PropertyAttentionRow, object>)(r => r.Need.Id));
                b.AddComponentParameter(87, "SearchText", Lens.Query); b.AddComponentParameter(88, "OnSearchChanged", EventCallback.Factory.Create<string>(this, OnSearch));
                // Groups by "group", the key of the sub-field declared on the attention ident
                // column, which holds the need's Group.
                b.AddComponentParameter(89, "SearchPlaceholder", SearchWords); b.AddComponentParameter(90, "InitialGroup", "group");
                b.AddComponentParameter(91, "OnRowClick", EventCallback.Factory.Create<PropertyAttentionRow>(this, OpenNeed));
                b.AddComponentParameter(92, "CountNoun", new GridCountNoun("thing", "things"));
                // Unlike the other branches, this grid gets no EmptyNote.
                b.AddComponentParameter(93, "EmptyTitle", PropertyRows.EmptyTitle("Nothing needing attention", "Nothing needs attention", Index, Lens));
                // The key is constant, so a kind change here only swaps the rows and keeps the
                // grid's own state.
                b.SetKey("attention");
                b.CloseComponent();
                break;
        }
        b.CloseElement();
    }

    /// <summary>
    /// Built fresh on each render for whichever row type is shown. The tile value ignores the row,
    /// so the grid's own column filter does not narrow the rows; the kind filter is already applied
    /// in OnParametersSet.
    /// </summary>
    private GridTiles<T> KindTiles<T>()
    {
        // The tiles use the fixed "_kind" column with an empty per-row value; offered kinds,
        // labels, counts and order all come from Kinds.
        // The callback is copied into a local so the action uses the value read at build time;
        // with no OnAddKind there is no "+ New kind" action.
        var add = OnAddKind;
        // Picked is the kind bar's key for the lens's kind. An empty string selects the "All
        // kinds" tile.
        var g = new GridTiles<T>
        {
            Column = "_kind", Value = _ => string.Empty, Label = "Kind", AllLabel = "All kinds",
            Offered = Kinds.Offered,
            Labels = Kinds.Labels,
            Counts = Kinds.Counts,
            Order = Kinds.Order,
            Rank = GridTileRank.Count,
            Picked = Lens.KindId is { } id ? PropertyKindBar.Key(id) : string.Empty,
            OnChange = v => OnPickKind.InvokeAsync(PropertyKindBar.KindOf(v)),
            MoreActions = add is null ? null : new[] { new GridTileAction("+ New kind", () => add.Value.InvokeAsync()) },
            Noun = "a kind",
        };
        return g;
    }

    /// <summary>
    /// Values read by this class are "all", "out" and "instore". Any other value shows the
    /// attention grid.
    /// </summary>
    [Parameter, EditorRequired] public string Tab { get; set; } = "out";

    /// <summary>What to read for the current tab.</summary>
    private string Reading => Tab == "out" ? (Lens.KindId is null ? "out" : "outItems") : Tab;

    /// <summary>
    /// All three lists live across renders, and OnParametersSet replaces only the one for the
    /// current reading. The others may hold rows from an earlier tab, but no grid reads them until
    /// they are rebuilt.
    /// </summary>
    private List<PropertyHolderRow> _holders = new();
    private List<PropertyItemRow> _items = new();
    private List<PropertyAttentionRow> _attention = new();

    /// <summary>
    /// Runs each time parameters arrive, before the render, so the rows always reflect the current
    /// Index, Lens and Tab.
    /// </summary>
    protected override void OnParametersSet()
    {
        // A null KindId keeps every base item. A KindId of 4 keeps only items whose KindId is 4.
        // ToList evaluates the filter once, before the rows are built.
        var fromOffice = Lens.BaseFor(Tab, Index).Where(i => Lens.KindId is null || i.KindId == Lens.KindId).ToList();
        switch (Reading)
        {
            case "all":       _items = PropertyRows.All(Index, fromOffice); break;
            case "out":       _holders = PropertyRows.Holders(Index, fromOffice); break;
            case "outItems":  _items = PropertyRows.Out(Index, fromOffice); break;
            case "instore":   _items = PropertyRows.InStore(Index, fromOffice); break;
            default:          _attention = PropertyRows.Attention(Index, fromOffice); break;
        }
    }

    /// <summary>
    /// Every item-opening path ends here, including row clicks on item grids and chip clicks on
    /// holder rows.
    /// </summary>
    private Task Open(int itemId) => OnOpen.InvokeAsync(new PropFrame("item", itemId));
    /// <summary>
    /// A holder with a user id opens the account frame. One without a user id opens its first item
    /// instead, which requires the row to hold at least one item.
    /// </summary>
    private Task OpenHolder(PropertyHolderRow r) => r.UserId is { } uid ? OnOpen.InvokeAsync(new PropFrame("holder", Holder: uid)) : Open(r.Items[0].Id);
    /// <summary>
    /// A need tied to a booking opens that booking. Any other need opens its item.
    /// </summary>
    private Task OpenNeed(PropertyAttentionRow r) => r.Need.BookingId is { } booking ? OnOpen.InvokeAsync(new PropFrame("booking", Booking: booking)) : Open(r.Item.Id);
    /// <summary>
    /// Every span and sort value in the columns measures from this one date, so they all agree
    /// within a render.
    /// </summary>
    private DateTime Today => Index.Today;

    /// <summary>
    /// All five grids share this placeholder.
    /// </summary>
    private const string SearchWords = "Search any detail of an item or who holds it";

    /// <summary>A cell of two readable lines: a mono ident, a prose detail under it.</summary>
    private RenderFragment Two(string top, string? sub, bool mono = false, string? tone = null) => b =>
    {
        // The outer span wraps both lines so the pair forms one cell.
        b.OpenElement(0, "span"); b.AddAttribute(1, "class", "pp-two");
        b.OpenElement(2, "span"); b.AddAttribute(3, "class", "pp-top");
        // A null attribute value leaves data-mono off entirely, so only mono cells carry it.
        // data-tone below works the same way.
        b.AddAttribute(4, "data-mono", mono ? "1" : null); b.AddContent(5, top); b.CloseElement();
        // The sub line is left out when it is null or empty, so the cell shows one line with no
        // blank second line.
        if (!string.IsNullOrEmpty(sub))
        {
            b.OpenElement(6, "span"); b.AddAttribute(7, "class", "pp-sub"); b.AddAttribute(8, "data-tone", tone); b.AddContent(9, sub); b.CloseElement();
        }
        b.CloseElement();
    };

    // ── Columns: the words, so search, sort and the export all work from the header. ──

    private IReadOnlyList<GridColumn<PropertyHolderRow>> _holderColumns => new[]
    {
        new GridColumn<PropertyHolderRow> { Key = "name", Label = "Held by", Width = "minmax(190px,1.1fr)", Noun = "holder", Value = r => r.Name,
            Render = r => Two(r.Name, r.Leaving is null ? r.Sub : Raldalio.Client.Property.PropertyIndex.LeavingLine(r.Leaving), tone: r.Leaving is null ? null : "warn") },
        new GridColumn<PropertyHolderRow>
        {
            Key = "count", Label = "Holds", Width = "minmax(280px,2fr)", Noun = "count",
            Value = r => r.Items.Count.ToString(),
            SortValue = r => r.Items.Count,
            SortLabels = ("fewest first", "most first"),
            Groupable = false,
            // Every chip opens that item's drawer; the row's click still opens the holder.
            Render = r => b =>
            {
                // Each item the holder has gets one chip, in the order of r.Items.
                b.OpenElement(0, "span"); b.AddAttribute(1, "class", "pp-chips");
                foreach (var item in r.Items)
                {
                    var open = item;
                    b.OpenElement(2, "button"); b.AddAttribute(3, "type", "button"); b.AddAttribute(4, "class", "pp-chip");
                    // The tooltip names the kind and ident, which are the same two parts the chip
                    // shows.
                    b.AddAttribute(5, "title", $"Open {Index.KindName(open)} {open.Ident}");
                    b.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, () => Open(open.Id)));
                    // Stops the chip's click from reaching the row. Otherwise a single click would
                    // fire both Open and OpenHolder.
                    b.AddEventStopPropagationAttribute(7, "onclick", true);
                    b.OpenElement(8, "span"); b.AddAttribute(9, "class", "pp-chip-k"); b.AddContent(10, Index.KindName(open)); b.CloseElement();
                    b.OpenElement(11, "span"); b.AddAttribute(12, "class", "pp-chip-v"); b.AddContent(13, open.Ident); b.CloseElement();
                    b.CloseElement();
                }
                b.CloseElement(); b.AddContent(14, " ");
            },
        },
        new GridColumn<PropertyHolderRow>
        {
            Key = "oldest", Label = "Oldest out", Width = "minmax(205px,0.8fr)", Noun = "time out",
            Value = r => r.OldestSince is { } d ? PropertyRules.Span(Today, d) : "",
            SortValue = r => r.OldestDays(Today),
            SortLabels = ("most recent first", "longest first"),
            Groupable = false,
            Render = r => Two(r.OldestSince is { } d ? PropertyRules.Span(Today, d) : "—",
                r.OldestSince is { } s ? "Since " + PropertyRules.Stamp(s, "d MMM yyyy") : null),
        },
        new GridColumn<PropertyHolderRow> { Key = "office", FilterSection = "Where", Label = "Office", Width = "minmax(130px,0.7fr)", Filter = true, Groupable = true, Tone = "muted", Noun = "office", Value = r => r.Office },
        GridColumn<PropertyHolderRow>.RecordId(r => r.UserId),
    };

    /// <summary>The make and model under an item, or a plain phrase when it has
    /// none. It is read only when a filter, a sort or the export asks for it.</summary>
    private static string ModelOf(PropertyItemRow r)
        => r.Item.Model is { Length: > 0 } m ? m.Trim() : "No make or model";

    /// <summary>The make and model as the item column's sub-field, one instance
    /// shared by every tab.</summary>
    private static readonly GridSubField ModelField = new("model", "Make and model", "make and model", "Any make or model", true);

    /// <summary>
    /// An expression-bodied property, so each read builds a new array of columns. Since columns
    /// negate DaysFrom for sorting: if two items give 10 and 3 days, their sort values are -10 and
    /// -3, and undated items sort as 0.
    /// </summary>
    private IReadOnlyList<GridColumn<PropertyItemRow>> _allColumns =>
        new[] { new GridColumn<PropertyItemRow>
        { Key = "ident", Label = "Item", Width = "minmax(180px,1.1fr)", Noun = "item", Value = r => r.Item.Ident, Sub = ModelOf, SubField = ModelField,
            Render = r => Two(r.Item.Ident, r.Item.Model ?? r.Kind, mono: true) },
          new GridColumn<PropertyItemRow> { Key = "kind", FilterSection = "What", Label = "Kind", Width = "minmax(120px,0.7fr)", Filter = true, Groupable = true, Noun = "kind", Value = r => r.Kind },
          new GridColumn<PropertyItemRow> { Key = "status", FilterSection = "Status", Label = "Status", Width = "minmax(110px,0.6fr)", Filter = true, Groupable = true, Noun = "status", Value = r => StatusWord(r.Item.Status),
              Render = r => b => { b.OpenElement(0, "span"); b.AddAttribute(1, "class", "pp-status"); b.AddAttribute(2, "data-s", r.Item.Status.ToString().ToLowerInvariant()); b.AddContent(3, StatusWord(r.Item.Status)); b.CloseElement(); b.AddContent(4, " "); } },
          new GridColumn<PropertyItemRow> { Key = "heldBy", FilterSection = "Who", Label = "Held by", Width = "minmax(160px,1fr)", FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "holder", Value = r => r.HeldBy,
              Render = r => Two(r.HeldBy, r.HeldSub) },
          new GridColumn<PropertyItemRow> { Key = "office", FilterSection = "Where", Label = "Office", Width = "minmax(130px,0.7fr)", Filter = true, Groupable = true, Tone = "muted", Noun = "office", Value = r => r.Office },
          new GridColumn<PropertyItemRow>
          { Key = "since", Label = "Since", Width = "minmax(195px,0.8fr)", Noun = "time", Groupable = false,
              Value = r => r.Item.Since is { } d ? PropertyRules.Span(Today, d) : "",
              SortValue = r => r.Item.Since is { } d ? -PropertyRules.DaysFrom(Today, d) : 0,
              SortLabels = ("most recent first", "longest first"),
              Render = r => Two(r.Item.Since is { } d ? PropertyRules.Span(Today, d) : "—",
                r.Item.Since is { } s ? PropertyRules.Stamp(s, "d MMM yyyy") : null) },
          GridColumn<PropertyItemRow>.RecordId(r => r.Id) };

    /// <summary>
    /// On the held-by cell, ?? binds before ?:. The tone is "warn" only when HeldSub is non-null
    /// and starts with "Leaving"; a null HeldSub gives no tone.
    /// </summary>
    private IReadOnlyList<GridColumn<PropertyItemRow>> _outItemColumns =>
        new[] { new GridColumn<PropertyItemRow>
        { Key = "ident", Label = "Item", Width = "minmax(180px,1.1fr)", Noun = "item", Value = r => r.Item.Ident, Sub = ModelOf, SubField = ModelField,
            Render = r => Two(r.Item.Ident, r.Item.Model ?? r.Kind, mono: true) },
          new GridColumn<PropertyItemRow> { Key = "heldBy", FilterSection = "Who", Label = "Held by", Width = "minmax(170px,1fr)", FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "holder", Value = r => r.HeldBy,
              Render = r => Two(r.HeldBy, r.HeldSub, tone: r.HeldSub?.StartsWith("Leaving") ?? false ? "warn" : null) },
          new GridColumn<PropertyItemRow> { Key = "office", FilterSection = "Where", Label = "Office", Width = "minmax(130px,0.7fr)", Filter = true, Groupable = true, Tone = "muted", Noun = "office", Value = r => r.Office },
          new GridColumn<PropertyItemRow>
          { Key = "out", Label = "Out", Width = "minmax(205px,0.8fr)", Noun = "time out", Groupable = false,
              Value = r => r.Item.Since is { } d ? PropertyRules.Span(Today, d) : "",
              SortValue = r => r.Item.Since is { } d ? -PropertyRules.DaysFrom(Today, d) : 0,
              SortLabels = ("most recent first", "longest first"),
              Render = r => Two(r.Item.Since is { } d ? PropertyRules.Span(Today, d) : "—",
                r.Item.Since is { } s ? "Since " + PropertyRules.Stamp(s, "d MMM yyyy") : null) },
          GridColumn<PropertyItemRow>.RecordId(r => r.Id) };

    /// <summary>
    /// The store view leaves out the status and held-by columns. Its since column is labelled as
    /// time in store.
    /// </summary>
    private IReadOnlyList<GridColumn<PropertyItemRow>> _storeColumns =>
        new[] { new GridColumn<PropertyItemRow>
        { Key = "ident", Label = "Item", Width = "minmax(180px,1.2fr)", Noun = "item", Value = r => r.Item.Ident, Sub = ModelOf, SubField = ModelField,
            Render = r => Two(r.Item.Ident, r.Item.Model ?? r.Kind, mono: true) },
          new GridColumn<PropertyItemRow> { Key = "kind", FilterSection = "What", Label = "Kind", Width = "minmax(130px,0.8fr)", Filter = true, Groupable = true, Noun = "kind", Value = r => r.Kind },
          new GridColumn<PropertyItemRow> { Key = "office", FilterSection = "Where", Label = "Office", Width = "minmax(130px,0.8fr)", Filter = true, Groupable = true, Tone = "muted", Noun = "office", Value = r => r.Office },
          new GridColumn<PropertyItemRow>
          { Key = "since", Label = "In store", Width = "minmax(205px,0.8fr)", Noun = "time in store", Groupable = false,
              Value = r => r.Item.Since is { } d ? PropertyRules.Span(Today, d) : "",
              SortValue = r => r.Item.Since is { } d ? -PropertyRules.DaysFrom(Today, d) : 0,
              SortLabels = ("most recent first", "longest first"),
              Render = r => Two(r.Item.Since is { } d ? PropertyRules.Span(Today, d) : "—",
                r.Item.Since is { } s ? "Since " + PropertyRules.Stamp(s, "d MMM yyyy") : null) },
          GridColumn<PropertyItemRow>.RecordId(r => r.Id) };

    /// <summary>
    /// Need and When both sort by Need.Order, so sorting on either gives the same row order. Of
    /// these columns only Need and Where offer filters.
    /// </summary>
    private IReadOnlyList<GridColumn<PropertyAttentionRow>> _attentionColumns =>
        new[] { new GridColumn<PropertyAttentionRow>
        // The item, with its kind and model under it; the reason is its sub-field.
        { Key = "ident", Label = "Item", Width = "minmax(170px,1fr)", Noun = "item", Value = r => r.Item.Ident,
            Sub = r => r.Need.Group,
            SubField = new GridSubField("group", "Reason", "reason"),
            Render = r => Two(r.Item.Ident, r.Kind + (r.Item.Model is null ? "" : " · " + r.Item.Model), mono: true) },
          new GridColumn<PropertyAttentionRow> { Key = "need", FilterSection = "What", Label = "Needs", Width = "minmax(150px,0.8fr)", Filter = true, Noun = "need", Value = r => r.Need.Need,
              SortValue = r => r.Need.Order,
              Render = r => b => { b.OpenElement(0, "span"); b.AddAttribute(1, "class", "pp-need"); b.AddAttribute(2, "data-tone", r.Need.Tone); b.AddContent(3, r.Need.Need); b.CloseElement(); b.AddContent(4, " "); } },
          new GridColumn<PropertyAttentionRow> { Key = "when", Label = "When", Width = "minmax(200px,1.2fr)", Tone = "muted", Noun = "when", Value = r => r.Need.When, SortValue = r => r.Need.Order },
          new GridColumn<PropertyAttentionRow> { Key = "where", FilterSection = "Where", Label = "Where", Width = "minmax(160px,0.9fr)", Filter = true, Groupable = true, Tone = "muted", Noun = "place", Value = r => r.Where } };
}
