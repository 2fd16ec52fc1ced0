/*
 * Renders the one-step body of the phone-removal flow from the Flow parameter alone: four label
 * and value rows, a list of what removal does, and one line to check before confirming, with Row
 * drawing each summary row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// The body of the Remove this phone flow, in its one step: the phone, what removing it does, and
/// the check to make before confirming. Laid out as the sign-out flow's summary is.
/// </summary>
public class PhoneRemoveBody : ComponentBase
{
    /// <summary>
    /// BuildRenderTree reads Flow with no null check, so the parent must always set it;
    /// EditorRequired only warns at design time.
    /// </summary>
    [Parameter, EditorRequired] public PhoneRemoveWorkflow Flow { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wf-sc");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "wf-sum");
        Row(builder, 4, "Phone", Flow.PhoneName);
        Row(builder, 5, "Model", Flow.Model);
        Row(builder, 6, "Set up", Flow.SetUp);
        Row(builder, 7, "Last sign-in", Flow.LastSignIn);
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "wf-will");
        builder.AddMarkupContent(10, "<span class=\"wf-wt\">On removal</span>");
        // With no consequences only the On removal heading renders; otherwise each line gets its
        // own span, in the order Flow.Consequences yields them.
        foreach (var line in Flow.Consequences)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "wf-wl");
            builder.AddMarkupContent(13, "<span>›</span>");
            builder.OpenElement(14, "span");
            // AddContent encodes the text, unlike the fixed headings added as markup, so a
            // consequence or check line always shows as plain text.
            builder.AddContent(15, line);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "wf-warn");
        builder.AddMarkupContent(18, "<span class=\"wf-tag\">Check</span>");
        builder.OpenElement(19, "span");
        builder.AddContent(20, Flow.CheckLine);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private static void Row(RenderTreeBuilder builder, int seq, string key, string value)
    {
        // The region gives each row its own sequence space, so the inner numbers 0 to 7 repeat
        // across the four calls without clashing with the caller's numbers.
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wf-sr");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "wf-sk");
        builder.AddContent(4, key);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "wf-sv");
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
