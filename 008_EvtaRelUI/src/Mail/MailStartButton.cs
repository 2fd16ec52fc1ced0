/*
 * Draws the titlebar button that toggles the shared MailReplyPanel, with a badge and a tip line
 * built from MailUnread's count. Either service raising Changed rerenders it through InvokeAsync,
 * and Dispose removes both handlers.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The titlebar button that opens and closes the threads slideout, with the count of threads
/// holding something unread.
/// </summary>
public class MailStartButton : ComponentBase, IDisposable
{
    [Inject] private MailReplyPanel Reply { get; set; } = null!;
    [Inject] private MailUnread Unread { get; set; } = null!;

    protected override void OnInitialized()
    {
        Reply.Changed += OnChanged;
        Unread.Changed += OnChanged;
    }

    private void OnChanged() => _ = InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // A null count reads as zero, so no badge shows and the tip says "Nothing new" until a
        // count arrives.
        var unread = Unread.Count ?? 0;
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "id", "ml-btn");
        __builder.AddAttribute(2, "type", "button");
        __builder.AddAttribute(3, "class", "ds-caption-popout ds-caption-icon nt-btn");
        __builder.AddAttribute(4, "aria-haspopup", "dialog");
        // Follows the panel, so it stays right when the slideout is opened or closed from
        // somewhere else.
        __builder.AddAttribute(5, "aria-expanded", Reply.IsOpen ? "true" : "false");
        __builder.AddAttribute(6, "aria-label", unread > 0 ? $"Skywire, {unread} with something new" : "Skywire");
        __builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reply.Toggle));
        __builder.OpenComponent<DsStrokeIcon>(8);
        __builder.AddComponentParameter(9, "Kind", "mail");
        __builder.AddComponentParameter(10, "Size", "16");
        __builder.CloseComponent();
        if (unread > 0)
        {
            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "ds-caption-count");
            // Hidden from screen readers because the aria-label already carries the count.
            __builder.AddAttribute(13, "aria-hidden", "true");
            __builder.AddContent(14, unread);
            __builder.CloseElement();
        }
        __builder.OpenComponent<CaptionTip>(15);
        __builder.AddComponentParameter(16, "Button", CaptionNames.Threads);
        __builder.AddComponentParameter(17, "Name", "Skywire");
        __builder.AddComponentParameter(18, "Line", unread > 0 ? $"{unread} with something new" : "Nothing new");
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    public void Dispose()
    {
        Reply.Changed -= OnChanged;
        Unread.Changed -= OnChanged;
    }
}
