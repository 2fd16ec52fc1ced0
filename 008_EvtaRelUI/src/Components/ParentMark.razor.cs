/*
 * Draws a fixed "Made by" mark followed by a fixed name. The name's last part sits in its own span
 * so that it can be styled apart.
 */
namespace EvtaRel.UI.Components;

public class ParentMark : global::Microsoft.AspNetCore.Components.ComponentBase
{
    public ParentMark()
    {
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ds-parent-mark");
        builder.AddContent(2, "Made by");
        // The space is added as separate content so that "Made by" and the name do not run
        // together.
        builder.AddContent(3, " ");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "ds-parent-name");
        builder.AddContent(6, "Sample");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "ds-name-lead");
        builder.AddContent(9, "works");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
