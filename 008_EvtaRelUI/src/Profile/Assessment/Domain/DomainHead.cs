/*
 * Renders a domain's head for an assessment review. The head holds a breadcrumb strip, a side
 * walk, and an optional caption underneath. The strip shows the domain name and "Domain n of m" in
 * SortOrder, with previous and next neighbours that wrap around. It also carries a domains menu
 * and, unless the session is view-only or approved, a Draft button that calls Session.RequestFlow.
 * The side walk switches between the Overview and Running parts of the same domain. Every move
 * goes through Session.GoTo with a new AssessmentPlace, so the session owns navigation state and
 * this component only reads it when rendering.
 */
namespace EvtaRel.UI.Profile.Assessment.Domain;

using EvtaRel.UI.Profile.Assessment.Controls;
using Raldalio.Application.DTOs.Plan;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>Domain's head: the breadcrumb bar, the overview's action buttons and the caption under the run bar. The overview
/// and the running part set with it, and <see cref="Session"/> flips between them in place, on the parent's own chip group
/// in that parent's order, so all of its domains can be walked from the page just the way of the review's own strip.</summary>
public class DomainHead : ComponentBase
{
    /// <summary>
    /// Read for Place, Assessment.Domains, HoldsObjectives and the view-only and approved flags,
    /// and used for every navigation and draft request.
    /// </summary>
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = null!;
    /// <summary>
    /// Found in the ordered list by LifeDomainId, not by reference, when working out its position
    /// and neighbours.
    /// </summary>
    [Parameter, EditorRequired] public PlanAssessmentDomainDto Domain { get; set; } = null!;

    /// <summary>
    /// Shown in the run bar only when it is not null.
    /// </summary>
    [Parameter] public RenderFragment? Actions { get; set; }
    /// <summary>
    /// Either this or a non-empty description makes the caption block render.
    /// </summary>
    [Parameter] public RenderFragment? Below { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "c dom-head");

