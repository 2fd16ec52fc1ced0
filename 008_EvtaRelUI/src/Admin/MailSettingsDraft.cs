/*
 * Keeps an editable copy of the staff mail settings and turns its differences from what is stored
 * into one save request. Discard copies each part of Saved into private fields, and the Add,
 * Remove and Set methods change only those fields. The IsNew and Changed checks, and Changes,
 * compare the fields with Saved. MailRules decides whether a branch, head office or group edit is
 * allowed, both when it is made and again through Problem before saving. SaveAsync sends Request,
 * takes the returned settings as the new Saved, and calls Discard so the draft matches them.
 */
using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Mail;
using Raldalio.Core.Visibility;

namespace EvtaRel.UI.Admin;

/// <summary>
/// What staff can write to, as it stands on screen. Copying a record out and
/// choosing again would work for the button itself, but on a settings page
/// every change has to cancel and save the whole thing, and a draft keeps
/// that out of every component.
/// </summary>
public sealed class MailSettingsDraft
{
    /// <summary>
    /// Branches as edited. AddBranch replaces this list only after MailRules accepts the new one,
    /// so a refused branch leaves it as it was.
    /// </summary>
    private List<MailBranch> _branches = [];
    /// <summary>
    /// Team ids marked as head office teams. These are checked together with the branches against
    /// the team tree.
    /// </summary>
    private HashSet<int> _head = [];
    /// <summary>
    /// Role ids switched to not offered through a branch or head office.
    /// </summary>
    private HashSet<int> _notOffered = [];
    private bool _apart;

    /// <summary>
    /// Text the settings page shows. Some of it, such as ChooseTeam, TeamsHeading and NobodyYet, is
    /// also returned or built into lines by the methods below.
    /// </summary>
    public const string Title = "Skywire";

    public const string Intro = "Who staff can start a thread with. Everyone can write to the staff they can see. Here you can let them write to everyone in their branch too, and keep clients and staff apart.";

    public const string BranchesGroup = "Branches";
    public const string BranchesCaption = "Staff can always write to the staff they can see. A branch lets them write to everyone in their part of the organisation too. To make one, give it a name and choose the team at its top: the branch is that team and every team under it, such as a Community branch that starts at your service managers' team. People in a team above it, such as general managers, are in every branch under them, so they and the branch can write to each other.";
    public const string NoBranches = "No branches yet. Staff write only to the staff they can see.";
    public const string AddBranchLabel = "Add a branch";
    public const string BranchNameLabel = "Branch name";
    public const string BranchNamePlaceholder = "Such as Community";
    public const string BranchTopLabel = "Starts at team";
    public const string ChooseTopTeam = "Choose the team at its top";
    public const string HeadOfficeGroup = "Head office teams";
    public const string HeadOfficeCaption = "For a team that sits beside the branches rather than in one, such as Administration. It can write to every branch, and everyone in every branch can write to it. The teams under it are included.";
    public const string NoHeadOffice = "No head office teams.";
    public const string AddHeadOfficeLabel = "Add a head office team";
    public const string NotOfferedGroup = "Not offered through a branch";
    public const string NotOfferedCaption = "Switch a position on to keep its people out of the list for anyone who reaches them only through a branch or head office. People who can see them through their own teams can still write to them, and replies always work.";
    public const string ClientsGroup = "Clients";
    public const string ClientsApartName = "Keep clients and staff apart";
    public const string ClientsApartCaption = "Clients cannot start a thread with staff, and staff cannot start one with a client. Threads that clients and staff already share close: everyone on them can still read them, but nobody can write on them or add people.";
    public const string OfficeGroupsGroup = "Made for each office";
    public const string OfficeGroupsCaption = "Raldalio makes three groups for every office: its managers, its office staff and all of it. Each one switched on is offered under To in a new thread, under the office's name. Switch one off if nobody needs it, such as an office whose managers are its whole office staff.";
    public const string NoOffices = "No offices yet. Mark a meeting place as an office to have its groups made.";
    public const string OfficesNotYet = "These can be changed once Raldalio has been updated. Until then every office's groups are offered as they stand.";
    public const string TakesGroup = "What each one takes";
    public const string ManagersName = "Office managers";
    public const string ManagersCaption = "The positions in it. Each office's managers group is the people at that office who hold one of them.";
    public const string OfficeStaffName = "Office staff";
    public const string OfficeStaffCaption = "The positions in it. Each office's office staff group is the people at that office who hold one of them.";
    public const string EveryoneRule = "All of an office is always everyone who works from it.";
    public const string BandRule = "A new position goes in Office managers when it is in the Senior management or Management band, and in Office staff when it is in any band above Staff. Change it here if that is wrong.";
    public const string AddPosition = "Add a position";
    public const string FindPosition = "Find a position";
    public const string ByHand = "Added by hand";
    public const string NobodyYet = "Nobody here yet";
    public const string GroupsGroup = "Send groups";
    public const string GroupsCaption = "A group can be chosen under To in a new thread, which puts everyone in it there, one by one. Choose its teams and positions, and keep it to some offices if you like, such as the Service Managers at one office. An office on its own is everyone who works from it. People can be added by name too. Clients are never in a group, and a group never lets someone write to people they otherwise could not.";
    public const string NoGroups = "No groups yet. Staff can still choose a team under To.";
    public const string GroupsNotYet = "Groups can be made once Raldalio has been updated.";
    public const string AddGroupLabel = "Add a group";
    public const string GroupNameLabel = "Group name";
    public const string GroupNamePlaceholder = "Such as Service Managers, Albany";
    public const string GroupPartText = "Add a team, position or office";
    public const string FindGroupPart = "Find a team, position or office";
    public const string GroupPeopleSearch = "Add someone by name";
    public const string GroupPeopleLabel = "People added by name";
    public const string TeamsHeading = "Teams";
    public const string PositionsHeading = "Positions";
    public const string OfficesHeading = "Offices";
    public const string Edit = "Edit";
    public const string Done = "Done";
    public const string ChooseTeam = "Choose a team first.";
    public const string ChooseTeamTitle = "Choose a team";
    public const string FindTeam = "Find a team";
    public const string Add = "Add";
    public const string Cancel = "Cancel";
    public const string Remove = "Remove";

