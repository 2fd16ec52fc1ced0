using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// The div every pop-up paints: a titled region with a list of rows, free
/// content and an optional footer.
///
/// <para>
/// The title goes in <see cref="Title"/> and labels the region through
/// <see cref="TitleId"/>; the rows go in <see cref="Rows"/>, which a screen
/// reader follows politely when <see cref="Live"/> is set; further copy and
/// actions go in <see cref="ChildContent"/> and <see cref="Foot"/>.
/// <see cref="Yields"/>, <see cref="Leads"/> and <see cref="GivesWay"/> flag the
/// pop-up for the band styling, <see cref="Class"/> adds classes and
/// <see cref="Extra"/> catches attributes such as <c>role="status"</c>.
/// </para>
/// </summary>
public class DsPopUp : ComponentBase
{
    /// <summary>The rows of the pop-up's list.</summary>
    [Parameter] public RenderFragment? Rows { get; set; }

    /// <summary>Copy and actions under the list.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Footer actions; the footer is left out when none are given.</summary>
    [Parameter] public RenderFragment? Foot { get; set; }

    /// <summary>Whether changes to the list are announced.</summary>
    [Parameter] public bool Live { get; set; }

    /// <summary>
    /// Each flag adds its data attribute only when true; all three can be set at once.
    /// </summary>
    [Parameter] public bool Yields { get; set; }
    [Parameter] public bool Leads { get; set; }
    [Parameter] public bool GivesWay { get; set; }

    /// <summary>Classes added after <c>ds-popup</c>.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Any other attributes, set on the pop-up's div.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? Extra { get; set; }

    /// <summary>
    /// Title and TitleId are both required: the region's aria-labelledby points at the span that
    /// carries this id.
    /// </summary>
    [Parameter, EditorRequired] public string Title { get; set; } = "";

    /// <summary>The id of the title element, which labels the region.</summary>
    [Parameter, EditorRequired] public string TitleId { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null Class leaves a trailing space, which the browser ignores.
        builder.AddAttribute(1, "class", "ds-popup " + Class);
        builder.AddAttribute(2, "role", "region");
        builder.AddAttribute(3, "aria-labelledby", TitleId);
        builder.AddAttribute(4, "data-yields", Yields ? "1" : null);
        builder.AddAttribute(5, "data-leads", Leads ? "1" : null);
        builder.AddAttribute(6, "data-gives-way", GivesWay ? "1" : null);
        // Unmatched attributes come after the fixed ones, so an Extra entry such as role overrides
        // role="region".
        builder.AddMultipleAttributes(7, Extra);
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "ds-popup-head");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "ds-popup-title");
        builder.AddAttribute(12, "id", TitleId);
        builder.AddContent(13, Title);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n    ");
        builder.OpenElement(15, "ul");
        builder.AddAttribute(16, "class", "ds-popup-list");
        // Live only on the list, so changes to the footer or child content are not announced.
        builder.AddAttribute(17, "aria-live", Live ? "polite" : null);
        builder.AddContent(18, Rows);
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n    ");
        builder.AddContent(20, ChildContent);
        // A null Foot leaves out the footer div too, not just its content.
        if (Foot is not null)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "ds-popup-foot");
            builder.AddContent(23, Foot);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
