using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Core.Entities.Tenant.Roster;

// A share of the roster — `OwnerId` shares what they can see with a
// coordinator (`TeamId`) or a colleague (`PersonId`), who see that
// roster read-only.
public class RosterShare
{
    /// <summary>
    /// Key of the share.
    /// </summary>
    public int Id { get; set; }

    // The person sharing
    public int OwnerId { get; set; }

    // The team the shared roster is seen through
    public int? TeamId { get; set; }

    // The colleague the roster is shared with
    public int? PersonId { get; set; }

    /// <summary>
    /// A share is active until EndedAt is set; ending it keeps the row.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }

    // When and by whom the share was stopped
    public DateTime? EndedAt { get; set; }
    public int? EndedBy { get; set; }
}
