using Raldalio.Application.DTOs.Impersonation;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Services.ViewAs;

/// <summary>
/// What people are shown about viewing as a position or a person, and
/// whether it is offered.
/// </summary>
/// <remarks>
/// Pure: no browser, no transport. Nothing here decides anything; the
/// server refuses what may not begin.
/// </remarks>
public static class ViewAsRules
{
    /// <summary>The permission key that lets a viewer view as a position.</summary>
    public const string ImpersonateRoleKey = "ROLES_IMPERSONATE";

    /// <summary>The permission key that lets a viewer view as a person.</summary>
    public const string ImpersonateUserKey = "USERS_IMPERSONATE";

    /// <summary>
    /// The organisation's administrator rank. At or above it, viewing as
    /// is always offered.
    /// </summary>
    public const int AdminRank = 10_000;

    /// <summary>The action that begins a view.</summary>
    public const string StartActionKey = "act:viewas";

    /// <summary>The action that leaves a view.</summary>
    public const string StopActionKey = "act:viewas-stop";

    public const string StartLabel = "View as a position";

    public const string StopLabel = "Return to my own account";

    public const string StopRefused = "You are still viewing as them. Try again, or sign out to end it.";

    public const string StopUnconfirmed = "Could not confirm you are back. Try again.";

    public const string RecordLabel = "View as";

    /// <summary>What the person step ends with.</summary>
    public const string FinishLabel = "Start viewing";

    public const string BandWord = "Viewing as";
    public const string BandVerb = "You hold this position's permissions and rank until you return. Your own name and teams are unchanged, and everything you do is recorded as you.";

    /// <summary>Shown where changes made on the demo are put back by its nightly reset.</summary>
    public const string RuleDemoPutBack = "Anything changed here is put back at the demo's nightly reset.";

    public const string RuleWhole = "A position is the whole of somebody's access, so this is the whole of what they see.";
    public const string RuleWho = "Picking a person shows what THEY see — their teams and their reach, not yours.";
    public const string RuleNothingWritten = "Nothing is written while you are looking, so there is nothing to undo when you leave.";

    public const string RuleWhichPosition = "A position above your own is not offered: a view can only narrow what you see, never widen it.";

