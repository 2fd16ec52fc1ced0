/*
 * Renders a friction report in one of several exclusive states. The states are an error with a
 * retry button, a notice that the signal tables are not ready, or one of three grids. A segment
 * strip always renders first and sets `_view` to either the per-screen list or the never-pressed
 * controls. Clicking a screen row stores that screen's name in `_open`, which OpenRow resolves
 * against the current Reading to show the screen's itemised rows. A bar button clears `_open`
 * again, and Pick clears it on every strip change. Column sets, row keys and initial sorts live in
 * fields and are handed to DsDataGrid on each render, with empty arrays standing in for rows while
 * Reading is null.
 */
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Management;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Platform;

/// <summary>
/// Data and callbacks come in as parameters. The only state this component owns is the chosen list
/// and the opened screen, and both start over at their defaults whenever a new instance is created.
/// </summary>
public class FaultFrictionView : ComponentBase
{
    // Which list the page is on: every screen, or the controls nobody pressed.
    private string _view = "screens";

    /// <summary>
    /// A null Reading is treated as "nothing yet", not as "not ready": the grids render with empty
    /// rows, and the strip shows no counts.
    /// </summary>
    [Parameter] public UiSignalReading? Reading { get; set; }
    /// <summary>
    /// Any non-null value replaces everything below the strip with this message and a retry button.
    /// </summary>
    [Parameter] public string? Error { get; set; }
    /// <summary>
    /// Passed unchanged to whichever grid ends up rendering.
    /// </summary>
    [Parameter] public GridLoading Loading { get; set; }
    /// <summary>
    /// Run by the "Try again" button that shows beside an error.
    /// </summary>
    [Parameter] public EventCallback OnRetry { get; set; }

    /// <summary>
    /// Holds the opened screen's name rather than its row, so each render looks it up again in
    /// whatever Reading is current. Null means the full screen list.
    /// </summary>
    private string? _open;

