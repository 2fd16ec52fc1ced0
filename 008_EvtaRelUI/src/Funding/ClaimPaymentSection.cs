/*
 * The two sections of a claim payment: decision and details.
 */
namespace EvtaRel.UI.Funding;

public enum ClaimPaymentSection
{
    Decision,
    Details,
}
