using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// A field note tip: a small info glyph in the label row that opens a popover with the
/// note. The popover is the platform's own, dismissed by an outside click and Escape
/// with no script here.
/// </summary>
/// <remarks>
/// <para><b>Links:</b></para>
/// <list type="bullet">
///   <item><description>Entities: none</description></item>
///   <item><description>Services: none</description></item>
/// </list>
/// </remarks>
public class DsInfoTip : ComponentBase
{
    /// <summary>
    /// The prefix keeps these ids apart from DsGrammar's ds-gpop ids. The GUID slice keeps tips on
    /// the same page from opening each other.
    /// </summary>
    private readonly string _id = "ds-fh-" + System.Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// The glyph's accessible label: what the note explains.
    /// </summary>
    [Parameter, EditorRequired]
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// The note itself, as plain text.
    /// </summary>
    [Parameter, EditorRequired]
    public string Text { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ds-ihwrap");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "ds-ih");
        builder.AddAttribute(5, "popovertarget", _id);
        builder.AddAttribute(6, "aria-label", Label);
        builder.AddMarkupContent(7,
            "<svg viewBox=\"0 0 16 16\" aria-hidden=\"true\">" +
            "<circle cx=\"8\" cy=\"8\" r=\"6.85\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.3\"></circle>" +
            "<circle cx=\"8\" cy=\"4.85\" r=\"1.05\" fill=\"currentColor\"></circle>" +
            "<rect x=\"7.25\" y=\"6.75\" width=\"1.5\" height=\"5.4\" rx=\"0.45\" fill=\"currentColor\"></rect>" +
            "</svg>");
        builder.CloseElement();

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "ds-fh");
        // A bare popover attribute means the auto kind: light dismiss, and only one auto popover
        // open at a time.
        builder.AddAttribute(10, "popover");
        builder.AddAttribute(11, "id", _id);
        builder.AddAttribute(12, "role", "note");
        // AddContent encodes the note, so markup in Text is shown as text.
        builder.AddContent(13, Text);
        builder.CloseElement();

        builder.CloseElement();
    }
}
