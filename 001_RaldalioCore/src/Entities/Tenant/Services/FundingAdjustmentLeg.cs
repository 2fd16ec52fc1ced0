using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services;

/// <summary>
/// One side of a funding adjustment.
/// </summary>
public class FundingAdjustmentLeg
{
	public int Id { get; set; }

	public int AdjustmentId { get; set; }

	public virtual FundingAdjustment Adjustment { get; set; } = null!;

	public int ClientId { get; set; }

	public int? ServiceDocumentId { get; set; }

	public int? DepositId { get; set; }

	/// <summary>
	/// Signed: positive for support gaining, negative for losing.
	/// </summary>
	public decimal Amount { get; set; }

	public ClaimInvoiceStatus InvoiceStatus { get; set; }

	public int? InvoiceRunId { get; set; }

	/// <summary>
	/// Whether the leg takes funding away (a negative amount).
	/// </summary>
	public bool IsOutgoing => Amount < 0;
}
