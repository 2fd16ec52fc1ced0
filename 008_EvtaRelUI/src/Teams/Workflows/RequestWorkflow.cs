using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// The staff member's half of team access.
///
/// <para>Three steps: what is asked for (direction, team and person), why, then review and send.
/// Role is <b>not asked for at all</b>.</para>
///
/// <para>The workflow carries <see cref="IsDirty"/>, <see cref="CanNext"/> and <see cref="DiscardLine"/>
/// for the shell.</para>
/// </summary>
public sealed class RequestWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private List<AccessPerson> _allPeople = [];

    /// <summary>
    /// <paramref name="teams"/> are the teams a request can go to. Add lists the whole organisation, so the
    /// candidate pool does not depend on which team you pick.
    /// </summary>
    public RequestWorkflow(
        IRaldalioApiClient api,
        IReadOnlyList<TeamOption> teams,
        int? preselectedTeamId)
    {
        _api = api;

        Teams = teams;
        // A preselected team counts only if it is among the offered teams; otherwise the first
        // team is used, and with no teams TeamId stays null.
        TeamId = preselectedTeamId is { } id && teams.Any(t => t.Id == id)
            ? id
            : teams.FirstOrDefault()?.Id;

        // Fire-and-forget: the constructor cannot await, so the outcome is seen only through
        // PeopleLoading, People and Failure, each followed by Notify.
        _ = LoadPeopleAsync(); // initial load wires into _allPeople / People / PeopleLoading / Failure.
    }

    public override string Title => "Create a request";

    public override IReadOnlyList<string> StepNames => ["What you are asking for", "Why", "Review and send"];

    public override string FinishLabel => "Send request";

    /// <summary>The person column wants the room: search, direction line and the grid that answers it.</summary>
    public override bool Fill => Step == 1;

    public override string Rule => Step switch
    {
        1 => "One person, one team. Anything structural — a new team, a merge, an archive — is not a request.",
        2 => "The approver reads the reason exactly as you type it. It stays on the request, and on the activity log entry if it is approved.",
        _ => "Nothing about the person's record changes yet. Approval is what writes the membership.",
    };

    public IReadOnlyList<TeamOption> Teams { get; }

    public int? TeamId { get; private set; }

    public TeamOption? Team => Teams.FirstOrDefault(t => t.Id == TeamId);

    public RequestAction Action { get; private set; } = RequestAction.Add;

    /// <summary><c>true</c> for Add.</summary>
    public bool IsAdd => Action == RequestAction.Add;

    public IReadOnlyList<AccessPerson> People { get; private set; } = [];

    /// <summary>Spinner vs. "no one here" in the list's holding state.</summary>
    public bool PeopleLoading { get; private set; } = true;

    public string Search { get; private set; } = string.Empty;

    public AccessPerson? Person { get; private set; }

    public string Reason { get; private set; } = string.Empty;

    public string SearchLabel => IsAdd
        ? "Search everyone in your organisation: staff and clients"
        : "Search the people in this team";

    public string DirectionHint => IsAdd
        ? "The request goes to the leader of the team you picked. Adding someone here does not take them out of any team they are already in."
        : "You can only ask about people who are in the team. A leader cannot be removed by request — the team's leader has to change first.";

    public string RoutedTo => Team?.LeaderName ?? "the team's leader";

    public string AskLine => Person is null || Team is null ? "—"
        : IsAdd ? $"{Person.Name} joins {Team.Name}"
        : $"{Person.Name} leaves {Team.Name}";

    /// <summary>
    /// Add only, and only when the person actually has no primary team — otherwise approving adds them to a
    /// team and changes nothing about their primary, and there is nothing to be told about.
    /// </summary>
    public string? CheckLine =>
        IsAdd && Person?.HasNoPrimaryTeam == true
            ? $"{Person.Name} has no primary team. If this is approved, {Team?.Name} becomes their primary team."
            : null;

    /// <summary>
    /// Step 3 rechecks team and person rather than the reason, because step 2 has already gated the
    /// reason.
    /// </summary>
    public override bool CanNext => Step switch
    {
        1 => Team is not null && Person is not null,
        2 => Reason.Trim().Length > 0,
        _ => Team is not null && Person is not null,
    };

    /// <summary>
    /// The team and direction alone do not count as unsaved work, since both come with defaults.
    /// </summary>
    public override bool IsDirty => Person is not null || Reason.Trim().Length > 0;

    /// <summary>The person picked and the reason typed both go.</summary>
    public override string DiscardLine => "Nothing has been sent. Your request hasn't been saved.";

    /// <summary>
    /// Resets the picked person: the direction decides who can be picked, so do not carry one across.
    /// </summary>
    public async Task SetDirectionAsync(RequestAction action)
    {
        Action = action;
        // Cleared before the reload so the person picked for the old direction or team is not
        // pinned into the new list by Rebuild.
        Person = null;
        await LoadPeopleAsync();
    }

    public async Task SetTeamAsync(int? id)
    {
        TeamId = id;
        // Choosing no team is allowed: with Remove this empties the list, and CanNext stays false
        // until a team is chosen.
        Person = null;
        await LoadPeopleAsync();
    }

    public void Pick(AccessPerson p)
    {
        Person = p;
        Notify();
    }

    public void SetSearch(string v)
    {
        Search = v;
        // Only the in-memory list is filtered here, and nothing is fetched again, so typing never
        // waits on the API.
        Rebuild();
        Notify();
    }

    public void SetReason(string v)
    {
        Reason = v;
        Notify();
    }

    private async Task LoadPeopleAsync()
    {
        PeopleLoading = true;
        Notify();

        try
        {
            if (IsAdd)
            {
                // One page of 200, searched client-side.
                var all = await _api.GetUsersAsync(isActive: null, sortBy: "name", sortDescending: false,
                    page: 1, pageSize: 200);

                _allPeople = all.Items
                    .Select(p => new AccessPerson(p.Id, p.FullName, WfWorkflow.Abbr(p.FullName), p.RoleName,
                        Flag: p.PrimaryTeamId is null ? "No primary team" : null,
                        HasNoPrimaryTeam: p.PrimaryTeamId is null))
                    .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            else if (Team is null)
            {
                // Remove with no team has nothing to list; Failure is left as it was, and the
                // finally block still clears the spinner.
                _allPeople = [];
                Rebuild();
                return;
            }
            else
            {
                var detail = await _api.GetTeamByIdAsync(Team.Id);

                // A leader cannot be removed by request.
                _allPeople = (detail?.Members ?? [])
                    .Where(m => !m.IsTeamLeader)
                    .OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(m => new AccessPerson(m.UserId, m.Name, WfWorkflow.Abbr(m.Name), m.RoleName ?? "",
                        Flag: m.IsTerminated ? "Terminated" : m.TeamCount <= 1 ? "Only team" : null,
                        HasNoPrimaryTeam: m.PrimaryTeamId is null))
                    .ToList();
            }

            // Cleared only after a load succeeds; on an exception People keeps its earlier
            // contents next to the message.
            Failure = null;
            Rebuild();
        }
        catch (Exception ex)
        {
            Failure = ex.ToUserMessage();
        }
        finally
        {
            PeopleLoading = false;
            Notify();
        }
    }

    /// <summary>
    /// Filters the loaded people by the search text on name and role; the picked person always stays listed.
    /// </summary>
    private void Rebuild()
    {
        var needle = Search.Trim();

        // Record equality compares values, so a picked person stays listed while any row with the
        // same values is present, even when the search would hide it.
        People = _allPeople.Where(p => p == Person
            || WfWorkflow.Matches(needle, p.Name, p.Role)).ToList();
    }

    protected override async Task FinishAsync()
    {
        // CanNext already blocks this state; the guard stops a call from sending a request without
        // a team or person.
        if (Team is null || Person is null)
        {
            return;
        }

        var saved = await RunAsync(() => _api.CreateMembershipRequestAsync(new CreateMembershipRequestDto
        {
            TeamId = Team.Id,
            TargetUserId = Person.UserId,
            Action = Action,
            Reason = Reason.Trim(),
        }));

        // Id null: a request does not reshow anything in place.
        if (saved)
        {
            // Done runs only when RunAsync reports success, so a failed send keeps the workflow
            // open with its inputs.
            Done(null);
        }
    }
}
