/*
 * Two parts of a domain: overview and running.
 */
namespace EvtaRel.UI.Profile.Assessment;

public enum DomainPart
{
    Overview,
    Running,
}
