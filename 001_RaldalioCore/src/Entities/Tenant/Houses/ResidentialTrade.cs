using Raldalio.Core.Houses;

namespace Raldalio.Core.Entities.Tenant.Houses;

/// <summary>The tradesperson for this house for one trade.</summary>
public class ResidentialTrade : HouseRecord
{
    public int HouseId { get; set; }
    public int TradeTypeId { get; set; }
    /// <summary>
    /// Required. Empty until it is filled, never null.
    /// </summary>
    public string CompanyName { get; set; } = "";
    public string? ContactName { get; set; }
    public string? ContactPhone { get; set; }

    /// <summary>The number to call out of hours.</summary>
    public string? EmergencyPhone { get; set; }
    /// <summary>
    /// Optional, like every contact field below it.
    /// </summary>
    public string? Email { get; set; }
    public string? Notes { get; set; }
}
