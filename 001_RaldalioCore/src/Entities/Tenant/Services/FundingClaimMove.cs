namespace Raldalio.Core.Entities.Tenant.Services;

/// <summary>
/// How a claim's budget amount was moved from one service document to another.
/// </summary>
public class FundingClaimMove
{
	public int Id { get; set; }

	public int ServiceClaimId { get; set; }

	/// <summary>
	/// The service document the amount was moved from.
	/// </summary>
	public int FromServiceDocumentId { get; set; }

	public int ToServiceDocumentId { get; set; }

	public decimal Amount { get; set; }

	public DateTime MovedAt { get; set; }

	public int? MovedBy { get; set; }

	public string Reason { get; set; } = string.Empty;
}
