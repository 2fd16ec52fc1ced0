using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>
/// One drawn-down line of a costing proposal.
/// </summary>
/// <remarks>
/// <see cref="Kind"/> decides which rate the name resolves to and which table is written.
/// </remarks>
public sealed record CostingLine(
    CostingLineKind Kind,
    string Name,
    PurchaseCategory Category = PurchaseCategory.Other,
    decimal Amount = 0m,
    PurchaseFrequency Frequency = PurchaseFrequency.Weekly,
    decimal Hours = 0m,
    // The rate an hours-based line was built at — 0 on a flat line.
    decimal Rate = 0m)
{
    /// <summary>
    /// Every kind except Expense is a support line.
    /// </summary>
    public bool IsSupport => Kind != CostingLineKind.Expense;
    public bool IsSleepover => CostingRules.IsSleepover(Kind);

    /// <summary>
    /// Whether the line kind is one the agency supplies, where a choice between two rates is a
    /// real choice — see <see cref="CostingRules.IsOurs"/>.
    /// </summary>
    public bool IsOurs => CostingRules.IsOurs(Kind);
}
