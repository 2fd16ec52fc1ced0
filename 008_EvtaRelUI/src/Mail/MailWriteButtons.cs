/*
 * Draws a row of plain buttons that only raise the parent's callbacks; the component holds no
 * state of its own. Only the formatting button reports a pressed state, taken from ToolsOpen.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The buttons under a reply box: the formatting tools, writing in the larger writer, and asking
/// Raldalio for a version (shown only when OnRaldalio is set).
/// </summary>
public sealed class MailWriteButtons : ComponentBase
{
    [Parameter] public bool ToolsOpen { get; set; }

    [Parameter] public EventCallback OnTools { get; set; }

    [Parameter] public EventCallback OnWriteOut { get; set; }

    [Parameter] public EventCallback OnRaldalio { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ml-write-btns");
        Button(builder, 2, "Formatting", "Show or hide the formatting tools", OnTools, ToolsOpen);
        Button(builder, 3, "Write it out", "Write in the larger writer", OnWriteOut, null);
        // HasDelegate is false when the parent binds no handler, so the Raldalio button is left
        // out.
        if (OnRaldalio.HasDelegate)
            Button(builder, 4, "Raldalio", "Raldalio drafts the message, or adjusts the one you have written", OnRaldalio, null);
        builder.CloseElement();
    }

    private static void Button(RenderTreeBuilder builder, int key, string label, string title, EventCallback onClick, bool? pressed)
    {
        // Each button sits in a region keyed by the caller's number, so the helper's fixed
        // sequence numbers never clash and the optional third button does not disturb the diffing
        // of the other two.
        builder.OpenRegion(key);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "mw-tool");
        builder.AddAttribute(3, "title", title);
        // A null pressed value leaves aria-pressed off; only a toggle button passes true or false.
        if (pressed is { } on) builder.AddAttribute(4, "aria-pressed", on ? "true" : "false");
        builder.AddAttribute(5, "onclick", onClick);
        builder.AddContent(6, label);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
