using Raldalio.Core.Houses;

namespace Raldalio.Core.Entities.Tenant.Houses;

/// <summary>
/// One entry code for a house, kept encrypted at rest.
/// </summary>
public class ResidentialCode : HouseRecord
{
    public int HouseId { get; set; }

    /// <summary>Which code slot of the house this is.</summary>
    public string SlotKey { get; set; } = "";

    /// <summary>The encrypted code.</summary>
    public string EncryptedValue { get; set; } = null!;
}
