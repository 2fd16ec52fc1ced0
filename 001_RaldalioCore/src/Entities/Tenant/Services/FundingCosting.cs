using Raldalio.Core.Funding;

namespace Raldalio.Core.Entities.Tenant.Services;

/// <summary>
/// A costing proposal for a service line. Several of these can hang off one
/// line; <see cref="Mode"/> says which approach its numbers come from.
/// </summary>
public class FundingCosting
{
	public int Id { get; set; }

	public int ServiceLineId { get; set; }

	/// <summary>
	/// The client this working belongs to.
	/// </summary>
	public int UserId { get; set; }

	/// <summary>
	/// A short title for the costing.
	/// </summary>
	public string Name { get; set; } = string.Empty;

	/// <summary>
	/// Free working notes.
	/// </summary>
	public string? Note { get; set; }

	/// <summary>
	/// Which approach the numbers come from.
	/// </summary>
	public CostingMode Mode { get; set; }

	/// <summary>
	/// Optional start of the period the costing covers.
	/// </summary>
	public DateTime? SetFrom { get; set; }

	/// <summary>
	/// Optional number of weeks the costing covers.
	/// </summary>
	public int? SetWeeks { get; set; }

	/// <summary>
	/// The total allocation.
	/// </summary>
	public decimal AnnualAllocation { get; set; }

	/// <summary>
	/// What portion goes to administration.
	/// </summary>
	public decimal AdminPercentage { get; set; }

	/// <summary>
	/// The extra margin kept on hand.
	/// </summary>
	public decimal BufferPercentage { get; set; }

	/// <summary>
	/// The costing's lines as entered.
	/// </summary>
	public virtual ICollection<FundingCostingLine> Lines  { get; set; } = [];

	public DateTime CreatedAt { get; set; }

	public int? CreatedBy { get; set; }

	/// <summary>
	/// Non-nullable, so this is set on creation as well as on edits.
	/// </summary>
	public DateTime ModifiedAt { get; set; }

	public int? ModifiedBy { get; set; }

	/// <summary>
	/// When the working was last copied.
	/// </summary>
	public DateTime? CopiedAt { get; set; }

	public int? CopiedBy { get; set; }

	public bool IsDeleted { get; set; }

	public DateTime? DeletedAt { get; set; }

	public int? DeletedBy { get; set; }
}
