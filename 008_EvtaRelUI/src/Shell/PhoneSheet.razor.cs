using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
namespace EvtaRel.UI.Shell
{
    // Bottom sheet for the phone layout: one small screen's child for what a panel or popover is on a large one - a list of choices or repeating rows, or a settings set.
    //
    // A Done button for any path that does not end in a tap on one of the choices the sheet lists.
    public class PhoneSheet : ComponentBase
    {
        [Parameter] [EditorRequired] public string Title { get; set; } = string.Empty;
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <summary>
        ///   Whatever the sheet has to say without being a plain close - an
        ///   account sheet's Sign out confirmation, most plainly. Rendered by
        ///   the sheet rather than by the page it floats over, because that
        ///   page is dimmed; a confirmation cannot be asked through it.
        /// </summary>
        [Parameter] public RenderFragment? Overlay { get; set; }

        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>
        /// A per-instance id, so two sheets on screen at once never share the id that
        /// aria-labelledby points at.
        /// </summary>
        private readonly string _titleId = $"ph-sheet-{Guid.NewGuid():N}";
        private ElementReference _done;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ph-sheet");
            builder.AddAttribute(2, "role", "dialog");
            builder.AddAttribute(3, "aria-modal", "true");
            builder.AddAttribute(4, "aria-labelledby", _titleId);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ph-sheet-head");
            builder.OpenElement(7, "h2");
            builder.AddAttribute(8, "id", _titleId);
            builder.AddAttribute(9, "class", "ph-sheet-title");
            builder.AddContent(10, Title);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n        ");
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "ph-sheet-done");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            // Captured for the first-render focus. The element exists only after this render has
            // been applied.
            builder.AddElementReferenceCapture(16, element => _done = element);
            builder.AddContent(17, "Done");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n    ");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "ph-sheet-body");
            builder.AddContent(21, ChildContent);
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n    ");

            // Placed inside the dialog element, after the body, so overlay content sits within the
            // modal region and stacks over the list.
            builder.AddContent(23, Overlay);
            builder.CloseElement();
        }

        /// <summary>
        /// Moves focus to Done once, when the sheet first appears, so keyboard and screen-reader
        /// users start inside the dialog. Later renders leave focus where the user put it.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                return;
            }
            try
            {
                // A JSException from the focus call is swallowed, so a failed focus never turns
                // into a page failure.
                await _done.FocusAsync();
            }
            catch (JSException)
            {
            }
        }
    }
}