    /// <summary>
    /// The checks run in a fixed order, and each branch returns early: error, then not ready, then
    /// the never-pressed view, then an opened screen, then the full list. Because the never-pressed
    /// check comes before the opened-screen check, a leftover `_open` could never show through that
    /// view, and Pick clears it anyway.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<EvtaRel.UI.Components.DsKindStrip>(0);
        // Segments is rebuilt on each render, so the counts on the strip follow the latest
        // Reading.
        __builder.AddComponentParameter(1, "Segments", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.DsSegmentScope.Segment>>(Segments));
        __builder.AddComponentParameter(2, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_view));
        // Pick is wrapped in an EventCallback with this component as receiver, so Blazor
        // re-renders the component after the strip reports a new value.
        __builder.AddComponentParameter(3, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, new System.Action<string>(Pick))));
        __builder.AddComponentParameter(4, "AriaLabel", "Friction");
        __builder.AddComponentParameter(5, "Bare", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.CloseComponent();
        // Error is read once into a local, so the null test and the displayed text use the same
        // value.
        string? error = Error;
        if (error != null)
        {
            __builder.OpenElement(6, "p");
            __builder.AddAttribute(7, "class", "fq-partial");
            __builder.AddAttribute(8, "role", "alert");
            __builder.AddContent(9, error);
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\r\n    ");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "pgfail-actions");
            __builder.OpenElement(13, "button");
            __builder.AddAttribute(14, "type", "button");
            __builder.AddAttribute(15, "class", "ds-btn-primary");
            // OnRetry is wrapped with this component as receiver, so this view re-renders once the
            // parent's handler has finished.
            __builder.AddAttribute(16, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnRetry));
            __builder.AddContent(17, "Try again");
            __builder.CloseElement();
            __builder.CloseElement();
            // Returning here leaves only the strip and the error on the page; no grid is built.
            return;
        }
        UiSignalReading? reading = Reading;
        // Only a reading that is present and explicitly not Ready shows this notice. A null
        // reading falls through to the grids with empty rows.
        if (reading != null && !reading.Ready)
        {
            __builder.OpenElement(18, "p");
            __builder.AddAttribute(19, "class", "fq-partial");
            __builder.AddAttribute(20, "role", "status");
            __builder.AddContent(21, "The ui_signals tables are not on this database yet, or not in the shape this server reads. Run scripts/pending/phone-audits-01.sql and scripts/pending/ui-signals-01.sql; until then the apps keep their counts and send them once they are there.");
            __builder.CloseElement();
            return;
        }
        // The never-pressed list ignores `_open`, so it shows whichever screen was last opened.
        if (_view == "unused")
        {
            // No OnRowClick is passed, so rows in this grid do nothing when clicked.
            __builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<Raldalio.Application.DTOs.Management.UiUnusedRow>>(22);
            __builder.AddComponentParameter(23, "StateKey", "platform.faults.speed.friction.unused");
            __builder.AddComponentParameter(24, "Columns", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn<Raldalio.Application.DTOs.Management.UiUnusedRow>>>(_unusedColumns));
            // When Reading is null the grid gets an empty array rather than null.
            __builder.AddComponentParameter(25, "Rows", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.Management.UiUnusedRow>>(Reading?.Unused ?? Array.Empty<UiUnusedRow>()));
            __builder.AddComponentParameter(26, "Title", "Never pressed");
            // Rows here are keyed by their Control text alone; see `_unusedKey`.
            __builder.AddComponentParameter(27, "RowKey", _unusedKey);
            __builder.AddComponentParameter(28, "SearchPlaceholder", "Search a control");
            // `_byScreens` names the "Shown on" column by its Key "screens", so this grid starts
            // sorted on that column.
            __builder.AddComponentParameter(29, "InitialSort", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_byScreens));
            __builder.AddComponentParameter(30, "Loading", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading>(Loading));
            __builder.AddComponentParameter(31, "CopyRows", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder.AddComponentParameter(32, "Note", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("Every control a screen showed in the window that nobody pressed on any screen. A control pressed on one screen counts as used on every screen it shows on, so the rail's buttons are only here when nobody used them anywhere. Rows, list entries and picker options are not listed: they are the data, not the screen's features."));
            __builder.AddComponentParameter(33, "CountNoun", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun>(new EvtaRel.UI.Components.GridCountNoun("control", "controls")));
            __builder.AddComponentParameter(34, "EmptyTitle", "Every control shown was pressed");
            __builder.AddComponentParameter(35, "EmptyNote", "Nothing is listed until a computer has sent the controls its screens showed. They go with the screen loads.");
            __builder.CloseComponent();
            return;
        }
        // OpenRow is null when nothing is open, when Reading is null, or when the current Reading
        // has no screen with that name. In all three cases the full list below renders instead.
        UiSignalScreenRow? open = OpenRow;
        if (open != null)
        {
            // The friction counted on one screen, itemised; the way back to every screen
            // goes in the grid's bar.
            __builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<Raldalio.Application.DTOs.Management.UiSignalItemRow>>(36);
            // Unlike the other two grids, this one is given no InitialSort.
            __builder.AddComponentParameter(37, "StateKey", "platform.faults.speed.friction.screen");
            __builder.AddComponentParameter(38, "Columns", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn<Raldalio.Application.DTOs.Management.UiSignalItemRow>>>(_itemColumns));
            // The item rows are built by FrictionRules.Detail from the opened screen row.
            __builder.AddComponentParameter(39, "Rows", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.Management.UiSignalItemRow>>(FrictionRules.Detail(open)));
            __builder.AddComponentParameter(40, "ShowTitle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            // The grid's title is the opened screen's name.
            __builder.AddComponentParameter(41, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(open.Screen));
            __builder.AddComponentParameter(42, "RowKey", _itemKey);
            __builder.AddComponentParameter(43, "SearchPlaceholder", "Search what was counted");
            __builder.AddComponentParameter(44, "Loading", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading>(Loading));
            __builder.AddComponentParameter(45, "CopyRows", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            reading = Reading;
            // Reading is always non-null by this point, because OpenRow needs it to find a row, so
            // this branch always builds the note from the reading.
            __builder.AddComponentParameter(46, "Note", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(reading != null ? FrictionRules.Note(reading) : string.Empty));
            __builder.AddComponentParameter(47, "CountNoun", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun>(new EvtaRel.UI.Components.GridCountNoun("item", "items")));
            __builder.AddComponentParameter(48, "EmptyTitle", "Nothing counted on this screen");
            __builder.AddComponentParameter(49, "EmptyNote", "Nothing that reads as friction was counted here in this window, and every control it showed was pressed.");
            // The way back lives in the grid's bar: clearing `_open` while `_view` is still
            // "screens" makes the next render fall through to the full list.
            __builder.AddAttribute(50, "BarExtras", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(51, "button");
                __builder2.AddAttribute(52, "type", "button");
                __builder2.AddAttribute(53, "class", "ds-btn-text");
                // The callback's receiver is this component, so the page re-renders straight after
                // `_open` is cleared.
                __builder2.AddAttribute(54, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _open = null));
                __builder2.AddContent(55, "Back to every screen");
                __builder2.CloseElement();
                }));
            __builder.CloseComponent();
            return;
        }
        // This is the default view, reached when no error, no not-ready notice, no never-pressed
        // view and no opened screen applies.
        __builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<Raldalio.Application.DTOs.Management.UiSignalScreenRow>>(56);
        __builder.AddComponentParameter(57, "StateKey", "platform.faults.speed.friction");
        __builder.AddComponentParameter(58, "Columns", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn<Raldalio.Application.DTOs.Management.UiSignalScreenRow>>>(_screenColumns));
        __builder.AddComponentParameter(59, "Rows", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.Management.UiSignalScreenRow>>(Reading?.Screens ?? Array.Empty<UiSignalScreenRow>()));
        __builder.AddComponentParameter(60, "Title", "Friction");
        __builder.AddComponentParameter(61, "RowKey", _screenKey);
        __builder.AddComponentParameter(62, "SearchPlaceholder", "Search a screen");
        // `_byFriction` points at the "friction" column by its Key.
        __builder.AddComponentParameter(63, "InitialSort", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_byFriction));
        __builder.AddComponentParameter(64, "Loading", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading>(Loading));
        __builder.AddComponentParameter(65, "CopyRows", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        // A click stores only the row's name. For example, clicking a row whose Screen is "Orders"
        // sets `_open` to "Orders`, and on the next render OpenRow returns the first row in
        // Reading.Screens with that name.
        __builder.AddComponentParameter(66, "OnRowClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Raldalio.Application.DTOs.Management.UiSignalScreenRow>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Raldalio.Application.DTOs.Management.UiSignalScreenRow>(this, new System.Action<Raldalio.Application.DTOs.Management.UiSignalScreenRow>((Raldalio.Application.DTOs.Management.UiSignalScreenRow row) => _open = row.Screen))));
        reading = Reading;
        __builder.AddComponentParameter(67, "Note", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(reading != null ? FrictionRules.Note(reading) : string.Empty));
        __builder.AddComponentParameter(68, "CountNoun", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun>(new EvtaRel.UI.Components.GridCountNoun("screen", "screens")));
        // The empty title and note come from SpeedRules for the Friction kind, rather than being
        // written out here as the other grids' texts are.
        __builder.AddComponentParameter(69, "EmptyTitle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SpeedRules.EmptyTitle(SpeedReadingKind.Friction)));
        __builder.AddComponentParameter(70, "EmptyNote", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SpeedRules.EmptyNote(SpeedReadingKind.Friction)));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Row keys for the three grids. An item key joins Kind, Item and Detail with "|", so two items
    /// with the same text but different details get separate keys; for example Kind K, Item "Save",
    /// Detail "twice" gives "K|Save|twice".
    /// </summary>
    private static readonly Func<UiSignalScreenRow, object?> _screenKey = r => r.Screen;
    private static readonly Func<UiSignalItemRow, object?> _itemKey = r => $"{r.Kind}|{r.Item}|{r.Detail}";
    private static readonly Func<UiUnusedRow, object?> _unusedKey = r => r.Control;

    /// <summary>
    /// The first argument of each sort must equal a column's Key: "friction" is in `_screenColumns`
    /// and "screens" is in `_unusedColumns`.
    /// </summary>
    private static readonly GridSort _byFriction = new("friction", true);
    private static readonly GridSort _byScreens = new("screens", true);

    /// <summary>
    /// Columns for one opened screen's itemised counts. The "How many" column shows
    /// FrictionRules.CountText but sorts on the raw Hits.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<UiSignalItemRow>> _itemColumns =
    [
        new GridColumn<UiSignalItemRow>
        {
            // The kind column shows a label from FrictionRules.KindLabel but sorts on
            // FrictionRules.KindOrder, so sorting follows that order rather than the label text.
            // Its Picker filter groups rows under the "What" section.
            Key = "kind",
            FilterSection = "What",
            Label = "What was counted",
            Width = "190px",
            Noun = "kind",
            FilterKind = GridFilterKind.Picker,
            Value = r => FrictionRules.KindLabel(r.Kind),
            SortValue = r => FrictionRules.KindOrder(r.Kind),
        },
        new GridColumn<UiSignalItemRow>
        {
            Key = "item",
            Label = "Control, message or screen",
            Width = "minmax(320px,1fr)",
            Noun = "item",
            Value = r => r.Item,
            Sub = r => FrictionRules.DetailText(r),
        },
        new GridColumn<UiSignalItemRow>
        {
            Key = "count",
            Label = "How many",
            Width = "200px",
            Mono = true,
            Tone = "muted",
            Noun = "how many",
            SortLabels = ("fewest first", "most first"),
            Value = FrictionRules.CountText,
            SortValue = r => r.Hits,
        },
    ];

    /// <summary>
    /// Friction, Did nothing, Errors, Undone and Back and forth each carry a Sum, formatted with N0
    /// and followed by its SumLabel; Searches and Never pressed carry none. Under a culture that
    /// groups digits with commas, 1234 repeat clicks show as "1,234 repeated", and 0 shows as "no
    /// repeats". Searches displays the total but sorts on empty plus unpicked searches: a screen
    /// with 40 searches, 3 empty and 2 unpicked sorts as 5.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<UiSignalScreenRow>> _screenColumns =
    [
        new GridColumn<UiSignalScreenRow>
        {
            // The screen name is both the displayed value and the Picker filter under "Where".
            // FrictionRules.OpensLine supplies the line under it.
            Key = "screen",
            FilterSection = "Where",
            Label = "Screen",
            Width = "minmax(200px,1fr)",
            Noun = "screen",
            FilterKind = GridFilterKind.Picker,
            Value = r => r.Screen,
            Sub = r => FrictionRules.OpensLine(r),
        },
        new GridColumn<UiSignalScreenRow>
        {
            Key = "friction",
            Label = "Friction",
            Width = "110px",
            Mono = true,
            Noun = "friction",
            SortLabels = ("least first", "most first"),
            Sum = true,
            SumValue = r => r.Friction,
            SumFormat = n => n.ToString("N0"),
            SumLabel = "in all",
            Value = r => r.Friction.ToString("N0"),
            SortValue = r => r.Friction,
        },
        new GridColumn<UiSignalScreenRow>
        {
            Key = "dead",
            Label = "Did nothing",
            Width = "120px",
            Mono = true,
            Tone = "muted",
            Noun = "clicks that did nothing",
            SortLabels = ("fewest first", "most first"),
            Sum = true,
            SumValue = r => r.DeadClicks,
            SumFormat = n => n.ToString("N0"),
            SumLabel = "clicks that did nothing",
            Value = r => r.DeadClicks.ToString("N0"),
            Sub = r => r.RepeatClicks == 0 ? "no repeats" : $"{r.RepeatClicks:N0} repeated",
            SortValue = r => r.DeadClicks,
        },
        new GridColumn<UiSignalScreenRow>
        {
            Key = "errors",
            Label = "Errors",
            Width = "100px",
            Mono = true,
            Tone = "muted",
            Noun = "errors",
            SortLabels = ("fewest first", "most first"),
            Sum = true,
            SumValue = r => r.Errors,
            SumFormat = n => n.ToString("N0"),
            SumLabel = "errors",
            Value = r => r.Errors.ToString("N0"),
            SortValue = r => r.Errors,
        },
        new GridColumn<UiSignalScreenRow>
        {
            Key = "undone",
            Label = "Undone",
            Width = "100px",
            Mono = true,
            Tone = "muted",
            Noun = "undone",
            SortLabels = ("fewest first", "most first"),
            Sum = true,
            SumValue = r => r.Undone,
            SumFormat = n => n.ToString("N0"),
            SumLabel = "undone",
            Value = r => r.Undone.ToString("N0"),
            SortValue = r => r.Undone,
        },
        new GridColumn<UiSignalScreenRow>
        {
            Key = "backforth",
            Label = "Back and forth",
            Width = "130px",
            Mono = true,
            Tone = "muted",
            Noun = "back and forth",
            SortLabels = ("fewest first", "most first"),
            Sum = true,
            SumValue = r => r.BackAndForth,
            SumFormat = n => n.ToString("N0"),
            SumLabel = "back and forth",
            Value = r => r.BackAndForth.ToString("N0"),
            SortValue = r => r.BackAndForth,
        },
        new GridColumn<UiSignalScreenRow>
        {
            Key = "searches",
            Label = "Searches",
            Width = "200px",
            Mono = true,
            Tone = "muted",
            Noun = "searches",
            SortLabels = ("fewest failed first", "most failed first"),
            Value = r => r.Searches.ToString("N0"),
            Sub = r => FrictionRules.SearchesLine(r),
            SortValue = r => r.EmptySearches + r.UnpickedSearches,
        },
        new GridColumn<UiSignalScreenRow>
        {
            Key = "unused",
            Label = "Never pressed",
            Width = "130px",
            Mono = true,
            Tone = "muted",
            Noun = "controls never pressed",
            SortLabels = ("fewest first", "most first"),
            Value = r => r.Unused.ToString("N0"),
            Sub = r => r.Unused == 0 ? "every control used" : "controls",
            SortValue = r => r.Unused,
        },
        new GridColumn<UiSignalScreenRow>
        {
            Key = "worst",
            Label = "Counted most",
            Width = "minmax(260px,1fr)",
            Tone = "muted",
            Noun = "counted most",
            Value = r => FrictionRules.Worst(r),
        },
    ];
    /// <summary>
    /// Shown on reads "1 screen" with that screen's name beneath, or for example "3 screens" with
    /// "Home and others" beneath when Screens is 3 and FirstScreen is "Home". Last shown is
    /// formatted through ServerRules.Nz as "d MMM HH:mm" but sorts on the raw LastSeenUtc.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<UiUnusedRow>> _unusedColumns =
    [
        new GridColumn<UiUnusedRow>
        {
            // The Control text is both what this column shows and the row key, and the column sets
            // no sort value of its own.
            Key = "control",
            Label = "Control",
            Width = "minmax(320px,1fr)",
            Noun = "control",
            Value = r => r.Control,
        },
        new GridColumn<UiUnusedRow>
        {
            Key = "screens",
            Label = "Shown on",
            Width = "220px",
            Mono = true,
            Tone = "muted",
            Noun = "screens",
            SortLabels = ("fewest first", "most first"),
            Value = r => r.Screens == 1 ? "1 screen" : $"{r.Screens:N0} screens",
            Sub = r => r.Screens == 1 ? r.FirstScreen : r.FirstScreen + " and others",
            SortValue = r => r.Screens,
        },
        new GridColumn<UiUnusedRow>
        {
            Key = "seen",
            Label = "Last shown",
            Width = "150px",
            Mono = true,
            Tone = "muted",
            Noun = "last shown",
            SortLabels = ("longest ago first", "latest first"),
            Value = r => ServerRules.Nz(r.LastSeenUtc, "d MMM HH:mm"),
            SortValue = r => r.LastSeenUtc,
        },
    ];

    // The counts show only once a reading has come back ready.
    private IReadOnlyList<DsSegmentScope.Segment> Segments =>
    [
        new DsSegmentScope.Segment("screens", "Screens", Reading?.Ready == true ? Reading.Screens.Count : null),
        new DsSegmentScope.Segment("unused", "Never pressed", Reading?.Ready == true ? Reading.Unused.Count : null),
    ];

    /// <summary>
    /// Any strip change also closes an opened screen, so returning to "screens" always lands on the
    /// full list.
    /// </summary>
    private void Pick(string view)
    {
        _view = view;
        _open = null;
    }

    /// <summary>
    /// The name is matched with ordinal string equality, and the first match wins. `_open` is never
    /// cleared here, so if the screen is missing from one Reading and present again in a later one,
    /// its detail view comes back.
    /// </summary>
    private UiSignalScreenRow? OpenRow => _open is null
        ? null
        : Reading?.Screens.FirstOrDefault(s => s.Screen == _open);
}
