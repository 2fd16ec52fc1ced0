using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Teams;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Modules;
using Raldalio.Client.Teams;
using Raldalio.Core.Enums;
using Raldalio.Core.Modules;

namespace EvtaRel.UI.Teams;

/// <summary>The team centre's loaded state: who the viewer is, what they
/// manage, where they stand in the tree (some team they lead, or the system one),
/// and the team nodes.</summary>
public sealed class TeamsModel
{
    public TeamsAccess Access {get; private set;} = TeamsAccess.None;
    public int Rank {get; private set;}
    public bool ManagesStructure => Access.Structure;
    public bool ManagesMembers => Access.Members;
    public bool MayObserve => Access.Observe;
    public bool ManagesGrants => Access.Grants;
    public bool SeesFormer {get; private set;}
    public bool Rostered {get; private set;}
    public int MyUserId {get; private set;}

    /// <summary>The viewer's Modules surfaces — the Team page's
    /// Modules tab shows a team's grants as chips filtered to these.</summary>
    public ModuleSet Modules {get; private set;} = ModuleSet.Everything;

    /// <summary>
    /// Rank 2 or above is also the level at which system teams are flagged on their rows.
    /// </summary>
    public bool CanManage => Rank >= 2;
    public string MetaLine => TeamHierarchyRules.MetaLine(Rank, Rows.Count, LedTeamIds.Count);

    /// <summary>The teams the viewer belongs to — for the "Your team" tag.</summary>
    public HashSet<int> MyTeamIds {get; private set;} = new();

    /// <summary>The teams the viewer leads.</summary>
    public HashSet<int> LedTeamIds {get; private set;} = new();

    /// <summary>The teams the viewer observes — "view-only" marks them,
    /// so the card + Observe toggle can flip per action.</summary>
    public HashSet<int> ObservedTeamIds {get; private set;} = new();

    /// <summary>The role names whose authority level is Client — "Client"
    /// badges per card.</summary>
    private HashSet<string> _clientRoleNames =
        new(System.StringComparer.OrdinalIgnoreCase);

    public List<TeamNode> Rows {get; private set;} = new();

    /// <summary>The viewer's team access, and whether they may see former staff.</summary>
    public static (TeamsAccess Access, bool Former) ViewerOf(
        UserPermissionsDto permissions, ModuleLookups owners = null) => (
        TeamsAccess.For(permissions.IsAdministrator, permissions.HasPermission,
            ModuleSurfaces.SetOf(permissions), owners),
        ModuleSurfaces.May(permissions, "USERS_VIEW_TERMINATED", owners));

    /// <summary>
    /// Returns null when no row has that id.
    /// </summary>
    public TeamNode Find(int id) => Rows.FirstOrDefault(r => r.Id == id);

    /// <summary>Reads the viewer, their led teams and the full tree.</summary>
    public async Task LoadAsync(IRaldalioApiClient api)
    {
        Task<UserPermissionsDto> permissionsTask = api.GetCurrentUserPermissionsAsync();
        Task<List<TeamListDto>> ledTask = api.GetMyLedTeamsAsync();
        Task<List<TeamListDto>> mineTask = api.GetMyTeamsAsync();
        Task<List<TeamObservationDto>> observingTask = api.GetMyObservationsAsync();
        Task<List<RoleNameDto>> rolesTask = api.GetRoleNamesAsync();

        // The five reads do not depend on each other, so they run together; if any one fails,
        // WhenAll throws and no state below is assigned.
        await Task.WhenAll(permissionsTask, ledTask, mineTask, observingTask, rolesTask);   // independent

        UserPermissionsDto permissions = await permissionsTask;
        (Access, SeesFormer) = ViewerOf(permissions);
        Modules = ModuleSurfaces.SetOf(permissions);
        MyUserId = permissions.UserId;
        // Everything below that depends on "admin" means team management access, not the
        // IsAdministrator flag itself.
        bool admin = Access.ManagesTeams;
        List<TeamListDto> led = await ledTask;
        List<TeamListDto> mine = await mineTask;
        List<TeamObservationDto> observing = await observingTask;
        LedTeamIds = led.Select(t => t.Id).ToHashSet();
        // Inactive observations are dropped, so only live ones mark a team view-only.
        ObservedTeamIds = observing
            .Where(o => o.IsActive)
            .Select(o => o.TeamId).ToHashSet();

        // A team you *view* through Observation wears "view-only", not "Your
        // team" — only the teams you belong to are "yours".
        MyTeamIds = mine.Select(t => t.Id)
            .Where(id => !ObservedTeamIds.Contains(id)).ToHashSet();
        // A manager is everything; a non-admin is where they stand.
        Rank = TeamCentreRules.Rank(admin, LedTeamIds.Count);
        // A rostered position only counts for non-admins.
        Rostered = permissions.RosteredPosition && !admin;
        // Role names compare case-insensitively, so "client" and "Client" are the same role for
        // IsClientRole.
        _clientRoleNames = (await rolesTask)
            .Where(r => r.AuthorityLevel == AuthorityLevel.Client)
            .Select(r => r.RoleName).ToHashSet(System.StringComparer.OrdinalIgnoreCase);

        // The tree is read last; Rank and the team id sets must already be set because AddLevel
        // reads them for each row.
        await BuildTreeAsync(api);
    }

