/*
 * Draws the feed's banner item and the count behind it on each render, and redraws whenever the
 * feed raises Changed, which is hooked in OnInitialized and unhooked in Dispose. Open and Dismiss
 * both first put the banner away through the API. Open then lets visitor arrivals reopen their own
 * record. Otherwise it converts the item's route to a path, tells the feed, and navigates there.
 */
using System;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Notifications;
using Raldalio.Client;
using EvtaRel.UI.Visitors;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The companions' notification strip above the app (Item 64 Slice 4, banner mode).
/// </summary>
/// <remarks>
/// The strip appears only while the feed has a banner item (<see cref="NotificationFeed.BannerItem"/>).
/// It shows the item's line and subject, a count of the rest that opens the panel, an
/// Open button when the item carries a route, and a Dismiss button.
/// </remarks>
public class NotificationBanner : ComponentBase, IDisposable
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The item is captured once per render, so the Open handler below closes over the item
        // shown, even if the feed's banner item moves on before the click.
        Raldalio.Application.DTOs.Notifications.NotificationFeedItemDto? top = Feed.BannerItem;
        if (top is not null) {
            int more = Feed.BannerMore;
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "nt-strip");
            __builder.AddAttribute(2, "role", "status");
            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "nt-strip-glyph");
            __builder.AddAttribute(5, "aria-hidden", "true");
            __builder.OpenComponent<global::EvtaRel.UI.Components.DsStrokeIcon>(6);
            __builder.AddComponentParameter(7, "Kind", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(NotificationFeedRules.Icon(top.Kind)));
            __builder.AddComponentParameter(8, "Size", "16");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\r\n        ");
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "nt-strip-text");
            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "nt-strip-line");
            __builder.AddAttribute(14, "title", top.Line);
            __builder.AddContent(15, top.Line);
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\r\n            ");
            __builder.OpenElement(17, "span");
            __builder.AddAttribute(18, "class", "nt-strip-subject");
            __builder.AddAttribute(19, "title", top.Subject);
            __builder.AddContent(20, top.Subject);
            __builder.CloseElement();
            __builder.CloseElement();
            // With more at 3 the button reads "3 more", and a click asks the feed for the panel
            // instead of opening an item; at zero there is no button.
            if (more > 0) {
                __builder.OpenElement(21, "button");
                __builder.AddAttribute(22, "type", "button");
                __builder.AddAttribute(23, "class", "nt-strip-more");
                __builder.AddAttribute(24, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(Feed.RequestPanel)));
                __builder.AddContent(25, (object?)more);
                __builder.AddContent(26, " more");
                __builder.CloseElement();
            }
            string? route = top.Route;
            // A null or empty route drops the Open button, so only items that can be followed
            // offer it.
            if (route is not null && route.Length > 0) {
                __builder.OpenElement(27, "button");
                __builder.AddAttribute(28, "type", "button");
                __builder.AddAttribute(29, "class", "nt-strip-open");
                // Every Open button shows the same word, so the label carries the line to tell
                // screen reader users which item it acts on.
                __builder.AddAttribute(30, "aria-label", "Open: " + top.Line);
                __builder.AddAttribute(31, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Func<Task>)(() => OpenAsync(top))));
                __builder.AddContent(32, "Open");
                __builder.CloseElement();
            }
            __builder.OpenElement(33, "button");
            __builder.AddAttribute(34, "type", "button");
            __builder.AddAttribute(35, "class", "nt-strip-close");
            __builder.AddAttribute(36, "title", "Dismiss");
            __builder.AddAttribute(37, "aria-label", "Dismiss");
            __builder.AddAttribute(38, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Func<Task>)(() => DismissAsync())));
            __builder.AddMarkupContent(39, "✕");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    protected override void OnInitialized()
    {
        Feed.Changed += OnChanged;
    }

    public void Dispose()
    {
        Feed.Changed -= OnChanged;
    }

    /// <summary>
    /// InvokeAsync dispatches the redraw onto the component's renderer context, so Changed can be
    /// raised from another thread; the returned task is discarded.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);

    private async Task OpenAsync(NotificationFeedItemDto top)
    {
        // The strip goes away before either branch below runs; because this is awaited, a failing
        // call ends the open with no navigation.
        await Feed.PutBannerAwayAsync(Api);
        // A visitor arrival reopens its own record; otherwise the route is followed.
        if (Arrivals.Reopen(top)) return;
        // The route is checked again here rather than relying on the render-time check; a null or
        // empty route stops with nothing opened.
        if (top.Route is not { Length: > 0 } route) return;
        string path = NotificationFeedRules.PcRoute(route);
        Feed.Open(path);
        // The converted path, not the raw route, is what the feed is told and what navigation
        // follows; forceLoad and replace are both false, so this stays in the app and adds a
        // history entry.
        Nav.NavigateTo(path, false, false);
    }

    /// <summary>
    /// Dismiss is only the put-away step of Open, without following any route.
    /// </summary>
    private Task DismissAsync() => Feed.PutBannerAwayAsync(Api);

    [Inject] private VisitorArrivals Arrivals { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private NotificationFeed Feed { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
}
