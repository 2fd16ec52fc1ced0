using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The cue at the top of a reply box that takes files: where the drop region's line
/// (data-drop-line) shows while a file is held over it.
/// </summary>
public sealed class MailWire : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ml-wire");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.CloseElement();
    }
}
