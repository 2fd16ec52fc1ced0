/*
 * Renders a millisecond timing as a line of text over a proportional bar. SpeedRules supplies the
 * tone, the duration text used when Text is null, an optional qualifying word, and the bar width
 * percentage. The tone is set as data-tone on the value, the word and the bar fill so all three
 * can be styled alike.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Platform;

public class SpeedReadingCell : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public int Ms { get; set; }

    [Parameter]
    public string Text { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "fs-read");
        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "fs-read-line");
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "fs-read-v");
        // A null tone becomes an empty attribute here and on the bar fill.
        __builder.AddAttribute(6, "data-tone", SpeedRules.Tone(Ms) ?? "");
        __builder.AddContent(7, Text ?? SpeedRules.Duration(Ms));
        __builder.CloseElement();
        string text = SpeedRules.Word(Ms);
        // The word span is rendered only when SpeedRules.Word returns non-null; its tone has no
        // empty-string fallback.
        if (text != null)
        {
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "fs-read-w");
            __builder.AddAttribute(10, "data-tone", SpeedRules.Tone(Ms));
            __builder.AddContent(11, text);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\r\n    ");
        __builder.OpenElement(13, "span");
        __builder.AddAttribute(14, "class", "fs-bar");
        // The bar is hidden from screen readers because the value is already given as text.
        __builder.AddAttribute(15, "aria-hidden", "true");
        __builder.OpenElement(16, "span");
        __builder.AddAttribute(17, "class", "fs-bar-fill");
        __builder.AddAttribute(18, "data-tone", SpeedRules.Tone(Ms) ?? "");
        __builder.AddAttribute(19, "style", "width:" + SpeedRules.BarPercent(Ms).ToString() + "%");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