        builder.OpenComponent<AsmtStrip>(2);
        builder.AddComponentParameter(3, "Kind", "dom");
        builder.AddComponentParameter(4, "Heading", true);
        builder.AddComponentParameter(5, "Current", Domain.Name);
        builder.AddComponentParameter(6, "Of", Of);
        builder.AddComponentParameter(7, "Previous", Neighbour(-1));
        builder.AddComponentParameter(8, "Next", Neighbour(1));
        // Matches Neighbour, which returns null for a single domain, so a lone domain gets no
        // carousel.
        builder.AddComponentParameter(9, "Carousel", Ordered.Count > 1);
        builder.AddComponentParameter(10, "GroupLabel", "Domains");
        builder.AddComponentParameter(11, "Left", (RenderFragment)(menu =>
        {
            menu.OpenComponent<AsmtPartMenu>(12);
            menu.AddComponentParameter(13, "Session", Session);
            menu.AddComponentParameter(14, "Label", "Domains");
            menu.AddComponentParameter(15, "Note", AssessmentParts.DomainsNote(Session));
            menu.CloseComponent();
        }));
        builder.AddComponentParameter(16, "Right", (RenderFragment)(right =>
        {
            // Returning early leaves the Right fragment empty, so read-only or approved reviews
            // get no Draft button.
            if (Session.IsViewOnly || Session.IsApproved)
            {
                return;
            }

            right.OpenElement(17, "button");
            right.AddAttribute(18, "type", "button");
            right.AddAttribute(19, "class", "ob");
            right.AddAttribute(20, "title", DraftTitle);
            right.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Session.RequestFlow("draft-domain", Domain.LifeDomainId.ToString())));
            right.OpenComponent<DomainGlyph>(22);
            right.AddComponentParameter(23, "Kind", "sparkle");
            right.AddComponentParameter(24, "Size", "12px");
            right.CloseComponent();
            right.AddMarkupContent(25, "Draft\r\n                ");
            right.CloseElement();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(26, "\r\n    ");

        // There are only two parts, so both ends of the walk lead to the same other part.
        var flip = Flip;
        builder.OpenComponent<AsmtSideWalk>(27);
        builder.AddComponentParameter(28, "Previous", flip);
        builder.AddComponentParameter(29, "Next", Flip);
        builder.AddComponentParameter(30, "EndNoun", "page of this domain");
        builder.AddComponentParameter(31, "ChildContent", (RenderFragment)(bar =>
        {
            bar.OpenElement(32, "div");
            bar.AddAttribute(33, "class", "as-tr");
            bar.OpenElement(34, "span");
            bar.AddAttribute(35, "class", "as-pn");
            bar.AddContent(36, Running ? "Goals, support and risks" : "Overview");
            bar.CloseElement();
            if (Actions != null)
            {
                bar.OpenElement(37, "span");
                bar.AddAttribute(38, "class", "as-tacts");
                bar.AddContent(39, Actions);
                bar.CloseElement();
            }
            bar.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();

        // Skipping this block when there is nothing to show avoids rendering an empty caption.
        if (!string.IsNullOrEmpty(Domain.Description) || Below != null)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "as-under");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "as-ub");

            var description = Domain.Description;
            if (!string.IsNullOrEmpty(description))
            {
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "as-ud");
                builder.AddContent(46, description);
                builder.CloseElement();
            }

            // If Below is null, this adds nothing after the description.
            builder.AddContent(47, Below);
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Any part other than Running counts as the overview, both for labels and for navigation.
    /// </summary>
    private bool Running => Session.Place.Part == DomainPart.Running;

    /// <summary>
    /// Re-sorted and re-listed on every read, and Of and Neighbour each read it more than once per
    /// render.
    /// </summary>
    private List<PlanAssessmentDomainDto> Ordered
        => Session.Assessment.Domains.OrderBy(d => d.SortOrder).ToList();

    /// <summary>Reads in the parent's own order, so tab to tab reads true.</summary>
    private string Of
        => $"Domain {Ordered.FindIndex(d => d.LifeDomainId == Domain.LifeDomainId) + 1} of {Ordered.Count}";

    /// <summary>
    /// The tooltip changes with the part, because drafting proposes different content on each page.
    /// </summary>
    private string DraftTitle => Running
        ? "Draft with Raldalio: one brain dump for this domain. It can write more than one goal, and a support need and a risk with them."
        : "Draft with Raldalio: one brain dump for this domain. It proposes the writing on this page and the goals, support needs and risks that come out of it.";

    /// <summary>The domain's neighbour in the parent's own order, seen only with more than the one tab, since a side with
    /// nothing to say is none.</summary>
    private AsmtStripSide? Neighbour(int step)
    {
        var all = Ordered;
        // With fewer than two domains there is no other domain to go to, so that side is left out.
        if (all.Count < 2)
        {
            return null;
        }

        var at = all.FindIndex(d => d.LifeDomainId == Domain.LifeDomainId);
        // C# % can return a negative number, so the count is added and the result taken modulo
        // again. For example, at 0 with step -1 and 3 domains gives (-1 + 3) % 3 = 2, the last
        // domain.
        var to = all[((at + step) % all.Count + all.Count) % all.Count];
        // Moving to another domain keeps the user in Running only when the review holds
        // objectives, otherwise it lands on Overview.
        var part = Running && Session.HoldsObjectives ? DomainPart.Running : DomainPart.Overview;

        // The name is the visible label and the second string is the tooltip. The move always
        // opens the List page of the target part.
        return new AsmtStripSide(to.Name,
            (step < 0 ? "Previous" : "Next") + " domain: " + to.Name,
            () => Session.GoTo(new AssessmentPlace(AssessmentStep.Domain, null, to.LifeDomainId, part, DomainPage.List, null, null)));
    }

    /// <summary>What the walk holds for the far end, with no circles to click there: the set the part does not have, with
    /// what that one is called. Nothing, where the review has no objectives.</summary>
    private AsmtStripSide Flip
    {
        get
        {
            if (!Running)
            {
                // No action is given here, so the side shows an empty label and only explains why
                // it cannot be used.
                if (!Session.HoldsObjectives)
                {
                    return new AsmtStripSide(string.Empty, "This review holds no goals, support or risks");
                }

                return new AsmtStripSide("Goals, support and risks", "Goals, support and risks",
                    () => Session.GoTo(new AssessmentPlace(AssessmentStep.Domain, null, Domain.LifeDomainId, DomainPart.Running, DomainPage.List, null, null)));
            }

            // From the Running part, the walk always leads back to this domain's Overview.
            return new AsmtStripSide("Overview", "Overview",
                () => Session.GoTo(new AssessmentPlace(AssessmentStep.Domain, null, Domain.LifeDomainId, DomainPart.Overview, DomainPage.List, null, null)));
        }
    }
}
