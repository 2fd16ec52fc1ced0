/*
 * Renders one named icon as an inline SVG element. BuildRenderTree writes the svg wrapper with its
 * size, stroke and accessibility attributes, then takes the inner shapes from Shapes, which picks
 * markup by Kind. The wrapper is the same for every glyph; only the children change. With fill
 * none and stroke currentColor, each glyph is drawn as outlines in the color of the text around
 * it, so CSS color on a parent recolors it.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile.Assessment.Controls;

/// Small drawn glyphs. They are strokes in a 16 x 16 viewBox, not font
/// characters, so each one is drawn here instead of looked up.
public class AsmtGlyph : ComponentBase
{
    /// Which glyph, by name; an unknown name draws a small dot.
    [Parameter, EditorRequired] public string Kind { get; set; } = string.Empty;

    /// The width and height, as a CSS length.
    [Parameter] public string Size { get; set; } = "15px";

    /// The stroke width, in viewBox units.
    [Parameter] public double Stroke { get; set; } = 1.55;

    /// <summary>
    /// The tree is built by hand, so the sequence numbers (0 to 12 here, 13 to 51 in Shapes) are
    /// fixed constants, one per source position. Blazor's diffing matches frames between renders by
    /// these numbers, so a new attribute or glyph needs its own unused number rather than a reused
    /// one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "svg");
        __builder.AddAttribute(1, "class", "asmt-g");
        // Size goes to both width and height, so every glyph renders square at that length.
        __builder.AddAttribute(2, "width", Size);
        __builder.AddAttribute(3, "height", Size);
        // The 16-unit viewBox is the coordinate space all the path data in Shapes is written in,
        // and Size scales it. At the default 15px, one unit is 15 / 16 = 0.9375px, so the default
        // Stroke of 1.55 draws about 1.45px wide.
        __builder.AddAttribute(4, "viewBox", "0 0 16 16");
        __builder.AddAttribute(5, "fill", "none");
        __builder.AddAttribute(6, "stroke", "currentColor");
        // Formatting with the invariant culture keeps the decimal point, so 1.55 is written as
        // "1.55". Under a culture such as de-DE the plain ToString would give "1,55", which is not
        // a number SVG reads.
        __builder.AddAttribute(7, "stroke-width", Stroke.ToString(CultureInfo.InvariantCulture));
        // Round caps make a segment only 0.1 units long, as in "dots", "warn", "bang" and "info",
        // draw as a round dot as wide as the stroke. With the default butt caps, such a segment
        // would be almost invisible.
        __builder.AddAttribute(8, "stroke-linecap", "round");
        __builder.AddAttribute(9, "stroke-linejoin", "round");
        // With aria-hidden, screen readers skip the glyph entirely, so any meaning it carries must
        // come from text or a label next to it.
        __builder.AddAttribute(10, "aria-hidden", "true");
        __builder.AddAttribute(11, "focusable", "false");
        // Shapes is read afresh on every render, so a new Kind from the parent swaps the glyph on
        // the next render without any other state.
        __builder.AddContent(12, Shapes);
        __builder.CloseElement();
    }

    /// <summary>
    /// Each arm returns its own fragment with a distinct sequence number. AddMarkupContent inserts
    /// the string as raw markup, so it is parsed as SVG children of the open svg element instead of
    /// being shown as text. Matching is exact and case-sensitive. "Speak", the empty default and a
    /// null Kind all match no constant, so they fall to the last arm, which draws a circle of
    /// radius 2 at the centre of the viewBox.
    /// </summary>
    private RenderFragment Shapes => Kind switch
    {
        "speak" => __builder => __builder.AddMarkupContent(13, "<path d=\"M2.4 4h11.2v6.2H8.6L5.4 12.6v-2.4H2.4z\"></path>"),
        "speak2" => __builder => __builder.AddMarkupContent(14, "<g><path d=\"M1.9 3.4h8v5H6L3.6 10.8V8.4H1.9z\"></path><path d=\"M12.2 5.6h1.9v5h-1.5L10.4 13v-2.4h-.7\"></path></g>"),
        "handover" => __builder => __builder.AddMarkupContent(15, "<g><path d=\"M4.2 2.4h4.6l3 3v8.2H4.2z\"></path><path d=\"M8.8 2.4v3h3\"></path></g>"),
        "absent" => __builder => __builder.AddMarkupContent(16, "<g><circle cx=\"8\" cy=\"8\" r=\"5.7\"></circle><path d=\"M4.2 11.8 11.8 4.2\"></path></g>"),
        "people" => __builder => __builder.AddMarkupContent(17, "<g><circle cx=\"5.6\" cy=\"5.9\" r=\"2.1\"></circle><circle cx=\"11.1\" cy=\"6.3\" r=\"1.7\"></circle><path d=\"M1.7 13.2c0-2.3 1.8-3.6 3.9-3.6s3.9 1.3 3.9 3.6\"></path><path d=\"M11.1 9.9c1.5 0 2.6.9 2.6 2.4\"></path></g>"),
        "person" => __builder => __builder.AddMarkupContent(18, "<g><circle cx=\"8\" cy=\"5.6\" r=\"2.6\"></circle><path d=\"M3 13.6c0-2.8 2.2-4.4 5-4.4s5 1.6 5 4.4\"></path></g>"),
        "phone" => __builder => __builder.AddMarkupContent(19, "<path d=\"M3.4 2.5h2.7l1.1 2.8-1.6 1a7.7 7.7 0 0 0 3.7 3.7l1-1.6 2.8 1.1v2.7c0 .6-.5 1.1-1.1 1C7.3 12.9 3 8.6 2.4 3.6c0-.6.4-1.1 1-1.1z\"></path>"),
        "video" => __builder => __builder.AddMarkupContent(20, "<g><rect x=\"1.9\" y=\"4.2\" width=\"8.3\" height=\"7.5\" rx=\"1.5\"></rect><path d=\"M10.2 8.1 14 5.7v4.8z\"></path></g>"),
        "mail" => __builder => __builder.AddMarkupContent(21, "<g><rect x=\"1.9\" y=\"3.9\" width=\"12.2\" height=\"8.2\" rx=\"1.5\"></rect><path d=\"M2.4 4.7 8 8.8l5.6-4.1\"></path></g>"),
        "none" => __builder => __builder.AddMarkupContent(22, "<g><circle cx=\"8\" cy=\"8\" r=\"5.7\"></circle><path d=\"M5.1 5.1l5.8 5.8\"></path></g>"),
        "cards" => __builder => __builder.AddMarkupContent(23, "<g><rect x=\"2.1\" y=\"2.5\" width=\"4.8\" height=\"4.8\" rx=\"1\"></rect><rect x=\"9.1\" y=\"2.5\" width=\"4.8\" height=\"4.8\" rx=\"1\"></rect><rect x=\"2.1\" y=\"8.7\" width=\"4.8\" height=\"4.8\" rx=\"1\"></rect><rect x=\"9.1\" y=\"8.7\" width=\"4.8\" height=\"4.8\" rx=\"1\"></rect></g>"),
        "rep" => __builder => __builder.AddMarkupContent(24, "<path d=\"M8 2.1 13 4.1v4.1c0 2.6-2 4.5-5 5.7-3-1.2-5-3.1-5-5.7V4.1z\"></path>"),
        "eye" => __builder => __builder.AddMarkupContent(25, "<g><path d=\"M1.7 8S4.1 4.3 8 4.3 14.3 8 14.3 8 11.9 11.7 8 11.7 1.7 8 1.7 8z\"></path><circle cx=\"8\" cy=\"8\" r=\"1.7\"></circle></g>"),
        "pause" => __builder => __builder.AddMarkupContent(26, "<g><path d=\"M6 3.6v8.8\"></path><path d=\"M10 3.6v8.8\"></path></g>"),
        "wall" => __builder => __builder.AddMarkupContent(27, "<g><rect x=\"2\" y=\"4.1\" width=\"12\" height=\"7.8\" rx=\"1\"></rect><path d=\"M2 8h12\"></path><path d=\"M6.4 4.1v3.9\"></path><path d=\"M9.6 8v3.9\"></path></g>"),
        "falling" => __builder => __builder.AddMarkupContent(28, "<g><path d=\"M2.2 4.6 5.8 8l2.6-1.9 3.4 4.1\"></path><path d=\"M13.4 8.2v2.7h-2.7\"></path></g>"),
        "tool" => __builder => __builder.AddMarkupContent(29, "<path d=\"M9.7 2.5a3.2 3.2 0 0 0 3.9 3.9l-5.2 5.2-2 2-2-2 2-2z\"></path>"),
        "warn" => __builder => __builder.AddMarkupContent(30, "<g><path d=\"M8 2.5 14.1 12.9H1.9z\"></path><path d=\"M8 6.4v3\"></path><path d=\"M8 11.3v.1\"></path></g>"),
        "cal" => __builder => __builder.AddMarkupContent(31, "<g><rect x=\"2\" y=\"3.5\" width=\"12\" height=\"9.9\" rx=\"1.4\"></rect><path d=\"M2 6.7h12\"></path><path d=\"M5.4 2.2v2.4\"></path><path d=\"M10.6 2.2v2.4\"></path></g>"),
        "hand" => __builder => __builder.AddMarkupContent(32, "<g><path d=\"M6 12.9V7.3a1.1 1.1 0 0 1 2.2 0V3.1a1.1 1.1 0 0 1 2.2 0v4.2\"></path><path d=\"M10.4 7.3V6a1.1 1.1 0 0 1 2.2 0v4.4c0 1.6-1.2 2.6-2.8 2.6H6l-2.6-2.8 1-1 1.6.8\"></path></g>"),
        "dots" => __builder => __builder.AddMarkupContent(33, "<g><path d=\"M4 8h.1\"></path><path d=\"M8 8h.1\"></path><path d=\"M12 8h.1\"></path></g>"),
        "b1" => __builder => __builder.AddMarkupContent(34, "<path d=\"M4 12.4v-2.2\"></path>"),
        "b2" => __builder => __builder.AddMarkupContent(35, "<g><path d=\"M4 12.4v-2.2\"></path><path d=\"M8 12.4v-5\"></path></g>"),
        "b3" => __builder => __builder.AddMarkupContent(36, "<g><path d=\"M4 12.4v-2.2\"></path><path d=\"M8 12.4v-5\"></path><path d=\"M12 12.4v-7.8\"></path></g>"),
        "bang" => __builder => __builder.AddMarkupContent(37, "<g><circle cx=\"8\" cy=\"8\" r=\"5.7\"></circle><path d=\"M8 4.7v4.1\"></path><path d=\"M8 11.1v.1\"></path></g>"),
        "plus" => __builder => __builder.AddMarkupContent(38, "<g><path d=\"M8 3.4v9.2\"></path><path d=\"M3.4 8h9.2\"></path></g>"),
        "tick" => __builder => __builder.AddMarkupContent(39, "<path d=\"M3.4 8.4 6.4 11.4l6.2-6.8\"></path>"),
        "pen" => __builder => __builder.AddMarkupContent(40, "<path d=\"M11.2 2.6l2.2 2.2-8 8H3.2v-2.2z\"></path>"),
        "bin" => __builder => __builder.AddMarkupContent(41, "<g><path d=\"M3.4 5.2h9.2\"></path><path d=\"M6.4 5.2V3.6h3.2v1.6\"></path><path d=\"M4.6 5.2l.6 8h5.6l.6-8\"></path></g>"),
        "hist" => __builder => __builder.AddMarkupContent(42, "<g><circle cx=\"8\" cy=\"8\" r=\"5.9\"></circle><path d=\"M8 4.6V8l2.5 1.5\"></path></g>"),
        "notes" => __builder => __builder.AddMarkupContent(43, "<g><path d=\"M3.4 2.4h9.2v11.2H3.4z\"></path><path d=\"M5.6 5.4h4.8\"></path><path d=\"M5.6 8h4.8\"></path><path d=\"M5.6 10.6h3\"></path></g>"),
        "info" => __builder => __builder.AddMarkupContent(44, "<g><circle cx=\"8\" cy=\"8\" r=\"5.9\"></circle><path d=\"M8 7.4v3.6\"></path><path d=\"M8 5.2v.1\"></path></g>"),
        "mic" => __builder => __builder.AddMarkupContent(45, "<g><rect x=\"6\" y=\"2\" width=\"4\" height=\"7\" rx=\"2\"></rect><path d=\"M3.6 7.6a4.4 4.4 0 0 0 8.8 0\"></path><path d=\"M8 12v2\"></path></g>"),
        "spark" => __builder => __builder.AddMarkupContent(46, "<g><path d=\"M8 2.2 9.3 6 13 7.3 9.3 8.6 8 12.4 6.7 8.6 3 7.3 6.7 6z\"></path><path d=\"M12.6 11.2v2.6M11.3 12.5h2.6\"></path></g>"),
        "undo" => __builder => __builder.AddMarkupContent(47, "<g><path d=\"M3.2 7.4h7.2a2.8 2.8 0 0 1 0 5.6H6.4\"></path><path d=\"M5.6 4.4 2.8 7.4l2.8 3\"></path></g>"),
        "time" => __builder => __builder.AddMarkupContent(48, "<g><path d=\"M8 3.4v4.8l3 1.7\"></path><circle cx=\"8\" cy=\"8\" r=\"6\"></circle></g>"),
        "copy" => __builder => __builder.AddMarkupContent(49, "<g><rect x=\"5.4\" y=\"5.4\" width=\"8.2\" height=\"8.2\" rx=\"1.3\"></rect><path d=\"M10.6 5.4V3.6c0-.7-.5-1.2-1.2-1.2H3.6c-.7 0-1.2.5-1.2 1.2v5.8c0 .7.5 1.2 1.2 1.2h1.8\"></path></g>"),
        "book" => __builder => __builder.AddMarkupContent(50, "<g><path d=\"M2.4 3.2h4.2c.8 0 1.4.6 1.4 1.4v8.8c0-.8-.6-1.4-1.4-1.4H2.4z\"></path><path d=\"M13.6 3.2H9.4c-.8 0-1.4.6-1.4 1.4v8.8c0-.8.6-1.4 1.4-1.4h4.2z\"></path></g>"),
        _ => __builder => __builder.AddMarkupContent(51, "<circle cx=\"8\" cy=\"8\" r=\"2\"></circle>")
    };
}
