/*
 * Renders a small stroked SVG icon picked by a string key. The key chooses which fixed shapes go
 * inside a 16-by-16 drawing space. That space is scaled to a square of the given size and drawn
 * with lines in the surrounding text colour. A key with no matching case still renders the svg
 * element, only empty.
 */
namespace EvtaRel.UI.Profile.Assessment.Domain;

public class DomainGlyph : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// The switch below matches this case-sensitively and exactly, so any other value draws
    /// nothing, the empty default included. EditorRequired only prompts callers writing markup; it
    /// is not checked at run time.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter, Microsoft.AspNetCore.Components.EditorRequired]
    public string Kind { get; set; } = string.Empty;

    /// <summary>
    /// Written unchanged to both width and height, so the glyph is always square; any length the
    /// svg attribute accepts works, such as "20px".
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter]
    public string Size { get; set; } = "12px";

    [Microsoft.AspNetCore.Components.Parameter]
    public string Stroke { get; set; } = "1.6";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "svg");
        __builder.AddAttribute(1, "width", Size);
        __builder.AddAttribute(2, "height", Size);
        // Every shape in the cases below is drawn in this fixed 16-unit space, so a new glyph has
        // to be drawn in it too.
        __builder.AddAttribute(3, "viewBox", "0 0 16 16");
        __builder.AddAttribute(4, "fill", "none");
        // currentColor makes the icon take the colour of the text around it, so styling the parent
        // recolours it without a parameter.
        __builder.AddAttribute(5, "stroke", "currentColor");
        __builder.AddAttribute(6, "stroke-width", Stroke);
        __builder.AddAttribute(7, "stroke-linecap", "round");
        __builder.AddAttribute(8, "stroke-linejoin", "round");
        // These two keep the icon from being announced or taking focus, so the text or label
        // beside it has to carry the meaning.
        __builder.AddAttribute(9, "aria-hidden", "true");
        __builder.AddAttribute(10, "focusable", "false");
        // Each branch emits its shapes as one static markup block under its own sequence number.
        // The numbers stay distinct across branches so the renderer can tell one glyph from
        // another when Kind changes. A new glyph needs a new case with an unused number.
        switch (Kind)
        {
            case "left":
                __builder.AddMarkupContent(11, "<path d=\"M10 3.6 5.6 8 10 12.4\"></path>");
                break;

            case "right":
                __builder.AddMarkupContent(12, "<path d=\"M6 3.6 10.4 8 6 12.4\"></path>");
                break;

            case "chev":
                __builder.AddMarkupContent(13, "<path d=\"M3.6 6 8 10.4 12.4 6\"></path>");
                break;

            case "pencil":
                __builder.AddMarkupContent(14, "<path d=\"M11.2 2.6l2.2 2.2-8 8H3.2v-2.8z\"></path>");
                break;

            case "chat":
                __builder.AddMarkupContent(15, "<path d=\"M2.6 3.6h10.8v7H8l-3.4 2.6V10.6H2.6z\"></path>");
                break;

            case "time":
                __builder.AddMarkupContent(16, "<path d=\"M8 3.4v4.8l3 1.7\"></path><circle cx=\"8\" cy=\"8\" r=\"6\"></circle>");
                break;

            case "note":
                __builder.AddMarkupContent(17, "<path d=\"M4 2.6h8v10.8H4z\"></path><path d=\"M6 5.6h4M6 8h4M6 10.4h2.4\"></path>");
                break;

            case "org":
                __builder.AddMarkupContent(18, "<path d=\"M2.6 13.6V6.4l5.4-3.2 5.4 3.2v7.2\"></path><path d=\"M6.4 13.6V9.6h3.2v4\"></path><path d=\"M1.6 13.6h12.8\"></path>");
                break;

            case "person":
                __builder.AddMarkupContent(19, "<circle cx=\"8\" cy=\"5.8\" r=\"2.7\"></circle><path d=\"M3 13.6a5 5 0 0 1 10 0\"></path>");
                break;

            case "people":
                __builder.AddMarkupContent(20, "<circle cx=\"6\" cy=\"5.8\" r=\"2.6\"></circle><path d=\"M1.8 13.2a4.4 4.4 0 0 1 8.4 0\"></path><path d=\"M11.2 4a2.4 2.4 0 0 1 0 4.4\"></path><path d=\"M13.2 13.2a4.2 4.2 0 0 0-1.4-3.1\"></path>");
                break;

            case "gauge":
                __builder.AddMarkupContent(21, "<path d=\"M2.4 12.2a6.2 6.2 0 1 1 11.2 0\"></path><path d=\"M8 12.2 11 7.6\"></path>");
                break;

            case "flag":
                __builder.AddMarkupContent(22, "<path d=\"M4.6 13.6V2.8\"></path><path d=\"M4.6 3.4h7.2l-1.5 2.5 1.5 2.5H4.6\"></path>");
                break;

            case "well":
                __builder.AddMarkupContent(23, "<path d=\"M2.8 11.4 6.2 7.8l2.4 2.2 4.2-4.8\"></path><path d=\"M9.8 5.2h3.2v3.2\"></path>");
                break;

            case "steps":
                __builder.AddMarkupContent(24, "<path d=\"M2.4 12.8h3.4V9.4h3.4V6h3.8V2.8\"></path>");
                break;

            case "warn":
                __builder.AddMarkupContent(25, "<path d=\"M8 2.4 14.2 13H1.8z\"></path><path d=\"M8 6.4v3.2\"></path><path d=\"M8 11.4v.1\"></path>");
                break;

            case "tick":
                __builder.AddMarkupContent(26, "<path d=\"M3.4 8.4 6.4 11.4l6.2-6.8\"></path>");
                break;

            case "plus":
                __builder.AddMarkupContent(27, "<path d=\"M8 3.4v9.2\"></path><path d=\"M3.4 8h9.2\"></path>");
                break;

            case "sparkle":
                __builder.AddMarkupContent(28, "<path d=\"M8 2.2 9.3 6 13 7.3 9.3 8.6 8 12.4 6.7 8.6 3 7.3 6.7 6z\"></path><path d=\"M12.6 11.2v2.6M11.3 12.5h2.6\"></path>");
                break;

            case "undo":
                __builder.AddMarkupContent(29, "<path d=\"M3.2 7.4h7.2a2.8 2.8 0 0 1 0 5.6H6.4\"></path><path d=\"M5.6 4.4 2.8 7.4l2.8 3\"></path>");
                break;

            case "up":
                __builder.AddMarkupContent(30, "<path d=\"M3.6 10.2 8 5.8l4.4 4.4\"></path>");
                break;

            case "down":
                __builder.AddMarkupContent(31, "<path d=\"M3.6 5.8 8 10.2l4.4-4.4\"></path>");
                break;

            case "x":
                __builder.AddMarkupContent(32, "<path d=\"M4.4 4.4l7.2 7.2M11.6 4.4l-7.2 7.2\"></path>");
                break;

            case "grammar":
                // Three lines with a tick, written in the way the rest of this set is: paths and nothing else, so it reads as a sibling of the others rather than a picture.
                __builder.AddMarkupContent(33, "<path d=\"M2 4h9\"></path><path d=\"M2 7.5h6\"></path><path d=\"M2 11h3\"></path><path d=\"M8 11.2l2.2 2.2L14.5 9\"></path>");
                break;
        }
        // This sits after the switch so the svg is closed on every path, an unmatched Kind
        // included.
        __builder.CloseElement();
    }
}
