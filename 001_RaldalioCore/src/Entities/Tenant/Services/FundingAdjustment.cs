using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services;

/// <summary>
/// A funding adjustment moving funding between pots.
/// </summary>
/// <remarks>
/// <para>
/// The legs belong to the adjustment so that both sides of a move are saved, and
/// deleted, as one thing - a move is never half done.
/// </para>
/// <para>
/// A positive leg is support gaining, a negative one losing.
/// </para>
/// </remarks>
public class FundingAdjustment
{
	public int Id { get; set; }

	public string Reference { get; set; } = string.Empty;

	public AdjustmentMovement Movement { get; set; }

	public DateTime EffectiveDate { get; set; }

	public int? ServiceClaimId { get; set; }

	/// <summary>
	/// The adjustment this one reverses, if it is a reversal.
	/// </summary>
	public int? ReversesAdjustmentId { get; set; }

	public string Reason { get; set; } = string.Empty;

	/// <summary>
	/// Both sides of a move live here so that they are saved and deleted together.
	/// </summary>
	public virtual ICollection<FundingAdjustmentLeg> Legs { get; set; } = new List<FundingAdjustmentLeg>();

	public DateTime CreatedAt { get; set; }

	public int? CreatedBy { get; set; }

	public bool IsDeleted { get; set; }

	public DateTime? DeletedAt { get; set; }

	public int? DeletedBy { get; set; }
}
