using System;
using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Core.Entities.Tenant.Authorization
{
    /// <summary>
    /// Represents a membership of a user in a team
    /// </summary>
    public class TeamMember
    {
        /// <summary>
        /// Unique identifier for the team member record
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// ID of the team
        /// </summary>
        public int TeamId { get; set; }

        /// <summary>
        /// The member's user id.
        /// </summary>
        public int UserId { get; set; }

        public DateTime JoinedAt { get; set; }

        public int AddedByUserId { get; set; }

        /// <summary>
        /// Indicates if the membership is active
        /// </summary>
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Indicates if this membership was auto-assigned by the system rather than explicitly added
        /// </summary>
        public bool IsAutoAssigned { get; set; }

        /// <summary>
        /// Left-at date. Stopping an active membership fills this in and holds the seat:
        /// IsActive goes false, the row stays, the remover is recorded. The login descent
        /// admits both states, so an inactive member carries what the membership shows. Joining
        /// back starts over
        /// </summary>
        public DateTime? LeftAt { get; set; }
        /// <summary>
        /// Set together with LeftAt when a membership is stopped; joining again starts a new
        /// membership.
        /// </summary>
        public int? RemovedByUserId { get; set; }

        /// <summary>
        /// Navigation properties
        /// </summary>
        public virtual Team Team { get; set; } = null!;
        public virtual Raldalio.Core.Entities.Tenant.Users.User User { get; set; } = null!;
    }
}
