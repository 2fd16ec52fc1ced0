/*
 * Renders a footer bar for unsaved edits that appears only while there are changes or a problem
 * message. It shows the problem as an alert, the change count and a summary line, plus Discard and
 * Save buttons that pass clicks to the parent's callbacks. Every value arrives through parameters,
 * so the parent decides when saving is in progress or blocked and re-renders the bar to match.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

public class DsSaveBar : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // With no changes and a null or empty Problem nothing is rendered, not even the wrapper
        // div; a problem alone shows the bar without any buttons.
        if (HasChanges || !string.IsNullOrEmpty(Problem))
        {
            __builder.OpenElement(0, "div");
            // Class is appended after a space; a null Class concatenates as an empty string,
            // leaving only the fixed classes.
            __builder.AddAttribute(1, "class", "adm-board-f ds-savebar " + Class);
            __builder.OpenElement(2, "span");
            __builder.AddAttribute(3, "class", "adm-board-fs");
            if (!string.IsNullOrEmpty(Problem))
            {
                __builder.OpenElement(4, "span");
                __builder.AddAttribute(5, "class", "adm-board-bad");
                __builder.AddAttribute(6, "role", "alert");
                __builder.AddContent(7, Problem);
                __builder.CloseElement();
            }
            if (HasChanges)
            {
                __builder.OpenElement(8, "span");
                __builder.AddAttribute(9, "class", "adm-board-fc");
                // Count is the parent's ready-made text, shown as given next to the summary Line.
                __builder.AddContent(10, Count);
                __builder.CloseElement();
                __builder.AddMarkupContent(11, "\r\n                ");
                __builder.OpenElement(12, "span");
                __builder.AddAttribute(13, "class", "adm-board-fl");
                __builder.AddContent(14, Line);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            if (HasChanges)
            {
                __builder.OpenElement(15, "button");
                __builder.AddAttribute(16, "type", "button");
                __builder.AddAttribute(17, "class", "tm-btn");
                // Discard is disabled only while saving, whereas Save is also disabled when
                // Blocked, so a blocked form can still be discarded.
                __builder.AddAttribute(18, "disabled", Saving);
                __builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDiscard));
                __builder.AddContent(20, "Discard");
                __builder.CloseElement();
                __builder.AddMarkupContent(21, "\r\n            ");
                __builder.OpenElement(22, "button");
                __builder.AddAttribute(23, "type", "button");
                __builder.AddAttribute(24, "class", "tm-btn");
                __builder.AddAttribute(25, "data-t", "accent");
                __builder.AddAttribute(26, "data-key", "save");
                __builder.AddAttribute(27, "disabled", Saving || Blocked);
                __builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
                // The label switches while Saving is true, giving feedback during the save that
                // the disabled state alone would not.
                __builder.AddContent(29, Saving ? "Saving" : "Save changes");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
    [Parameter] public bool HasChanges { get; set; }
    [Parameter] public string Count { get; set; }
    [Parameter] public string Line { get; set; }
    [Parameter] public string Problem { get; set; }
    [Parameter] public bool Blocked { get; set; }
    [Parameter] public bool Saving { get; set; }
    [Parameter] public EventCallback OnSave { get; set; }
    [Parameter] public EventCallback OnDiscard { get; set; }
    [Parameter] public string Class { get; set; }
}
