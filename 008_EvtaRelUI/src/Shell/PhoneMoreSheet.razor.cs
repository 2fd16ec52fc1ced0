/*
 * Lists the given rail items as rows inside a PhoneSheet titled More, one button per item in the
 * order given. The row whose Key equals Current is marked as the current page, and a count appears
 * only when it is positive. Tapping a row passes that item's Key to OnGo, and the sheet's Done
 * button goes to OnClose.
 */
using System.Collections.Generic;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
namespace EvtaRel.UI.Shell
{
    // The whole sections list, for a phone where there is no left rail:
    // a single list, the current page picked, a count beside any section that has one.
    public class PhoneMoreSheet : ComponentBase
    {
        /// <summary>The rail's visible sections, in order.</summary>
        [Parameter] [EditorRequired] public IReadOnlyList<DsShellRail.RailItem> Items { get; set; } = [];

        /// <summary>
        /// Compared with each item's Key; when it matches no Key, no row is marked as current.
        /// </summary>
        [Parameter] public string? Current { get; set; }
        [Parameter] public EventCallback<string> OnGo { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PhoneSheet>(0);
            builder.AddComponentParameter(1, "Title", "More");
            builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderList);
            builder.CloseComponent();
        }

        private void RenderList(RenderTreeBuilder list)
        {
            list.OpenElement(4, "div");
            list.AddAttribute(5, "class", "ph-list");
            // Sequence numbers repeat on every iteration and rows carry no key, so the renderer
            // matches rows by position across renders.
            foreach (var item in Items)
            {
                list.OpenElement(6, "button");
                list.AddAttribute(7, "type", "button");
                list.AddAttribute(8, "class", "ph-row");
                // Blazor omits an attribute whose value is null, so only matching rows carry
                // aria-current; if two items share the key, both are marked.
                list.AddAttribute(9, "aria-current", item.Key == Current ? "page" : null);
                // The lambda captures this iteration's item, so each row reports its own Key to
                // OnGo.
                list.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGo.InvokeAsync(item.Key)));

                list.OpenElement(11, "span");
                list.AddAttribute(12, "class", "ph-row-glyph");
                list.OpenComponent<DsStrokeIcon>(13);
                list.AddComponentParameter(14, "Kind", item.Icon);
                list.AddComponentParameter(15, "Size", "20px");
                list.AddComponentParameter(16, "StrokeWidth", 1.5);
                list.CloseComponent();
                list.CloseElement();
                list.AddMarkupContent(17, "\r\n                ");

                list.OpenElement(18, "span");
                list.AddAttribute(19, "class", "ph-row-label");
                list.AddContent(20, item.Label);
                list.CloseElement();

                // Zero or negative counts render nothing: a Count of 3 shows 3 beside the label,
                // while a Count of 0 leaves the label alone.
                if (item.Count > 0)
                {
                    list.OpenElement(21, "span");
                    list.AddAttribute(22, "class", "ph-row-count");
                    list.AddContent(23, item.Count);
                    list.CloseElement();
                }

                list.OpenElement(24, "span");
                list.AddAttribute(25, "class", "ph-row-chev");
                list.OpenComponent<DsStrokeIcon>(26);
                list.AddComponentParameter(27, "Kind", "chev-right");
                list.AddComponentParameter(28, "Size", "16px");
                list.CloseComponent();
                list.CloseElement();

                list.CloseElement();
            }
            list.CloseElement();
        }
    }
}
