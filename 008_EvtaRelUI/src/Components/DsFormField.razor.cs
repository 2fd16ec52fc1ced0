using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// Supplies a label, a required marker, hint text and validation text for a single control.
/// </summary>
/// <remarks>
/// The page places the actual control inside this wrapper's <see cref="ChildContent"/>; this
/// supplies the surrounding label/message scaffolding.
/// Validation text takes precedence over hint text when both are set.
/// </remarks>
public class DsFormField : ComponentBase
{
    /// <summary>The field's label text above the control.</summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>ID of the control this label applies to (rendered as the label's <c>for</c>).</summary>
    [Parameter] public string? For { get; set; }

    /// <summary>Marks the field required (shows an aria-hidden asterisk in the label).</summary>
    [Parameter] public bool Required { get; set; }

    /// <summary>Neutral helper text shown under the control when there's no <see cref="Error"/>.</summary>
    [Parameter] public string? Hint { get; set; }

    /// <summary>Error text shown under the control; takes precedence over <see cref="Hint"/>.</summary>
    [Parameter] public string? Error { get; set; }

    /// <summary>Marks the field's root container disabled; the control itself is the page's.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>A class added to the field's root beside its own.</summary>
    [Parameter] public string? ClassName { get; set; }

    /// <summary>The field's input control(s), placed under the label.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// An empty Error counts as absent, so an empty string still lets the hint show.
    /// </summary>
    private string? Message => !string.IsNullOrEmpty(Error) ? Error : Hint;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ClassName is null ? "ds-field" : "ds-field " + ClassName);
        // Always written as "true" or "false", never left out, so styles can match either value.
        builder.AddAttribute(2, "data-disabled", Disabled.ToString().ToLowerInvariant());
        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "ds-field-label");
        // A null For leaves out the attribute, and the label then points at no control.
        builder.AddAttribute(5, "for", For);
        builder.AddContent(6, Label);
        if (Required)
            builder.AddMarkupContent(7, "<span class=\"ds-field-required\" aria-hidden=\"true\">*</span>");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n    ");
        builder.AddContent(9, ChildContent);
        // With neither error nor hint no message element is rendered at all.
        if (!string.IsNullOrEmpty(Message))
        {
            var isError = !string.IsNullOrEmpty(Error);
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "ds-field-message");
            builder.AddAttribute(12, "data-tone", isError ? "error" : "hint");
            // Only an error is an alert, so a hint is not announced on its own as it appears.
            builder.AddAttribute(13, "role", isError ? "alert" : null);
            builder.AddContent(14, Message);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
