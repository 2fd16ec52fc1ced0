using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>The page heading strip inside a centre's card: the icon, the title, state, and actions.</summary>
public class DsCentreHeader : ComponentBase
{
    /// <summary>Small intro copy above the heading row: blurb, help, de-emphasised.</summary>
    [Parameter]
    public RenderFragment? Lead { get; set; }

    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;

    [Parameter] public string? Icon { get; set; }

    /// <summary>A short meta note after the title ("3 to review").</summary>
    [Parameter] public string? Meta { get; set; }

    /// <summary>
    /// Rich markup for the right of the title instead of the plain <see cref="Meta"/>: a
    /// chips popout and one formatted date for the Image Manifest. Takes precedence over
    /// <see cref="Meta"/>.
    /// </summary>
    [Parameter]
    public RenderFragment? MetaContent { get; set; }

    /// <summary>A lifecycle state shown beside the title ("Pending verification", "In progress").</summary>
    [Parameter] public string? State { get; set; }

    /// <summary>Hover text on the state, explaining it.</summary>
    [Parameter] public string? StateTitle { get; set; }

    /// <summary>Beside the title, inside the heading row itself, after the state chip.
    /// <see cref="MetaContent"/> sits below the row instead.</summary>
    [Parameter]
    public RenderFragment? TitleExtra { get; set; }

    [Parameter] public string StateTone { get; set; } = "neutral";

    /// <summary>
    /// A "what is this?" link after the state chip, opening a side panel with this content:
    /// what the work does, its value, how to start, and the typical effort, as content. Pass
    /// any markup. Omit it to leave the heading as it was.
    /// </summary>
    [Parameter]
    public RenderFragment? About { get; set; }

    /// <summary><see cref="About"/>'s panel title; the centre <see cref="Title"/> by default.</summary>
    [Parameter] public string? AboutTitle { get; set; }

    /// <summary>The overline on <see cref="About"/>'s panel; "About" by default.</summary>
    [Parameter] public string? AboutKicker { get; set; }

    /// <summary>The right-hand controls: save, share, print.</summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    /// <summary>Tags the element holding the title in the guided tour's one trail, so a scene
    /// can name the thing this panel is about.</summary>
    [Parameter] public string? TitleTour { get; set; }

    /// <summary>Extra classes appended to <c>.centre-head</c> (the Image Manifest card-head).</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>
    /// Extra attributes for the heading strip (off-screen status polling markers, probes,
    /// automation hooks such as <c>data-cy</c>), copied onto the root element.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? Extra { get; set; }

    /// <summary>
    /// The root always renders, even with an empty Title, because the gap and actions can still
    /// stand alone.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // A space and Class are added only when Class has text, so the default class attribute is
        // exactly "centre-head".
        __builder.AddAttribute(1, "class", string.IsNullOrEmpty(Class) ? "centre-head" : "centre-head " + Class);
        // Extra is null when no unmatched attributes were passed; the null-forgiving operator only
        // quiets the compiler.
        __builder.AddMultipleAttributes(2, Extra!);
        __builder.AddContent(3, Lead);
        // The icon is drawn at a fixed size of 17 inside its own span, and no icon leaves no empty
        // slot.
        if (!string.IsNullOrEmpty(Icon))
        {
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "centre-icon");
            __builder.OpenComponent<DsStrokeIcon>(6);
            __builder.AddComponentParameter(7, "Kind", Icon);
            __builder.AddComponentParameter(8, "Size", "17");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        // The titles block is skipped only when none of its six inputs is present. If only Meta or
        // MetaContent is given, the block still opens with an empty title row.
        if (!string.IsNullOrEmpty(Title) || !string.IsNullOrEmpty(State) || TitleExtra is not null
            || About is not null || MetaContent is not null || !string.IsNullOrEmpty(Meta))
        {
            // data-tour goes on the titles wrapper rather than the h1, so a tour scene covers the
            // title, state and meta together.
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "centre-titles");
            __builder.AddAttribute(11, "data-tour", TitleTour);
            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "centre-title-row");
            if (!string.IsNullOrEmpty(Title))
            {
                // The centre title is always an h1, unlike DsCardHead, whose level is chosen by
                // the caller.
                __builder.OpenElement(14, "h1");
                __builder.AddAttribute(15, "class", "centre-title");
                __builder.OpenComponent<CentreName>(16);
                __builder.AddComponentParameter(17, "Text", Title);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(State))
            {
                __builder.OpenComponent<DsChip>(18);
                __builder.AddComponentParameter(19, "Label", State);
                __builder.AddComponentParameter(20, "Tone", StateTone);
                __builder.AddComponentParameter(21, "Title", StateTitle);
                __builder.CloseComponent();
            }
            // TitleExtra sits after the state chip and before the about link, inside the same row.
            __builder.AddContent(22, TitleExtra);
            if (About is not null)
            {
                __builder.OpenComponent<DsAbout>(23);
                // Unlike DsCardHead, there is no "This section" fallback. An About with an empty
                // Title passes an empty panel title.
                __builder.AddComponentParameter(24, "Title", AboutTitle ?? Title);
                // A null AboutKicker falls back to "About" here, at render time, rather than
                // through a property default.
                __builder.AddComponentParameter(25, "Kicker", AboutKicker ?? "About");
                __builder.AddAttribute(26, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    __builder2.AddContent(27, About);
                }));
                __builder.CloseComponent();
            }
            // This closes the title row, so any meta that follows drops below it inside the titles
            // block.
            __builder.CloseElement();
            // MetaContent replaces Meta entirely; when both are given, Meta is never shown.
            if (MetaContent is not null)
            {
                __builder.OpenElement(28, "span");
                __builder.AddAttribute(29, "class", "centre-meta");
                __builder.AddContent(30, MetaContent);
                __builder.CloseElement();
            }
            else if (!string.IsNullOrEmpty(Meta))
            {
                __builder.OpenElement(31, "span");
                __builder.AddAttribute(32, "class", "centre-meta");
                __builder.AddContent(33, Meta);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.AddMarkupContent(34, "<span class=\"centre-gap\"></span>");
        if (Actions is not null)
        {
            __builder.OpenElement(35, "span");
            __builder.AddAttribute(36, "class", "centre-actions");
            __builder.AddContent(37, Actions);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
