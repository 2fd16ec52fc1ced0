/*
 * Renders one inline SVG icon chosen by a string key. BuildRenderTree writes a single svg element
 * whose attributes come from the Size, StrokeWidth and Kind parameters. It then asks Shapes for
 * that key's list of path, circle and rect fragments and adds each one as child content. Path,
 * Circle and Rect turn numbers into render fragments, formatting them with the invariant culture.
 * Kind picks the geometry and, through Grid24, the viewBox and stroke, so a key's membership in
 * Grid24 and the coordinates in its Shapes arm must agree. Nothing is cached, so every render
 * rebuilds the fragments from the current parameters.
 */
using System.Collections.Generic;
using System.Globalization;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components;

/// <summary>
/// A stroke icon drawn by name. One geometry per <see cref="Kind"/> so every
/// surface draws the same icon.
///
/// The call, email and copy glyphs live on a 24px grid (1.7 stroke);
/// everything else sits on the shared 16px grid.
/// </summary>
public class DsStrokeIcon : ComponentBase
{
    /// <summary>
    /// Matched by exact, case-sensitive comparison in both Grid24 and the Shapes switch, so "Call"
    /// gets the 16px grid and no shapes. Any key without an arm renders an empty svg rather than
    /// throwing.
    /// </summary>
    [Parameter, EditorRequired] public string Kind { get; set; } = string.Empty;
    /// <summary>
    /// Any CSS length string; IsPlainLength decides where it lands. For example "20px" or ".75em"
    /// become width and height attributes, while "calc(1em + 2px)" becomes an inline style.
    /// </summary>
    [Parameter] public string Size { get; set; } = "16px";
    /// <summary>
    /// Used only on the 16px grid; kinds listed in Grid24 always draw at 1.7 whatever is passed
    /// here.
    /// </summary>
    [Parameter] public double StrokeWidth { get; set; } = 1.4;

    /// <summary>
    /// Both ViewBox and Stroke test membership here. Adding a 24-unit glyph therefore needs its key
    /// in this set as well as its arm in Shapes, or its coordinates are read against the 16-unit
    /// box.
    /// </summary>
    private static readonly HashSet<string> Grid24 = ["call", "email", "copy"];

    /// <summary>
    /// A size starting with a number goes into the width and height
    /// attributes; any other CSS length goes into the inline style.
    /// </summary>
    private bool IsPlainLength => Size.Length > 0 && (char.IsAsciiDigit(Size[0]) || Size[0] == '.');
    /// <summary>
    /// For any Size exactly one of AttributeSize and StyleSize is non-null. Blazor leaves off an
    /// attribute whose string value is null, so the element gets either width/height or style,
    /// never both.
    /// </summary>
    private string? AttributeSize => IsPlainLength ? Size : null;
    /// <summary>
    /// An empty Size is not a plain length, so it lands here and yields "width:;height:" with no
    /// values.
    /// </summary>
    private string? StyleSize => IsPlainLength ? null : $"width:{Size};height:{Size}";

    /// <summary>
    /// For example "email" gives "0 0 24 24" and "search" gives "0 0 16 16". The outer size is
    /// unchanged either way, so at the default 16px a 24-grid glyph is scaled by 16/24.
    /// </summary>
    private string ViewBox => Grid24.Contains(Kind) ? "0 0 24 24" : "0 0 16 16";
    /// <summary>
    /// At the default 16px size, a 1.7 stroke in the 24-unit box renders about 1.13px (1.7 ×
    /// 16/24), while the default 1.4 in the 16-unit box renders 1.4px.
    /// </summary>
    private double Stroke => Grid24.Contains(Kind) ? 1.7 : StrokeWidth;

