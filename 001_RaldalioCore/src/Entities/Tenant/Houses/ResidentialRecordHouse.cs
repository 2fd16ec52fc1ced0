using Raldalio.Core.Houses;

namespace Raldalio.Core.Entities.Tenant.Houses;

/// <summary>
/// Attaches one clinical or site register row to one house, as a link table rather than a
/// HouseId column on each register.
/// </summary>
public class ResidentialRecordHouse
{
    public int Id { get; set; }
    /// <summary>
    /// Names the register table that RecordId points into. Without Kind, the RecordId value is
    /// ambiguous.
    /// </summary>
    public SiteRecordKind Kind { get; set; }

    /// <summary>The row's own id, in the table named by Kind.</summary>
    public int RecordId { get; set; }
    /// <summary>
    /// One row per attachment. A record can be attached to more than one house by adding more rows.
    /// </summary>
    public int HouseId { get; set; }
    public DateTime CreatedAt { get; set; }

    /// <summary>Who attached the record.</summary>
    public int? CreatedBy { get; set; }
}
