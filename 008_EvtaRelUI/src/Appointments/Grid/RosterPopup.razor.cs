/*
 * Shows a hover card's visits as a popup and places it in two passes. The first render puts it
 * just right of the anchor. After that render, a script measures the element, Place computes the
 * final spot, and a fresh render applies it. Once placed, a script list walker is attached with a
 * .NET reference, so tabbing out calls Tabbed. _shown records which card instance was laid out.
 * Closing releases the walker, returns focus to the card, then raises OnClose.
 */
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Raldalio.Client.Appointments;
using static Raldalio.Client.Appointments.RosterGeometry;
using static Raldalio.Client.Appointments.RosterPopupRows;

namespace EvtaRel.UI.Appointments.Grid;

/// <summary>The hover card's popup body: the card's visits as rows. It shows at once beside the anchor card and is placed
/// properly once it has been measured. A click on a row opens the visit (or picks it while grouping), a right-click
/// offers the grid's menu, and closing puts focus back on the card.</summary>
public partial class RosterPopup : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Parameter]
    public RosterCardModel.Content Card { get; set; } = null!;

    /// <summary>Required: the rows are built from it.</summary>
    [Parameter, EditorRequired] public RosterContext Context { get; set; } = null!;

    /// <summary>Where the anchor card sits; the popup is placed beside it.</summary>
    [Parameter]
    public RosterRect? At { get; set; }

    /// <summary>Opens a visit in the slide-over.</summary>
    [Parameter]
    public EventCallback<RosterSlide> OnSlide { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>The grid's right-click menu, handed this visit and the pointer's position.</summary>
    [Parameter]
    public EventCallback<RosterMenuRequest> OnContext { get; set; }

    /// <summary>While grouping, a click on a row sends its key here instead of opening the visit.</summary>
    [Parameter]
    public EventCallback<string> OnPick { get; set; }

    [Parameter]
    public IReadOnlySet<string> Picked { get; set; } = new HashSet<string>();

    [CascadingParameter(Name = "RosterGrouping")]
    public bool Grouping { get; set; }

    private bool Picking => Grouping && OnPick.HasDelegate;

    private ElementReference _el;
    private IJSObjectReference? _module;
    private string _style = "";
    private bool _placed;
    private RosterCardModel.Content? _shown;
    private IJSObjectReference? _walk;
    private DotNetObjectReference<RosterPopup>? _self;
    private PopoverDismiss? _dismiss;

    private Popup? Rows(RosterCardModel.Content card) => For(card, Context);

    protected override void OnParametersSet()
    {
        // Reference equality: the same instance passed again keeps the current position, while a
        // new instance re-places the popup even if its content is equal.
        if (ReferenceEquals(Card, _shown)) return;
        _shown = Card;
        _placed = false;
        // Provisional spot until measured: an anchor with Right 200 and Top 40 gives left Css(206)
        // and top Css(40).
        _style = At is { } a ? $"left:{Css(a.Right + 6)};top:{Css(a.Top)}" : "left:8px;top:8px";
        // Not awaited; the walker belonged to the previous card's list.
        _ = ReleaseWalkAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            // Created once; the close callback goes through InvokeAsync so it runs on the
            // component's dispatcher.
            _dismiss ??= new PopoverDismiss(Js, () => InvokeAsync(() => CloseAsync(restoreFocus: true)));
            // Synced on every render and active only while a card is set.
            await _dismiss.SyncAsync(Card is not null, _el, _el);

            if (Card is not { } card) return;

            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster.js");
            if (!_placed)
            {
                // Without a size nothing is placed, and a later render tries again.
                if (await _module.InvokeAsync<PopupSize?>("sizeOf", _el) is not { } size) return;
                var box = At ?? new RosterRect(8, 8, 8, 8);
                var (l, t) = Place(box.Left, box.Right, box.Top, size.Width, size.Height, size.WindowWidth, size.WindowHeight);
                _style = $"left:{Css(l)};top:{Css(t)}";
                _placed = true;
                // Re-renders with the measured position; the walker is attached on the render
                // after this one.
                StateHasChanged();
                return;
            }
            // Attached once until ReleaseWalkAsync clears it; _self is created once and reused.
            _walk ??= await _module.InvokeAsync<IJSObjectReference>("walkList", _el, ".rpi",
                _self ??= DotNetObjectReference.Create(this));
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    /// <summary>
    /// Called from the script when focus tabs out of the list.
    /// </summary>
    [JSInvokable]
    public Task Tabbed() => InvokeAsync(() => CloseAsync(restoreFocus: true));

    private async Task OpenAsync(Row r, Popup p)
    {
        // Picking needs both the grouping cascade and an OnPick handler.
        if (Picking)
        {
            await OnPick.InvokeAsync(r.Key);
            return;
        }
        // Closes and restores focus before the slide-over opens.
        await CloseAsync(restoreFocus: true);
        await OnSlide.InvokeAsync(new VisitSlide(r.Key, p.OpenAsClient ? Context.ClientId : null));
    }

    private async Task MenuAsync(MouseEventArgs e, RosterCardModel.Content card, Row r, Popup p)
    {
        // Does nothing unless a handler exists and the row's key matches one of the card's
        // members.
        if (!OnContext.HasDelegate || card.Members.FirstOrDefault(m => m.Key == r.Key) is not { } visit) return;
        var (head, sub) = GridCards.MenuHead(visit, Context);
        await CloseAsync(restoreFocus: true);
        await OnContext.InvokeAsync(new RosterMenuRequest(visit.Key, null, null, e.ClientX, e.ClientY, head, sub,
            SharedShift: false, OpenSeat: visit.IsOpen, p.OpenAsClient ? Context.ClientId : null));
    }

    private async Task CloseAsync(bool restoreFocus)
    {
        // Without a card there is nothing to close, and OnClose is not raised.
        if (Card is not { } card) return;
        await ReleaseWalkAsync();
        if (restoreFocus && _module is not null)
            try { await _module.InvokeVoidAsync("restoreFocus", _el, card.Key); }
            catch (JSException) { }
            catch (JSDisconnectedException) { }
        // Raised even when focus restore failed.
        await OnClose.InvokeAsync();
    }

    private async Task ReleaseWalkAsync()
    {
        // The field is cleared before any await, so overlapping calls dispose the walker only
        // once.
        var walk = _walk;
        _walk = null;
        if (walk is null) return;
        try
        {
            await walk.InvokeVoidAsync("dispose");
            await walk.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Tears down in order: walker, dismiss watcher, module, then the .NET reference.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await ReleaseWalkAsync();
        if (_dismiss is not null) await _dismiss.DisposeAsync();
        try { if (_module is not null) await _module.DisposeAsync(); }
        catch (Exception e) when (e is JSDisconnectedException or JSException) { }
        _self?.Dispose();
    }

    internal sealed record PopupSize(double Width, double Height, double WindowWidth, double WindowHeight);

    /// <summary>
    /// From 0.25 and To 0.5 give left:25%;width:calc(25% - 2px).
    /// </summary>
    private static string StoryBarStyle(StoryBar b) =>
        $"left:{Pct(b.From * 100)};width:calc({Pct((b.To - b.From) * 100)} - 2px)";

    /// <summary>
    /// Ends are pinned: 0 or less anchors left, 1 or more anchors right, 0.4 gives left:40%.
    /// </summary>
    private static string TickStyle(StoryTick t) => t.At switch
    {
        <= 0 => "left:0",
        >= 1 => "right:0",
        _ => $"left:{Pct(t.At * 100)}",
    };

    /// <summary>
    /// Invariant culture keeps a dot as the decimal mark, with at most three decimals: 12.3456
    /// becomes 12.346%.
    /// </summary>
    private static string Pct(double v) => $"{v.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)}%";
}
