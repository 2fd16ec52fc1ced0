using System;
using System.Linq;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// A district within a region - the list an Address's district comes from, mirroring
/// the region list. A district knows its own region; an address
/// picks a district from the chosen region's list.
/// </summary>
public class District
{
    public int Id { get; set; }
    /// <summary>
    /// A district belongs to exactly one region, and addresses pick districts from the chosen
    /// region.
    /// </summary>
    public int RegionId { get; set; }
    public virtual Region? Region { get; set; }
    public string Name { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }

    /// <summary>Some councils have more than one kind of district - a ward for each of their duties - so the kind is kept beside the name.</summary>
    public DistrictType Type { get; set; } = DistrictType.District;

    public string Code { get; set; } = string.Empty;
    /// <summary>
    /// Turn a district off rather than delete it, since addresses refer to it by DistrictId.
    /// </summary>
    public bool IsActive { get; set; } = true;
}
