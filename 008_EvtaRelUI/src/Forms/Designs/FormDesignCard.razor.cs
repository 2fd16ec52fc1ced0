/*
 * Renders one design's card from its summary: a top row with the name as an open button, kind and
 * practice chips, optional copy and preview buttons and a counts line, then the published and
 * draft lines, the route, the facts, the forms it raises, the optional asks line and warning dots.
 * The wording comes from FormDesignCards and related helpers; the card only lays it out and
 * forwards clicks to the open, copy and preview callbacks. Types is read only to name the raised
 * forms.
 */
using Raldalio.Application.DTOs.Forms;
using EvtaRel.UI.Components;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs;

/// <summary>
/// One design in the list: its name and kind, buttons to open, copy or preview it, when it
/// was published, the route a filed form takes, what it raises and anything that needs
/// attention.
/// </summary>
public class FormDesignCard : ComponentBase
{
    /// <summary>The design the card shows.</summary>
    [Parameter, EditorRequired] public FormTypeSummaryDto Type { get; set; } = new();
    /// <summary>Every design, so the forms this one raises can be named.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<FormTypeSummaryDto> Types { get; set; } = Array.Empty<FormTypeSummaryDto>();
    /// <summary>
    /// An extra line shown after the raised forms, and only when it is neither null nor empty.
    /// </summary>
    [Parameter] public string? AsksLine { get; set; }
    /// <summary>Open the form itself, on its own page.</summary>
    [Parameter] public EventCallback OnOpen { get; set; }
    /// <summary>See the form as the person filling it in does, without saving anything.</summary>
    [Parameter] public EventCallback OnPreview { get; set; }
    /// <summary>Start a new form type from this one; offered only when it is set and the design can be copied.</summary>
    [Parameter] public EventCallback OnCopy { get; set; }

    /// <summary>
    /// Sequence numbers are fixed in the source; the loops below reuse theirs for every item, which
    /// Blazor's diffing expects.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fd-card");

        // Top row: the name opens the design, then the chips, a gap, the buttons and the counts.
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "fd-card-top");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "fd-card-open fd-card-name");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpen));
        builder.AddAttribute(8, "title", "Open the design");
        builder.AddContent(9, Type.Name);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n");
        builder.OpenComponent<DsChip>(11);
        builder.AddComponentParameter(12, "Label", FormDesignCards.KindWord(Type));
        builder.CloseComponent();
        // The Practice chip appears only when the design's settings mark it as practice.
        if (Type.Body.Settings.Practice)
        {
            builder.OpenComponent<DsChip>(13);
            builder.AddComponentParameter(14, "Label", "Practice");
            builder.CloseComponent();
        }
        builder.AddMarkupContent(15, "<span class=\"fd-gap\"></span>");
        // Copy needs both a handler from the parent and a design that FormCopy allows copying;
        // missing either hides the button.
        if (OnCopy.HasDelegate && FormCopy.CanCopy(Type.Body))
        {
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "class", "fd-btn fd-card-pv");
            builder.AddAttribute(19, "title", "Start a new form type from this one. System parts do not copy.");
            builder.AddAttribute(20, "aria-label", "Make a copy of " + Type.Name);
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCopy));
            builder.AddContent(22, "Make a copy");
            builder.CloseElement();
        }
        // Unlike copy, preview depends only on FormPreview.Offered and not on whether OnPreview
        // has a handler.
        if (FormPreview.Offered(Type.Body))
        {
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", "fd-btn fd-card-pv");
            builder.AddAttribute(26, "title", "See the form as the person filling it in does. Nothing is saved.");
            builder.AddAttribute(27, "aria-label", "Preview " + Type.Name);
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPreview));
            builder.AddContent(29, "Preview");
            builder.CloseElement();
        }
        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "fd-k");
        builder.AddContent(32, FormDesignCards.CountsLine(Type));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(33, "\n");
        // Meta line: the published line always, then the draft line when there is one.
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "fd-card-meta");
        builder.OpenElement(36, "span");
        builder.AddContent(37, FormDesignCards.PublishedLine(Type));
        builder.CloseElement();
        // A null result from DraftLine renders nothing.
        var draftLine = FormDesignCards.DraftLine(Type);
        if (draftLine != null)
        {
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "fd-card-draft");
            builder.AddContent(40, draftLine);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(41, "\n");
        builder.OpenElement(42, "span");
        builder.AddAttribute(43, "class", "fd-route");
        builder.AddAttribute(44, "aria-label", "Route");
        // Stops are drawn in order with an arrow before each one but the first, so three stops
        // give two arrows.
        var stops = FormDesignCards.Route(Type.Body, Type.Tiers);
        for (var i = 0; i < stops.Count; i++)
        {
            if (i > 0)
                builder.AddMarkupContent(45, "<span class=\"fd-route-arrow\" aria-hidden=\"true\">→</span>");
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "fd-route-stop");
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "fd-route-h");
            builder.AddContent(50, stops[i].Head);
            builder.CloseElement();
            // A stop with empty Words shows only its heading.
            if (stops[i].Words.Length > 0)
            {
                builder.OpenElement(51, "span");
                builder.AddAttribute(52, "class", "fd-k");
                builder.AddContent(53, stops[i].Words);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(54, "\n");
        builder.OpenElement(55, "span");
        builder.AddAttribute(56, "class", "fd-k");
        // The facts line is always rendered, even when FactsLine returns an empty string.
        builder.AddContent(57, FormDesignCards.FactsLine(Type.Body));
        builder.CloseElement();
        // Each raised form becomes its own line; Types is passed so Raises can name them.
        foreach (var raised in FormDesignCards.Raises(Type.Body, Types))
        {
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "fd-k");
            builder.AddContent(60, raised);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(AsksLine))
        {
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "fd-card-asks");
            builder.AddContent(63, AsksLine);
            builder.CloseElement();
        }
        // Every flag gets a warning-tone status dot labelled with its text, after all other
        // content.
        foreach (var flag in FormDesignCards.Flags(Type))
        {
            builder.OpenComponent<DsStatusDot>(64);
            builder.AddComponentParameter(65, "Tone", "warn");
            builder.AddComponentParameter(66, "Label", flag);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
}
