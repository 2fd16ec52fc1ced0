/*
 * Renders a tappable checkbox as a button with role checkbox: a decorative box that shows a tick
 * icon only while Checked, then the label and an optional note. The component never changes
 * Checked itself. Each click raises Toggled with the inverted value, and the parent must pass the
 * new value back in before the box and aria-checked update.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Forms.Phone;

public class PfTick : ComponentBase
{
    [Parameter] public bool Checked { get; set; }
    [Parameter] public string? Note { get; set; }

    /// <summary>Label, rendered as escaped text.</summary>
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    /// <summary>Id of the rendered button.</summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>Hint/error elements this control names in <c>aria-describedby</c>.</summary>
    [Parameter] public string? DescribedBy { get; set; }

    [Parameter] public bool Required { get; set; }
    [Parameter] public bool Invalid { get; set; }
    [Parameter] public bool Disabled { get; set; }

    /// <summary>Fires with the new state on every tap while enabled.</summary>
    [Parameter] public EventCallback<bool> Toggled { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer can match elements across renders,
    /// and the conditional tick and note keep their numbers whether or not they appear.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "pf-choice");
        builder.AddAttribute(3, "role", "checkbox");
        builder.AddAttribute(4, "id", Id);
        builder.AddAttribute(5, "aria-checked", Checked ? "true" : "false");
        builder.AddAttribute(6, "aria-describedby", DescribedBy);
        // Passing null when false leaves aria-required and aria-invalid out of the markup instead
        // of writing "false", while aria-checked always renders "true" or "false".
        builder.AddAttribute(7, "aria-required", Required ? "true" : null);
        builder.AddAttribute(8, "aria-invalid", Invalid ? "true" : null);
        // A false value omits the disabled attribute, and when it is present the browser sends no
        // click, so Toggled stays silent.
        builder.AddAttribute(9, "disabled", Disabled);
        // Sends the opposite of Checked as read at click time; for example, with Checked false a
        // tap raises Toggled(true).
        builder.AddAttribute(10, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggled.InvokeAsync(!Checked)));

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "pf-mark");
        builder.AddAttribute(13, "data-box", "1");
        builder.AddAttribute(14, "aria-hidden", "true");
        if (Checked)
        {
            builder.OpenComponent<DsStrokeIcon>(15);
            builder.AddComponentParameter(16, "Kind", "tick");
            builder.AddComponentParameter(17, "Size", "16px");
            builder.AddComponentParameter(18, "StrokeWidth", 2.4);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Keeps a whitespace text node between the box and the words, which affects their inline
        // spacing.
        builder.AddMarkupContent(19, "\r\n    ");

        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "pf-choice-words");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "pf-choice-label");
        builder.AddContent(24, Label);
        builder.CloseElement();
        // A null or empty Note renders no note span at all.
        if (!string.IsNullOrEmpty(Note))
        {
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "pf-choice-note");
            builder.AddContent(27, Note);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
