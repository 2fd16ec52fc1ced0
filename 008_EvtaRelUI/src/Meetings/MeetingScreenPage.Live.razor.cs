using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// The meeting screen: fullscreen, nothing to press but an optional full-screen button,
/// and the meeting stage. F toggles full screen where the host window allows it.
/// Nothing about the meeting is ever sent back.
/// </summary>
public partial class MeetingScreenPage : IAsyncDisposable
{
    private MeetingScreenStateDto? _state;
    private string? _failure;
    private string? _joinAddress;
    private ElementReference _root;

    /// <summary>
    /// 1 while a read is in flight — the feed hints land on threads of their own and
    /// must not stack a read each.
    /// </summary>
    private int _reading;

    [Parameter] public int Id { get; set; }

    /// <summary>
    /// Set when this page is the body of a pop-out window.
    /// </summary>
    [CascadingParameter] public PopoutWindowContext Popped { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Without a signed-in account, the page leaves before any read or feed is started, so
        // disposal has nothing running to stop.
        if (Auth.UserAccountId is null) { Nav.NavigateTo("/", forceLoad: false); return; }
        await ReadAsync();
        // The feed needs the room code from the first state, so the feed only starts once a first
        // read has succeeded; after a failed first read, only the tick loop re-reads.
        var state = _state;
        if (state is not null)
        {
            try { _joinAddress = (await Api.GetMeetingDeskAsync(Id)).JoinAddress; }
            catch { /* Without the join address the screen still shows the meeting. */ }
            // Feed hints land on their own threads; InvokeAsync moves the read onto the renderer,
            // and the returned task is discarded so the feed is never held up by a read.
            _feed.Changed += v => _ = InvokeAsync(ReadAsync);
            _ = _feed.StartAsync(Endpoint.BaseUrl, state.RoomCode, _gone.Token);
        }

        // The loop is not awaited, so initialisation finishes and the first render happens while
        // ticking goes on.
        _ = TickAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // A pop-out window is not focused as a page, so its keys go nowhere until the
            // room is clicked — and a room that waits for a click is not a fullscreen.
            try { await _root.FocusAsync(); }
            catch (Exception ex) when (ex is JSException or InvalidOperationException or JSDisconnectedException) { }
        }
    }

    /// <summary>
    /// One screen read. Never raises: a failure is shown only while nothing has been read
    /// yet; once a state is on screen, a failed read keeps it.
    /// </summary>
    private async Task ReadAsync()
    {
        // Exchange sets the flag and returns its old value in one step, so two hints that arrive
        // together start only one read; the second is dropped, not queued.
        if (Interlocked.Exchange(ref _reading, 1) == 1) { return; }   // A read is already in the air.
        try
        {
            _state = await Api.GetMeetingScreenAsync(Id);
            _readAt = DateTime.Now;
            _failure = null;
        }
        catch (Exception ex) { if (_state is null) { _failure = ex.ToUserMessage(); } }
        finally { Interlocked.Exchange(ref _reading, 0); }
        // This redraws on success and on failure alike, so a failure message or a retry result
        // shows without waiting for the next tick.
        StateHasChanged();
    }

    /// <summary>
    /// Ticks four times a second so a countdown and the fade move smoothly. Re-reads the
    /// screen every ten seconds while the feed is up and every three seconds while it is
    /// not; once a running meeting's countdown has run out, every second. Stops with the page.
    /// </summary>
    private async Task TickAsync()
    {
        var tick = 0;
        try
        {
            while (!_gone.IsCancellationRequested)
            {
                await Task.Delay(250, _gone.Token);
                tick++;
                var alive = _state is { Phase: MeetingPhase.Connected, Closed: false, Paused: false };
                // Ticks are 250 ms, so 40 ticks is ten seconds while the feed is connected and 12
                // ticks is three seconds while it is not.
                var every = _feed.Connected ? 40 : 12;
                // Once a running meeting's countdown reaches zero, this re-reads every fourth tick
                // (about once a second) until the new stage arrives, rather than waiting for the
                // ordinary interval.
                var overdue = alive && _state is { } state
                    && MeetingsCentreRules.SecondsLeft(state, DateTime.Now, _readAt) <= 0 && tick % 4 == 0;
                if (tick % every == 0 || overdue)
                {
                    await InvokeAsync(ReadAsync);
                }
                else if (alive || _awake)
                {
                    // Redraw while the meeting runs or the mouse was seen; the button
                    // fades four seconds after the last move.
                    await InvokeAsync(() =>
                    {
                        // The button's fade is decided here on a tick, so it hides up to a quarter
                        // second after the four seconds have passed.
                        if (_awake && (DateTime.Now - _wokeAt).TotalSeconds > 4) { _awake = false; }
                        StateHasChanged();
                    });
                }
            }
        }
        catch (OperationCanceledException) { }
    }

    private readonly MeetingLiveFeed _feed = new();
    private readonly CancellationTokenSource _gone = new();

    /// <summary>
    /// When the last state arrived — the countdown is counted down from it on the room's
    /// own clock (<c>MeetingsCentreRules.SecondsLeft</c>).
    /// </summary>
    private DateTime _readAt = DateTime.Now;

    /// <summary>
    /// True while the mouse has moved within the last four seconds — the full-screen
    /// button shows only then.
    /// </summary>
    private bool _awake = true;
    private DateTime _wokeAt = DateTime.Now;

    private void Woke()
    {
        _awake = true;
        _wokeAt = DateTime.Now;
    }

    /// <summary>
    /// F toggles full screen — but only where the room has a host window it may control
    /// (<see cref="IWindowHost.CanControlWindow"/>). In a plain tab nothing happens.
    /// </summary>
    private void OnKey(KeyboardEventArgs e)
    {
        if (e.Key is "f" or "F" && Popped?.Window is { CanControlWindow: true })
        {
            Popped.Window.ToggleMaximise();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling first stops the tick loop and the feed's start before the feed is disposed.
        _gone.Cancel();
        await _feed.DisposeAsync();
    }

    [Inject] private ApiEndpoint Endpoint { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
}
