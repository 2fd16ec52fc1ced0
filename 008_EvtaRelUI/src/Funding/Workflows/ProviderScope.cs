/*
 * Which provider part is in scope: legal, bank or contact.
 */
namespace EvtaRel.UI.Funding.Workflows;

public enum ProviderScope
{
    Legal,
    Bank,
    Contact,
}
