using EvtaRel.UI.Profile;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// The domain step, which shows the part and page the session's place points at.
/// </summary>
public class AsmtDomainStep : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// The step reads Session on every render without a null check, so a missing Session fails on
    /// the first render.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter, Microsoft.AspNetCore.Components.EditorRequired]
    public AssessmentSession Session { get; set; } = null!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "asmt asmt-dom");
        // The part and page are named on the step.
        __builder.AddAttribute(2, "data-part", (object?)Session.Place.Part);
        __builder.AddAttribute(3, "data-page", (object?)Session.Place.Page);
        // The check runs before the part is read, so neither the overview nor a page opens for a
        // domain that is not on this assessment.
        if (Session.Domain(Session.Place.DomainId) is null)
        {
            // A domain that is no longer in this assessment is said plainly rather than losing its pages behind a default.
            __builder.AddMarkupContent(4, "<div class=\"emp\">This domain is not on this assessment.</div>");
            // Each early return closes the outer div first, keeping the element opened at the top
            // of the method balanced.
            __builder.CloseElement();
            return;
        }
        // The overview takes the whole part whatever page the place holds, so the page switch is
        // only reached outside the overview.
        if (Session.Place.Part == DomainPart.Overview)
        {
            // The contents of the domain.
            __builder.OpenComponent<DomainOverview>(5);
            __builder.AddComponentParameter(6, "Session", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AssessmentSession>(Session));
            __builder.CloseComponent();
            __builder.CloseElement();
            return;
        }
        switch (Session.Place.Page)
        {
            // Goal and support need both open the objective page, which goes by the session's
            // place to know which half to show.
            case DomainPage.Goal:
                // The preferred outcome is the first part of the objective's writing.
                __builder.OpenComponent<DomainObjectivePage>(7);
                __builder.AddComponentParameter(8, "Session", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AssessmentSession>(Session));
                __builder.CloseComponent();
                break;

            case DomainPage.SupportNeed:
                // The support need is the second part of the objective's writing.
                __builder.OpenComponent<DomainObjectivePage>(9);
                __builder.AddComponentParameter(10, "Session", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AssessmentSession>(Session));
                __builder.CloseComponent();
                break;

            case DomainPage.Path:
                // The steps to it.
                __builder.OpenComponent<DomainPathPage>(11);
                __builder.AddComponentParameter(12, "Session", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AssessmentSession>(Session));
                __builder.CloseComponent();
                break;

            case DomainPage.Routine:
                // The routines that work the path.
                __builder.OpenComponent<DomainRoutinePage>(13);
                __builder.AddComponentParameter(14, "Session", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AssessmentSession>(Session));
                __builder.CloseComponent();
                break;

            case DomainPage.Risk:
                // The risks around the routines.
                __builder.OpenComponent<DomainRiskPage>(15);
                __builder.AddComponentParameter(16, "Session", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AssessmentSession>(Session));
                __builder.CloseComponent();
                break;

            // Any page not named above, including one added later, falls to the running view
            // rather than rendering nothing.
            default:
                __builder.OpenComponent<DomainRunning>(17);
                __builder.AddComponentParameter(18, "Session", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AssessmentSession>(Session));
                __builder.CloseComponent();
                break;
        }
        __builder.CloseElement();
    }
}
