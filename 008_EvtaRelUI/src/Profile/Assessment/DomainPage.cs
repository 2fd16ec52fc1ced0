/*
 * Domain pages: the list, then goal, path, support need, routine and risk.
 */
namespace EvtaRel.UI.Profile.Assessment;

public enum DomainPage
{
    List,
    Goal,
    Path,
    SupportNeed,
    Routine,
    Risk,
}
