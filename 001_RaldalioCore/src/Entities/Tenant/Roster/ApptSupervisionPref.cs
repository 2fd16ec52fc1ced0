/*
 * Stores one manager's supervision view setting, keyed by UserId.
 */
namespace Raldalio.Core.Entities.Tenant.Roster;

// One row per manager.
public class ApptSupervisionPref
{
    public int UserId { get; set; }

    public bool HideApproved { get; set; }

    public DateTime ModifiedAt { get; set; }
}