    public MailSettingsDraft(MailSettingsDto saved)
    {
        // Discard then fills every field from Saved, so the draft starts as a copy of what is
        // stored.
        Saved = saved ?? throw new ArgumentNullException(nameof(saved));

        Discard();
    }

    /// <summary>What is stored now, behind the rest.</summary>
    public MailSettingsDto Saved { get; private set; }

    public IReadOnlyList<MailBranch> Branches => _branches;

    /// <summary>
    /// Sorted case-insensitively by the name TeamName gives, into a new list on each read.
    /// </summary>
    public IReadOnlyList<int> HeadOffice =>
        _head.OrderBy(TeamName, StringComparer.OrdinalIgnoreCase).ToList();

    public bool ClientsApart => _apart;

    public bool NotOffered(int roleId) => _notOffered.Contains(roleId);

    /// <summary>
    /// Looks in Teams first, then in the saved branch and head office names, so a team that has
    /// left Teams but is still saved keeps its name. Otherwise it falls back to fixed text.
    /// </summary>
    public string TeamName(int teamId) =>
        Saved.Teams.FirstOrDefault(t => t.Id == teamId)?.Name
        ?? Saved.Branches.FirstOrDefault(b => b.TeamId == teamId)?.TeamName
        ?? Saved.HeadOffice.FirstOrDefault(h => h.TeamId == teamId)?.TeamName
        ?? "An archived team";

    /// <summary>The teams that could still be added as a branch.</summary>
    public IReadOnlyList<MailTeamChoiceDto> Unmarked =>
        Saved.Teams.Where(t => _branches.All(b => b.TeamId != t.Id)
            && !_head.Contains(t.Id)).ToList();

    /// <summary>Whether a branch is one that was just made.</summary>
    public bool BranchIsNew(int teamId) =>
        Saved.Branches.All(b => b.TeamId != teamId);

    /// <summary>
    /// Always false for a new branch, because no saved branch matches its team. Changes therefore
    /// counts a new branch only once.
    /// </summary>
    public bool BranchRenamed(MailBranch b) =>
        Saved.Branches.FirstOrDefault(s => s.TeamId == b.TeamId) is { } old
        && old.Name != b.Name;

