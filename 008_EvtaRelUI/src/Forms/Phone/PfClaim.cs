/*
 * Carries a claimed amount, an optional approved amount and its purpose.
 */
namespace EvtaRel.UI.Forms.Phone;

public sealed record PfClaim(decimal Claimed, decimal? Approved, string Purpose);
