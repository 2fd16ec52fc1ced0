/*
 * Renders one row with a bold name, optional Meta and Note in italics, an optional Detail cell and
 * trailing ChildContent. When OnOpen has a delegate, both the whole row and a button around the
 * name invoke it. Stop-propagation on that button and on the wrapped ChildContent keeps one click
 * from opening the row twice, or from opening it through the row's own controls. Without OnOpen
 * the name is plain text and clicks on the row do nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

public class DsLine : ComponentBase
{
    [Parameter, EditorRequired] public string Name { get; set; } = "";
    [Parameter] public EventCallback OnOpen { get; set; }
    [Parameter] public string? OpenTitle { get; set; }
    [Parameter] public string? Meta { get; set; }

    // A small note beside the name, the same size as the Meta.
    [Parameter] public string? Note { get; set; }
    [Parameter] public RenderFragment? Detail { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public bool Moved { get; set; }
    [Parameter] public bool Focus { get; set; }
    [Parameter] public bool Faint { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sr-row");
        // data-cols appears only with Detail, and data-open is left off without OnOpen; the other
        // flags are always written as 0 or 1.
        builder.AddAttribute(2, "data-cols", Detail is null ? null : "1");
        builder.AddAttribute(3, "data-focus", Focus ? "1" : "0");
        builder.AddAttribute(4, "data-moved", Moved ? "1" : "0");
        builder.AddAttribute(5, "data-nb", Faint ? "1" : "0");
        builder.AddAttribute(6, "data-open", OnOpen.HasDelegate ? "1" : null);
        // The row always gets a click handler; RowPressed makes it do nothing without OnOpen.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RowPressed));

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "sr-n");
        if (OnOpen.HasDelegate)
        {
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "sr-open");
            builder.AddAttribute(13, "title", OpenTitle);
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpen));
            // Keeps the click from reaching the row, whose handler would otherwise invoke OnOpen a
            // second time.
            builder.AddEventStopPropagationAttribute(15, "onclick", true);
            builder.OpenElement(16, "b");
            builder.AddContent(17, Name);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(18, "b");
            builder.AddContent(19, Name);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(Meta))
        {
            builder.OpenElement(20, "i");
            builder.AddContent(21, Meta);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(Note))
        {
            builder.OpenElement(22, "i");
            builder.AddAttribute(23, "class", "sr-means");
            builder.AddContent(24, Note);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (Detail is not null)
        {
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "sr-det");
            builder.AddContent(27, Detail);
            builder.CloseElement();
        }

        if (OnOpen.HasDelegate && ChildContent is not null)
        {
            // Clicks inside the row's own controls do not also open the row.
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "sr-end");
            builder.AddEventStopPropagationAttribute(30, "onclick", true);
            builder.AddContent(31, ChildContent);
            builder.CloseElement();
        }
        else
        {
            // Without OnOpen, ChildContent goes straight into the row with no wrapper, because the
            // row click does nothing to shield it from.
            builder.AddContent(32, ChildContent);
        }

        builder.CloseElement();
    }

    // With OnOpen, a click anywhere on the row opens it.
    private Task RowPressed() => OnOpen.HasDelegate ? OnOpen.InvokeAsync() : Task.CompletedTask;
}
