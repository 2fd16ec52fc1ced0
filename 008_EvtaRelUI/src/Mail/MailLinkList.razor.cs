using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Core.Mail;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Mail;

public class MailLinkList : ComponentBase
{
    [Inject] private IRecordPopout Popout { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Parameter][EditorRequired] public IReadOnlyList<MailLinkDto>? Links { get; set; }

    [Parameter] public EventCallback<int> OnOpenThread { get; set; }

    /// <summary>
    /// Renders nothing at all when there are no links, so no empty list is announced.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var links = Links;
        if (links == null || links.Count == 0) return;

        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "ml-links");
        builder.AddAttribute(2, "aria-label", "Links in this message");
        foreach (var link in links)
        {
            builder.OpenElement(3, "li");
            // A link with no route is shown as plain text marked closed, not as a button that
            // would lead nowhere.
            var route = RouteOf(link);
            if (route != null)
            {
                var beside = OpensBeside(link);
                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "type", "button");
                builder.AddAttribute(6, "class", "ml-link");
                // The title is null when the link does not open beside, so the attribute is left
                // off rather than rendered empty.
                builder.AddAttribute(7, "title", beside ? "Opens in its own window, beside this thread" : null);
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(link, route)));

                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "ml-link-k");
                builder.AddContent(11, MailWords.LinkKind(link.Kind));
                builder.AddContent(12, ":");
                builder.CloseElement();
                builder.AddMarkupContent(13, " ");

                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "ml-link-t");
                builder.OpenElement(16, "b");
                builder.AddContent(17, link.Title);
                builder.CloseElement();
                builder.AddContent(18, MailWords.LinkDetail(link.Detail));
                builder.CloseElement();

                if (beside)
                {
                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "ml-link-go");
                    builder.OpenComponent<DsStrokeIcon>(21);
                    builder.AddComponentParameter(22, "Kind", "popout");
                    builder.AddComponentParameter(23, "Size", "13");
                    builder.CloseComponent();
                    builder.CloseElement();

                    // Repeats the window hint as text for screen readers, since the icon alone is
                    // not spoken and a title is not reliably read.
                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "ds-sr");
                    builder.AddContent(26, ". ");
                    builder.AddContent(27, "Opens in its own window, beside this thread");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "ml-link");
                builder.AddAttribute(30, "data-closed", "1");
                builder.AddContent(31, MailWords.ClosedLink(link.Kind, link.RecordKey));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Kind is compared trimmed and lower-case, so " Thread" and "thread" are treated alike; a null
    /// kind becomes empty.
    /// </summary>
    private static string KindOf(MailLinkDto link)
        => (link.Kind ?? string.Empty).Trim().ToLowerInvariant();

    // The kind and the key belong together. We recompute the address from them rather than
    // trusting one copied across separately, where a mismatched pair becomes a link that opens
    // some other record - plausibly, silently, and entirely from this client.
    private static string? RouteOf(MailLinkDto link)
    {
        // A link that cannot be opened, or has no title to show, gets no route and is listed as
        // closed.
        if (!link.CanOpen || string.IsNullOrWhiteSpace(link.Title)) return null;
        return MailLinkRules.RouteOf(KindOf(link), link.RecordKey?.Trim());
    }

    // A link whose record is open in this app opens beside this conversation. A thread is never
    // that: it IS here, so asking for a window beside it would only repeat it.
    private bool OpensBeside(MailLinkDto link) => Popout.CanPopOut && KindOf(link) != "thread";

    /// <summary>
    /// Order matters: a thread goes to the host first, then a popout when available, and plain
    /// navigation is the fallback.
    /// </summary>
    private async Task OpenAsync(MailLinkDto link, string route)
    {
        // A thread link is the conversation this bar sits on, so it is opened there when the
        // host can, rather than in a record window of its own.
        if (KindOf(link) == "thread" && OnOpenThread.HasDelegate
            && MailLinkRules.RecordId(link.RecordKey?.Trim()) is { } id)
        {
            // Hands over only the numeric id, so the host switches conversation in place instead
            // of navigating.
            await OnOpenThread.InvokeAsync(id);
        }
        else if (Popout.CanPopOut)
        {
            // Route and window title are both built from the same link, so the window names the
            // record it shows.
            Popout.OpenPage(route, MailWords.LinkWindowOf(KindOf(link), link.Title, link.Detail));
        }
        else
        {
            // Replaces the current page, leaving this conversation.
            Nav.NavigateTo(route);
        }
    }
}
