/*
 * Renders the evidence behind a staff review as a read-only section. It shows a heading with the
 * review period, then one block per entry in Data.Items. Each block has a label and, when the item
 * has a route, a button that navigates there. Below that comes either the item's no-data message
 * or its headline followed by its lines, some of which are marked as warnings by index.
 */
using Raldalio.Application.DTOs.StaffReviews;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>
/// The evidence for a staff review: every item with its reading, or a line saying there
/// was no data, and a link to the page where it can be put right. Read-only except those links.
/// </summary>
public class StaffReviewEvidencePanel : ComponentBase
{
    /// <summary>
    /// Dereferenced on every render with no null check, so the parent has to supply it.
    /// </summary>
    [Parameter, EditorRequired] public StaffReviewEvidenceDto Data { get; set; } = default!;

    [Inject] private NavigationManager Nav { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "srv-ev");
        builder.AddAttribute(2, "aria-labelledby", "srv-ev-t");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "srv-ev-hd");
        // The id here must match the aria-labelledby value set on the section above, which names
        // the section for screen readers.
        builder.AddMarkupContent(5, "<h2 class=\"srv-ev-t\" id=\"srv-ev-t\">Evidence for this review</h2>\r\n        ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "srv-ev-p");
        builder.AddContent(8, Data.PeriodWords);
        builder.AddMarkupContent(9, " · ");
        builder.AddContent(10, Data.PeriodLine);
        builder.CloseElement();
        builder.CloseElement();

        // Items carry no key, so the renderer matches them to existing elements by position.
        foreach (var item in Data.Items)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "srv-ev-i");

            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "srv-ev-lr");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "srv-ev-l");
            builder.AddContent(17, item.Label);
            builder.CloseElement();
            if (item.Route is { } route)
            {
                builder.OpenElement(18, "button");
                builder.AddAttribute(19, "type", "button");
                builder.AddAttribute(20, "class", "srv-ev-a");
                // Each pass of the loop captures its own route, so every button goes to its own
                // item's page.
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(route)));
                builder.AddContent(22, item.RouteLabel ?? "Open");
                builder.AddMarkupContent(23, " ›");
                builder.CloseElement();
            }
            builder.CloseElement();

            // A non-null NoData wins: the headline and lines are skipped even when they hold
            // values.
            if (item.NoData is { } noData)
            {
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "srv-ev-no");
                builder.AddContent(26, noData);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(27, "b");
                builder.AddAttribute(28, "class", "srv-ev-h");
                builder.AddContent(29, item.Headline);
                builder.CloseElement();
                for (var i = 0; i < item.Lines.Count; i++)
                {
                    builder.OpenElement(30, "span");
                    builder.AddAttribute(31, "class", "srv-ev-x");
                    // WarnLines holds indices into Lines, so containing 1 marks the second line
                    // with data-warn="1". A null value leaves the attribute off.
                    builder.AddAttribute(32, "data-warn", item.WarnLines.Contains(i) ? "1" : null);
                    builder.AddContent(33, item.Lines[i]);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
