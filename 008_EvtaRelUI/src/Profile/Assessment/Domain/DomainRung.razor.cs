using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Profile.Assessment.Controls;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// One rung of the descriptor ladder. The mark is a number, or a tick once reached, shown in
/// a plate that is flagged when the rung is reached. The wording follows, then a note, and
/// optionally the climate (what was said) and the ordered action rungs.
/// </summary>
public class DomainRung : ComponentBase
{
    /// <summary>Whether the rung has been reached (or ticked).</summary>
    [Parameter] public bool Filled { get; set; }

    /// <summary>The rung's wording; omit for an unwritten rung.</summary>
    [Parameter] public string? Text { get; set; }

    /// <summary>The note shown after the wording.</summary>
    [Parameter] public string? Note { get; set; }

    /// <summary>The climate: the short note of what was said.</summary>
    [Parameter] public string? Evidence { get; set; }

    /// <summary>The number printed in the plate.</summary>
    [Parameter] public int Number { get; set; }

    /// <summary>Whether the rung is a tick (a yes/no standard) rather than a numbered rung.</summary>
    [Parameter] public bool IsTick { get; set; }

    /// <summary>Whether the rung is flagged as new.</summary>
    [Parameter] public bool IsNew { get; set; }

    /// <summary>The ordered action rungs.</summary>
    [Parameter] public RenderFragment? Actions { get; set; }

    /// <summary>
    /// When set, the plate is a button that reports a tap;
    /// without it the plate is a plain, non-interactive mark.
    /// </summary>
    [Parameter] public EventCallback OnMark { get; set; }

    /// <summary>The button's title and accessible label.</summary>
    [Parameter] public string? MarkTitle { get; set; }

    /// <summary>The button's open state (aria-expanded); omitted when not set.</summary>
    [Parameter] public bool? MarkOpen { get; set; }

    /// <summary>Whether the note is flagged as having no journal.</summary>
    [Parameter] public bool NoJournal { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Computed once and shared by both plate variants, so the styling hook matches whichever
        // element is emitted.
        var filledFlag = Filled ? "1" : "0";

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "rung");
        __builder.AddAttribute(2, "data-new", IsNew ? "1" : "0");

        // Any supplied handler, even one that does nothing, turns the plate into a focusable
        // button.
        if (OnMark.HasDelegate)
        {
            // A null attribute value makes Blazor leave aria-expanded out entirely, so a rung that
            // opens nothing carries no expanded state at all.
            string? expanded = MarkOpen.HasValue ? (MarkOpen.Value ? "true" : "false") : null;

            __builder.OpenElement(3, "button");
            __builder.AddAttribute(4, "type", "button");
            __builder.AddAttribute(5, "class", "k");
            __builder.AddAttribute(6, "data-f", filledFlag);
            __builder.AddAttribute(7, "title", MarkTitle);
            __builder.AddAttribute(8, "aria-label", MarkTitle);
            __builder.AddAttribute(9, "aria-expanded", expanded);
            // Wraps the bare callback so the click's MouseEventArgs is accepted and dropped;
            // OnMark itself takes no argument.
            __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMark));
            __builder.AddContent(11, Mark);
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "k");
            __builder.AddAttribute(14, "data-f", filledFlag);
            // The plain plate is hidden from screen readers; the reached state is read from the
            // asmt-sr text instead.
            __builder.AddAttribute(15, "aria-hidden", "true");
            __builder.AddContent(16, Mark);
            __builder.CloseElement();
        }

        __builder.OpenElement(17, "span");
        // Whitespace-only wording counts as unwritten and shows the placeholder.
        __builder.AddContent(18, string.IsNullOrWhiteSpace(Text) ? "Not worded yet" : Text);
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\r\n    ");

        // The note element is always emitted, even when Note is null, so data-nj is present on
        // every rung.
        __builder.OpenElement(20, "i");
        __builder.AddAttribute(21, "data-nj", NoJournal ? "1" : "0");
        __builder.AddContent(22, Note);
        __builder.CloseElement();

        // Unlike the wording, the climate is dropped only when null or empty, so whitespace still
        // renders an element.
        if (!string.IsNullOrEmpty(Evidence))
        {
            __builder.OpenElement(23, "i");
            __builder.AddContent(24, Evidence);
            __builder.CloseElement();
        }

        if (Actions is not null)
        {
            __builder.OpenElement(25, "span");
            __builder.AddAttribute(26, "class", "mso");
            __builder.AddContent(27, Actions);
            __builder.CloseElement();
        }

        __builder.OpenElement(28, "span");
        __builder.AddAttribute(29, "class", "asmt-sr");
        // Always spoken last, so assistive tech announces the state whatever optional parts
        // precede it.
        __builder.AddContent(30, Filled ? "reached" : "not reached");
        __builder.CloseElement();

        __builder.CloseElement();
    }

    /// <summary>
    /// A tick rung that is not yet filled renders an empty plate: neither a glyph nor its number.
    /// </summary>
    private RenderFragment Mark => __builder =>
    {
        if (IsTick)
        {
            if (Filled)
            {
                __builder.OpenComponent<AsmtGlyph>(31);
                __builder.AddComponentParameter(32, "Kind", "tick");
                __builder.AddComponentParameter(33, "Size", "12px");
                __builder.AddComponentParameter(34, "Stroke", 2.4);
                __builder.CloseComponent();
            }
        }
        else
        {
            __builder.AddContent(35, Number);
        }
    };
}
