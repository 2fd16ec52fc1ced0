using Raldalio.Core.Enums;
using Raldalio.Core.Entities.Tenant.Users;
using System;
using System.Collections.Generic;

namespace Raldalio.Core.Entities.Tenant.Authorization
{
    /// <summary>
    /// Represents a team in the tenant's hierarchy
    /// </summary>
    public class Team
    {
        /// <summary>
        /// Unique identifier for the team
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The name of the team
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Type of team organization
        /// </summary>
        public TeamType TeamType { get; set; } = TeamType.Reporting;

        /// <summary>
        /// Indicates if the team is active
        /// </summary>
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Team description
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Parent team ID for hierarchical structure
        /// </summary>
        public int? ParentTeamId { get; set; }

        /// <summary>
        /// User ID of the team leader
        /// </summary>
        public int? TeamLeaderId { get; set; }

        /// <summary>
        /// Indicates if this is a system-reserved management team
        /// </summary>
        public bool IsSystemTeam { get; set; }

        /// <summary>
        /// Which management system team this is
        /// </summary>
        public SystemTeamRole SystemTeamRole { get; set; }

        /// <summary>
        /// The change-team dialog's order. No migration: 0 for every row, Name the tiebreak
        /// </summary>
        public int SortOrder { get; set; }

        /// <summary>
        /// The chartered badge: a key into the app's closed icon set, and two letters at most.
        /// The key only arrives via the closed BadgeIcons.Normalise. Both may be empty
        /// </summary>
        public string? IconId { get; set; }

        /// <summary>
        /// Four badge colours, stored so a palette change moves no one's badge.
        /// Empty IconId takes the fallback colour
        /// </summary>
        public string? ColorId { get; set; }
        /// <summary>
        /// At most two letters.
        /// </summary>
        public string? BadgeInitials { get; set; }

        /// <summary>
        /// The overrides badge switch
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// No migration: every current team takes the column's default null, meaning the
        /// service. Set on create to the acting user's team automatically. Only on a
        /// chartered team
        /// </summary>
        public int? HouseId { get; set; }

        /// <summary>
        /// A team stops and its stretch of history stays on record. Additional to CreatedAt and
        /// CreatedBy, which record being set up; IsActive is left to carry on meaning what it
        /// meant, because the visibility paths widen around it elsewhere. A system team is not
        /// archived; change the role instead
        /// </summary>
        public DateTime? ArchivedAt { get; set; }
        /// <summary>
        /// Set together with ArchivedAt and ArchiveReason; a system team is not archived.
        /// </summary>
        public int? ArchivedByUserId { get; set; }
        public string? ArchiveReason { get; set; }

        // Audit fields
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Team audit uses Guid user ids, while ArchivedByUserId is an int.
        /// </summary>
        public Guid CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public Guid? ModifiedBy { get; set; }
        /// <summary>
        /// Soft delete, separate from archiving.
        /// </summary>
        public bool IsDeleted { get; set; }
        public DateTime? DeletedAt { get; set; }
        public Guid? DeletedBy { get; set; }

        /// <summary>
        /// Navigation properties
        /// </summary>
        public virtual Team? ParentTeam { get; set; }
        /// <summary>
        /// Built from ParentTeamId.
        /// </summary>
        public virtual ICollection<Team> ChildTeams { get; set; } = new List<Team>();

        public virtual User? TeamLeader { get; set; }

        /// <summary>
        /// Who stopped the team. The column is a user id
        /// </summary>
        public virtual User? ArchivedByUser { get; set; }

        /// <summary>
        /// Includes inactive memberships; filter by IsActive when only current members matter.
        /// </summary>
        public virtual ICollection<TeamMember> Members { get; set; } = new List<TeamMember>();

        /// <summary>
        /// Teams this team can see (outgoing visibility grants)
        /// </summary>
        public virtual ICollection<TeamVisibilityGrant> VisibilityGrants { get; set; } = new List<TeamVisibilityGrant>();

        /// <summary>
        /// Teams that can see this team's profiles (incoming visibility grants)
        /// </summary>
        public virtual ICollection<TeamVisibilityGrant> GrantedVisibilityTo { get; set; } = new List<TeamVisibilityGrant>();
    }
}