    public bool HeadIsNew(int teamId) => Saved.HeadOffice.All(h => h.TeamId != teamId);

    /// <summary>
    /// Compares the saved flag with membership in the not-offered set. Changes calls it only for
    /// positions in Saved.Positions.
    /// </summary>
    public bool OfferChanged(int roleId) =>
        Saved.Positions.FirstOrDefault(p => p.RoleId == roleId)?.NotOffered
            != _notOffered.Contains(roleId);

    public bool ApartChanged => _apart != Saved.ClientsApart;

    public bool GroupIsNew(GroupDraft g) => g.Id is null;

    /// <summary>
    /// False for a group without an Id, and for one whose Id no longer matches a saved group, so
    /// GroupIsNew and this check never both count the same draft.
    /// </summary>
    public bool GroupChanged(GroupDraft g) =>
        g.Id is { } id && Saved.Groups.FirstOrDefault(s => s.Id == id) is { } saved
            && !Same(saved, g);

    private static bool Same(MailGroupDto saved, GroupDraft g)
    {
        // Id lists are compared after sorting, so order does not count but repeats do: [5, 3]
        // matches [3, 5], but [3, 3] does not match [3]. Names must match exactly, case included.
        return saved.Name == g.Name
            && saved.TeamIds.Order().SequenceEqual(g.Teams.Order())
            && saved.RoleIds.Order().SequenceEqual(g.Positions.Order())
            && saved.OfficeIds.Order().SequenceEqual(g.Offices.Order())
            && saved.People.Select(p => p.UserId).Order().SequenceEqual(
                g.People.Select(p => p.UserId).Order());
    }

    /// <summary>
    /// Each added or renamed branch counts once, and so does each saved branch gone from the draft.
    /// Head office teams, offer flags, new or edited groups and removed groups count the same way,
    /// and so does each office group whose offer differs. Client separation and each of the two
    /// takes lists count as one however much moved. Renaming one branch and removing another gives
    /// 2. At zero, Problem is null and SaveAsync does nothing.
    /// </summary>
    public int Changes =>
        _branches.Count(b => BranchIsNew(b.TeamId) || BranchRenamed(b))
        + Saved.Branches.Count(s => _branches.All(b => b.TeamId != s.TeamId))
        + _head.Count(HeadIsNew)
        + Saved.HeadOffice.Count(h => !_head.Contains(h.TeamId))
        + Saved.Positions.Count(p => OfferChanged(p.RoleId))
        + (ApartChanged ? 1 : 0)
        + _groups.Count(g => GroupIsNew(g) || GroupChanged(g))
        + Saved.Groups.Count(s => _groups.All(g => g.Id != s.Id))
        + (TakesChanged(MailOfficeKind.Managers) ? 1 : 0)
        + (TakesChanged(MailOfficeKind.Staff) ? 1 : 0)
        + Saved.OfficeGroups.Count(OfferedChanged);

    /// <summary>
    /// Returns null when the branch was added, or the text to show when it was not.
    /// </summary>
    public string? AddBranch(int? teamId, string name)
    {
        if (teamId is not { } id) return ChooseTeam;

        // A null name becomes empty and spaces are trimmed. Whether an empty name is allowed is
        // left to MailRules.
        var branch = name?.Trim() ?? string.Empty;

        // The candidate list has the new branch appended and is checked with the current head
        // office teams. _branches takes it only when there is no refusal.
        var next = _branches.Append(new MailBranch(id, branch)).ToList();

        var refusal = MailRules.BranchesRefusal(Tree(), next, _head);

        if (refusal is not null) return refusal;

        _branches = next;

        return null;
    }

    /// <summary>
    /// Removing is not checked here. Problem still checks the whole set before a save.
    /// </summary>
    public void RemoveBranch(int teamId) => _branches.RemoveAll(b => b.TeamId == teamId);

    public string? AddHeadOffice(int? teamId)
    {
        if (teamId is not { } id) return ChooseTeam;

        // The candidate set is checked first, and _head gains the id only when it is accepted. An
        // id already in the set is ignored by HashSet.Add.
        IReadOnlyCollection<int> next = [.. _head, id];
        var refusal = MailRules.BranchesRefusal(Tree(), _branches, next);

        if (refusal is not null) return refusal;

        _head.Add(id);

        return null;
    }

