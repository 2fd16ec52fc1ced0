using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaRel.UI.Profile.Assessment.Controls;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// The contained secondary screen head that every section's detail screens wear. The screen's
/// back affordance and its <c>n of n</c> counter live together here as one contained head.
/// The going back affordance is always present, so there is one consistent going-back gesture.
/// </summary>
public class DomainSubHead : ComponentBase
{
    /// <summary>
    /// Whether the heading is expanded. It is local to this instance and starts collapsed, so a
    /// fresh head always opens collapsed, and no parameter can set it.
    /// </summary>
    private bool _expanded;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "c sub-card");
        __builder.OpenComponent<EvtaRel.UI.Profile.Assessment.Controls.AsmtStrip>(2);
        __builder.AddComponentParameter(3, "Kind", (object?)("type"));
        __builder.AddComponentParameter(4, "Current", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Word)));
        __builder.AddComponentParameter(5, "Of", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Of)));
        __builder.AddComponentParameter(6, "Carousel", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(Carousel)));
        __builder.AddComponentParameter(7, "Previous", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Profile.Assessment.Controls.AsmtStripSide>(Previous)));
        __builder.AddComponentParameter(8, "Next", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Profile.Assessment.Controls.AsmtStripSide>(Next)));
        __builder.AddComponentParameter(9, "GroupLabel", (object?)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(GroupLabel)));
        // The back button is handed to the strip as its Left content, so it always renders, even
        // when OnBack has no delegate. Clicking it then does nothing.
        __builder.AddAttribute(10, "Left", (RenderFragment)((__builder2) => {
            __builder2.OpenElement(11, "button");
            __builder2.AddAttribute(12, "type", "button");
            __builder2.AddAttribute(13, "class", "asmt-lk");
            // The title reads "Back to " followed by BackTo. With BackTo left at its empty default
            // it reads "Back to " with nothing after it.
            __builder2.AddAttribute(14, "title", ("Back to " + BackTo));
            __builder2.AddAttribute(15, "onclick", EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnBack));
            __builder2.OpenComponent<DomainGlyph>(16);
            __builder2.AddComponentParameter(17, "Kind", (object?)("left"));
            __builder2.AddComponentParameter(18, "Size", (object?)("12px"));
            __builder2.AddComponentParameter(19, "Stroke", (object?)("2"));
            __builder2.CloseComponent();
            __builder2.AddContent(20, "Back");
            __builder2.OpenElement(21, "span");
            // The " to " and BackTo part sits in its own span under the as-bx class. The visible
            // label can then shorten to "Back" while the title attribute still names the
            // destination.
            __builder2.AddAttribute(22, "class", "as-bx");
            __builder2.AddContent(23, " to ");
            __builder2.AddContent(24, BackTo);
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.AddAttribute(25, "Right", (RenderFragment)((__builder2) => {
            __builder2.AddContent(26, Right);
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(27, "\r\n    ");
        __builder.OpenElement(28, "div");
        __builder.AddAttribute(29, "class", "as-wb sub-wb");
        __builder.OpenElement(30, "h2");
        __builder.AddAttribute(31, "class", "as-rh");
        __builder.OpenElement(32, "button");
        __builder.AddAttribute(33, "type", "button");
        __builder.AddAttribute(34, "class", "as-rname");
        // data-x and aria-expanded both follow _expanded, so the styling and what assistive tech
        // announces stay in step.
        __builder.AddAttribute(35, "data-x", _expanded ? "1" : "0");
        __builder.AddAttribute(36, "aria-expanded", _expanded ? "true" : "false");
        __builder.AddAttribute(37, "title", Title);
        __builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
        {
            // A click flips only local state, and nothing is raised to the host. The re-render
            // after the event handler redraws the heading in its new state.
            _expanded = !_expanded;
        }));
        __builder.AddContent(39, Title);
        __builder.CloseElement();
        __builder.CloseElement();
        var badge = Badge;
        // A null or empty Badge draws nothing, and BadgeTone is then ignored. Whitespace still
        // counts as a badge.
        if (badge is { Length: > 0 })
        {
            __builder.OpenElement(40, "span");
            __builder.AddAttribute(41, "class", "sub-br");
            __builder.OpenElement(42, "span");
            __builder.AddAttribute(43, "class", "bd");
            __builder.AddAttribute(44, "data-s", BadgeTone);
            __builder.AddContent(45, badge);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        // Under draws its wrapper only when a fragment is supplied, so an absent Under leaves no
        // empty container in the page.
        if (Under != null)
        {
            __builder.OpenElement(46, "div");
            __builder.AddAttribute(47, "class", "as-under sub-under");
            __builder.OpenElement(48, "div");
            __builder.AddAttribute(49, "class", "as-ub");
            __builder.AddContent(50, Under);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>The word the strip stands on: the count of the thing, when the thing is counted.</summary>
    [Parameter, EditorRequired] public string Word { get; set; } = string.Empty;

    /// <summary>What the word stands in relation to: <c>of 5</c>, <c>of 56</c>.</summary>
    [Parameter] public string? Of { get; set; }

    /// <summary>Carousel the groups.</summary>
    [Parameter] public bool Carousel { get; set; }

    /// <summary>The group before this one.</summary>
    [Parameter] public EvtaRel.UI.Profile.Assessment.Controls.AsmtStripSide? Previous { get; set; }

    /// <summary>The group after this one.</summary>
    [Parameter] public EvtaRel.UI.Profile.Assessment.Controls.AsmtStripSide? Next { get; set; }

    /// <summary>The label of the outer strip's position.</summary>
    [Parameter] public string? GroupLabel { get; set; } = "Where you are";

    /// <summary>
    /// What going back returns to, named: <c>Back to Geography and shelter</c>.
    /// </summary>
    [Parameter, EditorRequired] public string BackTo { get; set; } = string.Empty;

    /// <summary>
    /// The <b>Back</b> affordance at the left.
    /// </summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>The screen's own heading.</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;

    /// <summary>An optional status badge beside the heading (Ok, Review, Warning).</summary>
    [Parameter] public string? Badge { get; set; }

    /// <summary>The badge's tone.</summary>
    [Parameter] public string? BadgeTone { get; set; }

    /// <summary>Any extra screen-level affordance at the right (reset, preview).</summary>
    [Parameter] public RenderFragment? Right { get; set; }

    /// <summary>
    /// Optional content drawn below the heading inside its own wrapper.
    /// </summary>
    [Parameter] public RenderFragment? Under { get; set; }
}
