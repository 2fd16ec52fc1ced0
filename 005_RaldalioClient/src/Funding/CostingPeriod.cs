using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Funding;

/// <summary>The client side of <c>CostingRules.SpanOf</c>: it decides nothing itself, it just
/// gathers what it asks for from the page's own projections.</summary>
public static class CostingPeriod
{
    /// <summary>The end of the newest support claim that draws funding - a support
    /// purpose, drawing down funding, not an administration fee, and for more than
    /// nothing.</summary>
    public static DateTime? LastSupportClaimEnd(ServiceDocumentClaimsDto claims)
        => claims.SupportClaims
           .Where(c => c.FundingPurpose == FundingPurpose.Support
                    && c.DrawsDownFunding && !c.IsAdministrationFee && c.Amount > 0)
           .Select(c => (DateTime?)c.ClaimEndDate.Date)
           .Max();

    /// <summary>The span of the mode that was asked for.</summary>
    public static CostingSpan Of(CostingMode mode, DateTime? setFrom, int? setWeeks,
        ServiceDocumentClaimsDto claims, DateTime today)
        => CostingRules.SpanOf(mode, setFrom, setWeeks, today,
                               claims.StartDate, claims.EndDate,
                               LastSupportClaimEnd(claims));
}