    /// <summary>Reads the root teams and every level of children beneath
    /// them, then flattens the whole tree into rows.</summary>
    public async Task BuildTreeAsync(IRaldalioApiClient api)
    {
        List<TeamColumnItemDto> roots = await api.GetRootTeamsAsync();
        var childrenOf = await ChildrenAsync(api, roots);

        var rows = new List<TeamNode>();
        AddLevel(roots, childrenOf, 0, rows, null);
        // Rows is replaced in one assignment after the full build, so readers never see a
        // half-filled list.
        Rows = rows;
    }

    /// <summary>Walks the visible teams breadth-first, reading each parent's
    /// direct children — level by level, concurrently — until no team in a
    /// level has children.</summary>
    private static async Task<Dictionary<int, List<TeamColumnItemDto>>> ChildrenAsync(
        IRaldalioApiClient api, List<TeamColumnItemDto> roots)
    {
        var childrenOf = new Dictionary<int, List<TeamColumnItemDto>>();
        // Only roots reporting HasChildren are queried, and duplicate ids are dropped so no parent
        // is fetched twice in one round.
        var level = roots.Where(t => t.HasChildren).DistinctBy(t => t.Id).ToList();
        while (level.Count > 0)
        {
            // One child read per parent in the level, all started before any is awaited, so a
            // level costs one round of concurrent calls.
            var reads = level.Select(t => api.GetChildTeamsAsync(t.Id)).ToList();
            await Task.WhenAll(reads);
            var next = new List<TeamColumnItemDto>();
            for (int i = 0; i < level.Count; i++)
            {
                // The reads are already complete after WhenAll; awaiting by index keeps each
                // result paired with level[i].
                List<TeamColumnItemDto> children = await reads[i];
                childrenOf[level[i].Id] = children;
                // Skipping ids already in childrenOf ends the walk if a team shows up again under
                // another parent, so a cycle cannot loop forever.
                next.AddRange(children.Where(c =>
                    c.HasChildren && !childrenOf.ContainsKey(c.Id)));
            }
            // Two parents in one level may return the same child; de-duplicating keeps it to a
            // single read next round.
            level = next.DistinctBy(t => t.Id).ToList();
        }
        return childrenOf;
    }

    /// <summary>Depth-first flatten, each sibling group alphabetised.</summary>
    private void AddLevel(List<TeamColumnItemDto> level,
        Dictionary<int, List<TeamColumnItemDto>> childrenOf, int depth,
        List<TeamNode> into, int? parentId)
    {
        // Siblings are sorted case-insensitively, so "alpha" and "Beta" order as a, B; depth and
        // parentId record the nesting the flat list loses.
        foreach (TeamColumnItemDto team in level.OrderBy(t => t.Name, System.StringComparer.OrdinalIgnoreCase))
        {
            into.Add(new TeamNode(team.Id, team.Name,
                TeamHierarchyRules.Badge(team.BadgeInitials, team.Name), depth, parentId,
                team.TeamLeaderName, team.StaffCount, team.ClientCount, team.ChildTeamCount,
                team.TeamType == TeamType.Client, team.IsSystemTeam && Rank >= 2,
                TeamHierarchyRules.YourTag(team.Id, LedTeamIds, MyTeamIds)));
            // A team whose children were never read has no entry here and is emitted as a leaf
            // rather than failing the lookup.
            if (team.HasChildren && childrenOf.TryGetValue(team.Id, out var kids))
            {
                AddLevel(kids, childrenOf, depth + 1, into, team.Id);
            }
        }
    }

    /// <summary>Whether a role name is a client-side role.</summary>
    public bool IsClientRole(string roleName) => roleName != null && _clientRoleNames.Contains(roleName);

    /// <summary>A just-confirmed observation updates the model's view of it, so
    /// the card and the Observe toggle follow without a reload.</summary>
    public void MarkObserving(int teamId) => ObservedTeamIds.Add(teamId);
    /// <summary>
    /// Removing an id that is not present does nothing, so repeated calls are harmless.
    /// </summary>
    public void MarkNotObserving(int teamId) => ObservedTeamIds.Remove(teamId);
}
