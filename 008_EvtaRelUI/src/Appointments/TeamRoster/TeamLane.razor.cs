using System.Threading.Tasks;

using Raldalio.Client.Appointments;
using static Raldalio.Client.Appointments.RosterCardModel;

using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.TeamRoster
{
    /// <summary>
    /// The grid the lanes share. It attaches the roster script to its root element, passes the
    /// gestures on to the lane that derives from it, and opens a card either as a popup beside
    /// the card or by sliding to the shift or visit behind it.
    /// </summary>
    public abstract class TeamLaneBase : ComponentBase, IAsyncDisposable
    {
        protected ElementReference Root;

        private IJSObjectReference _module;
        private IJSObjectReference _handle;
        private DotNetObjectReference<TeamLaneBase> _self;

        /// <summary>Gesture riders, minus the callbacks.</summary>
        protected abstract object LaneOptions { get; }

        [Inject]
        protected IJSRuntime Js { get; set; }

        /// <summary>The card whose popup is open, or <c>null</c> for none of them.</summary>
        protected Content PopupCard { get; private set; }

        protected RosterContext PopupSide { get; private set; }
        protected RosterRect PopupAt { get; private set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The script is attached once, to this grid's root element.
            if (!firstRender) return;
            try
            {
                // Root only refers to a rendered element after the first render, so the script
                // can't be attached any earlier. If any of these steps fails, _handle stays null:
                // the grid then gets no gestures, and popups open without a position.
                _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-team.js");
                // The reference is created before attach so the script can call back as soon as it
                // is attached. If attach throws, the reference is still disposed in DisposeAsync.
                _self = DotNetObjectReference.Create(this);
                _handle = await _module.InvokeAsync<IJSObjectReference>("attach", Root, _self, LaneOptions);
            }
            catch (Microsoft.JSInterop.JSDisconnectedException) { }
            catch (Microsoft.JSInterop.JSException) { }
            catch (System.InvalidOperationException) { }
            catch (System.Threading.Tasks.TaskCanceledException) { }
        }

        /// <summary>A ghost has followed the pointer to <paramref name="to"/>.</summary>
        [JSInvokable]
        public Task Drag(string from, string to, double a, double b)
            => InvokeAsync(() =>
            {
                OnDrag(from, to, a, b);
                // Calls coming from the script don't re-render the component by themselves. The
                // sync hooks get a render here, but the async hooks (drop, press, menu) must call
                // StateHasChanged themselves if they change what is shown.
                StateHasChanged();
            });

        /// <summary>The ghost has been dropped on <paramref name="to"/>.</summary>
        [JSInvokable]
        public Task Drop(string from, string to, double a, double b)
            => InvokeAsync(() => OnDropAsync(from, to, a, b));

        /// <summary>A press on a lane.</summary>
        [JSInvokable]
        public Task Press(string lane, double at)
            => InvokeAsync(() => OnPressAsync(lane, at));

        /// <summary>A menu asked for on a lane at the given point.</summary>
        [JSInvokable]
        public Task Menu(string lane, double at, double x, double y)
            => InvokeAsync(() => OnMenuAsync(lane, at, x, y));

        /// <summary>The gesture's been abandoned rather than completed.</summary>
        [JSInvokable]
        public Task Cancel()
            => InvokeAsync(() =>
            {
                OnCancel();
                StateHasChanged();
            });

        /// <summary>A card is being moved - the grid's trying this position on.</summary>
        [JSInvokable]
        public Task MoveDrag(string key, string mode, string from, string to, double a, double b)
            => InvokeAsync(() =>
            {
                OnMoveDrag(key, mode, from, to, a, b);
                StateHasChanged();
            });

        /// <summary>The card's been put down on the move's target.</summary>
        [JSInvokable]
        public Task MoveDrop(string key, string mode, string from, string to, double a, double b)
            => InvokeAsync(() => OnMoveDropAsync(key, mode, from, to, a, b));

        /// <summary>The move's been abandoned.</summary>
        [JSInvokable]
        public Task MoveCancel()
            => InvokeAsync(() =>
            {
                OnMoveCancel();
                StateHasChanged();
            });

        /// <summary>
        /// Move hooks default to no-ops, so a lane that doesn't support moving cards ignores them.
        /// </summary>
        protected virtual void OnMoveDrag(string key, string mode, string from, string to, double a, double b) { }
        protected virtual Task OnMoveDropAsync(string key, string mode, string from, string to, double a, double b)
            => Task.CompletedTask;
        protected virtual void OnMoveCancel() { }

        protected virtual void OnDrag(string from, string to, double a, double b) { }
        protected virtual Task OnDropAsync(string from, string to, double a, double b) => Task.CompletedTask;
        protected virtual Task OnPressAsync(string lane, double at) => Task.CompletedTask;
        protected virtual Task OnMenuAsync(string lane, double at, double x, double y) => Task.CompletedTask;
        protected virtual void OnCancel() { }

        /// <summary>
        /// Carries out <paramref name="slide"/>; the lane that hosts the grid decides how.
        /// </summary>
        protected virtual Task SlideAsync(RosterSlide slide) => Task.CompletedTask;

        /// <summary>
        /// Opens <paramref name="c"/>: as a popup anchored to its card when it opens one,
        /// otherwise by sliding to its shift (on the primary side) or to its visit.
        /// </summary>
        protected async Task OpenAsync(Content c, RosterContext side)
        {
            // PopupAt may be null, so the popup markup must cope with an unmeasured card.
            if (c.OpensPopup)
            {
                // Null when the script isn't attached or can't measure the card.
                PopupAt = await RectOfAsync(c.Key);
                PopupCard = c;
                PopupSide = side;
                // This is needed because OpenAsync may run outside a gesture callback that would
                // re-render.
                StateHasChanged();
                return;
            }

            // A shift slide is used only for a shift card on the primary side. Every other card
            // slides to its visit, carrying the client id only when the card opens as the client.
            await SlideAsync(c.Kind == CardKind.Shift && side.Side == RosterSide.Primary
                ? new ShiftSlide(c.Key)
                : new VisitSlide(c.OpensKey, c.OpenAsClient ? side.ClientId : null, VisitStart.None));
        }

        /// <summary>Closes the popup without leaving for anywhere.</summary>
        protected void ClosePopup()
        {
            // These don't trigger a render; the caller re-renders, or the slide moves away.
            PopupCard = null;
            PopupSide = null;
            PopupAt = null;
        }

        /// <summary>Closes the popup and carries out <paramref name="slide"/>.</summary>
        protected Task PopupSlideAsync(RosterSlide slide)
        {
            // The popup is cleared before the slide, so it doesn't linger if the slide awaits or
            // re-renders.
            ClosePopup();
            return SlideAsync(slide);
        }

        private async Task<RosterRect> RectOfAsync(string key)
        {
            // Null before the first render finishes, and whenever attach failed.
            if (_handle is null) return null;
            try { return await _handle.InvokeAsync<RosterRect>("rectOf", key); }
            catch (Microsoft.JSInterop.JSDisconnectedException) { return null; }
            catch (Microsoft.JSInterop.JSException) { return null; }
        }

        public async ValueTask DisposeAsync()
        {
            try
            {
                // The script's dispose must run while the handle is still live, since a disposed
                // reference can't be invoked. It also detaches the script before _self goes away.
                if (_handle is not null)
                {
                    await _handle.InvokeVoidAsync("dispose");
                    await _handle.DisposeAsync();
                }
                if (_module is not null) await _module.DisposeAsync();
            }
            catch (Microsoft.JSInterop.JSDisconnectedException) { }
            catch (Microsoft.JSInterop.JSException) { }
            // This runs outside the try, so the .NET reference is released even when the circuit
            // is already gone.
            _self?.Dispose();
            System.GC.SuppressFinalize(this);
        }
    }
}
