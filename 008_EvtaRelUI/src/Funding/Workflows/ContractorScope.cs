/*
 * Which contractor part is in scope: identity or contact details.
 */
namespace EvtaRel.UI.Funding.Workflows;

public enum ContractorScope
{
    Identity,
    Contact,
}
