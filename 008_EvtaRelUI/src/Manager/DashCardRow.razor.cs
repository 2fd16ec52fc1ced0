/*
 * Renders a line of dashboard cards whose layout is decided in the browser. BuildRenderTree draws
 * the visible line from Shown, plus a hidden measuring copy of every card. After each render,
 * OnAfterRenderAsync asks the cardrow.js watcher to refit. The script answers through Fitted with
 * the form, the indices that fit and the layout choice, which updates _full, _shown and _choice
 * and renders again. One open-menu key, _menu, is shared by Toggle, Act, Fitted, ChooseAsync and
 * the dismiss callback, so at most one menu is drawn. The module import and watchRow must succeed
 * on first render before refit, choose or dispose are ever sent to the script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Manager;

/// <summary>
/// Renders a <see cref="DashCard"/> line. Wide, every card is a full tile with its
/// rows; narrow, every card is a compact count, and a card with rows carries a ▾ that
/// opens them as a menu. Cards that don't fit go under a trailing &quot;N more&quot; menu.
/// </summary>
/// <remarks>
/// Which form is used and which cards fit is measured by <c>cardrow.js</c> on a hidden
/// copy of every card in both forms; it reports the result, and the layout choice
/// (<c>auto</c>, <c>full</c> or <c>compact</c>), back through <see cref="Fitted"/>.
/// </remarks>
public class DashCardRow : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The three layout choice strings accepted by ChooseAsync and reported back through Fitted and
    /// ChoiceChanged. The expanded and compact values also become the line's data-mode attribute,
    /// chosen from _full.
    /// </summary>
    public const string ChoiceAuto = "auto";
    public const string ChoiceExpanded = "full";
    public const string ChoiceCompact = "compact";

    /// <summary>The menu key of the overflow's ▾.</summary>
    private const string MoreKey = "\x01more";

    /// <summary>
    /// _row is the visible line and _meas is the hidden measuring block. Both are captured while
    /// rendering, so they are set by the time the first OnAfterRenderAsync passes them to watchRow.
    /// </summary>
    private ElementReference _row, _meas;
    /// <summary>
    /// Starts false, so until the first Fitted arrives every card on the line renders in the
    /// compact form.
    /// </summary>
    private bool _full;
    /// <summary>
    /// The last choice the script reported. Fitted compares the incoming choice against it, so
    /// ChoiceChanged fires only when the value differs.
    /// </summary>
    private string _choice = ChoiceAuto;
    /// <summary>
    /// The card indices the script reported as fitting. While this is null, Shown includes every
    /// card in order.
    /// </summary>
    private int[] _shown;
    /// <summary>
    /// The key of the single open menu: a card's Key, MoreKey for the overflow, or null when no
    /// menu is open. Opening any menu replaces the previous key, which closes the previous menu.
    /// </summary>
    private string _menu;

    // The menu that the dismiss watcher is watching, and the objects behind it.
    private string _watchedMenu;
    /// <summary>
    /// _module is the imported cardrow.js module, and _watch is the object that watchRow returns,
    /// which later takes refit, choose and dispose. _watch stays null if the import or watchRow
    /// fails, and every later script call checks for that.
    /// </summary>
    private IJSObjectReference _module;
    private IJSObjectReference _watch;
    /// <summary>
    /// Passed to watchRow so the script can call Fitted. It is released last in DisposeAsync, after
    /// the script objects.
    /// </summary>
    private DotNetObjectReference<DashCardRow> _self;
    /// <summary>
    /// Created on first render with a callback that clears _menu and renders again.
    /// OnAfterRenderAsync re-points it at the open menu's wrapper whenever that menu changes.
    /// </summary>
    private PopoverDismiss _dismiss;
    /// <summary>
    /// The wrapper element of each menu-bearing compact card and of the overflow button, keyed by
    /// card Key or MoreKey. Reference captures fill it during render, and entries are overwritten
    /// but never removed. OnAfterRenderAsync looks the open menu's key up here to hand its wrapper
    /// to the dismiss watcher.
    /// </summary>
    private readonly Dictionary<string, ElementReference> _wraps = [];

    /// <summary>The cards to show.</summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<DashCard> Cards { get; set; } = [];

    /// <summary>The accessible name of the card group.</summary>
    [Parameter]
    public string Label { get; set; } = "Cards";

    /// <summary>Raised when the line switches between the full and the compact form.</summary>
    [Parameter]
    public EventCallback<bool> FullChanged { get; set; }

    /// <summary>Raised when the measuring script settles on a different layout choice.</summary>
    [Parameter]
    public EventCallback<string> ChoiceChanged { get; set; }

    /// <summary>Raised after a card's or a row's action has run.</summary>
    [Parameter, EditorRequired]
    public EventCallback Changed { get; set; }

    public DashCardRow() { }

    /// <summary>The JS interop.</summary>
    [Inject] private IJSRuntime Js { get; set; }

    /// <summary>Called by cardrow.js with the form, the cards that fit and the layout choice it settled on.</summary>
    [JSInvokable]
    public Task Fitted(bool full, int[] shown, string choice) => InvokeAsync(async () =>
    {
        // Both comparisons are made before the fields are overwritten, so the callbacks at the end
        // fire only on a real change of form or choice.
        var changed = full != _full;
        var changedChoice = choice != _choice;
        _full = full; _choice = choice; _shown = shown;
        // A card menu survives only while its card is still among the shown indices. For example,
        // if the script shrinks the line to [0, 1] while the menu of card 3 is open, no shown card
        // has that key and _menu is cleared.
        if (_menu is not null and not MoreKey &&
            !Shown.Any(i => Cards[i].Key == _menu)) // the card behind an open menu came off the line
        {
            _menu = null;
        }
        // The overflow menu closes once nothing is hidden, because AddOverflow then no longer
        // draws its button or menu.
        if (_menu == MoreKey && Hidden.Count == 0) // its last card came onto the line
        {
            _menu = null;
        }

        // The render is queued before either parent callback is awaited. The parent therefore
        // hears about a new form or choice only after the local fields already hold it.
        StateHasChanged();

        if (changed)
        {
            await FullChanged.InvokeAsync(full);
        }
        if (changedChoice)
        {
            await ChoiceChanged.InvokeAsync(choice);
        }
    });

    /// <summary>Applies a layout choice — auto, full or compact — through the measuring script.</summary>
    public async Task ChooseAsync(string choice)
    {
        // Any open menu closes first, even when the script isn't running yet and the method
        // returns right after.
        _menu = null;
        if (_watch is null) return; // not yet shown
        // A JS error or a lost connection is swallowed here. No local layout state is touched, so
        // the line keeps the form it last got from Fitted.
        try { await _watch.InvokeVoidAsync("choose", choice); }
        catch (Exception e) when (e is JSException or JSDisconnectedException) { }
    }

    /// <summary>
    /// Opens or closes a card's menu. Only one menu is ever open at a time.
    /// </summary>
    private void Toggle(string key) => _menu = _menu == key ? null : key;

    /// <summary>
    /// Runs a card's or a row's action, closes any open menu and tells the caller.
    /// </summary>
    private async Task Act(Action action)
    {
        // The menu is cleared before the action runs, so the render that follows Changed shows it
        // closed. If the action throws, Changed is not raised.
        _menu = null;
        action();
        await Changed.InvokeAsync();
    }

    /// <summary>
    /// Builds an outer wrapper that holds the visible line and the measuring copy as siblings. The
    /// line walks Shown, in the order the script reported it, and each card's position in Shown is
    /// tracked. The N more button is appended only when Hidden is not empty.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dcr-wrap");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "dcr");
        builder.AddAttribute(4, "data-mode", _full ? ChoiceExpanded : ChoiceCompact);
        builder.AddAttribute(5, "role", "group");
        builder.AddAttribute(6, "aria-label", Label);
        builder.AddElementReferenceCapture(7, element => _row = element);
        // position counts within Shown, not within Cards. With 5 shown cards, Shown.Count / 2d is
        // 2.5, so positions 3 and 4 get alignRight and positions 0 to 2 do not.
        foreach (var (index, position) in Shown.Select((i, n) => (i, n)))
        {
            var card = Cards[index];
            if (_full)
            {
                builder.AddContent(8, Full(card));
            }
            else
            {
                // Cards in the right half open their menu towards the left.
                builder.AddContent(9, Compact(card, position >= Shown.Count / 2d));
            }
        }
        // Hidden is derived from Shown on each read, so the overflow always matches the current
        // _shown and Cards.
        if (Hidden.Count > 0)
        {
            AddOverflow(builder);
        }
        builder.CloseElement();

        builder.AddMarkupContent(31, "\r\n\r\n    ");
        AddMeasure(builder);

        builder.CloseElement();
    }

    /// <summary>The trailing &quot;N more&quot; button and its menu of the cards off the line.</summary>
    private void AddOverflow(RenderTreeBuilder builder)
    {
        // The overflow wrapper is registered under MoreKey, so the dismiss watcher follows it like
        // any card menu. When open, its menu always aligns right. It lists each hidden card's head
        // row with the sub line requested, followed by its rows when the card has any.
        var isOpen = _menu == MoreKey;
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "dcr-mw dcr-more");
        builder.AddElementReferenceCapture(12, element => _wraps[MoreKey] = element);

        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "dcr-c");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "aria-haspopup", "menu");
        builder.AddAttribute(17, "aria-expanded", isOpen ? "true" : "false");
        builder.AddAttribute(18, "title", "The cards with no room on the line");
        // Since _menu holds a single key, opening the overflow replaces any card menu that was
        // open.
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(MoreKey)));
        builder.OpenElement(20, "strong");
        // This is Hidden.Count at render time. For example, 7 cards with 4 shown reads "3 more".
        builder.AddContent(21, Hidden.Count);
        builder.AddContent(22, " more");
        builder.CloseElement();
        builder.AddMarkupContent(23, "<i class=\"dcr-v\" aria-hidden=\"true\">▾</i>");
        builder.CloseElement();

        if (isOpen)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "dcr-menu");
            builder.AddAttribute(26, "data-a", "r");
            builder.AddAttribute(27, "role", "menu");
            builder.AddAttribute(28, "aria-label", "More cards");
            foreach (var card in Hidden.Select(i => Cards[i]))
            {
                builder.AddContent(29, MenuHead(card, withSub: true));
                // A hidden card whose Rows is null contributes only its head row to the menu.
                if (card.Rows is { } rows)
                {
                    builder.AddContent(30, MenuRows(rows));
                }
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The hidden copy of every card, in the compact form and in the full form, that
    /// cardrow.js measures to decide the layout.
    /// </summary>
    private void AddMeasure(RenderTreeBuilder builder)
    {
        // The copy is aria-hidden and inert and covers every card, not just the shown ones, so the
        // script has a measurable element for any card. Each copy's data-i is the card's index in
        // Cards, the same indexing that Shown and Hidden use. Compact copies carry the ▾ whenever
        // HasMenu is set, matching the real compact toggle.
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "dcr-meas");
        builder.AddAttribute(34, "aria-hidden", "true");
        builder.AddAttribute(35, "inert");
        builder.AddElementReferenceCapture(36, element => _meas = element);

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "data-m", "c");
        for (var index = 0; index < Cards.Count; index++)
        {
            var card = Cards[index];
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "dcr-c");
            builder.AddAttribute(41, "data-i", index);
            builder.OpenElement(42, "b");
            builder.AddContent(43, card.Number);
            builder.CloseElement();
            builder.OpenElement(44, "strong");
            builder.AddContent(45, card.Label);
            builder.CloseElement();
            if (card.HasMenu)
            {
                builder.AddMarkupContent(46, "<i class=\"dcr-v\">▾</i>");
            }
            builder.CloseElement();
        }
        // One copy of the overflow button, labelled with Cards.Count. Because Hidden.Count never
        // exceeds Cards.Count, this label has at least as many digits as any count the real button
        // can show.
        builder.OpenElement(47, "span");
        builder.AddAttribute(48, "class", "dcr-c");
        builder.AddAttribute(49, "data-more", "1");
        builder.OpenElement(50, "strong");
        builder.AddContent(51, Cards.Count);
        builder.AddContent(52, " more");
        builder.CloseElement();
        builder.AddMarkupContent(53, "<i class=\"dcr-v\">▾</i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(54, "\r\n        ");

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "data-m", "f");
        for (var index = 0; index < Cards.Count; index++)
        {
            var card = Cards[index];
            // Cards with HasRows get the multi-row tile with data-cols, the go hint, the sub line
            // and each row's label and count. Any other card gets a plain tile with its number,
            // label and sub line.
            if (card.HasRows)
            {
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "gm-tile gm-svc dcr-f dcr-multi");
                builder.AddAttribute(59, "data-cols", card.Columns);
                builder.AddAttribute(60, "data-i", index);
                builder.AddAttribute(61, "data-rows", "1");

                builder.OpenElement(62, "span");
                builder.AddAttribute(63, "class", "gm-svc-h");
                builder.OpenElement(64, "span");
                builder.AddAttribute(65, "class", "gm-tile-n");
                builder.AddContent(66, card.Number);
                builder.CloseElement();
                builder.OpenElement(67, "span");
                builder.AddAttribute(68, "class", "gm-tile-k");
                builder.AddContent(69, card.Label);
                builder.CloseElement();
                if (card.Go is { } go)
                {
                    builder.OpenElement(70, "span");
                    builder.AddAttribute(71, "class", "sm-card-go");
                    builder.AddContent(72, go);
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (card.Sub is { } sub)
                {
                    builder.OpenElement(73, "span");
                    builder.AddAttribute(74, "class", "gm-tile-s");
                    builder.AddContent(75, sub);
                    builder.CloseElement();
                }
                // card.Rows is read without a null check here, so any card with HasRows set must
                // also carry a non-null Rows.
                if (card.Rows.Count > 0)
                {
                    builder.OpenElement(76, "span");
                    builder.AddAttribute(77, "class", "gm-svc-l");
                    foreach (var row in card.Rows)
                    {
                        builder.OpenElement(78, "span");
                        builder.AddAttribute(79, "class", "gm-svc-r");
                        builder.OpenElement(80, "span");
                        builder.AddAttribute(81, "class", "gm-svc-n");
                        builder.AddContent(82, row.Label);
                        builder.CloseElement();
                        builder.AddMarkupContent(83, "<span class=\"gm-svc-b\"></span>");
                        builder.OpenElement(84, "span");
                        builder.AddAttribute(85, "class", "gm-svc-c");
                        builder.AddContent(86, row.Count);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "gm-tile dcr-f");
                builder.AddAttribute(89, "data-i", index);
                builder.OpenElement(90, "span");
                builder.AddAttribute(91, "class", "gm-tile-n");
                builder.AddContent(92, card.Number);
                builder.CloseElement();
                builder.OpenElement(93, "span");
                builder.AddAttribute(94, "class", "gm-tile-k");
                builder.AddContent(95, card.Label);
                builder.CloseElement();
                if (card.Sub is { } sub)
                {
                    builder.OpenElement(96, "span");
                    builder.AddAttribute(97, "class", "gm-tile-s");
                    builder.AddContent(98, sub);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// On first render it creates the dismiss watcher and the .NET reference, imports the module
    /// and starts watchRow on the two captured elements. If any of the caught exceptions occurs,
    /// _watch stays null, and refit and choose are skipped from then on. Every render then refits,
    /// and resyncs the dismiss watcher when the open menu has changed.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The dismiss callback goes through InvokeAsync, so clearing _menu and re-rendering
            // run on the component's dispatcher.
            _dismiss = new PopoverDismiss(Js, () => InvokeAsync(() =>
            {
                _menu = null;
                StateHasChanged();
            }));
            try
            {
                _self = DotNetObjectReference.Create(this);
                _module = await Js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/EvtaRel.UI/cardrow.js");
                _watch = await _module.InvokeAsync<IJSObjectReference>("watchRow", _row, _meas, _self);
            }
            catch (Exception e) when (e is JSException or JSDisconnectedException or InvalidOperationException)
            {
                // Without the script every card stays on the line in its compact form.
            }
        }
        // Refit runs after every render, not only the first, so changed cards or selection are
        // measured again. FindIndex passes -1 when no card is Selected. JS failures are swallowed,
        // as in ChooseAsync.
        if (_watch is not null)
        {
            // Refit after every render, passing the index of the selected card.
            try { await _watch.InvokeVoidAsync("refit", Cards.ToList().FindIndex(c => c.Selected)); }
            catch (Exception e) when (e is JSException or JSDisconnectedException) { }
        }
        // The watcher is resynced only when the open menu differs from the one it last watched. It
        // is first detached, then attached to the new menu's wrapper. If the key has no entry in
        // _wraps, nothing is attached, but the key is still recorded.
        if (_dismiss is not null && _menu != _watchedMenu)
        {
            await _dismiss.SyncAsync(false);
            if (_menu is not null && _wraps.TryGetValue(_menu, out var wrap))
            {
                await _dismiss.SyncAsync(true, wrap, wrap);
            }
            // Recording the key after syncing stops later renders with the same menu open from
            // resyncing again.
            _watchedMenu = _menu;
        }
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // Each handle is null-checked, so disposal also works after a first render that never got
        // the script running. The script's own dispose is sent before its handle is released, and
        // the module is released after it. JS errors and a lost connection are swallowed, so the
        // .NET reference is still released after them.
        if (_dismiss is not null) await _dismiss.DisposeAsync();
        try
        {
            if (_watch is not null)
            {
                await _watch.InvokeVoidAsync("dispose");
                await _watch.DisposeAsync();
            }
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (Exception e) when (e is JSException or JSDisconnectedException) { }
        _self?.Dispose();
    }

    /// <summary>The indices of the cards on the line — all of them until the script has fitted the line.</summary>
    private IReadOnlyList<int> Shown => _shown is null
        ? [.. Enumerable.Range(0, Cards.Count)]
        : [.. _shown.Where(i => i < Cards.Count)];

    /// <summary>
    /// The indices of the cards that have no room on the line, for the overflow menu.
    /// </summary>
    private IReadOnlyList<int> Hidden
    {
        // Every index of Cards that is not in Shown, in ascending order. For example, 6 cards with
        // shown [0, 2, 3] give [1, 4, 5]. Shown already drops indices at or past Cards.Count, such
        // as stale ones left after the card list shrinks. Each read rebuilds Shown and scans it
        // once per card.
        get
        {
            var shown = Shown;
            return [.. Enumerable.Range(0, Cards.Count).Where(i => !shown.Contains(i))];
        }
    }

    /// <summary>The full form of a card: a tile with its rows, a link, a button, or a plain figure.</summary>
    private RenderFragment Full(DashCard card) => builder =>
    {
        // The branches are tried in order: a card with non-null Rows becomes a multi-row tile,
        // else a card with Href a link, else a card with Open a button, else a static tile. Each
        // branch returns after closing its element.
        if (card.Rows is { } rows)
        {
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "gm-tile gm-svc dcr-f dcr-multi");
            builder.AddAttribute(101, "data-cols", card.Columns);
            builder.AddAttribute(102, "data-on", card.Selected ? "1" : null);
            // With Open, the head is a pressable button whose aria-pressed follows HeadSelected,
            // while the tile's data-on follows Selected. Without Open, the head is a plain div
            // with the same number and label, but no go hint is drawn.
            if (card.Open is { } headAct)
            {
                builder.OpenElement(103, "button");
                builder.AddAttribute(104, "type", "button");
                builder.AddAttribute(105, "class", "sm-card-h");
                builder.AddAttribute(106, "title", card.Title);
                builder.AddAttribute(107, "aria-pressed", card.HeadSelected ? "true" : "false");
                builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(headAct)));
                builder.OpenElement(109, "span");
                builder.AddAttribute(110, "class", "gm-tile-n");
                builder.AddAttribute(111, "data-warn", card.Warn ? "true" : null);
                builder.AddContent(112, card.Number);
                builder.CloseElement();
                builder.AddMarkupContent(113, "\r\n                        ");
                builder.OpenElement(114, "span");
                builder.AddAttribute(115, "class", "gm-tile-k");
                builder.AddContent(116, card.Label);
                builder.CloseElement();
                if (card.Go is { } go)
                {
                    builder.OpenElement(117, "span");
                    builder.AddAttribute(118, "class", "sm-card-go");
                    builder.AddContent(119, go);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "gm-svc-h");
                builder.AddAttribute(122, "title", card.Title);
                builder.OpenElement(123, "span");
                builder.AddAttribute(124, "class", "gm-tile-n");
                builder.AddAttribute(125, "data-warn", card.Warn ? "true" : null);
                builder.AddContent(126, card.Number);
                builder.CloseElement();
                builder.AddMarkupContent(127, "\r\n                        ");
                builder.OpenElement(128, "span");
                builder.AddAttribute(129, "class", "gm-tile-k");
                builder.AddContent(130, card.Label);
                builder.CloseElement();
                builder.CloseElement();
            }
            if (card.Sub is { } sub)
            {
                builder.OpenElement(131, "span");
                builder.AddAttribute(132, "class", "gm-tile-s");
                builder.AddContent(133, sub);
                builder.CloseElement();
            }
            // An empty Rows list still gets the multi-row tile and head, just with no row list
            // under them.
            if (rows.Count > 0)
            {
                builder.OpenElement(134, "div");
                builder.AddAttribute(135, "class", "gm-svc-l");
                foreach (var row in rows)
                {
                    builder.AddContent(136, RowButton(row, inMenu: false));
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        if (card.Href is { } url)
        {
            builder.OpenElement(137, "a");
            builder.AddAttribute(138, "class", "gm-tile dcr-f");
            builder.AddAttribute(139, "href", url);
            builder.AddAttribute(140, "title", card.Title);
            builder.AddContent(141, TileFace(card));
            builder.CloseElement();
            return;
        }

        if (card.Open is { } act)
        {
            builder.OpenElement(142, "button");
            builder.AddAttribute(143, "class", "gm-tile dcr-f");
            builder.AddAttribute(144, "type", "button");
            builder.AddAttribute(145, "data-on", card.Selected ? "1" : null);
            builder.AddAttribute(146, "aria-pressed", card.Selected ? "true" : "false");
            builder.AddAttribute(147, "title", card.Title);
            builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(act)));
            builder.AddContent(149, TileFace(card));
            builder.CloseElement();
            return;
        }

        builder.OpenElement(150, "div");
        builder.AddAttribute(151, "class", "gm-tile dcr-f");
        builder.AddAttribute(152, "title", card.Title);
        builder.AddContent(153, TileFace(card));
        builder.CloseElement();
    };

    /// <summary>
    /// The shared face of the full link, button and static tiles: the number with its warn flag,
    /// then the label, then the sub line when Sub is set.
    /// </summary>
    private static RenderFragment TileFace(DashCard card) => builder =>
    {
        builder.OpenElement(154, "span");
        builder.AddAttribute(155, "class", "gm-tile-n");
        builder.AddAttribute(156, "data-warn", card.Warn ? "true" : null);
        builder.AddContent(157, card.Number);
        builder.CloseElement();
        builder.AddMarkupContent(158, "\r\n        ");
        builder.OpenElement(159, "span");
        builder.AddAttribute(160, "class", "gm-tile-k");
        builder.AddContent(161, card.Label);
        builder.CloseElement();
        if (card.Sub is { } sub)
        {
            builder.OpenElement(162, "span");
            builder.AddAttribute(163, "class", "gm-tile-s");
            builder.AddContent(164, sub);
            builder.CloseElement();
        }
    };

    /// <summary>The compact form of a card: its count and label, with a ▾ menu when it has rows.</summary>
    private RenderFragment Compact(DashCard card, bool alignRight) => builder =>
    {
        // The compact form doesn't draw the sub line, so Sub goes into the tooltip, with Title
        // used when Sub is null.
        var title = card.Sub ?? card.Title;
        // A card with a menu gets a toggle in place of its own action. When Open is set, that
        // action moves into the menu as the head row, ahead of the rows.
        if (card.HasMenu)
        {
            var open = _menu == card.Key;
            builder.OpenElement(165, "span");
            builder.AddAttribute(166, "class", "dcr-mw");
            // Registering the wrapper under the card's key lets OnAfterRenderAsync find it when
            // this card's menu opens.
            builder.AddElementReferenceCapture(167, element => _wraps[card.Key] = element);

            builder.OpenElement(168, "button");
            builder.AddAttribute(169, "class", "dcr-c");
            builder.AddAttribute(170, "type", "button");
            builder.AddAttribute(171, "data-on", card.Selected ? "1" : null);
            builder.AddAttribute(172, "aria-haspopup", "menu");
            builder.AddAttribute(173, "aria-expanded", open ? "true" : "false");
            builder.AddAttribute(174, "title", title);
            builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(card.Key)));
            builder.OpenElement(176, "b");
            builder.AddAttribute(177, "data-warn", card.Warn ? "1" : null);
            builder.AddContent(178, card.Number);
            builder.CloseElement();
            builder.OpenElement(179, "strong");
            builder.AddContent(180, card.Label);
            builder.CloseElement();
            builder.AddMarkupContent(181, "<i class=\"dcr-v\" aria-hidden=\"true\">▾</i>");
            builder.CloseElement();

            if (open)
            {
                builder.OpenElement(182, "div");
                builder.AddAttribute(183, "class", "dcr-menu");
                builder.AddAttribute(184, "data-a", alignRight ? "r" : "l");
                builder.AddAttribute(185, "role", "menu");
                builder.AddAttribute(186, "aria-label", card.Label);
                if (card.Open is not null)
                {
                    builder.AddContent(187, MenuHead(card, withSub: false));
                }
                // card.Rows is handed to MenuRows without a null check, so any card with HasMenu
                // set must carry a non-null Rows.
                builder.AddContent(188, MenuRows(card.Rows));
                builder.CloseElement();
            }

            builder.CloseElement();
            return;
        }

        // Without a menu, the order matches Full: a link first, then an action button, then a
        // static figure marked with data-figure.
        if (card.Href is { } url)
        {
            builder.OpenElement(189, "a");
            builder.AddAttribute(190, "class", "dcr-c");
            builder.AddAttribute(191, "href", url);
            builder.AddAttribute(192, "title", title);
            builder.OpenElement(193, "b");
            builder.AddAttribute(194, "data-warn", card.Warn ? "1" : null);
            builder.AddContent(195, card.Number);
            builder.CloseElement();
            builder.OpenElement(196, "strong");
            builder.AddContent(197, card.Label);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        if (card.Open is { } act)
        {
            builder.OpenElement(198, "button");
            builder.AddAttribute(199, "class", "dcr-c");
            builder.AddAttribute(200, "type", "button");
            builder.AddAttribute(201, "data-on", card.Selected ? "1" : null);
            builder.AddAttribute(202, "aria-pressed", card.Selected ? "true" : "false");
            builder.AddAttribute(203, "title", title);
            builder.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(act)));
            builder.OpenElement(205, "b");
            builder.AddAttribute(206, "data-warn", card.Warn ? "1" : null);
            builder.AddContent(207, card.Number);
            builder.CloseElement();
            builder.OpenElement(208, "strong");
            builder.AddContent(209, card.Label);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(210, "span");
        builder.AddAttribute(211, "class", "dcr-c");
        builder.AddAttribute(212, "data-figure", "1");
        builder.AddAttribute(213, "title", title);
        builder.OpenElement(214, "b");
        builder.AddAttribute(215, "data-warn", card.Warn ? "1" : null);
        builder.AddContent(216, card.Number);
        builder.CloseElement();
        builder.OpenElement(217, "strong");
        builder.AddContent(218, card.Label);
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>A card's own row in a menu — a link, its action, or a plain figure.</summary>
    /// <remarks>With <paramref name="withSub"/>, a card without rows also shows its sub line.</remarks>
    private RenderFragment MenuHead(DashCard card, bool withSub) => builder =>
    {
        // The extra line is Sub only when withSub is set and the card has no rows. In the overflow
        // menu, a rowless card therefore shows its sub line, while a card with rows shows its rows
        // below instead.
        var line = withSub && !card.HasRows ? card.Sub : null;
        if (card.Href is { } url)
        {
            builder.OpenElement(219, "a");
            builder.AddAttribute(220, "class", "dcr-mr");
            builder.AddAttribute(221, "role", "menuitem");
            builder.AddAttribute(222, "href", url);
            builder.AddAttribute(223, "title", card.Title);
            builder.AddContent(224, MenuFace(card, line));
            builder.CloseElement();
            return;
        }

        if (card.Open is { } open)
        {
            builder.OpenElement(225, "button");
            builder.AddAttribute(226, "class", "dcr-mr");
            builder.AddAttribute(227, "type", "button");
            builder.AddAttribute(228, "role", "menuitem");
            // A card with rows marks its head by HeadSelected and one without rows by Selected.
            // This mirrors the full tile's head button and the plain action button.
            builder.AddAttribute(229, "data-on", (card.HasRows ? card.HeadSelected : card.Selected) ? "1" : null);
            builder.AddAttribute(230, "title", card.Title);
            builder.AddAttribute(231, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(open)));
            builder.AddContent(232, MenuFace(card, line));
            builder.CloseElement();
            return;
        }

        // A card with neither a link nor an action still appears in the menu, as a disabled item
        // marked as a figure.
        builder.OpenElement(233, "div");
        builder.AddAttribute(234, "class", "dcr-mr");
        builder.AddAttribute(235, "role", "menuitem");
        builder.AddAttribute(236, "aria-disabled", "true");
        builder.AddAttribute(237, "data-figure", "1");
        builder.AddAttribute(238, "title", card.Title);
        builder.AddContent(239, MenuFace(card, line));
        builder.CloseElement();
    };

    /// <summary>The inside of a card's menu row: number, label, the card's go hint and an optional extra line.</summary>
    private static RenderFragment MenuFace(DashCard card, string line) => builder =>
    {
        builder.OpenElement(240, "b");
        builder.AddAttribute(241, "data-warn", card.Warn ? "1" : null);
        builder.AddContent(242, card.Number);
        builder.CloseElement();
        builder.AddMarkupContent(243, "\r\n        ");
        builder.OpenElement(244, "strong");
        builder.AddContent(245, card.Label);
        builder.CloseElement();
        if (card.Go is { } go)
        {
            builder.OpenElement(246, "em");
            builder.AddContent(247, go);
            builder.CloseElement();
        }
        // A null line, which is the case in every card menu, adds no span.
        if (line is not null)
        {
            builder.OpenElement(248, "span");
            builder.AddContent(249, line);
            builder.CloseElement();
        }
    };

    /// <summary>The menu's rows.</summary>
    private RenderFragment MenuRows(IReadOnlyList<DashCardFilter> rows) => builder =>
    {
        // Each row goes through RowButton with inMenu set, so clicks close the menu through Act
        // the same way tile rows do.
        foreach (var row in rows)
        {
            builder.AddContent(250, RowButton(row, inMenu: true));
        }
    };

    /// <summary>A card's row — and, through the same body, the menu's rows.</summary>
    /// <remarks>Inside a menu a row is a menu item, so it carries <c>role="menuitem"</c> and
    /// has no <c>aria-pressed</c>.</remarks>
    private RenderFragment RowButton(DashCardFilter row, bool inMenu) => builder =>
    {
        builder.OpenElement(251, "button");
        // Outside a menu the class ends in a trailing space, because concatenating null adds
        // nothing.
        builder.AddAttribute(252, "class", "gm-svc-r sm-card-r " + (inMenu ? "dcr-mrow" : null));
        builder.AddAttribute(253, "type", "button");
        builder.AddAttribute(254, "role", inMenu ? "menuitem" : null);
        // data-on is always written here as 1 or 0, while role and aria-pressed are given null,
        // which Blazor omits, depending on inMenu.
        builder.AddAttribute(255, "data-on", row.Selected ? "1" : "0");
        builder.AddAttribute(256, "aria-pressed", inMenu ? null : row.Selected ? "true" : "false");
        builder.AddAttribute(257, "title", row.Title);
        // Every row click goes through Act, so the menu closes, row.Open runs and then Changed is
        // raised.
        builder.AddAttribute(258, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Act(row.Open)));
        builder.OpenElement(259, "span");
        builder.AddAttribute(260, "class", "gm-svc-n");
        builder.AddAttribute(261, "data-warn", row.LabelWarn ? "1" : null);
        builder.AddContent(262, row.Label);
        builder.CloseElement();
        builder.AddMarkupContent(263, "\r\n            ");
        builder.OpenElement(264, "span");
        builder.AddAttribute(265, "class", "gm-svc-b");
        builder.OpenElement(266, "i");
        // The bar's width goes out as a data-w attribute on an inner i element, not as an inline
        // style.
        builder.AddAttribute(267, "data-w", row.Width);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(268, "\r\n            ");
        builder.OpenElement(269, "span");
        builder.AddAttribute(270, "class", "gm-svc-c");
        builder.AddContent(271, row.Count);
        builder.CloseElement();
        builder.CloseElement();
    };
}
