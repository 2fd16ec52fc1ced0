using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>
/// A side panel of a <see cref="DsWorkArea"/>: a title with its head line, a body, and, where the
/// caller saves, the save button and what the save said (styles in `.ds-detail`).
/// Renders nothing while not <see cref="Visible"/>.
/// </summary>
public class DsDetail : ComponentBase
{
    [Parameter] public string? Title { get; set; }
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public RenderFragment? Head { get; set; }
    [Parameter] public RenderFragment? Body { get; set; }

    /// <summary>Saves the panel; without it no save button shows.</summary>
    [Parameter] public EventCallback OnSave { get; set; }

    /// <summary>Why the last save did not go through, shown above the button.</summary>
    [Parameter] public string? Problem { get; set; }

    /// <summary>True while a save runs; the button waits.</summary>
    [Parameter] public bool Saving { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!Visible) return;
        __builder.OpenElement(0, "aside");
        __builder.AddAttribute(1, "class", "ds-detail");
        __builder.AddAttribute(2, "aria-label", Title);
        __builder.OpenElement(3, "header");
        __builder.AddAttribute(4, "class", "ds-detail-head");
        __builder.OpenElement(5, "h2");
        __builder.AddContent(6, Title);
        __builder.CloseElement();
        __builder.AddContent(7, Head);
        __builder.OpenElement(8, "button");
        __builder.AddAttribute(9, "type", "button");
        __builder.AddAttribute(10, "class", "ds-detail-close");
        __builder.AddAttribute(11, "aria-label", "Close");
        __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
        __builder.AddContent(13, "×");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.OpenElement(14, "div");
        __builder.AddAttribute(15, "class", "ds-detail-body");
        __builder.AddContent(16, Body);
        __builder.CloseElement();
        if (OnSave.HasDelegate)
        {
            __builder.OpenElement(17, "footer");
            __builder.AddAttribute(18, "class", "ds-detail-foot");
            if (Problem is not null)
            {
                __builder.OpenElement(19, "p");
                __builder.AddAttribute(20, "class", "error-text");
                __builder.AddAttribute(21, "role", "alert");
                __builder.AddContent(22, Problem);
                __builder.CloseElement();
            }
            __builder.OpenElement(23, "button");
            __builder.AddAttribute(24, "type", "button");
            __builder.AddAttribute(25, "class", "btn-primary");
            __builder.AddAttribute(26, "disabled", Saving);
            __builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSave.InvokeAsync()));
            __builder.AddContent(28, Saving ? "Saving…" : "Save");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
