/*
 * Shows a slide-in panel built entirely from the shared NotificationFeed. Whether the panel is
 * open, the unread count, the items and the dropped count are all read from the feed on each
 * render. A Feed.Changed event re-renders the panel. Open state is held by the feed and changed
 * through Feed.SetPanel. The component keeps only _wasOpen, so it can move focus once each time
 * the panel opens. Opening an item, the settings control, Escape, the scrim and Close all shut the
 * panel first; delete and mark-all-read leave it open.
 */
namespace EvtaRel.UI.Shell;

using Raldalio.Application.DTOs.Notifications;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Mail;
using EvtaRel.UI.Visitors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

/// <summary>
/// The Notifications slideout — the bell's panel.
///
/// It lists the signed-in user's notifications, grouped by age. Each card
/// carries the kind glyph, what happened, when, and controls to open the
/// item or delete it.
///
/// The one exit is <c>OpenAsync</c>, which also marks the item read. A
/// visitor's notification reopens the visitor's card; a record already
/// open in the mail console is reopened in place
/// (<c>MailReplyPanel.TryOpenInPlace</c>); anything else is an ordinary
/// move to the record's route.
/// </summary>
public class NotificationsSlideout : ComponentBase, IDisposable
{
    // The panel takes focus when it opens; _wasOpen is whether it was open
    // at the last render.
    private ElementReference _panel;
    /// <summary>
    /// OnAfterRenderAsync compares this with Feed.PanelOpen so that focus moves only when the panel
    /// changes from closed to open, not on every render while it stays open.
    /// </summary>
    private bool _wasOpen;

