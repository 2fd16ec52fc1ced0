/*
 * What a claim decision covers: hold, deny, correct or advance.
 */
namespace EvtaRel.UI.Funding.Workflows;

public enum ClaimDecisionScope
{
    Hold,
    Deny,
    Correct,
    Advance,
}
