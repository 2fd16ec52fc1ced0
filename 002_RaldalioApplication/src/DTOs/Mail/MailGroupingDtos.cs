/*
 * Defines the data exchanged by the Mail settings page. MailSettingsDto is what the page is shown:
 * branches, head office teams, positions, teams, groups, offices and office groups, each with
 * staff counts. UpdateMailSettingsRequest is what Save sends back, built from smaller change and
 * key types. Some request lists start empty, while others are nullable with no initial value, so a
 * missing list arrives as null.
 */
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Mail
{
    /// <summary>
    /// A positional record holding a byte array. Record equality compares that array by reference,
    /// so two exports with equal bytes but separate arrays are not equal.
    /// </summary>
    public sealed record MailThreadExport(byte[] Bytes, string FileName, int Messages, int ReaderUserId);

    // ---- What the page is shown ----

    public class MailSettingsDto
    {
        public List<MailBranchDto> Branches { get; set; } = new();
        public List<MailHeadOfficeDto> HeadOffice { get; set; } = new();
        public List<MailPositionChoiceDto> Positions { get; set; } = new();
        public List<MailTeamChoiceDto> Teams { get; set; } = new();
        public List<MailGroupDto> Groups { get; set; } = new();
        /// <summary>
        /// GroupsReady and OfficesReady are flags sent next to their lists, separate from whether
        /// those lists have entries.
        /// </summary>
        public bool GroupsReady { get; set; }

        public List<MailOfficeChoiceDto> Offices { get; set; } = new();
        public bool OfficesReady { get; set; }
        public bool ClientsApart { get; set; }
        public List<MailOfficeGroupDto> OfficeGroups { get; set; } = new();
    }

    /// <summary>One entry of <see cref="MailSettingsDto.OfficeGroups"/>.</summary>
    public class MailOfficeGroupDto
    {
        public int OfficeId { get; set; }
        public string Office { get; set; } = string.Empty;
        /// <summary>
        /// A byte, matched by Kind in MailOfficeGroupKey. OfficeId and Kind together identify an
        /// office group in the request.
        /// </summary>
        public byte Kind { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Staff { get; set; }
        public bool Offered { get; set; }
        /// <summary>
        /// Nullable, so it stays null for most entries unless the producer fills it.
        /// </summary>
        public string? SameAs { get; set; }
    }

    public class MailGroupDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public List<int> TeamIds { get; set; } = new();
        public List<int> RoleIds { get; set; } = new();
        public List<int> OfficeIds { get; set; } = new();
        /// <summary>
        /// Groups are shown with people as MailPersonPickDto entries, but MailGroupChange sends
        /// them back as plain user ids.
        /// </summary>
        public List<MailPersonPickDto> People { get; set; } = new();
        public int Staff { get; set; }
    }

    // ---- The teams and branches to choose, and the jobs roles are chosen from ----

    public class MailTeamChoiceDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// ParentId and Under are nullable, so a team can have no parent.
        /// </summary>
        public int? ParentId { get; set; }
        public string? Under { get; set; }
        public int Staff { get; set; }
    }

    public class MailBranchDto
    {
        public int TeamId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string TeamName { get; set; } = string.Empty;
        public int Above { get; set; }
        public int Staff { get; set; }
    }

    public class MailHeadOfficeDto
    {
        public int TeamId { get; set; }
        public string TeamName { get; set; } = string.Empty;
        public int Staff { get; set; }
    }

    public class MailPositionChoiceDto
    {
        public int RoleId { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool NotOffered { get; set; }
        public int Band { get; set; }
        /// <summary>
        /// InManagers and InStaff sit alongside ManagerRoleIds and StaffRoleIds in the request.
        /// </summary>
        public bool InManagers { get; set; }
        public bool InStaff { get; set; }
    }

    public class MailOfficeChoiceDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Staff { get; set; }
    }

    // ---- The write ----

    /// <summary>What the Mail page sends when Save is pressed.</summary>
    public class UpdateMailSettingsRequest
    {
        /// <summary>
        /// These two lists and Branches start empty, so they are never null by default.
        /// </summary>
        public List<int> HeadOfficeTeamIds { get; set; } = new();
        public List<int> NotOfferedRoleIds { get; set; } = new();
        /// <summary>
        /// The nullable lists from here on have no initial value, so a missing list stays null and
        /// can be told apart from an empty one.
        /// </summary>
        public List<MailGroupChange>? Groups { get; set; }
        public List<int>? ManagerRoleIds { get; set; }
        public List<int>? StaffRoleIds { get; set; }
        public List<MailOfficeGroupKey>? OfficeGroupsOff { get; set; }
        public List<MailBranchChange> Branches { get; set; } = new();
        public bool ClientsApart { get; set; }
    }

    public class MailGroupChange
    {
        /// <summary>Set where the group already exists. Null adds a new one.</summary>
        public int? Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public List<int> TeamIds { get; set; } = new();
        public List<int> RoleIds { get; set; } = new();
        public List<int> OfficeIds { get; set; } = new();
        public List<int> UserIds { get; set; } = new();
    }

    /// <summary>
    /// Identifies one office group by office and byte kind. OfficeGroupsOff carries a list of these
    /// keys.
    /// </summary>
    public class MailOfficeGroupKey
    {
        public int OfficeId { get; set; }
        public byte Kind { get; set; }
    }

    public class MailBranchChange
    {
        /// <summary>
        /// Pairs a team id with a name. Branches in the request are sent as a list of these.
        /// </summary>
        public int TeamId { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
