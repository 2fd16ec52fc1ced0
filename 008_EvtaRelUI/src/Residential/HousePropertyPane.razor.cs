/*
 * Shows one data grid of a house's records at a time and turns a row click into a kind and id pair
 * for the parent. The grid is picked from the Pane text, and its rows come from Property.
 * Belongings and assets go through Shown, which reads the single _removed flag. The toggles built
 * by Lifecycle set that flag, so one choice of current or removed items applies to both of those
 * grids. Every column list is rebuilt each time it is read. The utilities and trades grid merges
 * two record lists into UtilityRow values whose Key stays unique across both.
 */
using Microsoft.AspNetCore.Components;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using Raldalio.Core.Houses;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The property view's data panes, each a datagrid: the belongings, the maintenance tasks, the
/// damage and repairs, the utilities and trades, and the asset register. They sit beside
/// <see cref="ResidentialCentre"/> because a pane does what that page does with a grid (filter it,
/// search it, group it, sort it) and never reaches to change a record: <see cref="OnOpen"/> hands the
/// chosen record (its kind and id) back, and the page opens the right dialog.
/// </summary>
public partial class HousePropertyPane : ComponentBase
{
    /// <summary>Which record a row points at; the page maps each onto its own edit dialog.</summary>
    public const string AssetKind = "asset";
    /// <summary>A possession held on the site.</summary>
    public const string BelongingKind = "belonging";
    /// <summary>Maintenance that is carried out on a timetable.</summary>
    public const string TaskKind = "task";
    /// <summary>An ongoing service such as power or water.</summary>
    public const string UtilityKind = "utility";
    /// <summary>A contractor, such as the plumber or the electrician.</summary>
    public const string TradeKind = "trade";
    /// <summary>A report of damage or a repair.</summary>
    public const string DamageKind = "damage";

    /// <summary>The house the panes show.</summary>
    [Parameter, EditorRequired] public HouseDto House { get; set; } = default!;
    /// <summary>Which pane to show; the page owns the chooser and the choice.</summary>
    [Parameter] public string? Pane { get; set; }
    /// <summary>The property's records; null while they load.</summary>
    [Parameter] public HousePropertyDto? Property { get; set; }
    /// <summary>A row was chosen: its kind (one of the kind constants) and id.</summary>
    [Parameter] public EventCallback<(string Kind, int Id)> OnOpen { get; set; }

    /// <summary>
    /// Renders nothing but a loading state until Property arrives, then exactly one DsDataGrid
    /// chosen by Pane. Each grid's attribute sequence numbers are fixed in the code rather than
    /// computed, so Blazor's diff matches the same frames from render to render. Each grid also has
    /// its own key and its own sequence range. This means moving from one pane to another replaces
    /// the grid component instead of handing one pane's grid instance over to another.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Returning here is what lets every branch below use Property without a null check, and it
        // is the only case in which no grid is rendered.
        if (Property is null)
        {
            __builder.OpenComponent<global::EvtaRel.UI.Components.DsStateLoading>(0);
            __builder.AddAttribute(1, "Label", "Loading the property");
            __builder.CloseComponent();
            return;
        }