    [Inject] private MailReplyPanel Reply { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// The shared feed is the single source of the items, counts and panel flag; the component
    /// never keeps its own copy of any of them.
    /// </summary>
    [Inject] private NotificationFeed Feed { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private VisitorArrivals Arrivals { get; set; } = default!;

    /// <summary>The header's unread line.</summary>
    private string UnreadLine => Feed.Unread switch
    {
        0 => "No unread notifications",
        1 => "1 unread",
        var n => $"{n} unread",
    };

    /// <summary>The footer's count line — it counts the whole feed.</summary>
    private string CountLine => (Feed.Items.Count == 1 ? "1 notification" : $"{Feed.Items.Count} notifications")
        + " · kept for 30 days";

    /// <summary>
    /// The panel is always rendered, open or closed, so the slide animation has an element to work
    /// on. The data-open and inert attributes decide whether it shows and whether it can be used.
    /// Inside the loops, each position keeps one fixed sequence number, which is what Blazor's
    /// diffing expects.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dwrap nt-slide");
        builder.AddAttribute(2, "data-open", Feed.PanelOpen ? "1" : "0");
        // As a bool attribute, inert is left out entirely when the panel is open and present when
        // it is closed. This keeps the hidden panel's buttons out of both focus and clicks.
        builder.AddAttribute(3, "inert", !Feed.PanelOpen);

        // The scrim closes the panel without moving focus.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dscrim");
        // Passing returnFocus: false makes CloseAsync stop after SetPanel, so no script import
        // runs for a scrim click.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseAsync(returnFocus: false)));
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n\r\n    ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "drw nt-drw");
        builder.AddAttribute(10, "role", "dialog");
        builder.AddAttribute(11, "aria-modal", "true");
        builder.AddAttribute(12, "aria-labelledby", "nt-slide-title");
        // A tabindex of -1 lets OnAfterRenderAsync focus the dialog by script without adding the
        // dialog itself to the Tab order.
        builder.AddAttribute(13, "tabindex", "-1");
        // Key presses bubble up to this handler from any focused control inside the panel, so
        // Escape works wherever focus sits in the dialog.
        builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        // This reference is captured on every render and is the target of FocusAsync in
        // OnAfterRenderAsync.
        builder.AddElementReferenceCapture(15, element => _panel = element);

        // Header: glyph, title with the unread line, settings control.
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "dhead");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "nt-head-glyph");
        builder.AddAttribute(20, "aria-hidden", "true");
        builder.OpenComponent<DsStrokeIcon>(21);
        builder.AddComponentParameter(22, "Kind", "bell");
        builder.AddComponentParameter(23, "Size", "18");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(24, "\r\n            ");
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "dhead-t");
        builder.AddMarkupContent(27, "<span class=\"dhead-n\" id=\"nt-slide-title\">Notifications</span>\r\n                ");
        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "dhead-s");
        // A polite live region lets screen readers announce changes to the unread line as read
        // state changes.
        builder.AddAttribute(30, "aria-live", "polite");
        builder.AddContent(31, UnreadLine);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n            ");
        builder.OpenElement(33, "button");
        builder.AddAttribute(34, "class", "dhead-x");
        builder.AddAttribute(35, "type", "button");
        builder.AddAttribute(36, "title", "Notification settings");
        builder.AddAttribute(37, "aria-label", "Notification settings");
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSettings));
        builder.OpenComponent<DsStrokeIcon>(39);
        builder.AddComponentParameter(40, "Kind", "settings");
        builder.AddComponentParameter(41, "Size", "15");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(42, "\r\n\r\n        ");

        // Body: the empty state, or the cards grouped by age.
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "nt-body");

        // With no items, the footer still renders, and CountLine then reads "0 notifications ·
        // kept for 30 days".
        if (Feed.Items.Count == 0)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "nt-empty");
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "nt-empty-glyph");
            builder.AddAttribute(49, "aria-hidden", "true");
            builder.OpenComponent<DsStrokeIcon>(50);
            builder.AddComponentParameter(51, "Kind", "bell");
            builder.AddComponentParameter(52, "Size", "40");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(53, "\r\n                    ");
            builder.AddMarkupContent(54, "<span class=\"nt-empty-t\">Nothing new</span>\r\n                    ");
            builder.AddMarkupContent(55, "<span class=\"nt-empty-d\">Nothing is waiting for you right now.</span>");
            builder.CloseElement();
        }
        else
        {
            // The time is read once per render, so the age grouping and every card's relative time
            // are worked out against the same instant. Because of this, no item can land in one
            // group while its label is computed against a later clock.
            var now = DateTime.UtcNow;

            // Each entry pairs a group heading with that group's items. Their order and membership
            // come from NotificationFeedRules.Groups.
            foreach (var (heading, items) in NotificationFeedRules.Groups(Feed.Items, now))
            {
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "nt-group");
                builder.AddContent(58, heading);
                builder.CloseElement();
                builder.AddMarkupContent(59, "\r\n                    ");
                builder.OpenElement(60, "ul");
                builder.AddAttribute(61, "class", "nt-cards");
                // The heading is repeated as the list's accessible name, so each group's list is
                // announced under its age heading.
                builder.AddAttribute(62, "aria-label", heading);

                foreach (var n in items)
                {
                    var when = NotificationFeedRules.When(n.CreatedAt, now);

                    builder.OpenElement(63, "li");
                    builder.AddAttribute(64, "class", "nt-card");
                    // data-unread is the hook for styling unread cards, including the dot rendered
                    // inside the open button.
                    builder.AddAttribute(65, "data-unread", n.IsRead ? "0" : "1");

                    builder.OpenElement(66, "button");
                    builder.AddAttribute(67, "type", "button");
                    builder.AddAttribute(68, "class", "nt-card-open");
                    // The visible card body is aria-hidden, so this label carries the full text.
                    // An unread item reads "Unread. " followed by its line, subject and relative
                    // time joined with ". ", and a read item leaves out the prefix.
                    builder.AddAttribute(69, "aria-label", $"{(n.IsRead ? "" : "Unread. ")}{n.Line}. {n.Subject}. {when}");
                    // A foreach variable is fresh in each iteration, so every card's handler opens
                    // its own notification rather than the last one in the loop.
                    builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(n)));
                    builder.AddMarkupContent(71, "<span class=\"nt-card-dot\" aria-hidden=\"true\"></span>\r\n                                    ");
                    builder.OpenElement(72, "span");
                    builder.AddAttribute(73, "class", "nt-card-glyph");
                    builder.AddAttribute(74, "aria-hidden", "true");
                    builder.OpenComponent<DsStrokeIcon>(75);
                    builder.AddComponentParameter(76, "Kind", NotificationFeedRules.Icon(n.Kind));
                    builder.AddComponentParameter(77, "Size", "16");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(78, "\r\n                                    ");
                    builder.OpenElement(79, "span");
                    builder.AddAttribute(80, "class", "nt-card-body");
                    // This is hidden from assistive technology to avoid reading the same text
                    // twice, since the button's aria-label already contains it.
                    builder.AddAttribute(81, "aria-hidden", "true");
                    builder.OpenElement(82, "span");
                    builder.AddAttribute(83, "class", "nt-card-line");
                    builder.AddContent(84, n.Line);
                    builder.CloseElement();
                    builder.AddMarkupContent(85, "\r\n                                        ");
                    builder.OpenElement(86, "span");
                    builder.AddAttribute(87, "class", "nt-card-subject");
                    builder.AddContent(88, n.Subject);
                    builder.CloseElement();
                    builder.AddMarkupContent(89, "\r\n                                        ");
                    builder.OpenElement(90, "span");
                    builder.AddAttribute(91, "class", "nt-card-when");
                    // The tooltip shows the absolute time, converted from the UTC CreatedAt
                    // through NzClock.FromUtc, as day, short month, year and 12-hour time.
                    builder.AddAttribute(92, "title", NzClock.FromUtc(n.CreatedAt).ToString("d MMM yyyy, h:mm tt"));
                    builder.AddContent(93, when);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(94, "\r\n                                ");

                    builder.OpenElement(95, "button");
                    builder.AddAttribute(96, "type", "button");
                    builder.AddAttribute(97, "class", "nt-card-delete");
                    builder.AddAttribute(98, "title", "Delete");
                    builder.AddAttribute(99, "aria-label", "Delete: " + n.Line);
                    // Deleting calls the feed directly. The panel stays open and nothing asks for
                    // confirmation.
                    builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Feed.DeleteAsync(Api, n.Id)));
                    builder.OpenComponent<DsStrokeIcon>(101);
                    builder.AddComponentParameter(102, "Kind", "trash");
                    builder.AddComponentParameter(103, "Size", "14");
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.AddMarkupContent(104, "\r\n\r\n        ");

        // Footer: the count, mark-all-read while anything is unread, close.
        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "nt-foot");
        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "nt-foot-row");
        builder.OpenElement(109, "span");
        builder.AddAttribute(110, "class", "nt-foot-count");
        builder.AddContent(111, CountLine);
        builder.CloseElement();
        builder.AddMarkupContent(112, "\r\n                ");
        builder.OpenElement(113, "span");
        builder.AddAttribute(114, "class", "nt-foot-acts");

        // Mark all read appears only while Feed.Unread is above zero. Once everything is read,
        // only Close remains.
        if (Feed.Unread > 0)
        {
            builder.OpenComponent<DsButtonControl>(115);
            builder.AddComponentParameter(116, "Label", "Mark all read");
            builder.AddComponentParameter(117, "Size", "band");
            // This overload wraps a Task-returning lambda, so the renderer awaits MarkAllReadAsync
            // before it re-renders after the click.
            builder.AddComponentParameter(118, "OnClick", EventCallback.Factory.Create(this, () => Feed.MarkAllReadAsync(Api)));
            builder.CloseComponent();
        }

        builder.OpenComponent<DsButtonPrimary>(119);
        builder.AddComponentParameter(120, "Label", "Close");
        builder.AddComponentParameter(121, "Size", "band");
        builder.AddComponentParameter(122, "OnClick", EventCallback.Factory.Create(this, () => CloseAsync(returnFocus: true)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // The dropped line appears only when the feed reports dropped items. CountLine counts only
        // Feed.Items, so this line is where the dropped ones show up.
        if (Feed.Dropped > 0)
        {
            builder.OpenElement(123, "span");
            builder.AddAttribute(124, "class", "nt-foot-dropped");
            builder.AddContent(125, NotificationFeedRules.DroppedLine(Feed.Dropped));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // This subscription is paired with the one removed in Dispose. Without that removal, a
        // disposed instance would still get Changed and try to render.
        Feed.Changed += OnChanged;
    }

    public void Dispose()
    {
        Feed.Changed -= OnChanged;
    }

    private void OnChanged()
    {
        // Changed may be raised outside the renderer's synchronization context, so InvokeAsync
        // marshals the re-render back onto it. The returned task is discarded on purpose.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Moves focus into the panel the moment it opens.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // When the open state is unchanged since the last render, whether it stays open or stays
        // closed, nothing needs to happen.
        if (Feed.PanelOpen == _wasOpen)
        {
            return;
        }

        _wasOpen = Feed.PanelOpen;

        // On a change from open to closed, only the new state is recorded, and focus is handled by
        // CloseAsync.
        if (!_wasOpen)
        {
            return;
        }

        try
        {
            // preventScroll keeps the page from jumping while the panel slides in.
            await _panel.FocusAsync(preventScroll: true);
        }
        catch
        {
            // Focus is a courtesy, not a requirement.
        }
    }

    // Escape closes the panel and returns focus to the bell.
    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            await CloseAsync(returnFocus: true);
        }
    }

    private async Task CloseAsync(bool returnFocus)
    {
        // Only this panel closes; whatever else is open stays as it is.
        Feed.SetPanel(open: false);

        if (!returnFocus)
        {
            // Closed from the scrim: focus is left where it is.
            return;
        }

        try
        {
            // The script module is imported again on each close that returns focus. Only a
            // JSException is caught here; any other failure passes to the caller.
            var js = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
            await js.InvokeVoidAsync("focusById", "nt-btn");
        }
        catch (JSException)
        {
            // The bell may be absent; there is nothing to return focus to.
        }
    }

    // Opening an item marks it read. The panel closes FIRST so the
    // destination opens without this surface stacked above it.
    private async Task OpenAsync(NotificationFeedItemDto n)
    {
        Feed.SetPanel(open: false);

        // The mark-read call is awaited before any routing. If it throws, none of the steps below
        // run.
        await Feed.MarkReadAsync(Api, n.Id);

        // A visitor's notification reopens the visitor's card instead.
        if (Arrivals.Reopen(n))
        {
            return;
        }

        // A notification without a route has nowhere to go.
        if (string.IsNullOrEmpty(n.Route))
        {
            return;
        }

        // The route stored on the notification goes through PcRoute before use, so both the
        // in-place check and navigation see the converted route.
        var route = NotificationFeedRules.PcRoute(n.Route);

        // In place FIRST: a record already open in the mail console is
        // reopened there without navigating
        // (<c>MailReplyPanel.TryOpenInPlace</c>).
        if (Reply.TryOpenInPlace(route))
        {
            return;
        }

        // Otherwise the ordinary move to the record's route.
        Feed.Open(route);
        // Order of exits: the visitor card, then the check for a missing route, then reopening in
        // place, then this plain navigation. Only the first one that applies runs.
        Nav.NavigateTo(route);
    }

    private void OpenSettings()
    {
        // As with opening an item, the panel is closed before navigating, so the settings page
        // does not open beneath it.
        Feed.SetPanel(open: false);

        // The query string picks the preferences tab and the notifications card on the settings
        // page.
        Nav.NavigateTo("/settings?tab=preferences&card=notifications");
    }

}
