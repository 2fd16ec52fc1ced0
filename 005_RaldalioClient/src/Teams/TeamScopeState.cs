using System.Globalization;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;

namespace Raldalio.Client.Teams;

/// <summary>
/// A page's working selection from the team menu, the teams on offer, and the headcounts
/// behind them.
/// </summary>
public sealed class TeamScopeState
{
    /// <summary>The tenant's people, tenant-wide.</summary>
    public int? Headcount { get; private set; }

    /// <summary>The caller's own headcount, as the facets report it.</summary>
    public int? Current { get; private set; }

    /// <summary>Why the scope cannot be narrowed, when the team list did not load.</summary>
    public string? Note { get; private set; }

    public bool IsLoaded { get; private set; }

    public IReadOnlyList<TeamScopeTeam> Teams { get; private set; } = [];

    public IReadOnlyList<string> Selected { get; private set; } = [];

    public bool CanSeeAll { get; set; } = true;

    public IReadOnlyList<string> Keys => Teams.Select(t => t.Key).ToList();

    /// <summary>
    /// Effective, Keys and Scope are rebuilt on every read, so each access costs a pass over Teams.
    /// </summary>
    public IReadOnlyList<string> Effective => TeamScopeRules.Effective(Selected, Keys, CanSeeAll);

    public bool IsEverything => TeamScopeRules.IsEverything(Effective, Keys, CanSeeAll);

    /// <summary>The teams in scope, or nothing when the selection is everything.</summary>
    public IReadOnlyList<string> Scope => IsEverything ? [] : TeamScopeRules.Expand(Effective, Teams);

    public int[]? TeamIds => TeamScopeRules.Ids(Scope);

    /// <summary>What the selector reads for the current selection.</summary>
    public string Label(string allLabel) => TeamScopeRules.Label(Effective, Teams, CanSeeAll, allLabel);

    /// <summary>Takes a new selection; true when the scope it resolves to changed.</summary>
    public bool Apply(IReadOnlyList<string> keys)
    {
        // The old scope is read before Selected changes, so the comparison sees both sides.
        var previous = Scope;

        Selected = TeamScopeRules.Normalise(keys, Keys, CanSeeAll);

        return !TeamScopeRules.Same(previous, Scope);
    }

    /// <summary>
    /// Narrows the selection to one team, when that team is on offer.
    /// </summary>
    public void StartAt(int? teamId)
    {
        if (teamId is { } id)
        {
            var key = id.ToString(CultureInfo.InvariantCulture);

            // An ID not on offer leaves the selection as it was.
            if (Keys.Contains(key)) Selected = [key];
        }
    }

    /// <summary>
    /// Opens the selection on what the user saved, else on her own teams.
    /// </summary>
    public void StartOnMine(int? saved) => Selected = TeamScopeRules.StartsAt(saved, Teams);

    /// <summary>
    /// The loaded answers, or null while nothing has loaded or the load failed.
    /// </summary>
    public Read? Taken
    {
        get
        {
            // A failed load also sets IsLoaded, so the note is what keeps a failure from being
            // cached as an answer.
            if (!IsLoaded || Note is not null) return null;

            return new Read(Teams, Headcount, Current);
        }
    }

    /// <summary>
    /// A state of its own for a page, with this one's teams and counts and a selection
    /// opened on <paramref name="saved"/>.
    /// </summary>
    /// <param name="saved">What the caller chose last time.</param>
    public TeamScopeState Fresh(int? saved)
    {
        var page = new TeamScopeState();
        // Adopt has to run first: StartOnMine checks counts against Teams, which are empty until
        // adopted.
        page.Adopt(this);
        page.StartOnMine(saved);
        return page;
    }

    /// <summary>
    /// Takes a menu's teams and counts, and normalises this selection against them.
    /// </summary>
    public void Adopt(TeamScopeState menu)
    {
        Teams = menu.Teams;
        Headcount = menu.Headcount;
        Current = menu.Current;
        Note = menu.Note;
        IsLoaded = menu.IsLoaded;

        CanSeeAll = menu.CanSeeAll;
        // The old selection is kept but refilled with all teams if empty, for a caller who cannot
        // see all.
        Selected = TeamScopeRules.Normalise(Selected, Keys, CanSeeAll);
    }

    /// <summary>
    /// Puts a <see cref="Taken"/> answer back in force.
    /// </summary>
    public void Restore(Read read)
    {
        Teams = read.Teams;
        Headcount = read.Headcount;
        Current = read.Current;
        // Restore clears the note, since only a successful load is ever taken.
        Note = null;
        IsLoaded = true;
    }

    /// <summary>
    /// Loads the teams on offer and both headcounts. The team scope is read first; when it
    /// is not available, the caller's active teams are used instead.
    /// </summary>
    public async Task LoadAsync(IRaldalioApiClient api)
    {
        try
        {
            TeamScopeDto? scope = null;
            // A scope call that fails is swallowed on purpose, so the active-teams list below is
            // tried instead.
            try { scope = await api.GetMyTeamScopeAsync(); }
            catch (Exception) { }

            if (scope is not null)
            {
                var entries = scope.Teams
                    .OrderBy(t => t.Name)
                    .Select(t => new TeamScopeTeam(Key(t.Id), t.Name, t.MemberCount, [.. t.TeamIds.Select(Key)]))
                    .ToList();

                // The caller's whole team goes first.
                if (scope.MyTeam is { } own)
                {
                    // Inserted after sorting by name, so My teams always stays first.
                    entries.Insert(0, new TeamScopeTeam(TeamScopeRules.MyTeamKey, own.Name, own.MemberCount,
                        [.. own.TeamIds.Select(Key)]));
                }

                Teams = entries;
            }
            else
            {
                var teams = await api.GetMyTeamsAsync();
                // Inactive teams are left out, and these entries have no Covers, so each one
                // stands for itself alone.
                Teams = teams.Where(t => t.IsActive)
                    .OrderBy(t => t.Name)
                    .Select(t => new TeamScopeTeam(t.Id.ToString(CultureInfo.InvariantCulture), t.Name, t.MemberCount))
                    .ToList();
            }

            var facets = await api.GetUserFacetsAsync(null, null, null, null,
                null, null, null, false,
                null,
                null, null, null, null,
                null, null,
                null, null, null,
                null, null,
                null, null, null,
                null);
            Headcount = facets.Total;
            Current = facets.Current;
            Note = null;
        }
        catch
        {
            // Teams keep whatever they held before, possibly an empty list, and the headcounts are
            // not cleared. The note blocks Taken and overrides the footer.
            Note = "The team list did not load, so the scope cannot be narrowed. Everything you may see is shown.";
        }

        // Set on both success and failure, so a page stops waiting either way.
        IsLoaded = true;
    }

    internal static string Key(int id) => id.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// The loaded answers of a <see cref="TeamScopeState"/>.
    /// </summary>
    public sealed record Read(
        IReadOnlyList<TeamScopeTeam> Teams,
        int? Headcount,
        int? Current = null);
}
