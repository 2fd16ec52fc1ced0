using Raldalio.Application.DTOs.Services;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Funding Costings — the costing worksheet logic the old
/// server-rendered app ran off session state, rebuilt on the typed Total/Quantity/Units
/// columns and the Section 32 splits.
/// </summary>
public interface IFundingCostingService
{
    /// <summary>
    /// The costings on a service line, in the user's chosen order. Each one's hands and total are
    /// computed from its own rows — these figures are what the costing worksheet shows.
    /// </summary>
    Task<List<FundingCostingDto>> GetCostingsAsync(int serviceLineId);

    /// <summary>
    /// Creates a costing with its splits and rows in one transaction. The
    /// first costing on a line is the one they use; later ones are the seeded
    /// ordering's other choices and need taking as well.
    /// </summary>
    Task<int> CreateCostingAsync(int serviceLineId, SaveFundingCostingRequest request);

    /// <summary>
    /// Replaces a costing's splits and rows from the request. The same request shape is used for
    /// CreateCostingAsync, so the same rules on hands and total apply.
    /// </summary>
    Task UpdateCostingAsync(int costingId, SaveFundingCostingRequest request);

    /// <summary>
    /// Removes a costing and everything sheltering under it (a doubled wage was a row in the wrong
    /// table, not this button). Deleting the last one on a line leaves it without a costing at all, which is what the
    /// old app's Cancel was for.
    /// </summary>
    Task DeleteCostingAsync(int costingId);

    /// <summary>
    /// Copies a costing's rows into Planned Purchases. A copy that would not
    /// balance is refused rather than written.
    /// </summary>
    Task<CostingCopyOutcome> CopyToPlannedPurchasesAsync(int costingId);
}
