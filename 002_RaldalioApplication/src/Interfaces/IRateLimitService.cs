using Raldalio.Application.DTOs.Admin;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The rate-limit margin: per (service type, limit type) a limit
/// per item, a limit per period with unit and period-start date, who defines the limit
/// (the scheme reference or the service provider), and the safety buffer. Edit logs on
/// the rate-limit item. The limits become condition 6 of the structured document context.
/// </summary>
public interface IRateLimitService
{
    /// <summary>Every saved limit, grouped by service type, with the limit-type reference.</summary>
    Task<RateLimitsDto> GetAsync();

    /// <summary>The limits for one (service type, limit type) -- null when none is saved.</summary>
    Task<RateLimitValuesDto?> ValuesAsync(int serviceTypeId, ServiceLimitType limitType);

    /// <summary>
    /// Save the limits for a pair (upsert). Returns the refreshed grid and the logged note
    /// (null when nothing changed).
    /// </summary>
    Task<(RateLimitsDto Grid, string? Logged)> SaveAsync(
        int serviceTypeId, ServiceLimitType limitType, SaveRateLimitRequest request);

    /// <summary>Remove a pair's limits, logged.</summary>
    Task<(RateLimitsDto Grid, string? Logged)> RemoveAsync(int serviceTypeId, ServiceLimitType limitType);
}
