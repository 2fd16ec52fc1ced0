/*
 * Seven assessment steps in declared order, from onboarding to review.
 */
namespace EvtaRel.UI.Profile.Assessment;

public enum AssessmentStep
{
    Onboarding,
    Notes,
    Setup,
    Switch,
    About,
    Domain,
    Review,
}