    /// <summary>
    /// Writes the whole svg on every render. The sequence numbers 0–13 are fixed per call site so
    /// Blazor's diff can match frames between renders, and they must stay literal constants rather
    /// than computed counters.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "class", "ds-icon");
        builder.AddAttribute(2, "width", AttributeSize);
        builder.AddAttribute(3, "height", AttributeSize);
        builder.AddAttribute(4, "style", StyleSize);
        builder.AddAttribute(5, "viewBox", ViewBox);
        // Every shape, closed ones like the heart or star included, is drawn as outline only; this
        // component offers no way to fill a shape.
        builder.AddAttribute(6, "fill", "none");
        // The stroke follows the CSS color inherited from the surrounding element, so the icon
        // recolours with its parent without a parameter.
        builder.AddAttribute(7, "stroke", "currentColor");
        // The invariant culture keeps a dot as decimal separator. Under a culture such as de-DE,
        // 1.4 would otherwise print as "1,4", which SVG does not read as a number.
        builder.AddAttribute(8, "stroke-width", Stroke.ToString(CultureInfo.InvariantCulture));
        // Round caps make the "h.01" segments in Shapes (info, help, list, alert) show as dots: a
        // 0.01-long line with round caps draws a disc about one stroke width across.
        builder.AddAttribute(9, "stroke-linecap", "round");
        builder.AddAttribute(10, "stroke-linejoin", "round");
        // Marks the icon as decorative, so any accessible name has to come from the element around
        // it.
        builder.AddAttribute(11, "aria-hidden", "true");
        builder.AddAttribute(12, "focusable", "false");
        // Every fragment is added under the same sequence 13 inside the loop, which Blazor accepts
        // for looped content. The order of Shapes' list is the order of the svg's child elements.
        foreach (var shape in Shapes(Kind)) builder.AddContent(13, shape);
        // Pairs with the OpenElement for svg, so all child content has to be added before this
        // call.
        builder.CloseElement();
    }

    /// <summary>
    /// A switch expression with collection expressions; the discard arm returns an empty list, and
    /// a null Kind also falls through to it. Coordinates are in viewBox units. For example, "back"
    /// draws a chevron from (10.2, 3.2) to (5.4, 8) to (10.2, 12.8) in the 16-unit box. One Path
    /// string may hold several subpaths, each starting with M, and they render as a single path
    /// element.
    /// </summary>
    private static IEnumerable<RenderFragment> Shapes(string kind) => kind switch
    {
        // ---------------------------------------------------------- domain
        "dashboard" => [Rect(2.4, 3, 4.4, 10, 1.2), Rect(9.2, 3, 4.4, 4.2, 1.2), Rect(9.2, 8.8, 4.4, 4.2, 1.2)],
        "tray" => [Path("M8 2.6v5.4"), Path("M5.7 5.9 8 8.2l2.3-2.3"), Path("M2.8 10.3v2.5h10.4v-2.5")],
        "people" => [Path("M2.6 14c0-2.9 2.4-4.3 5.4-4.3s5.4 1.4 5.4 4.3"), Circle(8, 5.2, 2.6)],
        "teams" => [Path("M1.6 14c0-2.6 2-3.9 4.4-3.9s4.4 1.3 4.4 3.9 M11.6 10.4c1.6 0 2.8 1 2.8 2.6"), Circle(6, 5.4, 2.3), Circle(11.6, 6, 1.8)],
        "money" => [Rect(2.2, 4.4, 11.6, 7.6, 1.4), Circle(8, 8.2, 1.9)],
        "payroll" => [Path("M2 7.4h12"), Rect(2, 4, 12, 8, 1.6)],
        "send" => [Rect(2, 4.6, 9.5, 7, 1.2), Path("M2 7.4h9.5"), Path("M11.5 8.4h3"), Path("M13.1 6.8 14.7 8.4 13.1 10")],
        "admin" => [Path("M2.6 6.6 8 2.6l5.4 4"), Rect(3.6, 6.6, 8.8, 7, 1)],
        "lock" => [Rect(3.4, 7.2, 9.2, 6.2, 1.4), Path("M5.5 7.2V5.1a2.5 2.5 0 0 1 5 0v2.1"), Path("M8 9.6v1.5")],
        "settings" => [Path("M8 1.7v1.5 M8 12.8v1.5 M1.7 8h1.5 M12.8 8h1.5 M4 4 5.1 5.1 M10.9 10.9 12 12 M12 4 10.9 5.1 M5.1 10.9 4 12"), Circle(8, 8, 3.1)],
        "search" => [Path("M10.3 10.3 14 14"), Circle(7, 7, 4.2)],
        "bell" => [Path("M4.7 11.3V7.4a3.3 3.3 0 0 1 6.6 0v3.9 M3.3 11.3h9.4 M6.5 13a1.6 1.6 0 0 0 3 0")],
        "alarm" => [Path("M8 6.6v2.5l1.7 1.1 M2.8 4.3l2-1.8 M13.2 4.3l-2-1.8"), Circle(8, 8.9, 4.6)],
        "upload" => [Path("M8 3.1v6.5 M5.4 5.7 8 3.1l2.6 2.6 M3.5 11.3v1.5h9v-1.5")],
        "pencil" => [Path("M11.1 3.1 12.9 4.9 5.8 12 3.4 12.6 4 10.2z")],
        "refresh" => [Path("M13 8a5 5 0 1 1-1.6-3.7 M13.1 2.6v2.8h-2.8")],
        "popout" => [Path("M9.4 2.3h4.3v4.3 M13.7 2.3 8.5 7.5"), Rect(2.3, 5.5, 8.2, 8.2, 1.6)],
        "back" => [Path("M10.2 3.2 5.4 8l4.8 4.8")],
        "call" =>
        [
            // the handset on the 24px grid
            Path("M6 3h3l1.5 4-2 1.5a10 10 0 0 0 5 5L15 11l4 1.5V16a2 2 0 0 1-2 2A13 13 0 0 1 4 5a2 2 0 0 1 2-2"),
        ],
        "email" => [Path("M3 6h18v12H3z"), Path("m4 7 8 6 8-6")],
        "copy" => [Path("M9 9h9v11H9z"), Path("M6 15V4h9")],

        // ------------------------------------------------------- utilities
        "clock" => [Path("M8 4.8V8l2.4 1.6"), Circle(8, 8, 5.6)],
        "pulse" => [Path("M1.8 8h3L6.6 4l2.8 8 1.6-4h3.2")],
        "pause" => [Rect(3.2, 3, 3, 10, 1), Rect(9.8, 3, 3, 10, 1)],
        "pin" => [Path("M8 2.4c2.2 0 3.9 1.7 3.9 3.8 0 2.7-3.9 7.4-3.9 7.4S4.1 8.9 4.1 6.2C4.1 4.1 5.8 2.4 8 2.4z"), Circle(8, 6.2, 1.5)],
        "person" => [Path("M3.2 13.4c0-2.6 2.1-3.9 4.8-3.9s4.8 1.3 4.8 3.9"), Circle(8, 5.6, 2.4)],
        "plus" => [Path("M8 3.2v9.6 M3.2 8h9.6")],
        "info" => [Path("M8 7.4v3.5 M8 5.1h.01"), Circle(8, 8, 5.6)],
        "help" => [Circle(8, 8, 5.6), Path("M6.4 6.3a1.7 1.7 0 0 1 3.2.6c0 1.1-1.6 1.4-1.6 2.4 M8 11.2h.01")],
        "archive" => [Path("M3.6 6.4v6.2h8.8V6.4 M6.4 8.8h3.2"), Rect(2.4, 3, 11.2, 3, 1)],
        "trash" => [Path("M2.8 4.4h10.4 M6.4 4.4V2.9h3.2v1.5 M4.4 4.4l.7 9.1h5.8l.7-9.1 M6.8 6.9v4 M9.2 6.9v4")],
        "heart" => [Path("M8 13.4S2.6 10 2.6 6.4a2.9 2.9 0 0 1 5.4-1.6 2.9 2.9 0 0 1 5.4 1.6c0 3.6-5.4 7-5.4 7z")],
        "layers" => [Path("M8 2.6 13.4 5.6 8 8.6 2.6 5.6z M2.6 8.9 8 11.9l5.4-3 M2.6 11.4 8 14.4l5.4-3")],
        "database" => [Path("M13.4 4.2c0 1.1-2.4 2-5.4 2s-5.4-.9-5.4-2 2.4-2 5.4-2 5.4.9 5.4 2z M2.6 4.2v7.6c0 1.1 2.4 2 5.4 2s5.4-.9 5.4-2V4.2 M2.6 8c0 1.1 2.4 2 5.4 2s5.4-.9 5.4-2")],
        "alert" => [Path("M8 2.6 14 13.4H2z M8 6.6v3.2 M8 11.6h.01")],
        "star" => [Path("M8 2.4 9.7 6l3.9.5-2.9 2.7.8 3.9L8 11.2l-3.5 1.9.8-3.9-2.9-2.7L6.3 6z")],
        "ring" => [Path("M8 2.67a5.33 5.33 0 1 1-5.33 5.33")],
        "download" => [Path("M8 3v7 M5 7.4 8 10.4l3-3 M3 13h10")],
        "paperclip" => [Path("M14.3 7.37l-6.13 6.13a4 4 0 0 1-5.66-5.66l6.13-6.13a2.67 2.67 0 0 1 3.77 3.77l-6.13 6.13a1.33 1.33 0 0 1-1.89-1.89l5.66-5.65")],
        "key" => [Path("M8.3 7.7 2.9 13.1v1.8h1.8v-1.5h1.5v-1.5h1.1"), Circle(10.6, 5.4, 3.3)],
        "phone" => [Path("M6.6 12.9h2.8"), Rect(4.4, 1.9, 7.2, 12.2, 1.6)],
        "shield" => [Path("M8 2 13 4v4.2c0 3-2.1 5.2-5 5.8-2.9-.6-5-2.8-5-5.8V4z")],
        "list" => [Path("M6 4.4h7.4 M6 8h7.4 M6 11.6h7.4"), Path("M3 4.4h.01 M3 8h.01 M3 11.6h.01")],
        "form" => [Path("M3.5 2.5h9v11h-9z"), Path("M5.5 5.5h1 M8 5.5h2.5 M5.5 8h1 M8 8h2.5 M5.5 10.5h1 M8 10.5h2.5")],
        "document" => [Path("M4.6 2h4.6L12 4.8V14H4.6z"), Path("M9.2 2v2.8H12"), Path("M6.6 8h3 M6.6 10.6h3")],
        "survey" => [Path("M3.3 3.3h9.4v6.7H6.7L4 12.7V10H3.3z"), Path("M6 6h4"), Path("M6 8h2.7")],
        "feedback" => [Path("M3.3 3.3h9.4v6.7H6.7L4 12.7V10H3.3z"), Path("M5.7 6.7h.1 M8 6.7h.1 M10.3 6.7h.1")],
        "mail" =>
        [
            // the letter's body and flap, its addressee lines, then three
            // delivery slivers so the shape reads as a letter in transit.
            Path("M6.07 4.82L13.11 3.33A0.9 0.9 0 0 1 14.18 4.02L15.1 8.32A0.9 0.9 0 0 1 14.4 9.39L10.88 10.14L8.7 12.85L8.24 10.7L7.36 10.89A0.9 0.9 0 0 1 6.29 10.19L5.38 5.89A0.9 0.9 0 0 1 6.07 4.82z"),
            Path("M8.21 6.72L12.52 5.8 M8.59 8.48L11.13 7.94"),
            Path("M1.8 5.7L3.8 5.7 M1.3 8L3.8 8 M2.1 10.3L3.5 10.3"),
        ],
        "quote" => [Path("M4.4 2.6h7.2a.7.7 0 0 1 .7.7v10.1l-4.3-2.1-4.3 2.1V3.3a.7.7 0 0 1 .7-.7z")],
        "chart" => [Path("M2.6 13.4h10.8"), Path("M4.8 13.4V8.6 M8 13.4V4.2 M11.2 13.4V10.2")],
        "tick" => [Path("M3.4 8.4 6.6 11.6 12.6 4.8")],
        "check" => [Rect(2.5, 2.5, 11, 11, 2), Path("M5.4 8.2 7.3 10.1l3.3-3.9")],
        "card" => [Rect(2, 4.2, 12, 7.6, 1.6), Path("M2 7h12")],
        "note" => [Path("M2.8 2.8h10.4v7.1L9.9 13.2H2.8z"), Path("M9.9 13.2V9.9h3.3"), Path("M5.2 6h5.6 M5.2 8.4h3.2")],
        "users" => [Path("M3.33 13.33c0-2.6 2.07-4.67 4.67-4.67s4.67 2.07 4.67 4.67"), Circle(8, 5.33, 2.33)],
        "cake" => [Rect(2.6, 8, 10.8, 5.6, 1.2), Path("M2.6 10.6h10.8"), Path("M8 8V5.6"), Path("M8 3.2v.6")],
        "calendar" => [Path("M2.6 4.4h10.8v9H2.6z"), Path("M2.6 7.2h10.8"), Path("M5.6 2.8v3 M10.4 2.8v3"), Path("m5.8 10.2 1.5 1.5 2.9-3.1")],
        "scales" => [Path("M8 3.6v9.2"), Path("M5.2 12.8h5.6"), Path("M2.4 6.2h11.2"), Path("m2.4 6.2 1.7 3.4H.7z"), Path("m13.6 6.2 1.7 3.4h-3.4z")],
        "receipt" => [Path("M3.8 2.4h8.4v11.8l-2.1-1.4-2.1 1.4-2.1-1.4-2.1 1.4z"), Path("M6.2 5.6h3.6"), Path("M6.2 8.4h3.6")],
        "review" => [Path("M2.6 4.2h6.2"), Path("M2.6 8h6.2"), Path("M2.6 11.8h4.2"), Path("m9.4 10.8 1.6 1.6 3.2-3.4")],
        "transfer" => [Path("M2.6 6h8.6"), Path("m8.8 3.6 2.4 2.4-2.4 2.4"), Path("M13.4 10H4.8"), Path("m7.2 7.6-2.4 2.4 2.4 2.4")],
        "bank" => [Path("M2.4 6.8h11.2"), Path("M4.2 6.8v4.6 M6.8 6.8v4.6 M9.2 6.8v4.6 M11.8 6.8v4.6"), Path("M2 13.4h12"), Path("m8 2.2 6 3.4H2z")],
        "queue" => [Path("M2.4 4.2h7.2"), Path("M2.4 8h7.2"), Path("M2.4 11.8h4.6"), Path("M12.2 3.4v6"), Path("m10 7.6 2.2 2.2 2.2-2.2")],
        "run" => [Path("M2.4 3.4h11.2v2.8H2.4z"), Path("M2.4 8h11.2v2.8H2.4z"), Path("M4.8 13.2h6.4")],
        "outline" => [Path("M2.6 4.2h2"), Path("M2.6 8h2"), Path("M2.6 11.8h2"), Path("M6.6 4.2h6.8"), Path("M6.6 8h6.8"), Path("M6.6 11.8h6.8")],
        "generate" => [Path("M3.2 2.6h9.6v4H3.2z"), Path("M8 8v5"), Path("m5.8 10.8 2.2 2.2 2.2-2.2")],
        "box" => [Path("M2.5 5 8 2.3 13.5 5v6L8 13.7 2.5 11z"), Path("M2.5 5 8 7.7 13.5 5M8 7.7v6")],
        "out" => [Circle(6, 5.5, 2.4), Path("M2 13c0-2.1 1.8-3.4 4-3.4"), Path("M10 9.5h4.5M12.5 7.5l2 2-2 2")],
        "store" => [Rect(2.5, 3, 11, 10, 1.5), Path("M2.5 7h11M6.5 10h3")],
        "car" => [Path("M3 10V7.5l1.4-3h7.2L13 7.5V10z"), Circle(5, 11.3, 1.1), Circle(11, 11.3, 1.1)],
        // side elevation — roofline, raked pillars, pointed nose.
        "car-side" => [Path("M1.5 10.5V8.6c0-.5.3-.9.8-1l2-.5 1.6-2.3c.2-.3.5-.4.8-.4h3.3c.4 0 .7.2.9.4L12.6 7l1.3.4c.4.1.6.5.6.9v2.2"), Path("M6.2 10.5h3.6"), Path("M4.6 7.1h7.9"), Circle(4.6, 10.9, 1.4), Circle(11.4, 10.9, 1.4)],

        // ------------------------------------------------------------------
        "home" => [Path("M2.5 7.2 8 2.8l5.5 4.4V13.5h-11z"), Path("M6.5 13.5V10h3v3.5")],
        "gov" => [Path("M2.5 6 8 2.8 13.5 6"), Path("M4 6.5v5M8 6.5v5M12 6.5v5"), Path("M2.5 13.2h11")],
        "building" => [Rect(3.2, 2.2, 9.6, 11.4, 1), Path("M5.8 5h1.2M9 5h1.2M5.8 7.6h1.2M9 7.6h1.2"), Path("M7 13.6v-2.6h2v2.6")],
        "book" => [Path("M8 4.3C6.6 3.2 4.6 2.8 2.6 3v9.6c2-.2 4 .2 5.4 1.3 1.4-1.1 3.4-1.5 5.4-1.3V3c-2-.2-4 .2-5.4 1.3z"), Path("M8 4.3v9.6")],
        "flag" => [Path("M3.5 14V2.5M3.5 3h8l-1.6 2.8 1.6 2.8h-8")],
        "meet" => [Circle(5, 5.5, 1.8), Circle(11, 5.5, 1.8), Path("M2.2 12c0-1.7 1.3-2.8 2.8-2.8S7.8 10.3 7.8 12M8.2 12c0-1.7 1.3-2.8 2.8-2.8s2.8 1.1 2.8 2.8")],
        "link" => [Path("M6.5 9.5 9.5 6.5"), Path("M7 4.5 8.5 3a2.5 2.5 0 0 1 3.5 3.5L10.5 8M9 11.5 7.5 13A2.5 2.5 0 0 1 4 9.5L5.5 8")],
        "cap" => [Path("M1.3 6 8 2.7 14.7 6 8 9.3z"), Path("M4 7.3v3.4c2 1.3 6 1.3 8 0V7.3"), Path("M14.7 6v3.3")],
        "hours" => [Path("M4.7 2h6.6M4.7 14h6.6"), Path("M5.3 2c0 3.3 5.4 3.3 5.4 6s-5.4 2.7-5.4 6"), Path("M10.7 2c0 3.3-5.4 3.3-5.4 6s5.4 2.7 5.4 6")],
        "globe" => [Circle(8, 8, 5.6), Path("M2.4 8h11.2"), Path("M8 2.4c1.8 1.6 2.6 3.5 2.6 5.6S9.8 12 8 13.6C6.2 12 5.4 10.1 5.4 8S6.2 4 8 2.4")],
        "licence" => [Rect(1.8, 3.4, 12.4, 9.2, 1.6), Circle(5.6, 7.2, 1.3), Path("M3.8 10.6c.4-1 1-1.4 1.8-1.4s1.4.4 1.8 1.4"), Path("M9.2 6.8h3"), Path("M9.2 9.2h3")],
        "cleared" => [Path("M8 2.2 13 4v3.6c0 3-2.1 5.2-5 6.2-2.9-1-5-3.2-5-6.2V4z"), Path("M5.8 8.1 7.3 9.6 10.3 6.6")],
        "passport" => [Rect(3.4, 1.8, 9.2, 12.4, 1.2), Circle(8, 7, 2), Path("M6 11.2h4")],
        "chev-down" => [Path("M4.4 6.4 8 10l3.6-3.6")],
        "chev-up" => [Path("M4.4 9.6 8 6l3.6 3.6")],
        "chev-right" => [Path("M6 3.5 10.5 8 6 12.5")],
        "chev-left" => [Path("M10 3.5 5.5 8l4.5 4.5")],
        // a row overflow menu: three dots side by side.
        "more" => [Circle(3.5, 8, 1), Circle(8, 8, 1), Circle(12.5, 8, 1)],
        "seat" => [Circle(8, 5.5, 2.5), Path("M3.5 13.5c.4-2.4 2.2-3.8 4.5-3.8s4.1 1.4 4.5 3.8"), Path("M12.5 2.5v3M11 4h3")],
        "camera" => [Rect(1.8, 4.6, 12.4, 8.6, 1.6), Path("M5.4 4.6 6.4 2.9h3.2l1 1.7"), Circle(8, 8.9, 2.4)],
        "fingerprint" => [Path("M4.4 3.6a6 6 0 0 1 7.2 0"), Path("M3.3 10.6V9a4.7 4.7 0 0 1 9.4 0v1"), Path("M5.6 13.4V9a2.4 2.4 0 0 1 4.8 0v2.6"), Path("M8 8.8v5")],
        _ => [],
    };

    /// <summary>
    /// Passes the path data through unchecked; the lambda captures d, so each call yields its own
    /// fragment.
    /// </summary>
    private static RenderFragment Path(string d) => builder =>
    {
        // The factories use sequences 14–25, apart from the svg's 0–13, and each fragment renders
        // inside its own region created by AddContent.
        builder.OpenElement(14, "path");
        builder.AddAttribute(15, "d", d);
        builder.CloseElement();
    };

    /// <summary>
    /// Coordinates are formatted with the invariant culture for the same reason as the stroke
    /// width. For example, Circle(8, 5.2, 2.6) writes cx="8" cy="5.2" r="2.6".
    /// </summary>
    private static RenderFragment Circle(double cx, double cy, double r) => builder =>
    {
        builder.OpenElement(16, "circle");
        builder.AddAttribute(17, "cx", cx.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(18, "cy", cy.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(19, "r", r.ToString(CultureInfo.InvariantCulture));
        builder.CloseElement();
    };

    /// <summary>
    /// Only rx is written; with ry absent SVG uses rx for both corner radii. For example, Rect(2,
    /// 4, 12, 8, 1.6) draws a 12×8 box from (2, 4) to (14, 12) with 1.6-unit rounded corners.
    /// </summary>
    private static RenderFragment Rect(double x, double y, double w, double h, double rx) => builder =>
    {
        builder.OpenElement(20, "rect");
        builder.AddAttribute(21, "x", x.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(22, "y", y.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(23, "width", w.ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(24, "height", h.ToString(CultureInfo.InvariantCulture));
        // An rx of 0 would give square corners; every Rect call in Shapes passes a positive
        // radius.
        builder.AddAttribute(25, "rx", rx.ToString(CultureInfo.InvariantCulture));
        builder.CloseElement();
    };
}
