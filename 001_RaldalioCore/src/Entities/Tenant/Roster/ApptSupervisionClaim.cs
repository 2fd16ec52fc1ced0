namespace Raldalio.Core.Entities.Tenant.Roster;

// One client under "Which Clients did you work on in your Shifts?"
public class ApptSupervisionClaim
{
    /// <summary>
    /// Key of the claim line.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Claims belong to one supervision and one staff member; several clients can share a
    /// supervision.
    /// </summary>
    public int SupervisionId { get; set; }
    public int StaffId { get; set; }
    public int ClientId { get; set; }

    // Quarter-hours
    public byte Quarters { get; set; }

    // The order the worker put them in
    public byte Position { get; set; }
}
