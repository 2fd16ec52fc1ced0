namespace Raldalio.Core.Roster;

/// <summary>
/// Where an own-services invoice is: sent, decided, or bounced (part-2D decisions D25.20,
/// Q25.13.2). The decisions are a row each, so re-approving after a send-back keeps
/// the history and the latest is the current answer.
/// </summary>
public enum OwnInvoiceState : byte
{
    /// <summary>
    /// Claimed is 4 and follows Approved.
    /// </summary>
    Sent = 1,
    Approved = 2,
    SentBack = 3,
    /// <summary>Paid and on the claim (5H6B, part-4 V23.10.3 replay-3 parts K and L, D90.7) — a
    /// manager marks it from Approved once it is claimed.</summary>
    Claimed = 4,
    AwaitingApproval = Sent,
    Issued = Sent,
    ReturnedForEdit = SentBack,
    Returned = SentBack,
}
