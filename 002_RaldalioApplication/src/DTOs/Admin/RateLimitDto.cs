using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Admin;

/// <summary>The rate-limit settings for the system and from each of the tenant's service types,
/// grouped by service type. A type counts as configured once any of its limits is set.</summary>
public class RateLimitsDto
{
    public List<RateLimitTypeDto> Types { get; set; } = new();
}

/// <summary>
/// One service type with its limits; the entry with ServiceTypeId 0 stands for the system level
/// rather than a real type.
/// </summary>
public class RateLimitTypeDto
{
    /// <summary>0 is the system level — the floor a tenant cannot be set below.</summary>
    public int ServiceTypeId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>How many service lines this type has; a type without any can have nothing
    /// delivered under it, which is why it may not be set.</summary>
    public int LineCount { get; set; }
    public List<RateLimitDto> Limits { get; set; } = new();
}

public class RateLimitDto
{
    /// <summary>
    /// One limit kind within a type; IsSet false means Min and Max carry no configured value for
    /// it.
    /// </summary>
    public ServiceLimitType LimitType { get; set; }
    public bool IsSet { get; set; }
    /// <summary>
    /// Min and Max are nullable here because an unset limit has none, unlike the save request where
    /// both are required.
    /// </summary>
    public decimal? Min { get; set; }
    public decimal? Max { get; set; }
    /// <summary>The ceiling the level above set, when it set one — the widest a tenant below may
    /// go. Always empty at the system level, which is why only the tenant can set an admin
    /// ceiling.</summary>
    public decimal? AdminMax { get; set; }
}

/// <summary>
/// Both bounds are always sent together, so saving one side means resending the other unchanged.
/// </summary>
public class SaveRateLimitRequest
{
    public decimal Min { get; set; }
    public decimal Max { get; set; }
    /// <summary>Omit to clear an admin ceiling. Only the tenant may set one.</summary>
    public decimal? AdminMax { get; set; }
}

/// <summary>The values that get used, so you can look for one that is clearly wrong and go remove
/// it where it is wrong.</summary>
public class RateLimitValuesDto
{
    /// <summary>
    /// A flat list of decimals with no link back to the type or limit kind each came from.
    /// </summary>
    public List<decimal> Values { get; set; } = new();
}