    /// <summary>
    /// Whether a position is shown as one you may start viewing as, in the
    /// list: offered, no view active, not above the viewer's rank, and not
    /// the viewer's own position.
    /// </summary>
    /// <remarks>
    /// The server refuses regardless — this only hides the button.
    /// </remarks>
    public static bool IsOfferedOnRecord(
        bool offered, bool viewActive, int positionRank, int viewerRank, string positionName, string ownRoleName) =>
        offered && !viewActive && positionRank <= viewerRank
     && !string.Equals(positionName, ownRoleName, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether this viewer is shown that a position can be viewed as, at all.
    /// </summary>
    public static bool IsOffered(int roleRank, IEnumerable<string>? permissions)
    {
        // Rank alone is enough at or above the administrator rank, whatever the permissions say.
        if (roleRank >= AdminRank)
        {
            return true;
        }
        // A null list means no permissions, so below the administrator rank nothing is offered.
        // Keys match case-sensitively.
        return permissions is not null
            && permissions.Contains(ImpersonateRoleKey, StringComparer.Ordinal);
    }

    /// <summary>As <see cref="IsOffered"/>, for a person rather than a position.</summary>
    public static bool IsPersonOffered(int roleRank, IEnumerable<string>? permissions)
    {
        if (roleRank >= AdminRank)
        {
            return true;
        }
        // Same rule as for a position, but checked against the person key instead.
        return permissions is not null
            && permissions.Contains(ImpersonateUserKey, StringComparer.Ordinal);
    }

    /// <summary>
    /// Whether the people holding a position are offered: only where the
    /// position is strictly below the viewer's own rank. Equal rank is not
    /// offered.
    /// </summary>
    public static bool IsPersonOfferedOnPosition(bool personOffered, int positionRank, int viewerRank) =>
        personOffered && positionRank < viewerRank;

    /// <summary>
    /// The lead a band names a person by: the name, then the role when there
    /// is one. Without <paramref name="writes"/> it ends with ", read-only".
    /// </summary>
    public static string PersonBandLead(string personName, string? roleName, bool writes = false) =>
        writes
            ? string.IsNullOrEmpty(roleName) ? personName : $"{personName} · {roleName}"
            : string.IsNullOrEmpty(roleName) ? $"{personName}, read-only" : $"{personName} · {roleName}, read-only";

    /// <summary>The person band's verb when changes may be made.</summary>
    public static string PersonBandVerbWrites(string personName)
    {
        // The first word of the name, so "Ann Lee" reads as "Ann's teams through Ann's access".
        var firstName = FirstName(personName);
        return $"{firstName}'s teams through {firstName}'s access. You can make changes as {firstName}; the demo is put back every night.";
    }

    public static string PersonBandVerb(string personName)
    {
        var firstName = FirstName(personName);
        return $"{firstName}'s teams through {firstName}'s access — not what you normally see. Nothing can be written until you return.";
    }

    /// <summary>
    /// What a position's rank reads as. At or above the administrator rank
    /// it is described as full access.
    /// </summary>
    public static string PositionLine(ImpersonatableRoleDto position) =>
        position.Rank < AdminRank
            ? $"Rank {position.Rank:N0}"
            : $"Rank {position.Rank:N0} · full access, the same as your own";

    /// <summary>
    /// The positions that may be viewed as: all of them but your own.
    /// </summary>
    public static IReadOnlyList<ImpersonatableRoleDto> Listable(
        IEnumerable<ImpersonatableRoleDto> positions, string ownRoleName) =>
        positions.Where(p => !string.Equals(p.RoleName, ownRoleName, StringComparison.OrdinalIgnoreCase)).ToList();

    /// <summary>
    /// Who holds a position, most recent sign-in first, ties broken by
    /// name. Never signed in sort last.
    /// </summary>
    /// <remarks>
    /// Matched on the role id, falling back to the role name for a holder
    /// whose role carries no id.
    /// </remarks>
    public static IReadOnlyList<ImpersonatableUserDto> Holders(
        IEnumerable<ImpersonatableUserDto> people, int roleId, string roleName) =>
        people
            .Where(p => p.RoleId == roleId || (p.RoleId == 0 && string.Equals(p.RoleName, roleName, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(p => p.LastSignedInAt ?? DateTime.MinValue)
            .ThenBy(p => p.FullName, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Filters holders by a search: every word of the query must appear in
    /// the name or in the person's teams.
    /// </summary>
    public static IReadOnlyList<ImpersonatableUserDto> Search(
        IEnumerable<ImpersonatableUserDto> holders, string query)
    {
        // A null query counts as empty, and an empty or all-space query returns every holder
        // unfiltered.
        var words = (query ?? string.Empty).Trim();
        if (words.Length == 0)
        {
            return holders.ToList();
        }
        // Words are ANDed: "ann sales" keeps only holders matching both, each word found in the
        // name or the teams line.
        var parts = words.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return holders.Where(h => parts.All(w =>
            h.FullName.Contains(w, StringComparison.OrdinalIgnoreCase)
            || TeamsLine(h).Contains(w, StringComparison.OrdinalIgnoreCase)))
            .ToList();
    }

    /// <summary>A person's teams as one line, or "No team".</summary>
    public static string TeamsLine(ImpersonatableUserDto holder)
    {
        // A non-empty team list wins; the single team name is a fallback for holders with no list.
        var teams = holder.TeamNames is { Count: > 0 } list
            ? list
            : string.IsNullOrEmpty(holder.TeamName) ? [] : [holder.TeamName];
        // Search also reads this line, so a query for "No team" finds holders without a team.
        return teams.Count == 0 ? "No team" : string.Join(" · ", teams);
    }

    public static string SearchPlaceholder(int holders) =>
        $"Search {People(holders)} by name or team";

    /// <summary>What the filtered count says, and what it sorts by, in one line.</summary>
    public static string CountLine(int shown, int holders, bool searching) =>
        searching
            ? $"{shown:N0} of {holders:N0} {(holders == 1 ? "person holds" : "people hold")} this position · most recent sign-in first"
            : $"{People(holders)} {(holders == 1 ? "holds" : "hold")} this position · most recent sign-in first";

    public static string NobodyMatches(string roleName) =>
        $"Nobody who holds {roleName} matches. Clear the search.";

    /// <summary>How recently somebody signed in, in one phrase.</summary>
    /// <remarks>
    /// Days within the first week, "last week" in the second, then weeks,
    /// and beyond 90 days only that it has been that long.
    /// </remarks>
    public static string SeenLine(DateTime? lastSignedInAt, DateTime now)
    {
        if (lastSignedInAt is not { } seen)
        {
            return "never signed in";
        }
        // Days are counted on the NZ clock.
        var viewed = NzClock.ToNz(seen);
        // Only the NZ-clock date of the sign-in is compared with now's date, so now is expected on
        // the same clock. A sign-in at 23:59 yesterday reads as yesterday even a minute later.
        var days = (now.Date - viewed.Date).Days;
        // Boundaries: 6 days gives "6 days ago", 7 to 13 "last week", 20 gives 20/7 = "2 weeks
        // ago", 90 and over says only that it has been 90 days. A future date counts as today.
        return days switch
        {
            <= 0 => "signed in today",
            1 => "signed in yesterday",
            < 7 => $"signed in {days} days ago",
            < 14 => "signed in last week",
            < 90 => $"signed in {days / 7} weeks ago",
            _ => "no sign-in in 90 days",
        };
    }

    /// <summary>The letters the chip wears when there is no photo.</summary>
    /// <remarks>
    /// The first letter of each of the first two words of the name; a
    /// single word gives one letter.
    /// </remarks>
    public static string Initials(string fullName) =>
        string.Concat(
            fullName.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Take(2)
                    .Select(w => char.ToUpperInvariant(w[0])));

    /// <summary>
    /// A name that is empty or all spaces splits into nothing, so the name itself is returned
    /// unchanged.
    /// </summary>
    public static string FirstName(string fullName) =>
        fullName.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? fullName;

    /// <summary>
    /// What one position row says under its name: the name, rank, band
    /// when there is one, and how many people hold it.
    /// </summary>
    public static string PositionSubtitle(string roleName, int rank, string? band, int holders)
    {
        // Every row starts with the name and rank, e.g. "Clerk · rank 1,200 · 3 people hold it."
        var parts = new List<string> { roleName, $"rank {rank:N0}" };
        if (!string.IsNullOrEmpty(band))
        {
            parts.Add(band);
        }
        // Zero reads as "0 people hold it"; only exactly one is singular.
        parts.Add(holders == 1 ? "1 person holds it" : $"{holders:N0} people hold it");
        return string.Join(" · ", parts) + ".";
    }

    /// <summary>The line under the option of viewing as one person who holds the position.</summary>
    public static string PersonOptionLine(int holders) =>
        "Their teams and their reach — what one holder actually sees, not what you would. " +
        $"{People(holders)} hold{(holders == 1 ? "s" : string.Empty)} it; you choose one on the next step.";

    /// <summary>How many bundles replace the viewer's own for the duration.</summary>
    public static string BundlesLine(int bundles) =>
        $"{bundles} bundle{(bundles == 1 ? string.Empty : "s")} instead of the ones you hold.";

    /// <summary>
    /// Any mode other than Person is worded as a position view, keeping the viewer's own teams.
    /// </summary>
    public static string TeamsBullet(ViewAsMode mode, string? personName)
    {
        if (mode != ViewAsMode.Person)
        {
            return "You keep your own teams. This shows the position applied to your teams — not to the teams of somebody who holds it.";
        }

        // An empty name is treated as no name, so the wording falls back to "the holder".
        return personName is { Length: > 0 }
            ? $"You take {FirstName(personName)}'s teams. This shows the position applied to their teams — what {FirstName(personName)} sees, which may be more than you usually do."
            : "You take the holder's teams, not yours — what they see, which may be more than you usually do.";
    }

    /// <summary>What the viewer may do while the view lasts.</summary>
    public static string ActBullet(ViewAsMode mode, bool demo = false) =>
        mode != ViewAsMode.Person
            ? "You can still act. Everything you do is recorded as you, under the position's permissions."
            : demo
                ? "You can act as them: this is a demo organisation, and it is put back every night."
                : "You can look, not act. Every write is refused by the server until you leave.";

    /// <summary>
    /// The person is named only when a name is present; otherwise it reads as a position view.
    /// </summary>
    public static string BandBullet(ViewAsMode mode, string? personName) =>
        mode == ViewAsMode.Person && personName is { Length: > 0 }
            ? $"A band stays across the top for as long as this lasts. It names {personName} and the position, and carries the way back."
            : "A band stays across the top for as long as this lasts. It names the position and carries the way back.";

    /// <summary>
    /// The person's access record is mentioned only when a name is known.
    /// </summary>
    public static string LogBullet(ViewAsMode mode, string? personName) =>
        mode == ViewAsMode.Person && personName is { Length: > 0 }
            ? $"Starting and leaving are both recorded under your name, and on {personName}'s access record. {FirstName(personName)} is not told."
            : "Starting and leaving are both recorded under your name.";

    /// <summary>
    /// Without a positions tab there is no position to return to, so the role is not named.
    /// </summary>
    public static string LeaveBullet(string roleName, bool hasPositionsTab = true)
    {
        if (!hasPositionsTab)
        {
            return "Leaving brings you back here.";
        }
        return $"Leaving brings you back here, to {roleName}.";
    }

    /// <summary>
    /// Where leaving comes back to: the Positions tab, and on it the
    /// position that was being viewed when there is one.
    /// </summary>
    public static string ReturnRoute(int? roleId) =>
        roleId is { } id ? $"/admin?tab=positions&position={id}" : "/admin?tab=positions";

    /// <summary>
    /// Where leaving comes back to. Without a positions tab it is the page
    /// named by <paramref name="startedOn"/>, where the view began.
    /// </summary>
    public static string ReturnRoute(int? roleId, bool hasPositionsTab, string? startedOn)
    {
        if (!hasPositionsTab)
        {
            // A null page gives "/", and leading slashes are stripped so "/x" and "x" both give
            // "/x".
            return "/" + (startedOn ?? "").TrimStart('/');
        }
        return ReturnRoute(roleId);
    }

    /// <summary>
    /// Numbers above 999 are grouped, e.g. 1200 gives "1,200 people".
    /// </summary>
    private static string People(int n) => n == 1 ? "1 person" : $"{n:N0} people";
}