    public void RemoveHeadOffice(int teamId) => _head.Remove(teamId);

    public void SetNotOffered(int roleId, bool notOffered)
    {
        if (notOffered) _notOffered.Add(roleId);
        else _notOffered.Remove(roleId);
    }

    public void SetClientsApart(bool on) => _apart = on;

    /// <summary>
    /// Groups in the order they were put. Groups sorts them by name on each read, so a replaced
    /// group moving to the end does not show.
    /// </summary>
    private List<GroupDraft> _groups = [];

    public IReadOnlyList<GroupDraft> Groups => _groups.OrderBy(
        g => g.Name, StringComparer.OrdinalIgnoreCase).ToList();

    public bool GroupsReady => Saved.GroupsReady;

    /// <summary>A group not yet saved. Its key is what the page keys it by until one exists.</summary>
    public GroupDraft NewGroup() => new() { Key = $"new-{++_nextKey}" };

    /// <summary>
    /// Only ever counts up, and Discard does not reset it, so new keys are not reused within one
    /// draft. Saved groups use "saved-" keys, so the two kinds never clash.
    /// </summary>
    private int _nextKey;

    /// <summary>
    /// Adds a group, or replaces the one with the same Key. Putting an edited copy keyed "saved-7"
    /// drops the old "saved-7" and appends the copy. The name is trimmed on the object passed in,
    /// even when the put is refused.
    /// </summary>
    public string? PutGroup(GroupDraft group)
    {
        ArgumentNullException.ThrowIfNull(group);

        group.Name = group.Name?.Trim() ?? string.Empty;

        var next = _groups.Where(g => g.Key != group.Key).Append(group).ToList();

        // MailRules sees every group's name and rule together, so it can judge one group against
        // the others.
        var refusal = MailRules.GroupsRefusal(
            next.Select(g => (g.Name, g.Rule)).ToList());

        if (refusal is not null) return refusal;

        _groups = next;

        return null;
    }

    public void RemoveGroup(string key) => _groups.RemoveAll(g => g.Key == key);

    public bool OfficesReady => Saved.OfficesReady;

    public IReadOnlyList<MailOfficeGroupDto> OfficeGroups => Saved.OfficeGroups;

    /// <summary>
    /// Counts distinct office ids, because each office has several groups, one for each kind.
    /// </summary>
    public int Offices => Saved.OfficeGroups.Select(g => g.OfficeId).Distinct().Count();

    /// <summary>
    /// An office group is on unless its office and kind pair is in _off.
    /// </summary>
    public bool Offered(MailOfficeGroupDto g) => !_off.Contains((g.OfficeId, g.Kind));

    public bool OfferedChanged(MailOfficeGroupDto g) => Offered(g) != g.Offered;

    public void SetOffered(MailOfficeGroupDto g, bool on)
    {
        if (on) _off.Remove((g.OfficeId, g.Kind));
        else _off.Add((g.OfficeId, g.Kind));
    }

    /// <summary>
    /// Role ids whose positions each office's managers group and office staff group take.
    /// </summary>
    private HashSet<int> _managers = [];
    private HashSet<int> _officeStaff = [];

    /// <summary>
    /// Office and kind pairs of office groups switched off.
    /// </summary>
    private HashSet<(int OfficeId, byte Kind)> _off = [];

    /// <summary>
    /// Only positions in Saved.Positions are listed, in their saved order.
    /// </summary>
    public IReadOnlyList<MailPositionChoiceDto> Takes(MailOfficeKind kind) =>
        Saved.Positions.Where(p => TakesSet(kind).Contains(p.RoleId)).ToList();

    public IReadOnlyList<MailPositionChoiceDto> NotTaken(MailOfficeKind kind) =>
        Saved.Positions.Where(p => !TakesSet(kind).Contains(p.RoleId)).ToList();

    public void SetTakes(MailOfficeKind kind, int roleId, bool on)
    {
        if (on) TakesSet(kind).Add(roleId);
        else TakesSet(kind).Remove(roleId);
    }

    /// <summary>
    /// A set comparison, so the order in which positions were switched does not matter.
    /// </summary>
    public bool TakesChanged(MailOfficeKind kind) =>
        !TakesSet(kind).SetEquals(SavedTakes(kind));

