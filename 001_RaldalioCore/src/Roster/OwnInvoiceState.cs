namespace Raldalio.Core.Roster;

/// <summary>
/// Where an own-services invoice is: sent, decided, or bounced.
/// The decisions are a row each, so re-approving after a send-back keeps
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
    /// <summary>Paid and on the claim — a
    /// manager marks it from Approved once it is claimed.</summary>
    Claimed = 4,
    AwaitingApproval = Sent,
    Issued = Sent,
    ReturnedForEdit = SentBack,
    Returned = SentBack,
}
