/*
 * One entered line of a costing proposal, kept in order by SortOrder, with a kind, name, purchase
 * category, amount, frequency, hours and rate.
 */
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Core.Entities.Tenant.Services;

/// <summary>
/// A line in a costing proposal.
/// </summary>
public class FundingCostingLine
{
	public int Id { get; set; }

	/// <summary>
	/// The costing this line belongs to.
	/// </summary>
	public int CostingId { get; set; }

	public int SortOrder { get; set; }

	public CostingLineKind Kind { get; set; }

	public string Name { get; set; } = string.Empty;

	public PurchaseCategory Category { get; set; }

	public decimal Amount { get; set; }

	public PurchaseFrequency Frequency { get; set; }

	public decimal Hours { get; set; }

	public decimal Rate { get; set; }
}