    /// <summary>Whether it is here although its band does not say so.</summary>
    public bool TakenByHand(MailOfficeKind kind, MailPositionChoiceDto p)
    {
        // A position counts as added by hand when it is in the set although OfficeBandIn says its
        // band, cast to AuthorityLevel, does not belong there.
        return TakesSet(kind).Contains(p.RoleId)
            && !MailRules.OfficeBandIn(kind, (AuthorityLevel)p.Band);
    }

    /// <summary>Those that were in but have been taken out again.</summary>
    public IReadOnlyList<MailPositionChoiceDto> TakenOut(MailOfficeKind kind)
    {
        // The reverse of TakenByHand: positions whose band belongs there but which are not in the
        // set.
        return Saved.Positions
            .Where(p => !TakesSet(kind).Contains(p.RoleId)
                && MailRules.OfficeBandIn(kind, (AuthorityLevel)p.Band))
            .ToList();
    }

    /// <summary>
    /// Joins each office group of that kind as its name followed by its count, separated by " · ".
    /// </summary>
    public string OfficeCounts(MailOfficeKind kind) =>
        string.Join(" · ", Saved.OfficeGroups
            .Where(g => g.Kind == (int)kind)
            .Select(g => $"{g.Name} {g.Staff}"));

    public static string OfficeGroupLine(MailOfficeGroupDto g)
    {
        // With Staff 0 the line is NobodyYet. With Staff 3 and no SameAs it is "3 staff now".
        var people = g.Staff == 0 ? NobodyYet : $"{People(g.Staff)} now";

        return g.SameAs is { } same ? $"{people} · the same people as {same}" : people;
    }

    /// <summary>
    /// Any kind other than Managers maps to the office staff set.
    /// </summary>
    private HashSet<int> TakesSet(MailOfficeKind kind) =>
        kind == MailOfficeKind.Managers ? _managers : _officeStaff;

    /// <summary>
    /// Rebuilt from the saved InManagers or InStaff flags on each call.
    /// </summary>
    private HashSet<int> SavedTakes(MailOfficeKind kind) =>
        Saved.Positions.Where(p => kind == MailOfficeKind.Managers ? p.InManagers : p.InStaff)
            .Select(p => p.RoleId).ToHashSet();

    public string PositionName(int roleId) =>
        Saved.Positions.FirstOrDefault(p => p.RoleId == roleId)?.Name ?? "A removed position";

    public string OfficeName(int officeId) =>
        Saved.Offices.FirstOrDefault(o => o.Id == officeId)?.Name ?? "A removed office";

    /// <summary>
    /// For one team "Care" and two offices with OfficesAlone false, the line is "Team Care · Only
    /// at" followed by both office names.
    /// </summary>
    public string GroupLine(GroupDraft g)
    {
        var parts = new List<string>();

        if (g.Teams.Count > 0)
            parts.Add(Listed(g.Teams.Count == 1 ? "Team" : TeamsHeading,
                g.Teams.Select(TeamName)));

        if (g.Positions.Count > 0)
            parts.Add(Listed(g.Positions.Count == 1 ? "Position" : PositionsHeading,
                g.Positions.Select(PositionName)));

        // OfficesAlone picks the wording: "Everyone at" the offices, or "Only at" them when other
        // parts narrow the group.
        if (g.Offices.Count > 0)
            parts.Add(g.Rule.OfficesAlone
                ? Listed("Everyone at", g.Offices.Select(OfficeName))
                : Listed("Only at", g.Offices.Select(OfficeName)));

        if (g.People.Count > 0)
            parts.Add(g.People.Count == 1 ? "Also " + g.People[0].Name
                : $"Also {g.People.Count} people chosen by name");

        // The head count is added only for a saved group left unedited, because saved.Staff
        // describes the stored version.
        if (g.Id is int id && !GroupChanged(g)
            && Saved.Groups.FirstOrDefault(s => s.Id == id) is { } saved)
            parts.Add(People(saved.Staff) + " now");

        return string.Join(" · ", parts);
    }

    private static string Listed(string lead, IEnumerable<string> names) =>
        lead + " " + string.Join(", ", names);