        // The match is on the exact, case-sensitive pane titles. A null Pane or any other text
        // falls through to the asset register in the default branch.
        switch (Pane)
        {
            // Belongings is the one pane that starts grouped by resident. It also shows the
            // Current and Removed toggles, and its rows are filtered by the shared _removed flag.
            case "Belongings":

        { __builder.OpenComponent<global::EvtaRel.UI.Components.DsDataGrid<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto>>(2);
__builder.AddAttribute(3, "StateKey", (string?)(
"residential.belongings"
));
__builder.AddAttribute(4, "Toolbar", (global::EvtaRel.UI.Components.GridToolbar)(global::EvtaRel.UI.Components.GridToolbar.Full));
__builder.AddAttribute(5, "Columns", (global::System.Collections.Generic.IReadOnlyList<global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto>>)(_belongingColumns));
// Shown returns either the current or the removed belongings, never both. Which set depends on
// _removed and on whether any belonging has been removed at all.
__builder.AddAttribute(6, "Rows", (global::System.Collections.Generic.IReadOnlyList<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto>)(Shown(Property.Belongings)));
__builder.AddAttribute(7, "RowKey", (global::System.Func<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto, object>)((global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto r) => r.Id));
__builder.AddAttribute(8, "InitialGroup", (string?)(
"owner"
));
__builder.AddAttribute(9, "InitialSort", (global::EvtaRel.UI.Components.GridSort)(new GridSort("item", false)));
// The handler only reports the kind and id. Because the callback is created with this component as
// its receiver, Blazor re-renders this pane after the parent's handler finishes.
__builder.AddAttribute(10, "OnRowClick", (global::Microsoft.AspNetCore.Components.EventCallback<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto>(this, (global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto r) => OnOpen.InvokeAsync(((string)(BelongingKind), r.Id)))));
__builder.AddAttribute(11, "SearchPlaceholder", (string?)(
"Search belongings"
));
// Lifecycle returns null when no belonging has been removed, and with null no toggle is shown.
__builder.AddAttribute(12, "BarLifecycle", (global::System.Collections.Generic.IReadOnlyList<global::EvtaRel.UI.Components.GridToggle>)(Lifecycle(Property.Belongings)));
__builder.AddAttribute(13, "CountNoun", (global::EvtaRel.UI.Components.GridCountNoun)(new GridCountNoun(BelongingKind, "belongings")));
__builder.AddAttribute(14, "EmptyTitle", (string?)(
"No belongings recorded"
));
// The key differs from every other pane's key, so switching panes is seen as a new grid, not an
// update of the old one.
__builder.SetKey("rs.belongings");
__builder.CloseComponent();
 }
 

                break;
            // Tasks are passed unfiltered: there is no removed toggle and no Shown step. The grid
            // is grouped by the "state" column, whose value comes from
            // ResidentialCentreRules.MaintenanceGroup.
            case "Maintenance":

        { __builder.OpenComponent<global::EvtaRel.UI.Components.DsDataGrid<global::Raldalio.Application.DTOs.ResidentialHouses.MaintenanceTaskDto>>(15);
__builder.AddAttribute(16, "StateKey", (string?)(
"residential.maintenance"
));
__builder.AddAttribute(17, "Toolbar", (global::EvtaRel.UI.Components.GridToolbar)(global::EvtaRel.UI.Components.GridToolbar.Full));
__builder.AddAttribute(18, "Columns", (global::System.Collections.Generic.IReadOnlyList<global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.ResidentialHouses.MaintenanceTaskDto>>)(_taskColumns));
__builder.AddAttribute(19, "Rows", (global::System.Collections.Generic.IReadOnlyList<global::Raldalio.Application.DTOs.ResidentialHouses.MaintenanceTaskDto>)(Property.Tasks));
__builder.AddAttribute(20, "RowKey", (global::System.Func<global::Raldalio.Application.DTOs.ResidentialHouses.MaintenanceTaskDto, object>)((global::Raldalio.Application.DTOs.ResidentialHouses.MaintenanceTaskDto r) => r.Id));
__builder.AddAttribute(21, "InitialGroup", (string?)(
"state"
));
// The "due" column sorts missing dates as "9999". That text comes after any yyyy-MM-dd date, so
// undated tasks land at the end of this first sort.
__builder.AddAttribute(22, "InitialSort", (global::EvtaRel.UI.Components.GridSort)(new GridSort("due", false)));
__builder.AddAttribute(23, "OnRowClick", (global::Microsoft.AspNetCore.Components.EventCallback<global::Raldalio.Application.DTOs.ResidentialHouses.MaintenanceTaskDto>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Raldalio.Application.DTOs.ResidentialHouses.MaintenanceTaskDto>(this, (global::Raldalio.Application.DTOs.ResidentialHouses.MaintenanceTaskDto r) => OnOpen.InvokeAsync(((string)(TaskKind), r.Id)))));
__builder.AddAttribute(24, "SearchPlaceholder", (string?)(
"Search tasks"
));
__builder.AddAttribute(25, "CountNoun", (global::EvtaRel.UI.Components.GridCountNoun)(new GridCountNoun(TaskKind, "tasks")));
__builder.AddAttribute(26, "EmptyTitle", (string?)(
"No maintenance scheduled"
));
__builder.SetKey("rs.maintenance");
__builder.CloseComponent();
 }
 

                break;
            // Damage reports are also unfiltered. The "state" grouping splits them into To fix and
            // Done. The initial sort is on the "reported" column, and this grid passes true where
            // the other grids pass false.
            case "Damage and repairs":

        { __builder.OpenComponent<global::EvtaRel.UI.Components.DsDataGrid<global::Raldalio.Application.DTOs.ResidentialHouses.DamageReportDto>>(27);
__builder.AddAttribute(28, "StateKey", (string?)(
"residential.damage"
));
__builder.AddAttribute(29, "Toolbar", (global::EvtaRel.UI.Components.GridToolbar)(global::EvtaRel.UI.Components.GridToolbar.Full));
__builder.AddAttribute(30, "Columns", (global::System.Collections.Generic.IReadOnlyList<global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.ResidentialHouses.DamageReportDto>>)(_damageColumns));
__builder.AddAttribute(31, "Rows", (global::System.Collections.Generic.IReadOnlyList<global::Raldalio.Application.DTOs.ResidentialHouses.DamageReportDto>)(Property.Damage));
__builder.AddAttribute(32, "RowKey", (global::System.Func<global::Raldalio.Application.DTOs.ResidentialHouses.DamageReportDto, object>)((global::Raldalio.Application.DTOs.ResidentialHouses.DamageReportDto r) => r.Id));
__builder.AddAttribute(33, "InitialGroup", (string?)(
"state"
));
__builder.AddAttribute(34, "InitialSort", (global::EvtaRel.UI.Components.GridSort)(new GridSort("reported", true)));
__builder.AddAttribute(35, "OnRowClick", (global::Microsoft.AspNetCore.Components.EventCallback<global::Raldalio.Application.DTOs.ResidentialHouses.DamageReportDto>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Raldalio.Application.DTOs.ResidentialHouses.DamageReportDto>(this, (global::Raldalio.Application.DTOs.ResidentialHouses.DamageReportDto r) => OnOpen.InvokeAsync(((string)(DamageKind), r.Id)))));
__builder.AddAttribute(36, "SearchPlaceholder", (string?)(
"Search damage and repairs"
));
// The count uses the word report and not the kind constant, since the kind text "damage" does not
// read as a countable noun.
__builder.AddAttribute(37, "CountNoun", (global::EvtaRel.UI.Components.GridCountNoun)(new GridCountNoun("report", "reports")));
__builder.AddAttribute(38, "EmptyTitle", (string?)(
"No damage reported"
));
__builder.SetKey("rs.damage");
__builder.CloseComponent();
 }
 

                break;
            // The rows for this pane are built fresh by UtilityRows on each render. They start
            // grouped by the Kind column, which is either Utility or Trade.
            case "Utilities and trades":

        { __builder.OpenComponent<global::EvtaRel.UI.Components.DsDataGrid<global::EvtaRel.UI.Residential.HousePropertyPane.UtilityRow>>(39);
__builder.AddAttribute(40, "StateKey", (string?)(
"residential.utilities"
));
__builder.AddAttribute(41, "Toolbar", (global::EvtaRel.UI.Components.GridToolbar)(global::EvtaRel.UI.Components.GridToolbar.Full));
__builder.AddAttribute(42, "Columns", (global::System.Collections.Generic.IReadOnlyList<global::EvtaRel.UI.Components.GridColumn<global::EvtaRel.UI.Residential.HousePropertyPane.UtilityRow>>)(_utilityColumns));
__builder.AddAttribute(43, "Rows", (global::System.Collections.Generic.IReadOnlyList<global::EvtaRel.UI.Residential.HousePropertyPane.UtilityRow>)(UtilityRows(Property)));
// The row key is the prefixed Key and not Id. A utility and a trade can carry the same number, for
// example 7, and their keys then differ as "u7" and "t7".
__builder.AddAttribute(44, "RowKey", (global::System.Func<global::EvtaRel.UI.Residential.HousePropertyPane.UtilityRow, object>)((global::EvtaRel.UI.Residential.HousePropertyPane.UtilityRow r) => r.Key));
__builder.AddAttribute(45, "InitialGroup", (string?)(
"kind"
));
__builder.AddAttribute(46, "InitialSort", (global::EvtaRel.UI.Components.GridSort)(new GridSort("for", false)));
// The kind is chosen by comparing against the exact text "Utility" that UtilityRows writes. Any
// other Kind, which in practice means "Trade", opens as a trade.
__builder.AddAttribute(47, "OnRowClick", (global::Microsoft.AspNetCore.Components.EventCallback<global::EvtaRel.UI.Residential.HousePropertyPane.UtilityRow>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::EvtaRel.UI.Residential.HousePropertyPane.UtilityRow>(this, (global::EvtaRel.UI.Residential.HousePropertyPane.UtilityRow r) => OnOpen.InvokeAsync((r.Kind == "Utility" ? UtilityKind : TradeKind, r.Id)))));
__builder.AddAttribute(48, "SearchPlaceholder", (string?)(
"Search utilities and trades"
));
__builder.AddAttribute(49, "CountNoun", (global::EvtaRel.UI.Components.GridCountNoun)(new GridCountNoun("entry", "entries")));
__builder.AddAttribute(50, "EmptyTitle", (string?)(
"No utilities or trades recorded"
));
__builder.SetKey("rs.utilities");
__builder.CloseComponent();
 }
 

                break;
            // The asset register is both the default pane and the pane shown when Pane is null. It
            // has no initial grouping.
            default:

        { __builder.OpenComponent<global::EvtaRel.UI.Components.DsDataGrid<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto>>(51);
__builder.AddAttribute(52, "StateKey", (string?)(
"residential.assets"
));
__builder.AddAttribute(53, "Toolbar", (global::EvtaRel.UI.Components.GridToolbar)(global::EvtaRel.UI.Components.GridToolbar.Full));
__builder.AddAttribute(54, "Columns", (global::System.Collections.Generic.IReadOnlyList<global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto>>)(_assetColumns));
__builder.AddAttribute(55, "Rows", (global::System.Collections.Generic.IReadOnlyList<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto>)(Shown(Property.Assets)));
__builder.AddAttribute(56, "RowKey", (global::System.Func<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto, object>)((global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto r) => r.Id));
__builder.AddAttribute(57, "InitialSort", (global::EvtaRel.UI.Components.GridSort)(new GridSort("item", false)));
__builder.AddAttribute(58, "OnRowClick", (global::Microsoft.AspNetCore.Components.EventCallback<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto>(this, (global::Raldalio.Application.DTOs.ResidentialHouses.HouseItemDto r) => OnOpen.InvokeAsync(((string)(AssetKind), r.Id)))));
__builder.AddAttribute(59, "SearchPlaceholder", (string?)(
"Search assets"
));
// Assets share the single _removed flag with belongings. If Removed is chosen on belongings, the
// assets grid also shows removed items, but only if at least one asset has been removed.
__builder.AddAttribute(60, "BarLifecycle", (global::System.Collections.Generic.IReadOnlyList<global::EvtaRel.UI.Components.GridToggle>)(Lifecycle(Property.Assets)));
__builder.AddAttribute(61, "CountNoun", (global::EvtaRel.UI.Components.GridCountNoun)(new GridCountNoun(AssetKind, "assets")));
__builder.AddAttribute(62, "EmptyTitle", (string?)(
"No assets on the register"
));
__builder.SetKey("rs.assets");
__builder.CloseComponent();
 }
 

                break;
        }
    }

    #region Damage and repairs
    /// <summary>
    /// The damage columns are built again on every read. A few sort keys are worth knowing. How bad
    /// sorts on 9 minus the severity number, so severity 3 gives "6" and severity 1 gives "8", and
    /// the worse one comes first. Status sorts on its enum number. An unbooked visit sorts as
    /// "9999", after every booked date. The Cost column shows the repair cost when it is set and
    /// falls back to the quote. Only the quote is labelled as such.
    /// </summary>
    private IReadOnlyList<GridColumn<DamageReportDto>> _damageColumns => new GridColumn<DamageReportDto>[]
    {
        new()
        {
            // Search on this column matches the description and the location together. A closed
            // report is rendered muted.
            Key = "what", Label = "Damage", Width = "minmax(240px,1.5fr)", Noun = "report", Groupable = false,
            Value = r => $"{r.Description} {r.Location}",
            Render = r => Two(r.Description, r.Location,
                DamageRules.IsOpen(r.Status) ? null : "muted")
        },
        new()
        {
            Key = "severity", FilterSection = "Status", Label = "How bad", Width = "minmax(100px,0.5fr)",
            Filter = true, Groupable = true, Noun = "severity",
            Value = r => DamageRules.SeverityWord(r.Severity),
            // Most urgent first when sorted ascending: a higher severity sorts lower.
            SortValue = r => (9 - (int)r.Severity).ToString(System.Globalization.CultureInfo.InvariantCulture),
            Render = r => Two(DamageRules.SeverityWord(r.Severity), null,
                DamageRules.IsOpen(r.Status) ? DamageRules.SeverityTone(r.Severity) : "muted")
        },
        new()
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "minmax(120px,0.6fr)",
            Filter = true, Groupable = true, Noun = "status",
            Value = r => DamageRules.StatusWord(r.Status),
            // In the order someone goes through it, not alphabetically.
            SortValue = r => ((int)r.Status).ToString(System.Globalization.CultureInfo.InvariantCulture)
        },
        new()
        {
            // One of two situations, so it filters rather than searches.
            Key = "state", FilterSection = "Status", Label = "To fix", Width = "minmax(90px,0.4fr)",
            Filter = true, Groupable = true, Noun = "state",
            Value = r => DamageRules.IsOpen(r.Status) ? "To fix" : "Done"
        },
        new()
        {
            Key = "visit", Label = "Visit", Width = "minmax(150px,0.8fr)", Noun = "visit", Groupable = false,
            // The day it is booked for, which is the useful way to sort it, not by the moment.
            Value = r => r.BookedOn is { } d ? ResidentialCentreRules.Day(d) : "",
            SortValue = r => r.BookedOn is { } d ? Sortable(d) : "9999",
            Render = r =>
                r.BookedOn is not { } b
                    ? Muted(DamageRules.IsOpen(r.Status) ? "Not booked" : "")
                    : Two($"{ResidentialCentreRules.Day(b)}{(r.BookedStart is { } t ? $" · {ResidentialCentreRules.Time(t)}" : "")}",
                          r.TradespersonName)
        },
        new()
        {
            // This is when it was reported, and sorted that way it is in text agreement.
            Key = "reported", Label = "Reported", Width = "minmax(130px,0.6fr)", Noun = "date", Groupable = false,
            Value = r => ResidentialCentreRules.Day(r.ReportedOn),
            SortValue = r => Sortable(r.ReportedOn),
            Render = r => Two(ResidentialCentreRules.Day(r.ReportedOn),
                r.FromLegacy ? "From SiteTerminal" : r.ReportedBy)
        },
        new()
        {
            Key = "cost", Label = "Cost", Width = "minmax(100px,0.5fr)", Align = "end",
            Noun = "cost", Groupable = false,
            Value = r => (r.RepairCost ?? r.QuoteAmount) is { } amount ? ResidentialCentreRules.Money(amount) : "",
            Render = r => (r.RepairCost, r.QuoteAmount) switch
            {
                ({ } cost, _) => Two(ResidentialCentreRules.Money(cost), null),
                (_, { } quote) => Two(ResidentialCentreRules.Money(quote), "Quote"),
                _ => Muted("Not recorded")
            }
        },
        GridColumn<DamageReportDto>.RecordId(r => r.Id, "ID", true)
    };
    #endregion

    /// <summary>
    /// Two and Muted only forward to ResidentialCentre's helpers. A change to those helpers
    /// therefore changes every cell in these panes as well.
    /// </summary>
    private static RenderFragment Two(string top, string? sub, string? tone = null)
        => ResidentialCentre.Two(top, sub, tone);
    private static RenderFragment Muted(string text) => ResidentialCentre.Muted(text);

    /// <summary>A date as text that sorts in date order.</summary>
    private static string Sortable(DateTime d) => d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Whether the item lists show the removed items rather than the current ones.</summary>
    private bool _removed;

    /// <summary>
    /// Shows removed items only when _removed is set and the list has at least one removed item;
    /// otherwise it shows current items. For example, with _removed true and 3 current and 1
    /// removed item, the test is i.Removed == true and one row is shown. With _removed true on a
    /// list with nothing removed, the test becomes i.Removed == false and all current items show.
    /// </summary>
    private IReadOnlyList<HouseItemDto> Shown(IReadOnlyList<HouseItemDto> items)
        => items.Where(i => i.Removed == (_removed && items.Any(r => r.Removed))).ToList();

    /// <summary>
    /// The Current and Removed toggles, but only where something has been removed: before that
    /// there is nothing to switch to.
    /// </summary>
    private IReadOnlyList<GridToggle>? Lifecycle(IReadOnlyList<HouseItemDto> items)
    {
        // Counts removed items to decide whether the toggles appear at all and to label each side
        // with its count.
        var removed = items.Count(i => i.Removed);
        // With no removed items there is nothing to switch to, so the grid gets no toggles. Shown
        // then falls back to current items, even if _removed was left true by the other item pane.
        if (removed <= 0)
        {
            return null;
        }

        // Each toggle is active when _removed selects its side. Clicking a toggle sets the flag
        // through a callback bound to this component, which re-renders so that Shown picks the
        // other set. For example, 5 items with 2 removed give Current (3) and Removed (2).
        return
        [
            new GridToggle("Current", !_removed, EventCallback.Factory.Create(this, () => _removed = false), items.Count - removed),
            new GridToggle("Removed", _removed, EventCallback.Factory.Create(this, () => _removed = true), removed)
        ];
    }

    #region Utilities and trades
    /// <summary>
    /// The prefixes keep UtilityRow.Key unique when utilities and trades share numeric ids. This
    /// matters because the grid identifies rows by that key.
    /// </summary>
    private const string UtilityPrefix = "u";
    private const string TradePrefix = "t";

    /// <summary>A row of the utilities and trades merged into one list.</summary>
    public sealed record UtilityRow(string Key, string Kind, int Id, string For, string Company,
        string? Phone, string? Account);

    /// <summary>
    /// Utilities are listed first and trades after them. A trade's Account is always null. The Kind
    /// texts "Utility" and "Trade" set here are what the Kind column filters and groups on, and
    /// what the row click tests to choose the kind constant.
    /// </summary>
    private static IReadOnlyList<UtilityRow> UtilityRows(HousePropertyDto p)
        => p.Utilities.Select(u => new UtilityRow(UtilityPrefix + u.Id, "Utility", u.Id, u.Type, u.Provider, u.Phone, u.Account))
               .Concat(p.Trades.Select(t => new UtilityRow(TradePrefix + t.Id, "Trade", t.Id, t.Type, t.Company, t.Phone, null)))
               .ToList();

    /// <summary>
    /// The column keys "for" and "kind" here are the ones the grid above names for its initial sort
    /// and grouping. Renaming either key means changing it in both places.
    /// </summary>
    private IReadOnlyList<GridColumn<UtilityRow>> _utilityColumns =>
    [
        new()
        {
            // For holds the utility's or trade's Type. It is the column the merged list is sorted
            // by at first.
            Key = "for", Label = "For", Width = "minmax(140px,0.8fr)", Noun = "entry", Groupable = false,
            Value = r => r.For
        },
        new()
        {
            Key = "company", Label = "Company", Width = "minmax(190px,1.1fr)", Noun = "company", Groupable = false,
            Value = r => r.Company
        },
        new()
        {
            Key = "kind", FilterSection = "What", Label = "Kind", Width = "minmax(100px,0.5fr)",
            Filter = true, Groupable = true, Tone = "muted", Noun = "kind",
            Value = r => r.Kind
        },
        new()
        {
            Key = "phone", Label = "Phone", Width = "minmax(130px,0.7fr)", Mono = true,
            Noun = "phone", Groupable = false,
            Value = r => r.Phone ?? "",
            Render = r => r.Phone is { } p ? Two(p, null) : Muted("Not recorded")
        },
        new()
        {
            // Null for a trade, which has no account with it.
            Key = "account", Label = "Account", Width = "minmax(130px,0.7fr)", Mono = true,
            Noun = "account", Groupable = false,
            Value = r => r.Account ?? "",
            Render = r => r.Account is { } a ? Two(a, null) : Muted("None")
        },
        GridColumn<UtilityRow>.RecordId(r => r.Id, "ID", true)
    ];
    #endregion

    /// <summary>
    /// The asset columns have no resident column. Search on the first column matches the asset name
    /// only. The Added date is displayed in local time but sorts on the stored AddedOn through
    /// Sortable.
    /// </summary>
    private IReadOnlyList<GridColumn<HouseItemDto>> _assetColumns =>
    [
        new()
        {
            // The column Noun reuses AssetKind, so the grid's wording for an asset and the kind
            // sent to the page share one constant.
            Key = "item", Label = "Asset", Width = "minmax(220px,1.4fr)", Noun = AssetKind, Groupable = false,
            Value = r => r.Name,
            Render = r => Two(r.Name, r.Description, r.Removed ? "muted" : null)
        },
        new()
        {
            Key = "category", FilterSection = "What", Label = "Category", Width = "minmax(120px,0.6fr)",
            Filter = true, Groupable = true, Noun = "category",
            Value = r => r.Category
        },
        new()
        {
            Key = "room", FilterSection = "Where", Label = "Room", Width = "minmax(110px,0.6fr)",
            Filter = true, Groupable = true, Tone = "muted", Noun = "room",
            Value = r => r.Location ?? "Not recorded"
        },
        new()
        {
            Key = "added", Label = "Added", Width = "minmax(120px,0.6fr)", Noun = "date", Groupable = false,
            Value = r => ResidentialCentreRules.Day(r.AddedOn.ToLocalTime()),
            SortValue = r => Sortable(r.AddedOn),
            Render = r => Two(ResidentialCentreRules.Day(r.AddedOn.ToLocalTime()), r.AddedBy)
        },
        new()
        {
            // A Repairing row is the one that needs work on it; the rest are just the state.
            Key = "cond", FilterSection = "Status", Label = "Condition", Width = "minmax(110px,0.5fr)",
            Filter = true, Groupable = true, Noun = "condition",
            Value = r => r.Condition,
            Render = r => Two(r.Condition, null,
                r.Condition == "Repairing" ? "warn" : r.Removed ? "muted" : null)
        },
        GridColumn<HouseItemDto>.RecordId(r => r.Id, "ID", true)
    ];

    /// <summary>
    /// In the Resident column, every owner who no longer lives here has the same value, "Former
    /// residents". That makes them filter and group as one entry while each cell still shows the
    /// name. The Value column's sort key adds 1,000,000 and pads to a fixed width, so text order
    /// matches numeric order. For example, 250 gives "0001000250.00" and 1500.5 gives
    /// "0001001500.50". A missing value sorts as 0.
    /// </summary>
    private IReadOnlyList<GridColumn<HouseItemDto>> _belongingColumns =>
    [
        new()
        {
            // Search matches the name and description together. For a removed belonging the second
            // line reads "Removed · Blue" when its description is Blue, and just "Removed" when it
            // has none.
            Key = "item", Label = "Belonging", Width = "minmax(220px,1.4fr)",
            Noun = BelongingKind, Groupable = false,
            Value = r => $"{r.Name} {r.Description}",
            Render = r => Two(r.Name, r.Removed ? "Removed" + (r.Description is null ? "" : $" · {r.Description}") : r.Description, r.Removed ? "muted" : null)
        },
        new()
        {
            Key = "category", FilterSection = "What", Label = "Category", Width = "minmax(120px,0.6fr)",
            Filter = true, Groupable = true, Noun = "category",
            Value = r => r.Category
        },
        new()
        {
            // Residents who no longer live here are grouped together.
            Key = "owner", FilterSection = "Who", Label = "Resident", Width = "minmax(150px,0.9fr)",
            Filter = true, Groupable = true, Noun = "resident",
            Value = r => r.OwnerLivesHere ? (r.Owner ?? "A resident") : "Former residents",
            Render = r => Two(r.Owner ?? "A resident", r.OwnerLivesHere ? null : "No longer lives here")
        },
        new()
        {
            Key = "where", FilterSection = "Where", Label = "Room", Width = "minmax(110px,0.6fr)",
            Filter = true, Groupable = true, Tone = "muted", Noun = "room",
            Value = r => r.Location ?? "Not recorded"
        },
        new()
        {
            Key = "recorded", Label = "Recorded", Width = "minmax(120px,0.6fr)",
            Noun = "date", Groupable = false,
            Value = r => ResidentialCentreRules.Day(r.AddedOn.ToLocalTime()),
            SortValue = r => Sortable(r.AddedOn)
        },
        new()
        {
            // Null when they did not say.
            Key = "value", Label = "Value", Width = "minmax(100px,0.5fr)", Align = "end",
            Noun = "value", Groupable = false,
            Value = r => r.Value is { } v ? ResidentialCentreRules.Money(v) : "",
            SortValue = r => ((r.Value ?? 0m) + 1000000m).ToString("0000000000.00", System.Globalization.CultureInfo.InvariantCulture),
            Render = r => r.Value is { } v ? Two(ResidentialCentreRules.Money(v), null) : Muted("Not recorded")
        },
        GridColumn<HouseItemDto>.RecordId(r => r.Id, "ID", true)
    ];

    /// <summary>
    /// These columns read House and Property, so they depend on the parameters current at render
    /// time. Property is guarded with an empty list for the houses column. A task never done sorts
    /// as "0000", before any date, and a task with no due date sorts as "9999", after any date.
    /// </summary>
    private IReadOnlyList<GridColumn<MaintenanceTaskDto>> _taskColumns =>
    [
        new()
        {
            // The key is the TaskKind text, and the second line combines the frequency word with
            // the category. For example, a monthly task in Heating shows that word followed by " ·
            // Heating".
            Key = TaskKind, Label = "Task", Width = "minmax(220px,1.4fr)", Noun = TaskKind, Groupable = false,
            Value = r => r.TaskName,
            Render = r => Two(r.TaskName, $"{PropertyRules.EveryWord(r.Frequency)} · {r.Category}")
        },
        new()
        {
            Key = "due", Label = "Next due", Width = "minmax(130px,0.6fr)", Noun = "due date", Groupable = false,
            Value = r => r.NextDue is { } d ? ResidentialCentreRules.Day(d) : "No date",
            SortValue = r => r.NextDue is { } d ? Sortable(d) : "9999",
            SortLabels = ("soonest first", "latest first"),
            Render = r => r.NextDue is { } d
                ? Two(ResidentialCentreRules.Day(d), ResidentialCentreRules.RelativeDays(d, House.Today),
                    ResidentialCentreRules.MaintenanceTone(r.State))
                : Muted("No date")
        },
        new()
        {
            Key = "state", FilterSection = "Status", Label = "State", Width = "minmax(110px,0.5fr)",
            Filter = true, Groupable = true, Noun = "state",
            Value = ResidentialCentreRules.MaintenanceGroup,
            Render = r => Two(PropertyRules.StateWord(r.State),
                r.BookedDate is not null ? $"Booked {ResidentialCentreRules.Booking(r)}" : null,
                ResidentialCentreRules.MaintenanceTone(r.State))
        },
        new()
        {
            Key = "last", Label = "Last done", Width = "minmax(130px,0.6fr)", Noun = "date", Groupable = false,
            Value = r => r.LastDone is { } d ? ResidentialCentreRules.Day(d) : "Never",
            SortValue = r => r.LastDone is { } d ? Sortable(d) : "0000",
            Render = r => r.LastDone is { } d
                ? Two(ResidentialCentreRules.Day(d), r.Contractor ?? r.LastDoneBy)
                : Muted("Never")
        },
        new()
        {
            Key = "estimate", Label = "Estimate", Width = "minmax(100px,0.5fr)", Align = "end", Tone = "muted",
            Noun = "estimate", Groupable = false,
            Value = r => ResidentialCentreRules.Money(r.EstimatedCost)
        },
        // Which houses the task shows for, when it shows for more than one.
        .. ResidentialCentre.HousesColumn<MaintenanceTaskDto>(House,
               Property?.Tasks ?? new(), r => r.Houses),
        GridColumn<MaintenanceTaskDto>.RecordId(r => r.Id, "ID", true)
    ];
}
