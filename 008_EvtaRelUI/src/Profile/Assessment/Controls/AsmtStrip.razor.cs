/*
 * Renders a three-part bar: a left slot, a centre group holding the current label and an optional
 * Of line, and a right slot. The caller fills both slots with render fragments. When Carousel is
 * on, previous and next controls built from AsmtStripSide values frame the centre: an arrow button
 * with a glyph, and a text button showing the side's Word. Each runs the side's Go action when
 * clicked and is disabled when Go is null. Kind, Alone and Gutter only appear as data attributes
 * on the outer div.
 */
using EvtaRel.UI.Profile.Assessment.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Controls;

// The strip across the top of an assessment page.
public class AsmtStrip : ComponentBase
{
    [Parameter, EditorRequired] public string Kind { get; set; } = "part";
    [Parameter] public string? Of { get; set; }
    [Parameter] public AsmtStripSide? Previous { get; set; }
    [Parameter] public AsmtStripSide? Next { get; set; }
    [Parameter, EditorRequired] public string Current { get; set; } = string.Empty;
    [Parameter] public RenderFragment? Left { get; set; }
    [Parameter] public RenderFragment? Right { get; set; }
    [Parameter] public bool Alone { get; set; }

    [Parameter] public bool Gutter { get; set; }
    [Parameter] public bool Carousel { get; set; } = true;
    [Parameter] public bool Heading { get; set; }
    [Parameter] public string GroupLabel { get; set; } = "Where you are";

    /// <summary>
    /// A null side draws nothing, unlike Arrow, which always draws a button.
    /// </summary>
    RenderFragment Side(AsmtStripSide? side) => builder =>
    {
        if (side is null) return;
        // Both fragments use sequence numbers from 38 onward, so they never share numbers with the
        // main tree.
        builder.OpenElement(38, "button");
        builder.AddAttribute(39, "type", "button");
        builder.AddAttribute(40, "data-z", side.Zero ? "1" : "0");
        // Blazor leaves out a disabled attribute whose value is false, so the button is disabled
        // only when Go is null. data-z carries the side's Zero flag.
        builder.AddAttribute(41, "disabled", side.Go is null);
        builder.AddAttribute(42, "title", side.Title);
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { side.Go?.Invoke(); }));
        builder.AddContent(44, side.Word);
        builder.CloseElement();
    };

    RenderFragment Arrow(AsmtStripSide? side, string glyph, string word) => builder =>
    {
        builder.OpenElement(45, "button");
        builder.AddAttribute(46, "type", "button");
        builder.AddAttribute(47, "class", "as-sa");
        // A null side still yields an arrow, just disabled, so the arrow stays in place at either
        // end.
        builder.AddAttribute(48, "disabled", side?.Go is null);
        builder.AddAttribute(49, "title", side?.Title);
        // Without an action the label falls back to a phrase built from word; for "Previous" it
        // reads "No previous one".
        builder.AddAttribute(50, "aria-label", side?.Go is not null ? side.Title : "No " + word.ToLowerInvariant() + " one");
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { side?.Go?.Invoke(); }));
        builder.OpenComponent<DomainGlyph>(52);
        builder.AddComponentParameter(53, "Kind", glyph);
        builder.AddComponentParameter(54, "Size", "12px");
        builder.AddComponentParameter(55, "Stroke", "2");
        builder.CloseComponent();
        builder.CloseElement();
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "as-strip");
        builder.AddAttribute(2, "data-k", Kind);
        builder.AddAttribute(3, "data-alone", Alone ? "1" : "0");
        builder.AddAttribute(4, "data-g", Gutter ? "1" : "0");

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "as-sl");
        // A null Left fragment adds nothing and leaves the span empty.
        builder.AddContent(7, Left);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n    ");

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "as-sc");
        builder.AddAttribute(11, "role", "group");
        builder.AddAttribute(12, "aria-label", GroupLabel);
        // The previous side puts its arrow before its text button, and the next side mirrors this
        // with text first and arrow last, so both arrows sit at the outer edges of the group.
        if (Carousel)
        {
            builder.AddContent(13, Arrow(Previous, "left", "Previous"));
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "as-ss");
            builder.AddContent(16, Side(Previous));
            builder.CloseElement();
        }

        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "as-sm");
        // Marked as a polite live region, so assistive technology announces changes to the current
        // label.
        builder.AddAttribute(19, "aria-live", "polite");
        // Heading wraps the same bold label in an h2; the structure changes but the text does not.
        if (Heading)
        {
            builder.OpenElement(20, "h2");
            builder.AddAttribute(21, "class", "as-smh");
            builder.OpenElement(22, "b");
            builder.AddAttribute(23, "title", Current);
            builder.AddContent(24, Current);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(25, "b");
            builder.AddAttribute(26, "title", Current);
            builder.AddContent(27, Current);
            builder.CloseElement();
        }
        // The Of line appears only when it has text.
        if (!string.IsNullOrEmpty(Of))
        {
            builder.OpenElement(28, "i");
            builder.AddContent(29, Of);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (Carousel)
        {
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "as-ss");
            builder.AddContent(32, Side(Next));
            builder.CloseElement();
            builder.AddContent(33, Arrow(Next, "right", "Next"));
        }
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n    ");

        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", "as-se");
        // As with Left, a null Right fragment leaves this span empty.
        builder.AddContent(37, Right);
        builder.CloseElement();

        builder.CloseElement();
    }
}
