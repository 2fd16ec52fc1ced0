using EvtaRel.UI.Profile.Assessment.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile.Assessment.Controls;

/// <summary>
/// Where the lead the worker is on sits — the section, with the sub-heading when
/// there is one — and the line it came from, when there is one to quote.
/// </summary>
public class AsmtWriteUpMark : ComponentBase
{
    /// <summary>The record the write-up is open for.</summary>
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = default!;

    /// <summary>Where the lead is — section, then the sub-heading.</summary>
    [Parameter, EditorRequired] public string PlaceKey { get; set; } = string.Empty;

    /// <summary>The current text for the line the mark is on.</summary>
    [Parameter] public string? Current { get; set; }

    /// <summary>Whether the quote of what the line came from is shown. On by default.</summary>
    [Parameter] public bool ShowQuote { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Mark returns nothing when there is no lead at this place, and then the component renders
        // nothing.
        if (AssessmentWriteUp.Mark(Session, PlaceKey, Current) is not { } mark) return;

        var (section, sub, quote) = mark;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wu-mark");

        builder.OpenElement(2, "span");
        builder.OpenElement(3, "b");
        builder.AddContent(4, section);
        builder.CloseElement();
        builder.AddContent(5, sub);
        builder.CloseElement();

        // The quote is shown only when asked for and non-empty.
        if (ShowQuote && !string.IsNullOrEmpty(quote))
        {
            builder.OpenElement(6, "i");
            // The screen-reader prefix tells non-sighted users the italic text is the source line.
            builder.AddMarkupContent(7, "<span class=\"asmt-sr\">It came from: </span>“");
            // Curly and straight quote marks are trimmed from both ends so the quote is not
            // wrapped in doubled marks by the ones added around it.
            builder.AddContent(8, quote.Trim('“', '”', '"'));
            builder.AddMarkupContent(9, "”");
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
