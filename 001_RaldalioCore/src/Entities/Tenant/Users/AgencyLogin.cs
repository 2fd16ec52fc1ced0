namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>Current and end-dated kiosk on/off state per link.</summary>
public class AgencyLogin
{
    public int AgencyId { get; set; }
    public bool IsOn { get; set; }
    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }
    /// <summary>
    /// Null marks the current on/off state for the agency. Earlier states are kept, with their end
    /// dates.
    /// </summary>
    public DateTime? EndedAt { get; set; }
    public int? EndedBy { get; set; }
}
