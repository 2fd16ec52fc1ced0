using System;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Client;
using EvtaRel.UI.Mail;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The bell-button component of the companions' notification feed (Item 64 Slice 4):
/// the unread count rides the caption button (ds-caption-count) and clicking opens the
/// notification panel, closing the reminder panel; on a phone it goes to the
/// notifications page instead.
/// </summary>
/// <remarks>
/// The feed is read once when the button starts and then once a minute, and again
/// whenever the mail threads' unread count moves.
/// </remarks>
public class NotificationsButton : ComponentBase, IDisposable
{
    private CancellationTokenSource? _poll;
    private BellFollowsThreads? _follows;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // When the feed is not available nothing renders, so the bell's id is absent too.
        if (Feed.Available) {
            __builder.OpenElement(0, "button");
            // HeldWorkNotice focuses this id after "Not now"; keep both in step by hand.
            __builder.AddAttribute(1, "id", "nt-btn");
            __builder.AddAttribute(2, "type", "button");
            __builder.AddAttribute(3, "class", "ds-caption-popout ds-caption-icon nt-btn");
            // On a phone the button navigates rather than opening a dialog, so the popup and
            // expanded attributes are left off.
            __builder.AddAttribute(4, "aria-haspopup", Form.IsPhone ? null : "dialog");
            __builder.AddAttribute(5, "aria-expanded", Form.IsPhone ? null : Feed.PanelOpen ? "true" : "false");
            __builder.AddAttribute(6, "aria-label", AccessibleName);
            __builder.AddAttribute(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(Toggle)));
            __builder.OpenComponent<global::EvtaRel.UI.Components.DsStrokeIcon>(8);
            __builder.AddComponentParameter(9, "Kind", "bell");
            __builder.AddComponentParameter(10, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Form.IsPhone ? "13" : "16"));
            __builder.CloseComponent();
            if (Feed.Unread > 0) {
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", Form.IsPhone ? "nt-count" : "ds-caption-count");
                // Hidden from screen readers because the count is already in the button's
                // accessible name.
                __builder.AddAttribute(13, "aria-hidden", "true");
                __builder.AddContent(14, (object?)Feed.Unread);
                __builder.CloseElement();
            }
            if (!Form.IsPhone) {
                __builder.OpenComponent<CaptionTip>(15);
                __builder.AddComponentParameter(16, "Button", "notifications");
                __builder.AddComponentParameter(17, "Name", "Notifications");
                __builder.AddComponentParameter(18, "Line", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Feed.Unread > 0 ? $"{Feed.Unread} unread" : "Nothing unread"));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
    }

    private void Toggle()
    {
        // On a phone there is no popout panel: the button goes to the page.
        if (Form.IsPhone) {
            Nav.NavigateTo("/notifications", false, false);
            return;
        }
        // Opening this panel closes the reminder panel first, so only one is open at a time;
        // closing leaves reminders alone.
        if (!Feed.PanelOpen)
            Reminders.SetPanel(false);
        Feed.SetPanel(!Feed.PanelOpen);
    }

    /// <summary>
    /// Example: 0 gives "Notifications", 3 gives "Notifications, 3 unread".
    /// </summary>
    private string AccessibleName => Feed.Unread switch {
        0 => "Notifications",
        1 => "Notifications, 1 unread",
        var many => $"Notifications, {many} unread",
    };

    protected override void OnInitialized()
    {
        Feed.Changed += OnChanged;
        // A turn in the mail threads asks the bell to read the feed again, while the
        // feed is available.
        _follows = new BellFollowsThreads(
            Threads,
            () => Feed.Available
                ? PollTurns.NotificationsAsync(Connection, Feed, Api)
                : Task.CompletedTask);
        // Cancelled and disposed in Dispose, which ends the loop at its next wait.
        _poll = new CancellationTokenSource();
        CancellationToken token = _poll.Token;
        _ = Task.Run(
            async () => {
                // Reads once now, then once a minute until the button goes away.
                using PeriodicTimer timer = new(TimeSpan.FromMinutes(1));
                // The first read runs at once, before any tick, so the count shows without a
                // minute's wait.
                do {
                    await PollTurns.NotificationsAsync(Connection, Feed, Api);
                    // Once the feed is unavailable the loop ends for good; it does not start again
                    // if the feed returns.
                    if (!Feed.Available)
                        break; // the feed is gone: stop polling
                } while (!token.IsCancellationRequested
                    && await timer.WaitForNextTickAsync(token).ConfigureAwait(false));
            },
            token);
    }

    private void OnChanged() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        Feed.Changed -= OnChanged;
        // Stops the thread-driven reads before the poll is cancelled.
        _follows?.Dispose();
        _poll?.Cancel();
        _poll?.Dispose();
    }

    [Inject] private MailUnread Threads { get; set; } = null!;
    [Inject] private ReminderList Reminders { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private FormFactor Form { get; set; } = null!;
    [Inject] private IConnectionState Connection { get; set; } = null!;
    [Inject] private NotificationFeed Feed { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

}