    /// <summary>Why nothing can be saved, or nothing.</summary>
    public string? Problem => Changes == 0 ? null
        : MailRules.BranchesRefusal(Tree(), _branches, _head)
            ?? MailRules.GroupsRefusal(_groups.Select(g => (g.Name, g.Rule)).ToList());

    /// <summary>Back to what is stored.</summary>
    public void Discard()
    {
        // Copies into new objects and lists, so edits to the draft's lists leave those in Saved
        // untouched.
        _branches = Saved.Branches.Select(b => new MailBranch(b.TeamId, b.Name)).ToList();
        _head = Saved.HeadOffice.Select(h => h.TeamId).ToHashSet();
        _notOffered = Saved.Positions.Where(p => p.NotOffered).Select(p => p.RoleId).ToHashSet();
        _apart = Saved.ClientsApart;
        // Saved groups are keyed "saved-{Id}", which PutGroup and RemoveGroup match on.
        _groups = Saved.Groups.Select(g => new GroupDraft
        {
            Id = g.Id,
            Key = $"saved-{g.Id}",
            Name = g.Name,
            Teams = g.TeamIds.ToList(),
            Positions = g.RoleIds.ToList(),
            Offices = g.OfficeIds.ToList(),
            People = g.People.ToList(),
        }).ToList();
        _managers = SavedTakes(MailOfficeKind.Managers);
        _officeStaff = SavedTakes(MailOfficeKind.Staff);
        // Only office groups stored as off go in. Every other group reads as offered.
        _off = Saved.OfficeGroups.Where(g => !g.Offered)
            .Select(g => (g.OfficeId, g.Kind)).ToHashSet();
    }

    /// <summary>
    /// Branches, head office teams, not-offered roles and client separation are always sent in
    /// full. Groups are sent when Saved.GroupsReady is set or the draft holds any; otherwise the
    /// field is null. Takes lists and switched-off office groups are sent only when they differ
    /// from Saved, and are null otherwise.
    /// </summary>
    public UpdateMailSettingsRequest Request() => new()
    {
        Branches = _branches.Select(b => new MailBranchChange
        {
            TeamId = b.TeamId,
            Name = b.Name,
        }).ToList(),
        HeadOfficeTeamIds = _head.ToList(),
        NotOfferedRoleIds = _notOffered.ToList(),
        ClientsApart = _apart,
        Groups = Saved.GroupsReady || _groups.Count > 0
            ? _groups.Select(g => new MailGroupChange
            {
                Id = g.Id,
                Name = g.Name,
                TeamIds = g.Teams.ToList(),
                RoleIds = g.Positions.ToList(),
                OfficeIds = g.Offices.ToList(),
                UserIds = g.People.Select(p => p.UserId).ToList(),
            }).ToList()
            : null,
        ManagerRoleIds = TakesChanged(MailOfficeKind.Managers) ? _managers.ToList() : null,
        StaffRoleIds = TakesChanged(MailOfficeKind.Staff) ? _officeStaff.ToList() : null,
        OfficeGroupsOff = Saved.OfficeGroups.Any(OfferedChanged)
            ? _off.Select(o => new MailOfficeGroupKey { OfficeId = o.OfficeId, Kind = o.Kind }).ToList()
            : null,
    };

    /// <summary>
    /// Throws InvalidOperationException with the Problem text when MailRules refuses the draft. If
    /// the API call throws, Saved and the draft stay as they were, because the assignment never
    /// happens.
    /// </summary>
    public async Task SaveAsync(IRaldalioApiClient api)
    {
        ArgumentNullException.ThrowIfNull(api);

        if (Changes == 0) return;

        if (Problem is { } problem)
            throw new InvalidOperationException(problem);

        Saved = await api.SaveMailSettingsAsync(Request());

        // Discard rebuilds the draft from what came back, so new groups pick up the stored Ids and
        // keys found there.
        Discard();
    }

    /// <summary>
    /// Built fresh on each call from Saved.Teams with their parent links.
    /// </summary>
    private TeamTree Tree() => new(
        Saved.Teams.Select(t => new TeamTree.Node(t.Id, t.ParentId, true, null)));

