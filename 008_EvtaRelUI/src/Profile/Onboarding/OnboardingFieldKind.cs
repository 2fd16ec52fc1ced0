/*
 * Five onboarding field kinds: text, area, date, choice and tick.
 */
namespace EvtaRel.UI.Profile.Onboarding;

public enum OnboardingFieldKind
{
    Text,
    Area,
    Date,
    Choice,
    Tick,
}
