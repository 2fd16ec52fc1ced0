/*
 * Declares the state of a generic data grid component and its top-level render step. Most fields
 * hold JavaScript object handles, .NET callback references, cached column and row lists, and flags
 * for popovers, the sheet, copying and exporting. BuildRenderTree uses IsFull to choose between a
 * full-width wrapper that holds the strip and the card, or the card alone. Disposal is
 * asynchronous because the component implements IAsyncDisposable, which suits the JavaScript
 * object handles it keeps.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Shell;

namespace EvtaRel.UI.Components;

public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
{
    private bool _inHub;
    private bool _hubWatched;
    private int _insideShown;
    private const int ActionTrack = 28;
    private IJSObjectReference? _moreWatch;
    /// <summary>
    /// A DotNetObjectReference keeps its relay reachable from JavaScript until it is disposed, and
    /// the same holds for every other DotNetObjectReference field here.
    /// </summary>
    private DotNetObjectReference<GridCallbackRelay>? _moreSelf;
    private CancellationTokenSource? _searchDebounce;
    private GridSort? _sort, _then;
    private bool _noteOpen;
    private bool _initialised;
    private IReadOnlyList<TRow>? _lastRows;
    private object? _lastResetKey;
    /// <summary>
    /// Five separate flags, one for each piece of restorable state, so each can be marked on its
    /// own.
    /// </summary>
    private bool _restoredSitting, _restoredSort, _restoredServerPicks, _restoredQuery, _restoredGroup;
    private string? _filtersSaid;

    public const int LongListRows = 150;
    private int _foldsVersion;
    private List<GridLine<TRow>>? _lines;
    private (List<TRow> Rows, int Version) _linesOf;
    private IReadOnlyList<GridColumn<TRow>>? _fieldsOf;
    private List<Field>? _fields;
    private IReadOnlyList<GridColumn<TRow>>? _drawnOf;
    /// <summary>
    /// Starts as an empty array rather than null, so any read before the columns are worked out
    /// sees zero columns.
    /// </summary>
    private IReadOnlyList<GridColumn<TRow>> _drawn = Array.Empty<GridColumn<TRow>>();
    private IReadOnlyList<GridColumn<TRow>>? _drawableOf;
    /// <summary>
    /// Also starts as an empty array, so it is never null before its first assignment.
    /// </summary>
    private IReadOnlyList<GridColumn<TRow>> _drawable = Array.Empty<GridColumn<TRow>>();
    private IReadOnlyList<GridColumn<TRow>>? _declared;

    private bool _moreOpen;
    private ElementReference _moreButton;
    private ElementReference _morePop;
    private PopoverDismiss? _moreDismiss;
    private IJSObjectReference? _barWatch;
    private DotNetObjectReference<GridBarRelay>? _barSelf;
    private GridBarReading _stripReading;
    private double _barNeed;
    private bool _twoLines;
    private (int, int, bool) _stripShape;
    private StripFit _stripDrawn;

    private IReadOnlyCollection<object>? _selOf;

    /// <summary>
    /// The group pool also starts empty rather than null.
    /// </summary>
    private IReadOnlyList<TRow> _groupPool = Array.Empty<TRow>();
    private List<Field>? _groupFields;
    /// <summary>
    /// Starts as a new empty list, so code can add to it or enumerate it without a null check.
    /// </summary>
    private List<TRow> _shown = new();
    private string _shownKey = "";
    private List<KeyValuePair<string, List<TRow>>> _buckets = new();
    private string? _bucketsGroup;
    private (IReadOnlyList<TRow>, string) _rowSetOf;
    private int _rowSetVersion;

    private bool _copied;
    private CancellationTokenSource? _copyReset;
    /// <summary>
    /// A six-part tuple of columns, two flags, two ints and a string, holding its default value
    /// until it is first assigned.
    /// </summary>
    private (IReadOnlyList<GridColumn<TRow>>, bool, bool, int, string, int) _trackMemo;

    private ElementReference _root;
    private int _width;
    private GridWidthRelay? _relay;
    private DotNetObjectReference<GridWidthRelay>? _self;
    private IJSObjectReference? _gridModule;
    private IJSObjectReference? _watch;
    private IJSObjectReference? _keysWatch;
    private IJSObjectReference? _rowsWatch;
    private IJSObjectReference? _placeWatch;
    private IJSObjectReference? _headWatch;
    private IJSObjectReference? _fitWatch;
    private DotNetObjectReference<GridColumnsRelay>? _fitSelf;

    private bool _sheet;
    private ElementReference _sheetElement;
    private bool _sheetShown;
    private IJSObjectReference? _sheetWatch;
    private DotNetObjectReference<GridPanelRelay>? _sheetSelf;
    private int _hiddenVersion;
    private ElementReference _columnsList;
    private string _naming = "";
    private bool _focusNaming;
    private ElementReference _nameInput;
    private bool _exported;
    private bool _exporting;
    /// <summary>
    /// Public constant, so code outside the component can show the same message.
    /// </summary>
    public const string StillReadWords = "The list is still being read. Nothing was saved: export it once it is in.";
    private IJSObjectReference? _panelWatch;
    private DotNetObjectReference<GridPanelRelay>? _panelSelf;
    private bool _reveal;
    private const int StackFloor = 560;

    private string? _sentSearch;
    private string? _heldSearch;
    private const int InMemorySearchPauseMs = 150;

    private bool _skipRender;

    private MenuState _menu;
    private ElementReference _menuElement;
    private IJSObjectReference? _menuWatch;
    private GridCallbackRelay? _menuRelay;
    private DotNetObjectReference<GridCallbackRelay>? _menuSelf;

    private RenderMeter _renderMeter = new();

    /// <summary>
    /// Picks the layout. With IsFull, the strip and the card share one wrapper div; otherwise only
    /// the card is emitted.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder) {
        if (IsFull) {
            // The sequence numbers 0 to 2 are fixed literals, so Blazor's diff can match these
            // frames from one render to the next.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "dsg-fullw");
            // Blazor leaves out an attribute whose value is null, so data-join appears, set to 1,
            // only when JoinStrip is true.
            __builder.AddAttribute(2, "data-join", JoinStrip ? "1" : null);
            RenderStrip(__builder);
            RenderCard(__builder);
            __builder.CloseElement();
            // Returns early so the card is not rendered a second time by the line below.
            return;
        }
        RenderCard(__builder);
    }
}