    /// <summary>
    /// ["A"] gives "A is in the band…" and ["A", "B", "C"] gives "A, B and C are in the band…". An
    /// empty list gives null.
    /// </summary>
    public static string? TakenOutLine(IReadOnlyList<MailPositionChoiceDto> taken) => taken.Count switch
    {
        0 => null,
        1 => taken[0].Name + " is in the band for it but was taken out.",
        _ => string.Join(", ", taken.Take(taken.Count - 1).Select(t => t.Name))
            + " and " + taken[^1].Name + " are in the band for it but were taken out.",
    };

    /// <summary>What is below the team, in words the administrator can read.</summary>
    public string BranchLine(MailBranch b)
    {
        // The staff count comes from the saved branch first, then from the team itself, and falls
        // back to 0.
        var saved = Saved.Branches.FirstOrDefault(s => s.TeamId == b.TeamId);

        var staff = saved?.Staff
            ?? Saved.Teams.FirstOrDefault(t => t.Id == b.TeamId)?.Staff
            ?? 0;

        var line = $"Starts at {TeamName(b.TeamId)}, with every team under it · "
            + People(staff);

        var above = TeamsAbove(b.TeamId);

        if (above.Count == 0) return line;

        // One team above gives its name. Three give "X, Y and Z", nearest first.
        var names = above.Count == 1 ? above[0]
            : $"{string.Join(", ", above.Take(above.Count - 1))} and {above[^1]}";

        // Only a saved branch can carry a count of the people above it. A new one gets the wording
        // without a number.
        return saved?.Above is { } people
            ? $"{line} · also {People(people)} above it, in {names}"
            : $"{line} · also the people above it, in {names}";
    }

    /// <summary>The teams above this one, nearest first, from what is saved.</summary>
    private List<string> TeamsAbove(int teamId)
    {
        // Walks ParentId up from the team. With team 9 under 4 and 4 under 1, the names of 4 and
        // then 1 are returned. The seen set stops the walk if parent links loop, and a parent
        // missing from Teams ends it.
        var teams = Saved.Teams.ToDictionary(t => t.Id);
        var names = new List<string>();
        var seen = new HashSet<int> { teamId };
        var above = teams.TryGetValue(teamId, out var t) ? t.ParentId : null;

        while (above is { } id && seen.Add(id) && teams.TryGetValue(id, out var at))
        {
            names.Add(at.Name);
            above = at.ParentId;
        }

        return names;
    }

    public string HeadLine(int teamId)
    {
        // Same fallback as BranchLine: the saved head office count, then the team's count, then 0.
        var staff = Saved.HeadOffice.FirstOrDefault(h => h.TeamId == teamId)?.Staff
            ?? Saved.Teams.FirstOrDefault(t => t.Id == teamId)?.Staff
            ?? 0;

        return "With every team under it · " + People(staff)
            + " · reaches every branch";
    }

    public static string TeamNote(MailTeamChoiceDto t) =>
        t.Under is { } parent
            ? $"Under {parent} · {People(t.Staff)}"
            : People(t.Staff);

    /// <summary>
    /// Only 1 takes the singular. 0 reads "0 staff".
    /// </summary>
    public static string People(int n) => n == 1 ? "1 staff member" : $"{n} staff";

    public static string OfficeNote(MailOfficeChoiceDto o) =>
        o.Staff == 0 ? "No staff recorded here yet" : People(o.Staff);

    /// <summary>
    /// A send group as the page edits it. Id stays null until the group is stored, and Key is the
    /// identity that PutGroup and RemoveGroup match on.
    /// </summary>
    public sealed class GroupDraft
    {
        public int? Id { get; init; }
        public string Key { get; init; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public List<int> Teams { get; set; } = [];
        public List<int> Positions { get; set; } = [];
        public List<int> Offices { get; set; } = [];
        public List<MailPersonPickDto> People { get; set; } = [];

        /// <summary>
        /// Built fresh from the lists on each read. People adds only their user ids.
        /// </summary>
        public MailGroupRule Rule => new(Teams, Positions, Offices, People.Select(p => p.UserId).ToList());

        /// <summary>
        /// New lists, so a copy can be edited and abandoned without touching the group in the draft
        /// until it goes through PutGroup.
        /// </summary>
        public GroupDraft Copy() => new()
        {
            Id = Id,
            Key = Key,
            Name = Name,
            Teams = Teams.ToList(),
            Positions = Positions.ToList(),
            Offices = Offices.ToList(),
            People = People.ToList(),
        };
    }
}
