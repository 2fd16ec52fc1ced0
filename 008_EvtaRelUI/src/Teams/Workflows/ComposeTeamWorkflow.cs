using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// The clone, merge and split workflows. Each is started with the team, and every step is reported as it
/// happens rather than asserted afterwards — the sharpest risk here is that a move succeeds halfway.
///
/// <para><b>Ordering is the point.</b> Creating the new team comes first and is verified before anything
/// else happens, so a failure leaves people in two teams rather than none. Archiving a merge source comes
/// last, and only after everyone has moved out of it.</para>
/// </summary>
public sealed class ComposeTeamWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly TeamsModel _model;
    private readonly Dictionary<int, List<TeamMemberDto>> _membersOf = [];

    private readonly IReadOnlyList<TeamOption> _teams;
    private readonly HashSet<int> _picked = [];
    private int? _sourceLeaderId;
    private bool _seeded;

    #region State

    public IReadOnlyList<TeamOption> Teams { get; private set; } = [];
    public string TeamSearch { get; private set; } = string.Empty;

    public IReadOnlyList<ComposeMember> Members { get; private set; } = [];
    public string MemberSearch { get; private set; } = string.Empty;
    // MUTABLE LIST, FILTERED COPY. ALL is the truth — a member picked in one search must still be picked
    // in another, so toggling writes ALL.IsPicked and rebuilds the view. Filtering Members in place would
    // lose every unticked person the moment the search box changed.
    private List<ComposeMember> _allMembers = [];
    public bool MoveOutOfSource { get; private set; } = true;

    public string Name { get; private set; } = string.Empty;
    public string Description { get; private set; } = string.Empty;
    public TeamType TeamType { get; private set; } = TeamType.Reporting;
    public int? ParentId { get; private set; }
    public IReadOnlyList<TeamOption> Parents => _teams;
    public IReadOnlyList<LeaderOption> Leaders { get; private set; } = [];
    public bool LeadersLoading { get; private set; } = true;
    public string LeaderSearch { get; private set; } = string.Empty;
    public LeaderOption? Leader { get; private set; }
    public string? LeaderHint { get; private set; }
    // MUTABLE LIST, FILTERED COPY — same reason as _allMembers. Picked things stay visible.
    private List<LeaderOption> _allLeaders = [];

    public IReadOnlyList<ComposeSource> Sources { get; private set; } = [];

    public IReadOnlyList<SummaryLine> Summary { get; private set; } = [];
    public IReadOnlyList<string> WillLines { get; private set; } = [];
    public string WillTitle { get; private set; } = "On create";
    public string? CheckLine { get; private set; }
    public string? Outcome { get; private set; }

    #endregion

    #region Lifecycle

    public ComposeTeamWorkflow(IRaldalioApiClient api, TeamsModel model, IReadOnlyList<TeamOption> teams,
        ComposeMode mode, int? preselectedTeamId)
    {
        _api = api;
        _model = model;
        _teams = teams;
        Mode = mode;

        // A clone or a split starts from a team already open. A merge cannot — there is always more than
        // one source, picked on its own step — so a preselection there is deliberately ignored rather
        // than taken as though it were a decision about the others.
        if (mode != ComposeMode.Merge && preselectedTeamId is { } id
            && teams.Any(t => t.Id == id)) _picked.Add(id);

        RebuildTeams();
        // Loading leaders is fire-and-forget. Failures go to Failure in the method's own catch,
        // and LeadersLoading clears when it ends either way.
        _ = LoadLeadersAsync();
    }

    #endregion

    #region Navigation

    public ComposeMode Mode { get; }
    public override string Title => Mode switch
    {
        ComposeMode.Clone => "Clone a team",
        ComposeMode.Merge => "Merge teams",
        _ => "Split a team",
    };

    public override IReadOnlyList<string> StepNames => Mode switch
    {
        ComposeMode.Clone => ["Pick the team", "What travels", "The new team", "Review"],
        ComposeMode.Merge => ["Pick the teams", "The new team", "The sources", "Review"],
        _ => ["Pick the team", "Who moves", "The new team", "Review"],
    };

    public override string FinishLabel => Mode switch
    {
        ComposeMode.Clone => "Create the clone",
        ComposeMode.Merge => "Merge the teams",
        _ => "Split the team",
    };

    public bool IsPick => Step == 1;
    public bool IsMultiPick => Mode == ComposeMode.Merge;
    public override bool Fill => Step < TotalSteps;
    public bool IsCloneOptions => Mode == ComposeMode.Clone && Step == 2;
    public bool IsSplitMovers => Mode == ComposeMode.Split && Step == 2;
    public bool IsDetails => Mode == ComposeMode.Merge ? Step == 2 : Step == 3;
    public bool IsMergeSources => Mode == ComposeMode.Merge && Step == 3;
    public bool IsReview => Step == TotalSteps;

    public override string Rule => Step == 1
        ? PickHint
        : IsCloneOptions ? "A clone copies shape, never records. Client details, alerts and plans belong to the person, not the team."
        : IsSplitMovers ? "Nothing is written until the last step. Terminated people are listed so the split does not silently drop them."
        : IsDetails ? "The new team is created first and filled before anything is taken away, so a failure part-way leaves people in two teams rather than none."
        : IsMergeSources ? "A source is archived only AFTER everyone has moved, and anyone whose primary team it was is repointed at the merged team first."
        : "Each step is reported as it happens. A half-done merge says so and leaves both teams named.";

    public string PickHint => Mode switch
    {
        ComposeMode.Merge => "Two or more. Merging makes one new team holding everyone from the teams you pick — it does not delete anything on its own.",
        ComposeMode.Split => "Splitting takes some of a team's members into a new team. The original team stays, minus whoever moves.",
        _ => "Cloning copies the shape of a team: its type, where it sits and, if you choose, the teams under it and its members. It never copies client records.",
    };

    /// <summary>
    /// A merge needs two or more sources and the others need exactly one. The clone options and
    /// merge sources steps always allow moving on.
    /// </summary>
    public override bool CanNext => IsPick ? (IsMultiPick ? _picked.Count >= 2 : _picked.Count == 1)
        : IsSplitMovers ? MovingCount > 0
        : IsCloneOptions || IsMergeSources || (Name.Trim().Length > 0 && Leader != null);

    public override bool IsDirty => _picked.Count > 0 || Name.Trim().Length > 0;

    public override string DiscardLine => "Nothing has been created or moved. Your choices haven't been saved.";

    #endregion

    #region The pick step

    public bool IsPicked(int id) => _picked.Contains(id);
    public int PickedCount => _picked.Count;

    private TeamOption? Source => _teams.FirstOrDefault(t => _picked.Contains(t.Id));
    private List<TeamOption> Picked => _teams.Where(t => _picked.Contains(t.Id)).ToList();
    public string? SourceName => Source?.Name;

    public void Pick(TeamOption team)
    {
        if (IsMultiPick)
        {
            // Remove returns false when the team was not picked, so one call toggles it in or out.
            if (!_picked.Remove(team.Id)) _picked.Add(team.Id);
        }
        else { _picked.Clear(); _picked.Add(team.Id); }

        // PICKING CHANGES EVERY DEFAULT. Seeding the name from one source would be wrong the moment a
        // second team is added, and a half-filled merge would still have that source's name on it.
        _seeded = false;
        RebuildTeams();
        Notify();
    }

    public void SetTeamSearch(string value) { TeamSearch = value; RebuildTeams(); Notify(); }

    private void RebuildTeams() => Teams = _teams
        .Where(t => _picked.Contains(t.Id) || WfWorkflow.Matches(TeamSearch.Trim(), t.Name, t.LeaderName))
        .ToList();

    #endregion

    #region Clone options

    public bool CloneChildren { get; private set; }
    public CloneMembers CopyMembers { get; private set; }
    public bool MakePrimary { get; private set; }

    /// <summary>How many copies there will be, which depends on the choice and so must be stated rather
    /// than worked out by the reader.</summary>
    public string CloneScopeLine
    {
        get
        {
            var source = Source;
            return source is null ? string.Empty
                : $"{source.Name} has {(source.ChildCount == 1 ? "1 team under it" : $"{source.ChildCount} teams under it")} and {source.MemberCount} members.";
        }
    }

    public string CloneChildrenLine
    {
        get
        {
            var source = Source;
            return source is null || source.ChildCount == 0 ? "This team has no teams under it."
                : source.ChildCount == 1 ? "Also clone the 1 team under it"
                : $"Also clone the {source.ChildCount} teams under it";
        }
    }

    public bool CanCloneChildren { get { var s = Source; return s is { ChildCount: > 0 }; } }

    public string CopyEveryoneLabel
    {
        get { var s = Source; return s is null ? "Copy all members" : $"Copy all {s.MemberCount} members"; }
    }

    public string CopyStaffLabel
    {
        get { var s = Source; return s is null ? "Copy staff only" : $"Copy staff only — {s.StaffCount}"; }
    }

    public bool ShowCopyWarning => CopyMembers != CloneMembers.None;
    public string CopyWarningLine
    {
        get
        {
            var count = CopiedMemberIds().Count;
            return count == 1
                ? "Copying a member puts 1 person in a second team. Their primary team does not change unless you say so below."
                : $"Copying members puts {count} people in a second team. "
                 + "Their primary team does not change unless you say so below.";
        }
    }

    public bool ShowMakePrimary => CopyMembers != CloneMembers.None && TeamType == TeamType.Reporting;

    public void SetCopyMembers(CloneMembers which)
    {
        CopyMembers = which;
        // Turning copying off also clears MakePrimary. Otherwise a stale "make primary" choice
        // would survive with nobody to apply it to.
        if (which == CloneMembers.None) MakePrimary = false; // nobody to make primary
        Notify();
    }

    public void ToggleCloneChildren() { CloneChildren = !CloneChildren; Notify(); }
    public void ToggleMakePrimary() { MakePrimary = !MakePrimary; Notify(); }

    #endregion

    #region Members step

    public int MovingCount => _allMembers.Count(m => m.IsPicked);
    public int MemberTotal => _allMembers.Count;
    public string MoveAllLabel => $"All {_allMembers.Count}";
    public string MoveStaffLabel => $"All {_allMembers.Count(m => !m.IsClient)} staff";
    public string MoveClientsLabel => $"All {_allMembers.Count(m => m.IsClient)} clients";
    public string MoversLine => _allMembers.Count == 0 ? "This team has no members to move."
        : $"{MovingCount} selected of {_allMembers.Count}. Whoever you leave unticked stays in {SourceName ?? "the source team"} only.";
    public string MoveOutLine
    {
        get { var s = Source; return s is null ? "They leave the source team." : $"The {MovingCount} leave {s.Name}. It drops to {_allMembers.Count - MovingCount} members."; }
    }
    public string KeepBothLine
    {
        get { var s = Source; return s is null ? "They belong to both teams." : $"{s.Name} stays at {_allMembers.Count} and the {MovingCount} belong to two teams."; }
    }

    public void SetMemberSearch(string value) { MemberSearch = value; RebuildMembers(); Notify(); }

    public void ToggleMover(ComposeMember member) { member.IsPicked = !member.IsPicked; Notify(); }

    /// <summary>Add or remove a class in one click. <c>all</c>, <c>staff</c> or <c>clients</c>.</summary>
    public void MoveBulk(string which)
    {
        foreach (var member in _allMembers)
            member.IsPicked = which switch { "all" => true, "staff" => !member.IsClient, "clients" => member.IsClient, _ => false };
        Notify();
    }

    public void SetMoveOut(bool moveOut) { MoveOutOfSource = moveOut; Notify(); }

    private void RebuildMembers() => Members = _allMembers.Where(m =>
        m.IsPicked || WfWorkflow.Matches(MemberSearch.Trim(), m.Name, m.Role)).ToList();

    #endregion

    #region Details step

    public bool IsCoordination => TeamType == TeamType.Coordination;
    public string TypeConsequence => IsCoordination
        ? "The leader coordinates the work only, and this team can never be anyone's primary team."
        : "The leader is the manager, and this team can be someone's primary team.";

    public string ParentName => _teams.FirstOrDefault(p => p.Id == ParentId)?.Name ?? "Top level";

    public void SetName(string v) { Name = v; Notify(); }
    public void SetDescription(string v) { Description = v; Notify(); }
    public void SetParent(int? id) { ParentId = id; Notify(); }
    /// <summary>
    /// A coordination team can never be anyone's primary team, so MakePrimary is cleared along with
    /// the type.
    /// </summary>
    public void SetType(TeamType t) { TeamType = t; if (t == TeamType.Coordination) MakePrimary = false; Notify(); }

    public void PickLeader(LeaderOption option) { Leader = option; Notify(); }
    public void SetLeaderSearch(string v) { LeaderSearch = v; RebuildLeaders(); Notify(); }

    private async Task LoadLeadersAsync()
    {
        try
        {
            var page = await _api.GetUsersAsync(userTypes: [UserType.Standard, UserType.StatsOnly], isActive: true,
                sortBy: "name", pageSize: 200);
            _allLeaders = page.Items.Select(p => new LeaderOption(p.Id, p.FullName, WfWorkflow.Abbr(p.FullName), p.RoleName))
                .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ToList();

            // The source team's leader is the starting point rather than an arbitrary pick.
            if (Leader is null)
            {
                // Leaders can finish loading after the pick step has seeded. If that happens, the
                // source leader is applied here. If the user already chose a leader, it is left as
                // it is.
                var sourceLeader = _sourceLeaderId is { } id ? _allLeaders.FirstOrDefault(l => l.UserId == id) : null;
                Leader = sourceLeader;
            }
            RebuildLeaders();
        }
        catch (Exception ex) { Failure = ex.ToUserMessage(); }
        finally { LeadersLoading = false; Notify(); }
    }

    private void RebuildLeaders() => Leaders = _allLeaders.Where(l =>
        l == Leader || WfWorkflow.Matches(LeaderSearch.Trim(), l.Name, l.Role)).ToList();

    #endregion

    #region Merge sources step

    public void SetAllOutcomes(SourceOutcome outcome) { foreach (var s in Sources) s.Outcome = outcome; Notify(); }
    public void CycleOutcome(ComposeSource source)
    {
        source.Outcome = source.Outcome switch
        {
            SourceOutcome.KeepAsIs => SourceOutcome.Archive,
            SourceOutcome.Archive => SourceOutcome.KeepAsEmpty,
            _ => SourceOutcome.KeepAsIs,
        };
        Notify();
    }

    #endregion

    #region Review

    protected override async Task<bool> LeavingStepAsync()
    {
        // Only leaving the pick step fetches anything. Going back and forward again uses the
        // cached _membersOf, so it does not refetch.
        if (Step != 1) return true; // later steps edit what is already loaded

        IsBusy = true; Notify();
        try
        {
            // Members of every picked team, fetched once — used here for the membership check, the
            // scope line's people counts, and writing. GetTeamByIdAsync is the only available source.
            foreach (var team in Picked.Where(t => !_membersOf.ContainsKey(t.Id)))
            {
                var detail = await _api.GetTeamByIdAsync(team.Id);
                // A missing team detail counts as a team with no members, not as a failure.
                _membersOf[team.Id] = detail?.Members ?? [];
                // Only a clone prefills the leader from the source. A split deliberately leaves
                // the leader empty.
                if (Mode == ComposeMode.Clone && detail is not null) _sourceLeaderId = detail.TeamLeaderId;
            }

            if (Mode == ComposeMode.Split) BuildSplitMembers();
            if (Mode == ComposeMode.Merge) BuildMergeSources();

            // SeedDetails runs only once per set of picks; Pick resets _seeded. So returning
            // through the pick step without changing anything keeps what the user typed.
            SeedDetails();
            return true;
        }
        catch (Exception ex) { Failure = ex.ToUserMessage(); return false; }
        finally { IsBusy = false; Notify(); }
    }

    protected override void OnStepEntered()
    {
        if (IsReview) BuildReview();
    }

    private void BuildSplitMembers()
    {
        if (Source is not { } source || !_membersOf.TryGetValue(source.Id, out var members)) return;
        _allMembers = members.OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
            .Select(m => new ComposeMember
            {
                UserId = m.UserId, Name = m.Name, Abbr = WfWorkflow.Abbr(m.Name), Role = m.RoleName ?? string.Empty,
                IsClient = _model.IsClientRole(m.RoleName), IsTerminated = m.IsTerminated,
                PrimaryHere = m.PrimaryTeamId == source.Id,
            }).ToList();
        RebuildMembers();
    }

    private void BuildMergeSources() => Sources = Picked.Select(team =>
    {
        var members = _membersOf.TryGetValue(team.Id, out var m) ? m : [];
        return new ComposeSource { Id = team.Id, Name = team.Name, MemberCount = members.Count,
            PrimaryHereCount = members.Count(x => x.PrimaryTeamId == team.Id) };
    }).ToList();

    private void SeedDetails()
    {
        if (_seeded) return;
        _seeded = true;

        switch (Mode)
        {
            case ComposeMode.Clone when Source is { } source:
                // The copy's name is the blank user's one obvious job. Defaulting it saves no thinking,
                // so it states what it is a copy OF.
                if (Name.Trim().Length == 0) Name = source.Name + " (copy)";
                if (Description.Trim().Length == 0) Description = "Copied from " + source.Name;
                // The type is copied from the source. SetType's rule that a coordination team
                // cannot become primary is not applied here, though ShowMakePrimary still hides
                // that option.
                TeamType = source.IsCoordination ? TeamType.Coordination : TeamType.Reporting;
                // This may give null if the leaders list has not loaded yet. LoadLeadersAsync
                // fills it in later because Leader is still null.
                Leader = _allLeaders.FirstOrDefault(l => l.UserId == _sourceLeaderId);
                LeaderHint = "Prefilled from the source team. Change it if the copy answers to someone else.";
                break;

            case ComposeMode.Merge:
                // Nameless on purpose. The obvious default is "A and B", and it is also the one most
                // worth being thought about — an unnamed merged team is indistinguishable from a data
                // fault six months later, which is the argument against defaults, not for one.
                LeaderHint = "Choose from the leaders of the teams being merged, or anyone else. The other leaders stay members.";
                break;

            case ComposeMode.Split when Source is { } source:
                // A SPLIT GOES IN UNDER THE SOURCE unless said otherwise — the cheap miss is nesting it
                // one level too deep.
                ParentId ??= source.Id;
                LeaderHint = "A leader who stays in the source team leads both.";
                break;
        }
        RebuildLeaders();
    }

    private void BuildReview()
    {
        CheckLine = null;
        switch (Mode)
        {
            case ComposeMode.Clone: BuildCloneReview(); break;
            case ComposeMode.Merge: BuildMergeReview(); break;
            default: BuildSplitReview(); break;
        }
    }

    private void BuildCloneReview()
    {
        var members = CopiedMemberIds();

        Summary =
        [
            new("Cloned from", SourceName ?? "—"),
            new("Name", Name.Trim()),
            new("Type", IsCoordination ? "Coordination" : "Reporting"),
            new("Sits under", ParentName),
            new("Leader", Leader?.Name ?? "—"),
            new("Members", CopyMembers switch
            {
                CloneMembers.Everyone => $"{members.Count} copied",
                CloneMembers.StaffOnly => $"{members.Count} copied — staff only",
                _ => "None copied",
            }),
        ];

        WillTitle = "On create";
        // The count is the copy plus its direct children. With 3 children it is 4. Inactive
        // children are counted here but are skipped when writing.
        var teams = CloneChildren && Source is { ChildCount: > 0 } source ? source.ChildCount + 1 : 1;
        var will = new List<string>
        {
            teams == 2 ? "2 new teams: the copy and the 1 team under it."
                : teams == 1 ? "1 new team: the copy."
                : $"{teams} new teams: the copy and the {teams - 1} teams under it.",
        };
        if (CloneChildren && Source is { ChildCount: > 0 })
            will.Add("The teams under it keep their names and get the same leaders.");
        will.Add("Visibility grants are not copied. Grant them again if the copy needs them.");
        if (MakePrimary && members.Count > 0)
            will.Add($"The new team becomes the primary team for the {members.Count} copied members.");
        WillLines = will;

        if (members.Count > 0) CheckLine = MakePrimary
            ? $"{members.Count} people gain a second team AND a new primary team. Their old team stays as it is."
            : $"{members.Count} people gain a second team. Their primary team does not change.";
    }

    private void BuildMergeReview()
    {
        var (people, staff, clients, overlap) = MergedMembership();

        Summary =
        [
            new("New team", Name.Trim()),
            new("From", string.Join(", ", Picked.Select(t => t.Name))),
            new("Type", IsCoordination ? "Coordination" : "Reporting"),
            new("Sits under", ParentName),
            new("Leader", Leader?.Name ?? "—"),
            new("Members", overlap == 0
                ? $"{staff} staff · {clients} clients"
                : $"{staff} staff · {clients} clients, {overlap} {(overlap == 1 ? "person counted once" : "people counted once")}"),
        ];

        var archived = Sources.Count(s => s.Outcome == SourceOutcome.Archive);
        var emptied = Sources.Count(s => s.Outcome == SourceOutcome.KeepAsEmpty);

        WillTitle = "On merge";
        var will = new List<string>
        {
            ParentId is null ? "Create 1 new team at the top level." : $"Create 1 new team under {ParentName}.",
            $"Move {people.Count} members into it.",
        };
        if (archived > 0) will.Add(archived == 1
            ? "Archive 1 source team, which keeps its history and can be restored."
            : $"Archive {archived} source teams, which keep their history and can be restored.");
        if (emptied > 0) will.Add(emptied == 1
            ? "Empty 1 source team, which stays active with no members."
            : $"Empty {emptied} source teams, which stay active with no members.");
        if (archived == 0 && emptied == 0)
            will.Add("The source teams are untouched, so everyone belongs to both.");
        WillLines = will;

        // Only archived sources count here. Emptied sources are repointed in WriteMergeAsync too, when
        // they are emptied, and primary teams in kept sources are left as they are.
        var keepingPrimary = Sources.Where(s => s.Outcome == SourceOutcome.Archive).Sum(s => s.PrimaryHereCount);
        if (keepingPrimary > 0)
            CheckLine = keepingPrimary == 1
                ? $"1 person has a team being archived as their primary team. Archiving it makes {Name.Trim()} their primary team."
                : $"{keepingPrimary} people have a team being archived as their primary team. Archiving it makes {Name.Trim()} their primary team.";
    }

    private void BuildSplitReview()
    {
        var moving = _allMembers.Where(m => m.IsPicked).ToList();
        var staying = _allMembers.Where(m => !m.IsPicked).ToList();
        var clients = moving.Count(m => m.IsClient);

        Summary =
        [
            new("Split from", SourceName ?? "—"),
            new("New team", Name.Trim()),
            new("Moving", $"{moving.Count} — {moving.Count - clients} staff · {clients} clients"),
            new("Staying", MoveOutOfSource
                ? $"{staying.Count} — {staying.Count(m => !m.IsClient)} staff · {staying.Count(m => m.IsClient)} clients"
                : $"{_allMembers.Count} — nobody leaves"),
            new("Leader", Leader?.Name ?? "—"),
        ];

        WillTitle = "On split";
        WillLines =
        [
            ParentId is null ? $"Create {Name.Trim()} at the top level." : $"Create {Name.Trim()} under {ParentName}.",
            MoveOutOfSource ? $"Move {moving.Count} members into it and out of the source team."
                : $"Add {moving.Count} members to it. They stay in the source team as well.",
            "The teams under the source team are untouched.",
        ];

        var keepingPrimary = moving.Count(m => m.PrimaryHere);
        if (MoveOutOfSource && keepingPrimary > 0) CheckLine = keepingPrimary == 1
            ? $"1 of the {moving.Count} has {SourceName} as their primary team. Moving them makes {Name.Trim()} their primary team instead."
            : $"{keepingPrimary} of the {moving.Count} have {SourceName} as their primary team. Moving them makes {Name.Trim()} their primary team instead.";
    }

    /// <summary>The people who would be copied, by the chosen scope and their current status.</summary>
    private List<int> CopiedMemberIds()
    {
        if (Source is not { } source || CopyMembers == CloneMembers.None) return [];
        if (!_membersOf.TryGetValue(source.Id, out var members)) return [];

        // Terminated members are never copied, so the count can be lower than the MemberCount
        // shown in the labels.
        return members.Where(m => !m.IsTerminated)
            .Where(m => CopyMembers == CloneMembers.Everyone || !_model.IsClientRole(m.RoleName))
            .Select(m => m.UserId).ToList();
    }

    /// <summary>Everyone who lands in a merged team, deduplicated — a member of two merged teams is one
    /// person, not two, and the overlap is worth reporting because it changes who is counted where.</summary>
    private (List<int> people, int staff, int clients, int overlap) MergedMembership()
    {
        var people = new Dictionary<int, TeamMemberDto>();
        var seen = 0;
        foreach (var team in Picked)
        {
            if (!_membersOf.TryGetValue(team.Id, out var members)) continue;
            foreach (var m in members)
            {
                seen++;
                // TryAdd keeps the first team's copy of a person, so their client or staff role is
                // read from the earliest picked team.
                people.TryAdd(m.UserId, m);
            }
        }
        var clients = people.Values.Count(m => _model.IsClientRole(m.RoleName));
        // overlap is memberships minus distinct people. Two teams of 5 and 4 that share 2 people
        // give 9 seen, 7 people and an overlap of 2.
        return (people.Keys.ToList(), people.Count - clients, clients, seen - people.Count);
    }

    #endregion

    #region Writing

    private bool IsCopiedMember(TeamMemberDto m)
            => CopyMembers == CloneMembers.Everyone || !_model.IsClientRole(m.RoleName);
    protected override async Task FinishAsync()
    {
        // Finishing needs a leader because the create request takes Leader.UserId. CanNext already
        // blocks the details step without one, so this only guards a Finish reached some other
        // way.
        if (Leader is null) return;
        IsBusy = true; Failure = null; Notice = null; Outcome = null; Notify();

        var done = new List<string>();
        var problems = new List<string>();

        // THE NEW TEAM FIRST, AND VERIFIED BEFORE ANYTHING ELSE HAPPENS. A failure at any later point
        // then leaves people in two teams, which is visible and fixable — never in neither.
        int newTeamId;
        try
        {
            // This runs before any membership write. If it throws, the catches below return before
            // anything else is touched, so nobody has been added or removed yet.
            newTeamId = await _api.CreateTeamAsync(new CreateTeamRequest
            {
                Name = Name.Trim(), Description = Description.Trim() is { Length: > 0 } d ? d : null,
                ParentTeamId = ParentId, TeamLeaderId = Leader.UserId, TeamType = TeamType,
            });
            done.Add(Name.Trim() + " was created.");
        }
        catch (Exception ex) when (ex is ConnectivityException { Kind: ConnectivityKind.OutcomeUnknown } lost)
        {
            // The request went out but its answer was lost, so the team may exist. Saying "nothing
            // happened" here could lead to a duplicate team on retry, so the message asks the user
            // to check first.
            Failure = $"{Name.Trim()} may have been created — {lost.Clause}. "
                    + $"Check the teams{(lost.MayStillLand ? " in a few minutes" : "")} before you try again.";
            IsBusy = false; Notify(); return;
        }
        catch (Exception ex)
        {
            Failure = "Nothing happened — " + Name.Trim() + " could not be created: " + ex.ToUserMessage();
            IsBusy = false; Notify(); return;
        }

        // From here the new team exists. Anything that throws is folded into problems instead of
        // Failure-and-return, so the report still lists everything already in done.
        try
        {
            switch (Mode)
            {
                case ComposeMode.Clone: await WriteCloneAsync(newTeamId, done, problems); break;
                case ComposeMode.Merge: await WriteMergeAsync(newTeamId, done, problems); break;
                default: await WriteSplitAsync(newTeamId, done, problems); break;
            }
        }
        catch (Exception ex) { problems.Add(ex.ToUserMessage()); }

        IsBusy = false;
        // A partial result still raises Wrote with the new id, because the team is real. Done is
        // reached only when every step reported no error.
        if (problems.Count > 0)
        {
            Outcome = string.Join(" ", done) + " But: " + string.Join(" ", problems);
            Failure = Outcome;
            // The team already exists and is committed, so nothing here is lost and there is nothing to
            // retry with. Outcome above and the notice share the same words, so closing it by any route
            // loses nothing.
            Notice = "The new team exists. Finish the rest from the team's own panel, or undo it there.";
            Wrote(newTeamId);
            Notify();
            return;
        }
        Done(newTeamId);
    }

    private async Task WriteCloneAsync(int newTeamId, List<string> done, List<string> problems)
    {
        var members = CopiedMemberIds();
        if (members.Count > 0)
        {
            // A batch add reports errors per person without throwing. So "3 of 5" comes from the
            // error count (5 members, 2 errors gives 3), not from an exception.
            var result = await _api.BatchUpdateTeamMembersAsync(newTeamId, members, []);
            problems.AddRange(result.Errors);
            done.Add($"{members.Count - result.Errors.Count} of {members.Count} members were copied into it.");

            // Each SetPrimaryTeamAsync runs on its own, so one failure costs one person's primary
            // and the loop carries on with the rest.
            if (MakePrimary) foreach (var userId in members)
                try { await _api.SetPrimaryTeamAsync(newTeamId, userId); }
                catch (Exception ex)
                { problems.Add($"A copied member kept their old primary team: {ex.ToUserMessage()}"); }
        }

        if (CloneChildren && Source is { ChildCount: > 0 } source)
        {
            // ONE LEVEL DOWN, AS BUILT. Only the source's direct child teams are recreated; a single
            // operation does not recurse further than this.
            var detail = await _api.GetTeamByIdAsync(source.Id);
            foreach (var child in (detail?.ChildTeams ?? []).Where(c => c.IsActive))
            {
                try
                {
                    var childId = await _api.CreateTeamAsync(new CreateTeamRequest
                    {
                        Name = child.Name, Description = child.Description, ParentTeamId = newTeamId,
                        TeamLeaderId = child.TeamLeaderId ?? Leader!.UserId, TeamType = child.TeamType,
                    });
                    done.Add(child.Name + " was recreated under it.");

                    if (CopyMembers != CloneMembers.None)
                    {
                        var childDetail = await _api.GetTeamByIdAsync(child.Id);
                        var childMembers = (childDetail?.Members ?? [])
                            .Where(m => !m.IsTerminated)
                            .Where(IsCopiedMember)
                            .Select(m => m.UserId).ToList();
                        if (childMembers.Count > 0)
                        {
                            var result = await _api.BatchUpdateTeamMembersAsync(childId, childMembers, []);
                            problems.AddRange(result.Errors);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // ASKED, NOT ASSUMED — SAME RULE AS THE TOP-LEVEL CREATE ABOVE. A severed connection
                    // leaves an unverified chance the child landed, and "was not recreated" beside it
                    // asserts the one thing not known. Detected centrally rather than by naming the kind:
                    // the same failure arrives as several kinds, depending on what answered.
                    problems.Add(ex.MayHaveLanded()
                        ? $"{child.Name} may have been recreated: {ex.ToClause()} Check the teams{ex.LookWhen()} before you try again."
                        : child.Name + " was not recreated: " + ex.ToUserMessage());
                }
            }
        }
    }

    private async Task WriteMergeAsync(int newTeamId, List<string> done, List<string> problems)
    {
        // Members are deduplicated here, so someone who sat in two sources is added once.
        var (people, _, _, _) = MergedMembership();
        var addFailed = false;
        if (people.Count > 0)
        {
            var result = await _api.BatchUpdateTeamMembersAsync(newTeamId, people, []);
            problems.AddRange(result.Errors);
            addFailed = result.Errors.Count > 0;
            done.Add($"{people.Count - result.Errors.Count} of {people.Count} members moved into it.");
        }

        // Primaries BEFORE archiving — otherwise a member is left naming a team which is no longer
        // live, and the merged team is the wrong answer for them until somebody notices.
        foreach (var source in Sources.Where(s => s.Outcome == SourceOutcome.Archive || (s.Outcome == SourceOutcome.KeepAsEmpty && !addFailed)))
        {
            // Uses the membership fetched on the pick step. Anyone who joined a source after that
            // is not repointed.
            if (!_membersOf.TryGetValue(source.Id, out var from)) continue;
            foreach (var member in from.Where(m => m.PrimaryTeamId == source.Id))
            {
                try { await _api.ReassignPrimaryTeamAsync(source.Id, member.UserId, newTeamId); }
                catch (Exception ex)
                { problems.Add($"{member.Name}'s primary team could not be repointed at {Name.Trim()}: {ex.ToUserMessage()}"); }
            }
        }

        // Archiving and emptying run after the members are in the merged team, so a failure
        // further up never leaves someone in no team.
        foreach (var source in Sources.Where(s => s.Outcome != SourceOutcome.KeepAsIs))
        {
            try
            {
                if (source.Outcome == SourceOutcome.KeepAsEmpty)
                {
                    // Emptied rather than archived — the members leave, the team does not.
                    var members = _membersOf.TryGetValue(source.Id, out var m) ? m : [];
                    if (members.Count > 0 && addFailed)
                    {
                        // Not everyone reached the merged team, so nobody is taken out of this source.
                        problems.Add($"{source.Name} was not emptied, because not everyone reached {Name.Trim()}.");
                        continue;
                    }
                    if (members.Count > 0)
                    {
                        // Everyone fetched for this source is removed, including terminated
                        // members.
                        var emptied = await _api.BatchUpdateTeamMembersAsync(source.Id, [], members.Select(x => x.UserId));
                        problems.AddRange(emptied.Errors);
                    }
                    done.Add(source.Name + " was emptied and stays active.");
                }
                else
                {
                    await _api.ArchiveTeamAsync(source.Id, "Merged into " + Name.Trim());
                    done.Add(source.Name + " was archived.");
                }
            }
            catch (Exception ex)
            { problems.Add($"{source.Name} is still live: {ex.ToUserMessage()}"); }
        }
    }

    private async Task WriteSplitAsync(int newTeamId, List<string> done, List<string> problems)
    {
        var moving = _allMembers.Where(m => m.IsPicked).ToList();
        // CanNext needs at least one mover to leave that step. With none, nothing is written past
        // the team itself.
        if (moving.Count == 0) return;

        var added = await _api.BatchUpdateTeamMembersAsync(newTeamId, moving.Select(m => m.UserId), []);
        problems.AddRange(added.Errors);
        done.Add($"{moving.Count - added.Errors.Count} of {moving.Count} members moved into {Name.Trim()}.");

        // With "keep in both" chosen, the source is left alone and primaries do not change,
        // because the source still holds these people.
        if (!MoveOutOfSource || Source is not { } source) return;

        // If any add failed above, nobody is removed, so no one can end up in neither team; the
        // source still holds them all, so primaries do not change either. The problems list
        // already names the failed adds.
        if (added.Errors.Count > 0)
        {
            problems.Add($"Nobody was taken out of {source.Name}, because not everyone reached {Name.Trim()}.");
            return;
        }

        // A moved member whose primary team was the source keeps naming it otherwise.
        foreach (var member in moving.Where(m => m.PrimaryHere))
        {
            // Primary teams are repointed before the removal below, so a moved member is never
            // left with a primary team they no longer belong to.
            try { await _api.SetPrimaryTeamAsync(newTeamId, member.UserId); }
            catch (Exception ex)
            { problems.Add($"{member.Name} keeps {source.Name} as their primary team: {ex.ToUserMessage()}"); }
        }

        var removed = await _api.BatchUpdateTeamMembersAsync(source.Id, [], moving.Select(m => m.UserId));
        problems.AddRange(removed.Errors);
        // "They left" is reported only for a clean removal. Partial errors are already in
        // problems.
        if (removed.Errors.Count == 0) done.Add("They left " + source.Name + ".");
    }

    #endregion
}
