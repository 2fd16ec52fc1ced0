using Raldalio.Application.DTOs.Teams;

namespace Raldalio.Application.Interfaces;

public interface ITeamService
{
    /// <summary>
    /// Returns every team in the catalog.
    /// </summary>
    Task<List<TeamListDto>> GetAllTeamsAsync();
    /// <summary>
    /// Only the teams this user may see, unlike GetAllTeamsAsync, which returns the whole catalog.
    /// </summary>
    Task<List<TeamListDto>> GetVisibleTeamsAsync(int userId);
    Task<List<TeamTreeDto>> GetTeamTreeAsync();
    Task<TeamDetailDto?> GetTeamByIdAsync(int teamId);

    /// <summary>
    /// Every household whose venue keeps the team near them — records whose service region
    /// includes it. These records are permanent (region records, unlike a client record
    /// following a client), so the houses named here are the full locator answer. Only a SysAdmin
    /// can see them; everyone else gets an empty list.
    ///
    /// Takes the team id rather than the team, so the caller cannot pass a team resolved from
    /// another tenant and rely on the guard to reject it; the host holds the request.
    ///
    /// Restricted to clients with an open episode: a household whose last episode closed no
    /// longer uses the team, and the locator is a picker for teams in use.
    /// </summary>
    Task<List<string>> KeptByHousesAsync(int teamId);

    /// <summary>
    /// Creates a team. Returns the SQL-allocated TEAMID as a scalar so callers needing the new id
    /// (e.g. SystemTeamSeeder for IT_SYS_CFG) can capture it without a follow-up by-code lookup —
    /// integer ids are not derivable from the auto-generated code parameter.
    ///
    /// ReferenceDate must equal <c>ST_StaffProcs.TEAM_REF_DATE</c> so the unique index
    /// <c>IX_ST_STAFF_TEAMS_Staff_Team</c> on ST_StaffTeams (IME.TITLE.T_ID.DATE; IS.WORKER.…) stays
    /// unviolated. Two terminals in the same minute writing the default (sub-minute) value
    /// produce two byte-identical rows and collide; this canonical value closes that race.
    /// Inject the constant from the driving site — Application does not reference IOT.
    /// </summary>
    Task<int> CreateTeamAsync(CreateTeamRequest request, Guid createdBy);
    /// <summary>
    /// Updates and creations record the acting account as a Guid, while archive, move and
    /// membership operations take an int user id.
    /// </summary>
    Task UpdateTeamAsync(int teamId, UpdateTeamRequest request, Guid modifiedBy);
    /// <summary>
    /// A hard delete, separate from ArchiveTeamAsync, which takes the team out of use while keeping
    /// it.
    /// </summary>
    Task DeleteTeamAsync(int teamId);

    // Lifecycle — archive / unarchive (mirrors Specialty's SPC.DELETED pattern)
    Task ArchiveTeamAsync(int teamId, int archivedByUserId, string? reason = null);
    /// <summary>
    /// Restoring an archived team can also make it the primary team for the listed users; null
    /// leaves every primary team as it is.
    /// </summary>
    Task UnarchiveTeamAsync(int teamId, int unarchivedByUserId,
        List<int>? setAsPrimaryForUserIds = null);
    Task<List<TeamListDto>> GetArchivedTeamsAsync();
    Task<TeamListDto?> GetArchivedTeamByIdAsync(int teamId);

    // Cascade impact analysis (read-only — drives the AlertDialog confirmations)
    Task<TeamArchiveImpactDto> GetArchiveImpactAsync(int teamId);
    Task<TeamRestoreImpactDto> GetRestoreImpactAsync(int teamId);
    /// <summary>
    /// Works out what moving the team under this parent would change; a null parent means the team
    /// is detached to the top level, as in MoveTeamAsync.
    /// </summary>
    Task<TeamMoveImpactDto> GetMoveImpactAsync(int teamId, int? parentTeamId);

    // Move (re-parent) a team — sets PARENT_TEAM_ID. Null parentTeamId = detach to top level.
    Task MoveTeamAsync(int teamId, int? parentTeamId, string reason);
    /// <summary>
    /// Moves a member's primary team from this team to another team as one act by the performing
    /// user.
    /// </summary>
    Task ReassignPrimaryTeamAsync(int teamId, int userId, int newPrimaryTeamId, int performedByUserId);
    Task SetPrimaryTeamAsync(int teamId, int userId, int performedByUserId);

    // HR batch & membership operations
    Task<BatchUpdateMembersResult> BatchUpdateMembersAsync(int teamId, BatchUpdateMembersRequest request, int performedByUserId);
    Task AddMemberAsync(AddTeamMemberRequest request);
    Task RemoveMemberAsync(RemoveTeamMemberRequest request);
    /// <summary>
    /// Terminated users are left out unless includeTerminated is true.
    /// </summary>
    Task<List<TeamMemberDto>> GetAvailableUsersAsync(int teamId, bool includeTerminated = false);
    Task<TeamStatsDto> GetTeamStatsAsync();

    // Browse Teams (column navigation with full details)
    Task<List<TeamColumnItemDto>> GetRootTeamsAsync(int userId);
    /// <summary>
    /// One column in the browse view holds the children of a single parent team, seen as this user
    /// sees them.
    /// </summary>
    Task<List<TeamColumnItemDto>> GetChildTeamsAsync(int userId, int parentTeamId);
    Task<UserTeamRelationshipDto?> GetUserTeamRelationshipAsync(int userId, int teamId);

    // Team Observation (time-limited cross-team visibility)
    Task<TeamObservationDto> StartObservingAsync(int userId, StartObservingRequest request);
    /// <summary>
    /// Ends this user's observation of one team, keyed by user and team rather than by an
    /// observation id.
    /// </summary>
    Task StopObservingAsync(int userId, int teamId);
    Task<List<TeamObservationDto>> GetUserObservationsAsync(int userId);

    // Tree Navigation RPCs (teams grid left-panel tree mode)
    Task<List<TeamListDto>> GetUserTeamsAsync(int userId);       // All teams user is a member of
    Task<List<TeamListDto>> GetTeamsUserLeadsAsync(int userId);  // Teams where user is Conductor
    /// <summary>
    /// When visibleUserIds is given, the scope is narrowed to those people; null applies no such
    /// narrowing.
    /// </summary>
    Task<TeamScopeDto> GetTeamScopeAsync(int userId, IReadOnlyCollection<int>? visibleUserIds = null); // Combined teams user should see

    // Visibility Grants
    Task<List<VisibilityGrantDto>> GetAllVisibilityGrantsAsync();
    Task<VisibilityGrantStatsDto> GetVisibilityGrantStatsAsync();
    Task<VisibilityGrantDto> CreateVisibilityGrantAsync(CreateVisibilityGrantRequest request, Guid createdBy);
    /// <summary>
    /// Grants are keyed by an int id, while the person who creates one is recorded as a Guid
    /// account.
    /// </summary>
    Task DeleteVisibilityGrantAsync(int grantId);
}
