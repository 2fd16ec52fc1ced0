namespace Raldalio.Application.DTOs.Funding;

/// <summary>A claim an uploaded file paid on top of one the bank account was
/// already about to be charged for — shown in the run's history, where it
/// happened, so retyping a run can't do it again unseen.</summary>
public class PaidTwiceClaimDto
{
    public int ClaimId { get; set; }
    /// <summary>
    /// Null when the double payment can't be tied to a run.
    /// </summary>
    public int? DirectCreditId { get; set; }
    public string? Reason { get; set; }
    /// <summary>
    /// The amount paid the second time, kept so the overpayment can be totalled.
    /// </summary>
    public decimal Amount { get; set; }
    public DateTime RecordedAt { get; set; }
    /// <summary>
    /// Who recorded it and when, so the double payment can be followed up.
    /// </summary>
    public string? RecordedBy { get; set; }
}
