using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Teams;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>Ask for cover while a manager is on leave.</summary>
/// <remarks>
/// <para>
/// <b>Three</b> pages: <i>whose leave, and when</i>, <i>teams and who covers</i>, and
/// <i>review and send</i>. <b>One ask is one date range</b>, so different dates are a new ask.
/// </para>
/// <para>
/// <b>On someone else's behalf</b>, when the board allows it, the manager whose leave it is can be
/// someone other than you; the teams and who can cover them are then that manager's.
/// </para>
/// </remarks>
public sealed class CoverWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly LeaveCoverBoardDto _board;
    private readonly DateTime _today;

    /// <summary>The teams you have ticked, with the person you want for each.</summary>
    private readonly Dictionary<int, int?> _picks = new();

    public CoverWorkflow(IRaldalioApiClient api, LeaveCoverBoardDto board, DateTime today)
    {
        _api = api;
        _board = board;
        _today = today.Date;
        ManagerUserId = board.ViewerUserId;
        // The first load runs without being awaited, so Loading starts true and the page waits on
        // Notify for the options.
        _ = LoadAsync();
    }

    public override string Title => "Ask for cover";

    public override IReadOnlyList<string> StepNames =>
    [
        "Whose leave, and when",
        "Teams and who covers",
        "Review and send",
    ];

    /// <summary>The request button, plural when more than one team is asked for.</summary>
    public override string FinishLabel =>
        Teams.Count(t => Included(t.TeamId)) > 1 ? "Send the asks" : "Send the ask";

    /// <summary>The teams page fills the space.</summary>
    public override bool Fill => Step == 2;

    /// <summary>The rule for the page you are on.</summary>
    public override string Rule => Step switch
    {
        1 => "One ask carries one date range. Different dates are a new ask.",
        2 => "The person asked decides. What is flagged bears on their answer; nothing here blocks the ask.",
        _ => "Nothing opens until they accept. Cover never lifts rank.",
    };

    /// <summary>Asking on someone else's behalf at all.</summary>
    public bool Behalf => _board.CanAskForOthers;

    /// <summary>True when the leave is someone else's than yours.</summary>
    public bool AsksForSomeoneElse => ManagerUserId != _board.ViewerUserId;

    /// <summary>Whose leave this covers.</summary>
    public int ManagerUserId { get; private set; }

    /// <summary>The name of the manager whose leave it is.</summary>
    public string ManagerName => AsksForSomeoneElse
        ? Options?.ManagerName ?? "the manager"
        : ViewerName;

    public string ViewerName { get; private set; } = string.Empty;

    /// <summary>The kinds of leave on the board.</summary>
    public IReadOnlyList<string> MovingKinds => _board.MovingKinds;

    /// <summary>The first day of leave on this ask.</summary>
    public DateTime? From { get; private set; }

    public DateTime? To { get; private set; }

    /// <summary>A hint about the chosen dates.</summary>
    public string DatesHint => LeaveCoverAsk.DatesHint(From, To, _today);

    /// <summary>What may be asked for: the manager, the teams and the people who can cover.</summary>
    public LeaveCoverAskOptionsDto Options { get; private set; }

    /// <summary>The managers you may ask for, filtered by the search. <b>The chosen one always stays in the list.</b></summary>
    public IReadOnlyList<LeaveCoverPersonDto> Managers => (Options?.Managers
        ?? [])
        .Where(m => m.UserId == ManagerUserId || WfWorkflow.Matches(ManagerSearch.Trim(), m.Name, m.Teams))
        .ToList();

    public string ManagerSearch { get; private set; } = string.Empty;

    /// <summary>The teams that can be covered.</summary>
    public IReadOnlyList<LeaveCoverTeamOptionDto> Teams => Options?.Teams ?? [];

    /// <summary>Everyone who could cover this one team, filtered by the search. <b>The current pick always stays.</b></summary>
    public IReadOnlyList<LeaveCoverPersonDto> CoverersFor(int teamId) =>
        (Options?.Coverers ?? [])
        .Where(p => p.UserId == Pick(teamId)?.UserId || WfWorkflow.Matches(Search.Trim(), p.Name, p.Role))
        .ToList();

    public string Search { get; private set; } = string.Empty;
    public bool Loading { get; private set; } = true;

    /// <summary>Who leads the team, and its size.</summary>
    public string LeadLine(LeaveCoverTeamOptionDto t) =>
        $"{(AsksForSomeoneElse ? LeaveCoverBoard.First(ManagerName) + " leads it" : "You lead it")} · {t.StaffCount} staff · {t.ClientCount} clients";

    /// <summary>The lead-in over the inner teams.</summary>
    public string ChildHint => AsksForSomeoneElse
        ? "Teams inside theirs with their own leader. Their leaders ask for their own cover."
        : "Teams inside yours with their own leader. Their leaders ask for their own cover.";

    /// <summary>Whether a team is in this ask.</summary>
    public bool Included(int teamId) => _picks.ContainsKey(teamId);

    /// <summary>Who is wanted for that team, or none in particular.</summary>
    public LeaveCoverPersonDto? Pick(int teamId) =>
        _picks.TryGetValue(teamId, out int? u) && u is { } name
            ? Options?.Coverers.FirstOrDefault(p => p.UserId == name)
            : null;

    /// <summary>The ask, one team at a time, with who covers it.</summary>
    public IReadOnlyList<(LeaveCoverTeamOptionDto Team, LeaveCoverPersonDto Leader)> Chosen =>
        Teams.Where(t => Included(t.TeamId) && Pick(t.TeamId) is not null)
            .Select(t => (t, Pick(t.TeamId)!)).ToList();

    public override bool CanNext => Step switch
    {
        1 => ManagerUserId > 0 && LeaveCoverAsk.DatesUsable(From, To, _today),
        2 => Chosen.Count > 0 && Teams.Where(t => Included(t.TeamId)).All(t => Pick(t.TeamId) is not null
                                                                            && t.Clash is null),
        _ => Chosen.Count > 0,
    };

    /// <summary>
    /// Any date or tick counts as unsaved work, even with no person chosen.
    /// </summary>
    public override bool IsDirty => From is not null || To is not null || _picks.Count > 0;

    public override string DiscardLine => "Nothing has been sent. Your ask hasn't been saved.";

    /// <summary>Sets the first day, and moves the last day up to it when it is missing or earlier.</summary>
    public void SetFrom(DateTime? d)
    {
        From = d?.Date;
        // Keeps the range from ending before it starts; with no first day, To is cleared as well.
        if (To is null || To < From) { To = From; }
        Notify();
    }

    public void SetTo(DateTime? d) { To = d?.Date; Notify(); }

    public void SetSearch(string v) { Search = v; Notify(); }

    public void SetManagerSearch(string v) { ManagerSearch = v; Notify(); }

    /// <summary>Changes whose leave this is. <b>Clears the teams</b>, which are that manager's.</summary>
    public void PickManager(int userId)
    {
        // Picking the same manager again keeps the ticked teams; only a real change clears them.
        if (ManagerUserId == userId) { return; }
        ManagerUserId = userId;
        _picks.Clear();
        Notify();
    }

    /// <summary>Tick a team, or take it out, with what was chosen for it going too.</summary>
    public void ToggleTeam(int teamId)
    {
        // Remove fails only when the team was not ticked, so one call both unticks and drops its
        // pick, or ticks it with no one chosen yet.
        if (!_picks.Remove(teamId)) { _picks[teamId] = null; }
        Notify();
    }

    public void PickCoverer(int teamId, int userId)
    {
        _picks[teamId] = userId;
        Notify();
    }

    protected override async Task<bool> LeavingStepAsync()
    {
        // Only leaving the first page reloads, as manager and dates, which the options depend on,
        // are chosen there.
        if (Step != 1) { return true; }
        bool ok = await LoadAsync();
        // A load that worked but found no teams keeps you on the first page with a reason, since
        // nothing could be asked for.
        if (ok && Teams.Count == 0)
        {
            Failure = AsksForSomeoneElse
                ? $"{ManagerName} does not lead a team."
                : "You do not lead a team, so there is nothing to cover.";
            return false;
        }
        // A single team is ticked for you.
        if (ok && Teams.Count == 1 && _picks.Count == 0) { _picks[Teams[0].TeamId] = null; }
        return ok;
    }

    /// <summary>Loads the teams and who can cover them for the chosen manager and dates.</summary>
    private async Task<bool> LoadAsync()
    {
        Loading = true;
        Notify();

        try
        {
            DateTime from = From ?? _today;
            // The manager id goes only when asking on someone else's behalf; a missing last day
            // asks for the single day of From, and a missing From asks for today.
            Options = await _api.GetLeaveCoverAskOptionsAsync(AsksForSomeoneElse ? ManagerUserId : null, from, To ?? from);
            // Asking for yourself, the manager's name is yours.
            if (!AsksForSomeoneElse) { ViewerName = Options.ManagerName; }
            // Drops ticked teams the reloaded options no longer list, so a change of dates or
            // manager never sends an ask for a team that is not offered.
            foreach (int k in _picks.Keys.Where(k => Teams.All(t => t.TeamId != k)).ToList()) { _picks.Remove(k); }
            Failure = null;
            return true;
        }
        catch (Exception ex)
        {
            // A failed load leaves the earlier Options and picks in place and shows the message.
            Failure = ex.ToUserMessage();
            return false;
        }
        finally
        {
            // Runs on success and failure alike, so the page never stays in its loading state.
            Loading = false;
            Notify();
        }
    }

    protected override async Task FinishAsync()
    {
        // Nothing is sent without both dates and at least one team with a person.
        if (From is not { } from || To is not { } to || Chosen.Count == 0) { return; }
        if (await RunAsync(() => _api.AskForLeaveCoverAsync(new LeaveCoverAskRequest
        {
            ManagerUserId = ManagerUserId,
            FromDate = from,
            ToDate = to,
            Teams = Chosen.Select(c => new LeaveCoverAskTeam(c.Team.TeamId, c.Leader.UserId)).ToList(),
        })))
        { Done(null); }
    }
}
