using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// A dashboard's cards laid out on a grid of squares, <see cref="Columns"/> across. A card spans a
/// rectangle of squares and may carry a placement of its own. In Edit, placed cards are moved and
/// resized by pointer or keyboard (<c>cardgrid.js</c>), and the results are reported through
/// <see cref="OnPlace"/> and <see cref="OnDraw"/>. Outside Edit, a card's settings can open beside it
/// (<see cref="Beside"/>). A sheet (<see cref="Sheet"/>) can open after the grid; it takes focus, and
/// focus goes back when it closes.
/// </summary>
public class DsCardGrid : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>The cards, in the order they are drawn.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<Cell> Cells { get; set; } = [];

    /// <summary>Squares across the grid.</summary>
    public const int Columns = 24;
    /// <summary>The smallest side of a square the grid draws.</summary>
    public const int MinSquare = 40;

    /// <summary>Columns shown, clamped to 1..<see cref="Columns"/>.</summary>
    [Parameter] public int Across { get; set; } = 24;
    /// <summary>
    /// For example, Across 30 shows 24, and Across 0 shows 1.
    /// </summary>
    private int Shown => Math.Clamp(Across, 1, Columns);

    /// <summary>Fixed rows of the grid; <c>0</c> lets the rows follow the cards.</summary>
    [Parameter] public int Rows { get; set; }
    /// <summary>
    /// Negative Rows count as 0, which lets the rows follow the cards.
    /// </summary>
    private int GridRows => Math.Max(0, Rows);

    /// <summary>The side of a square; <c>0</c> leaves it to the grid.</summary>
    [Parameter] public int Square { get; set; }

    /// <summary>The grid's fit, reported from <c>cardgrid.js</c>: how many columns fit and the side of a square.</summary>
    [Parameter] public EventCallback<Measure> OnMeasure { get; set; }
    public sealed record Measure(int Fits, int FitSquare);

    /// <summary>Whether the grid fits its squares to the available width.</summary>
    [Parameter] public bool Fit { get; set; } = true;

    /// <summary>Accessible name of the grid's list.</summary>
    [Parameter] public string AriaLabel { get; set; } = "Dashboard";

    /// <summary>Rows the grid currently measures to, from <c>cardgrid.js</c>; zero when that cannot be asked.</summary>
    public async Task<int> FitRowsAsync()
    {
        // Before the first render has loaded cardgrid.js, or when loading failed, this returns 0.
        if (_module is null) return 0;
        try { return await _module.InvokeAsync<int>("rows", _board); }
        catch (Exception e) when (e is JSException or InvalidOperationException or TaskCanceledException) { return 0; }
    }

    /// <summary>Whether the grid is being edited: placed cards can then be moved and resized, and card bodies are inert.</summary>
    [Parameter, EditorRequired] public bool Editing { get; set; }

    /// <summary>A card (by Key) was picked in Edit.</summary>
    [Parameter] public EventCallback<string> OnPick { get; set; }

    /// <summary>Edit placed a card: its key, position and shape in grid cells.</summary>
    [Parameter] public EventCallback<Placement> OnPlace { get; set; }

    /// <summary>Edit drew a shape on the grid, in grid cells; the key is empty.</summary>
    [Parameter] public EventCallback<Placement> OnDraw { get; set; }

    /// <summary>The card picked in Edit.</summary>
    [Parameter] public string? Picked { get; set; }

    /// <summary>The card marked outside Edit.</summary>
    [Parameter] public string? Marked { get; set; }

    /// <summary>A card's settings, drawn beside the card named by <see cref="BesideOf"/> while not editing.</summary>
    [Parameter] public RenderFragment? Beside { get; set; }

    /// <summary>The key of the card the beside belongs to.</summary>
    [Parameter] public string? BesideOf { get; set; }

    /// <summary>Title and accessible name of the beside.</summary>
    [Parameter] public string? BesideTitle { get; set; }

    /// <summary>The beside's close control, and Escape inside it.</summary>
    [Parameter] public EventCallback OnCloseBeside { get; set; }

    /// <summary>Whether the cards are drawn bare.</summary>
    [Parameter] public bool Bare { get; set; }

    /// <summary>A sheet drawn after the grid; it takes focus when it opens.</summary>
    [Parameter] public RenderFragment? Sheet { get; set; }

    /// <summary>Title of the sheet.</summary>
    [Parameter] public string? SheetTitle { get; set; }

    /// <summary>The sheet's close control, and Escape inside it.</summary>
    [Parameter] public EventCallback OnCloseSheet { get; set; }

    private ElementReference _board;
    private ElementReference _beside;
    private string? _besideShown; // the card the beside currently shows, for moving focus into a new one
    private ElementReference _sheet;
    private IJSObjectReference? _module;
    private IJSObjectReference? _watch;
    private IJSObjectReference? _arrange;
    private bool _sheetShown;
    private SurfaceOpener? _opener;
    private IJSObjectReference? _shell;
    private IJSObjectReference? _hold;
    private DotNetObjectReference<DsCardGrid>? _self;
    private readonly string _hintId = $"dcg-hint-{Guid.NewGuid():N}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dcg");
        builder.AddAttribute(2, "data-fit", Fit ? "1" : "0");
        builder.AddAttribute(3, "data-editing", Editing ? "1" : null);
        builder.AddAttribute(4, "data-bare", Bare ? "1" : null);
        builder.AddAttribute(5, "data-columns", Columns);
        // A null value leaves the attribute out, so 0 or less gives the grid no fixed square.
        builder.AddAttribute(6, "data-square", Square > 0 ? (object)Square : null);
        builder.AddAttribute(7, "data-min-square", MinSquare);
        builder.AddElementReferenceCapture(8, r => _board = r);

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "ds-sr");
        builder.AddAttribute(11, "id", _hintId);
        builder.AddContent(12, "Press Enter for its settings. The arrow keys move it a square; Shift and the arrow keys change its shape.");
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "dcg-grid");
        builder.AddAttribute(16, "role", "list");
        builder.AddAttribute(17, "aria-label", AriaLabel);
        builder.AddAttribute(18, "data-rows", GridRows > 0 ? (object)GridRows : null);
        builder.AddAttribute(19, "style", $"--dcg-cols:{Shown}" + (GridRows > 0 ? $";--dcg-rows:{GridRows}" : ""));
        // The ghost is drawn only in Edit with fixed rows.
        if (Editing && GridRows > 0)
            builder.AddMarkupContent(20, "<span class=\"dcg-ghost\" aria-hidden=\"true\" hidden></span>");

        foreach (var cell in Cells)
        {
            // Across is kept to 1..Shown, so a card never spans more columns than are shown. Down
            // is at least 1.
            var across = Math.Clamp(cell.Across, 1, Shown);
            var down = Math.Max(1, cell.Down);
            // A card can be arranged only in Edit, only when it has a placement, and only when
            // someone listens to OnPlace. Unplaced cards keep their flow position and get no
            // handles, tab stop or hint.
            var arrange = Editing && cell.X.HasValue && OnPlace.HasDelegate;

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "dcg-cell");
            builder.AddAttribute(23, "role", "listitem");
            // The extra description is read out only on cards that can be arranged.
            builder.AddAttribute(24, "aria-label", arrange && !string.IsNullOrEmpty(cell.Shows) ? cell.Label + ", " + cell.Shows : cell.Label);
            builder.AddAttribute(25, "data-card", cell.Key);
            builder.AddAttribute(26, "data-placed", cell.X.HasValue ? "1" : null);
            builder.AddAttribute(27, "data-x", cell.X);
            builder.AddAttribute(28, "data-y", cell.Y);
            builder.AddAttribute(29, "data-across", across);
            builder.AddAttribute(30, "data-down", down);
            builder.AddAttribute(31, "data-min-across", cell.MinAcross);
            builder.AddAttribute(32, "data-min-down", cell.MinDown);
            // Marks a card that fills every shown column.
            builder.AddAttribute(33, "data-wide", across >= Shown ? "1" : null);
            builder.AddAttribute(34, "data-arrange", arrange ? "1" : null);
            builder.AddAttribute(35, "data-picked", Editing && Picked == cell.Key ? "1" : null);
            builder.AddAttribute(36, "data-marked", !Editing && Marked == cell.Key ? "1" : null);
            builder.AddAttribute(37, "tabindex", arrange ? "0" : null);
            builder.AddAttribute(38, "aria-describedby", arrange ? _hintId : null);
            builder.AddAttribute(39, "title", arrange ? "Drag to move. Press for its settings." : null);
            builder.AddAttribute(40, "style", CellStyle(cell, across, down));
            // Keying by card Key keeps each card's element when the list is reordered, so focus
            // and cardgrid.js state stay with the same card. Keys must be unique among Cells.
            builder.SetKey(cell.Key);

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "dcg-body");
            builder.AddAttribute(43, "data-empty", cell.Empty);
            // In Edit the card bodies take no focus or pointer input, so dragging and keys reach
            // the cell.
            builder.AddAttribute(44, "inert", Editing);
            builder.AddContent(45, cell.Content);
            builder.CloseElement();

            if (arrange)
                builder.AddMarkupContent(46,
                    "<span class=\"dcg-rs\" data-dir=\"e\" aria-hidden=\"true\" title=\"Drag to make it wider or narrower\"></span>\n" +
                    "<span class=\"dcg-rs\" data-dir=\"s\" aria-hidden=\"true\" title=\"Drag to make it taller or shorter\"></span>\n" +
                    "<span class=\"dcg-rs\" data-dir=\"se\" aria-hidden=\"true\" title=\"Drag to change its shape\"></span>");
            builder.CloseElement();
        }

        if (Beside is not null && !Editing)
        {
            // When BesideOf matches no card, or the card has no placement, nothing is drawn
            // beside.
            var of = Cells.FirstOrDefault(c => c.Key == BesideOf);
            if (of?.X is int x)
            {
                // The beside is at least 10 squares wide but never wider than the columns shown,
                // whatever the card's own width. For example, with 24 shown and a card 3 across,
                // it is 10 across.
                var across = Math.Min(Shown, Math.Max(Math.Clamp(of.Across, 1, Shown), 10));
                // Shifts the beside left so it stays inside the shown columns. For example, with x
                // 20, across 10 and 24 shown, left is 14. A card whose x is past the edge still
                // gives a left of 0 or more.
                var left = Math.Max(0, Math.Min(x, Shown - across));
                // The beside starts on the row just under the card, taken as at least one row
                // tall. For example, y 4 and down 3 give top 7.
                var top = of.Y.GetValueOrDefault() + Math.Max(1, of.Down);

                builder.OpenElement(47, "section");
                builder.AddAttribute(48, "class", "dcg-beside");
                builder.AddAttribute(49, "role", "listitem");
                builder.AddAttribute(50, "aria-label", BesideTitle);
                builder.AddAttribute(51, "tabindex", "-1");
                builder.AddAttribute(52, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, BesideKeyAsync));
                // The beside is always 8 rows tall.
                builder.AddAttribute(53, "style", $"--dcg-x:{left};--dcg-y:{top};--dcg-across:{across};--dcg-down:8");
                builder.AddElementReferenceCapture(54, r => _beside = r);

                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "dcg-beside-h");
                builder.OpenElement(57, "h2");
                builder.AddAttribute(58, "class", "dcg-sheet-t");
                builder.AddContent(59, BesideTitle);
                builder.CloseElement();
                builder.AddMarkupContent(60, "<span class=\"dcg-gap\"></span>");
                builder.OpenElement(61, "button");
                builder.AddAttribute(62, "type", "button");
                builder.AddAttribute(63, "class", "dcg-x");
                builder.AddAttribute(64, "aria-label", "Close " + BesideTitle);
                builder.AddAttribute(65, "title", "Close (Esc)");
                builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseBeside));
                builder.AddMarkupContent(67, "✕");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "dcg-beside-b");
                builder.AddContent(71, Beside);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        if (Sheet is not null)
        {
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "dcg-sheet");
            builder.AddAttribute(74, "role", "dialog");
            builder.AddAttribute(75, "aria-modal", "false");
            builder.AddAttribute(76, "aria-labelledby", "dcg-sheet-t");
            builder.AddAttribute(77, "tabindex", "-1");
            builder.AddElementReferenceCapture(78, r => _sheet = r);

            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "dcg-sheet-h");
            builder.OpenElement(81, "h2");
            builder.AddAttribute(82, "class", "dcg-sheet-t");
            builder.AddAttribute(83, "id", "dcg-sheet-t");
            builder.AddContent(84, SheetTitle);
            builder.CloseElement();
            builder.AddMarkupContent(85, "<span class=\"dcg-gap\"></span>");
            builder.OpenElement(86, "button");
            builder.AddAttribute(87, "type", "button");
            builder.AddAttribute(88, "class", "dcg-x");
            builder.AddAttribute(89, "aria-label", "Close");
            builder.AddAttribute(90, "title", "Close (Esc)");
            builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseSheet));
            builder.AddMarkupContent(92, "✕");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "dcg-sheet-b");
            builder.AddContent(96, Sheet);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Unplaced cards get only their shape and are left to flow. Placed cards also get a position,
    /// with Y taken as 0 when it is missing.
    /// </summary>
    private static string CellStyle(Cell c, int across, int down) =>
        $"--dcg-across:{across};--dcg-down:{down}"
        + (c.X is int x ? $";--dcg-x:{x};--dcg-y:{c.Y.GetValueOrDefault()}" : "");

    /// <summary>
    /// Calls from JS arrive outside the renderer's context, so they are moved onto it before the
    /// callback runs.
    /// </summary>
    [Microsoft.JSInterop.JSInvokable]
    public Task PlaceFromGrid(string key, int x, int y, int across, int down) =>
        InvokeAsync(() => OnPlace.InvokeAsync(new Placement(key, x, y, across, down)));

    [Microsoft.JSInterop.JSInvokable]
    public Task MeasureFromGrid(int fits, int fitSquare) =>
        InvokeAsync(() => OnMeasure.InvokeAsync(new Measure(fits, fitSquare)));

    [Microsoft.JSInterop.JSInvokable]
    public Task DrawFromGrid(int x, int y, int across, int down) =>
        InvokeAsync(() => OnDraw.InvokeAsync(new Placement("", x, y, across, down)));

    [Microsoft.JSInterop.JSInvokable]
    public Task PickFromGrid(string key) => InvokeAsync(() => OnPick.InvokeAsync(key));

    /// <summary>Esc closes the beside from wherever focus is inside it.</summary>
    private async Task BesideKeyAsync(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") await OnCloseBeside.InvokeAsync();
    }

    /// <summary>Esc from inside the sheet, reported by <c>shell.js</c>.</summary>
    [Microsoft.JSInterop.JSInvokable]
    public Task CloseFromKey() => InvokeAsync(OnCloseSheet.InvokeAsync);

    /// <summary>Focus goes to the beside when it opens for a new card. The first render loads
    /// <c>cardgrid.js</c> and starts watching the grid; later renders ask it to refit.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Sheet focus is handled before the beside, and before the early return for later renders,
        // so it runs on every render.
        await SheetFocusAsync();

        // Focus moves only when the beside opens for a different card than last render.
        // _besideShown is set on every render, so it returns to null while the beside is closed or
        // in Edit. Reopening the same card later focuses it again.
        var besideOf = Beside is not null && !Editing ? BesideOf : null;
        if (besideOf is not null && besideOf != _besideShown)
            try { await _beside.FocusAsync(preventScroll: true); }
            catch (Exception e) when (e is JSException or JSDisconnectedException or InvalidOperationException) { }
        _besideShown = besideOf;
        // After the first render the module is already loaded, so later renders only ask the
        // watcher to refit to the new cards and shape.
        if (!firstRender)
        {
            if (_watch is not null)
                try { await _watch.InvokeVoidAsync("refit"); }
                catch (JSException) { }
                catch (JSDisconnectedException) { }
            return;
        }

        // If the import or either watcher fails, the fields stay null. Refit and FitRowsAsync then
        // do nothing or return 0.
        try
        {
            _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/cardgrid.js");
            // One reference serves both cardgrid.js and shell.js, whichever is loaded first.
            _self ??= DotNetObjectReference.Create(this);
            _watch = await _module.InvokeAsync<IJSObjectReference>("watchGrid", _board, _self);
            _arrange = await _module.InvokeAsync<IJSObjectReference>("watchArrange", _board, _self, Columns);
        }
        catch (Exception e) when (e is JSException or JSDisconnectedException or InvalidOperationException) { }
    }

    /// <summary>The sheet opens with focus in it and Escape/Tab held there, once per opening
    /// (<c>SurfaceOpener</c> and <c>shell.js</c>). When the sheet closes, the opener puts focus back.</summary>
    private async Task SheetFocusAsync()
    {
        if (Sheet is not null && !_sheetShown)
        {
            // The flag is set before any await, so a render that starts while this one waits does
            // not open the sheet a second time.
            _sheetShown = true;
            _opener ??= new SurfaceOpener(Js);
            // The opener is told before focus moves into the sheet, so the focus it records is the
            // one from before the sheet opened.
            await _opener.OpenedAsync();
            try
            {
                await _sheet.FocusAsync(preventScroll: true);
                _shell ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
                _self ??= DotNetObjectReference.Create(this);
                _hold = await _shell.InvokeAsync<IJSObjectReference>("holdSurface", _sheet, _self);
            }
            catch (Exception e) when (e is JSException or JSDisconnectedException or InvalidOperationException) { }
        }
        else if (Sheet is null && _sheetShown)
        {
            _sheetShown = false;
            await ReleaseSheetAsync();
            // The hold is released before the opener restores focus, so shell.js no longer keeps
            // focus in the sheet when it moves back.
            if (_opener is not null) await _opener.ClosedAsync([]);
        }
    }

    private async Task ReleaseSheetAsync()
    {
        // The field is cleared before awaiting, so a second release, from closing and then
        // disposing, finds nothing and returns.
        var hold = _hold;
        _hold = null;
        if (hold is null) return;
        try { await hold.InvokeVoidAsync("dispose"); await hold.DisposeAsync(); }
        catch (Exception e) when (e is JSException or JSDisconnectedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        // The sheet's hold is released before the shared reference and the opener are disposed.
        await ReleaseSheetAsync();
        _self?.Dispose();
        if (_opener is not null) await _opener.DisposeAsync();
        try
        {
            if (_shell is not null) await _shell.DisposeAsync();
            if (_watch is not null) { await _watch.InvokeVoidAsync("dispose"); await _watch.DisposeAsync(); }
            if (_arrange is not null) { await _arrange.InvokeVoidAsync("dispose"); await _arrange.DisposeAsync(); }
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (Exception e) when (e is JSException or JSDisconnectedException) { } // circuit torn down
    }

    /// <summary>A card on the grid: its shape in squares, and its placement where it has one.</summary>
    public sealed record Cell(string Key, string Label, int Across, int Down, RenderFragment Content, string? Empty = null)
    {
        public int? X { get; init; }
        public int? Y { get; init; }
        public int MinAcross { get; init; } = 1;
        public int MinDown { get; init; } = 1;
        public string? Shows { get; init; }
    }

    /// <summary>A card's position and shape in grid cells, as reported from Edit.</summary>
    public sealed record Placement(string Key, int X, int Y, int Across, int Down);
}
