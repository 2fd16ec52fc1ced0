using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// One entry in the ethnicity reference list, grouped under its level 1 group.
/// </summary>
public class EthnicityRef
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// A plain int, separate from Level1Group.
    /// </summary>
    public int Type { get; set; }
    public Ethnicity Level1Group { get; set; }
}
