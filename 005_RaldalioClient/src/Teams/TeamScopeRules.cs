using System.Globalization;

namespace Raldalio.Client.Teams;

/// <summary>One filterable team - a team in the menu or the caller's whole team.</summary>
/// <param name="Key">The key the scope holds - a team ID as a string, or <see cref="TeamScopeRules.MyTeamKey"/>.</param>
/// <param name="Name">The team's name.</param>
/// <param name="Count">The people counted for this entry.</param>
/// <param name="Covers">The teams this entry reaches when selected; <c>null</c> when the entry IS one team.</param>
public sealed record TeamScopeTeam(
    string Key,
    string Name,
    int Count,
    IReadOnlyList<string>? Covers = null);

/// <summary>
/// The pure half of the team scope: where a selection starts, what it reads as, and what
/// it resolves to.
/// </summary>
public static class TeamScopeRules
{
    /// <summary>The entry standing for <i>My teams</i>.</summary>
    public const string MyTeamKey = "my";

    /// <summary>The saved value that stands for the tenant-wide selection.</summary>
    public const int SavedEveryone = 0;

    /// <summary>
    /// Where a surface opens, given what was saved against it and the teams on offer:
    /// tenant-wide when that was saved, a saved team while it still has people in it,
    /// otherwise <i>My teams</i> when that has people, otherwise everything.
    /// </summary>
    public static IReadOnlyList<string> StartsAt(int? saved, IReadOnlyList<TeamScopeTeam> teams)
    {
        // A key listed but with a count of zero or less is treated as absent, so a team emptied
        // since it was saved is not reopened.
        bool HasPeople(string key) => teams.Any(t => t.Key == key && t.Count > 0);

        // The constant pattern matches only 0; null falls through to the My teams fallback.
        if (saved is SavedEveryone)
        {
            return [];
        }

        if (saved is { } named)
        {
            var key = named.ToString(CultureInfo.InvariantCulture);
            if (HasPeople(key))
            {
                return [key];
            }
        }

        // Returning empty means tenant-wide; an invalid saved team falls back here too.
        return HasPeople(MyTeamKey) ? [MyTeamKey] : [];
    }

    /// <summary>
    /// What a selection means once it is held as data: each key replaced by the teams it
    /// covers, without <c>My teams</c> itself and without duplicates.
    /// </summary>
    public static IReadOnlyList<string> Expand(IReadOnlyList<string> keys, IReadOnlyList<TeamScopeTeam> teams) =>
        [.. keys.SelectMany(key => teams.FirstOrDefault(t => t.Key == key)?.Covers ?? [key])
            .Where(key => key != MyTeamKey).Distinct()];

    /// <summary>
    /// Whether a selection is everything the caller may see: the empty selection for a
    /// caller who can see all, every one of her teams otherwise.
    /// </summary>
    public static bool IsEverything(IReadOnlyList<string> effective, IReadOnlyList<string> teamKeys, bool canSeeAll) =>
        effective.Count == (canSeeAll ? 0 : teamKeys.Count);

    /// <summary>
    /// What a caller's next selection becomes: as chosen, except that a caller who cannot
    /// see all falls back to all her teams when she picks none.
    /// </summary>
    public static IReadOnlyList<string> Normalise(IReadOnlyList<string> next, IReadOnlyList<string> teamKeys, bool canSeeAll) =>
        canSeeAll || next.Count > 0 ? next : teamKeys;

    /// <summary>
    /// The selection that counts: the chosen keys still on offer, normalised as a new choice
    /// would be (<see cref="Normalise"/>).
    /// </summary>
    public static IReadOnlyList<string> Effective(IReadOnlyList<string> selected, IReadOnlyList<string> teamKeys, bool canSeeAll) =>
        Normalise([.. selected.Where(teamKeys.Contains)], teamKeys, canSeeAll);

    /// <summary>Whether two scopes hold the same teams, in whatever order.</summary>
    public static bool Same(IReadOnlyList<string> a, IReadOnlyList<string> b) =>
        a.Count == b.Count && a.ToHashSet(StringComparer.Ordinal).SetEquals(b);

    /// <summary>
    /// What the selector reads: the catch-all label (or <i>My teams</i>) for everything,
    /// a team's name for one team, and a count otherwise.
    /// </summary>
    public static string Label(
        IReadOnlyList<string> effective, IReadOnlyList<TeamScopeTeam> teams, bool canSeeAll, string allLabel)
    {
        if (IsEverything(effective, teams.Select(t => t.Key).ToList(), canSeeAll))
        {
            return canSeeAll ? allLabel : "My teams";
        }

        return effective.Count == 1
            ? teams.FirstOrDefault(t => t.Key == effective[0])?.Name ?? allLabel
            : $"{effective.Count} teams";
    }

    /// <summary>
    /// How many people the selection amounts to. When it is everything, that is the
    /// tenant total, or the sum over all teams while the total is unknown; otherwise the
    /// sum over the selected teams.
    /// </summary>
    public static int Shown(IReadOnlyList<string> effective, IReadOnlyList<TeamScopeTeam> teams, bool canSeeAll,
        int? tenantTotal)
    {
        if (IsEverything(effective, teams.Select(t => t.Key).ToList(), canSeeAll))
        {
            // Entries can overlap, for instance My teams and the teams it covers, so this fallback
            // sum may count a person more than once.
            return tenantTotal ?? teams.Sum(t => t.Count);
        }

        return teams.Where(t => effective.Contains(t.Key)).Sum(t => t.Count);
    }

    /// <summary>
    /// Whether a row, stamped with the teams its people sit in, is in scope.
    /// </summary>
    /// <remarks>
    /// Any one scope key matching is enough. An empty scope, or a row with no stamp, is
    /// in scope either way.
    /// </remarks>
    public static bool InScope(int[] teamIds, IReadOnlyList<string> scopeKeys) =>
        scopeKeys.Count == 0 || teamIds.Length == 0 || teamIds.Any(id =>
            scopeKeys.Contains(id.ToString(CultureInfo.InvariantCulture)));

    /// <summary>
    /// The scope as team IDs.
    /// </summary>
    /// <remarks>
    /// Unparseable keys are dropped, and a scope with no parseable key becomes null rather
    /// than an empty filter.
    /// </remarks>
    public static int[]? Ids(IReadOnlyList<string> scopeKeys)
    {
        if (scopeKeys.Count == 0)
        {
            return null;
        }

        var ids = new List<int>(scopeKeys.Count);

        foreach (var key in scopeKeys)
        {
            if (int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
            {
                ids.Add(id);
            }
        }

        // Null rather than an empty array, so a scope of only unparseable keys such as "my" reads
        // as no team filter at all.
        return ids.Count > 0 ? [.. ids] : null;
    }

    /// <summary>The sentence under the scope's measure.</summary>
    /// <param name="everything">Whether the selection reaches everything, as <see cref="IsEverything"/> reads it.</param>
    /// <param name="canSeeAll">Whether the caller may see the whole tenant.</param>
    /// <param name="note">A standing explanation that overrides both sentences.</param>
    public static string Footer(bool everything, bool canSeeAll, string? note)
    {
        if (!string.IsNullOrEmpty(note))
        {
            return note;
        }

        if (!everything)
        {
            return "Counts and exports follow this scope.";
        }

        return "Everyone you can see.";
    }
}
