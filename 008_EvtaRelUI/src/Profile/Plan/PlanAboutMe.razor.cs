/*
 * Renders the About me sections as a nav of buttons and a column of cards, one of each per section
 * in list order. Each card gets an id built from its position, and a button's click scrolls the
 * card with the same position into view through JS interop. A card's heading adds a no-change
 * marker and the lowercased reviewed line when there is one.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile.Plan;

/// <summary>
/// The About me sections, laid out as a contents list and a column of anchored cards.
/// </summary>
public class PlanAboutMe : ComponentBase
{
    [Parameter, EditorRequired] public IReadOnlyList<PlanAboutMeDto> Sections { get; set; } = [];

    /// <summary>
    /// Both loops build ids from the same index, so button i always finds card i; for example,
    /// index 2 gives "about-me-2".
    /// </summary>
    private static string SectionId(int index) => $"about-me-{index}";

    [Inject] private IJSRuntime Js { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ab");

        builder.OpenElement(2, "nav");
        builder.AddAttribute(3, "class", "toc");
        builder.AddAttribute(4, "aria-label", "About me sections");
        // Each iteration's index is captured by its own lambda, so every button scrolls to its own
        // card and not the last one.
        foreach (var (section, index) in Sections.Select((s, i) => (s, i)))
        {
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ScrollTo(index)));
            builder.AddContent(8, section.Title);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "abcard");
        // With no sections the nav has no buttons, and the card column shows only this
        // placeholder.
        if (Sections.Count == 0)
            builder.AddMarkupContent(12, "<div class=\"sec\"><p class=\"empty\">No About me was written at this review.</p></div>");
        foreach (var (section, index) in Sections.Select((s, i) => (s, i)))
        {
            builder.OpenElement(13, "section");
            builder.AddAttribute(14, "class", "sec");
            builder.AddAttribute(15, "id", SectionId(index));

            builder.OpenElement(16, "h3");
            builder.AddContent(17, section.Title);
            builder.AddContent(18, section.Unchanged ? " · no change since the last plan" : "");
            var reviewed = Reviewed(section);
            // When there is no reviewed line, empty content is added, so the heading ends after
            // the title and marker.
            builder.AddContent(19, reviewed != null ? " · " + reviewed : "");
            builder.CloseElement();

            builder.OpenElement(21, "p");
            builder.AddContent(22, ProfileFormat.Text(section.Body));
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Jump to a section's card.
    /// </summary>
    private async Task ScrollTo(int index)
    {
        // The doubled braces become literal braces in the script, and ?. makes a missing element
        // do nothing; any interop failure is dropped.
        try { await Js.InvokeVoidAsync("eval", $"document.getElementById('{SectionId(index)}')?.scrollIntoView({{behavior:'smooth',block:'start'}})"); }
        catch (Exception) { /* a missed scroll costs nothing */ }
    }

    /// <summary>Who last reviewed the section, for the card's heading line.</summary>
    private static string? Reviewed(PlanAboutMeDto part)
    {
        var line = ClientPlanRules.LastReviewedLine(part.LastReviewed, part.LastReviewedBy);
        // Lowercases only the first character so the line reads on after the " · " separator; a
        // line starting "Last" becomes "last".
        return line is null ? null : char.ToLowerInvariant(line[0]) + line[1..];
    }
}
