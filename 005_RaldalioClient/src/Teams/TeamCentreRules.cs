using Raldalio.Client.Modules;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Teams;

/// <summary>What a signed in person may do with team membership, worked out in one place so the
/// pages and the checks cannot drift apart.</summary>
public static class TeamCentreRules
{
    /// <summary>A person who leads no team.</summary>
    public const int Member = 0;

    /// <summary>A person who leads at least one team.</summary>
    public const int Leader = 1;

    /// <summary>A tenant administrator.</summary>
    public const int Administrator = 2;

    /// <summary>The rung a person stands on, given whether they are an administrator and how many teams
    /// they lead.</summary>
    public static int Rank(bool admin, int ledCount) =>
        (admin, ledCount) switch
        {
            (true, _) => Administrator,
            (false, > 0) => Leader,
            _ => Member,
        };

    /// <summary>Whether the teams surface is shown: the person may view teams and the teams tab is on.</summary>
    public static bool Reveals(
        bool allAccess,
        Func<string, bool> holds,
        ModuleSet? modules = null
    )
    {
        // A missing module set means every module is on, so only the view permission decides.
        var set = modules ?? ModuleSet.Everything;

        // Both the view permission and the tab switch must hold; either alone hides the surface.
        return ModuleSurfaces.May(allAccess, holds, set, "TEAMS_VIEW", null)
            && ModuleSurfaces.TabOn("teams", "teams", set);
    }

    /// <summary>The tabs a person is shown, limited to those whose module tab is switched on.</summary>
    public static IReadOnlyList<TeamsTabItem> TabsFor(
        int rank,
        bool rostered = false,
        TeamsAccess? access = null,
        ModuleSet? modules = null
    )
    {
        // With no module set, every held tab is kept.
        var set = modules ?? ModuleSet.Everything;
        // Held tabs come first and the module filter only removes, so a tab switched on in modules
        // is never added for someone who does not hold it.
        var held = Held(rank, rostered, access);

        // Tabs are matched by route key, so a route key must equal the module's tab key or the tab
        // is dropped.
        return held.Where(t => ModuleSurfaces.TabOn("teams", t.RouteKey, set)).ToList();
    }

    /// <summary>The tabs a person holds, before modules are taken into account.</summary>
    private static List<TeamsTabItem> Held(int rank, bool rostered, TeamsAccess access)
    {
        // Without a known access, an administrator is shown everything and anyone else nothing.
        access ??= rank >= Administrator ? TeamsAccess.Everything : TeamsAccess.None;

        // Teams is always first and always held, so the strip never has fewer than one tab.
        var list = new List<TeamsTabItem>
        {
            new(TeamsTab.Teams, "teams", "Teams", "teams", "Hierarchy and detail", false),
        };

        // Requests is shown unless the person is rostered, in which case only an administrator or
        // somebody who may change leave cover keeps it.
        if (!rostered || rank >= Administrator || access.Cover)
        {
            // A rostered person without administrator rank or the cover right loses Requests.
            list.Add(
                new TeamsTabItem(
                    TeamsTab.Requests,
                    "requests",
                    "Requests",
                    "bell",
                    "Waiting on you, and what you sent",
                    false
                )
            );
        }

        // Access covers both grants and cover. If either right is held, Access is the place to make
        // whichever of those the person may do.
        if (access.Grants || access.Cover)
        {
            // The description names only the rights held: both gives "Visibility grants and leave
            // cover", grants alone "Visibility grants", otherwise "Leave cover".
            list.Add(
                new TeamsTabItem(
                    TeamsTab.Access,
                    "access",
                    "Access",
                    "admin",
                    access.Grants && access.Cover ? "Visibility grants and leave cover"
                    : access.Grants ? "Visibility grants"
                    : "Leave cover",
                    false
                )
            );
        }

        // History is the audit view: leaders read teams they lead; admins read the tenant.
        if (rank >= Leader)
        {
            // Members never get History; the description widens to the whole organisation only at
            // administrator rank.
            list.Add(
                new TeamsTabItem(
                    TeamsTab.History,
                    "history",
                    "History",
                    "clock",
                    rank >= Administrator
                        ? "Every change in your organisation"
                        : "Every change in the teams you lead",
                    false
                )
            );
        }

        // Archived is for those who may change team structure.
        if (access.Structure)
        {
            // Archived is the only tab built with the last flag set to true.
            list.Add(
                new TeamsTabItem(
                    TeamsTab.Archived,
                    "archived",
                    "Archived",
                    "archive",
                    "Restore an archived team",
                    true
                )
            );
        }

        // Order here is the order shown: Teams, Requests, Access, History, Archived.
        return list;
    }

    /// <summary>Whether to render the tab strip: only when more than one tab is held.</summary>
    public static bool ShowStrip(IReadOnlyList<TeamsTabItem> tabs, TeamsTab selected) => tabs.Count > 1;

    /// <summary>Whether the Export button is shown. It is for leaders and above, and is hidden on the
    /// Teams tab while the chart is showing.</summary>
    public static bool ShowExport(int rank, TeamsTab tab, bool chartShowing)
    {
        // The chart takes precedence over rank: even an administrator loses Export while the chart
        // shows on the Teams tab.
        if (tab == TeamsTab.Teams && chartShowing)
        {
            return false;
        }

        // Leader and Administrator both pass, since ranks compare as 0, 1, 2.
        return rank >= TeamCentreRules.Leader;
    }

    /// <summary>Whether Add opens the create menu, which is driven by structure rights.</summary>
    public static bool ShowCreateMenu(TeamsAccess access, TeamsTab tab) =>
        access.Structure && tab == TeamsTab.Teams;

    /// <summary>Whether Add opens a new request, which is for leaders and above.</summary>
    public static bool ShowCreateRequest(int rank, TeamsTab tab) =>
        rank >= TeamCentreRules.Leader && tab == TeamsTab.Requests;

    /// <summary>Whether Add opens the grant window, which stays behind the grants right.</summary>
    public static bool ShowCreateGrant(TeamsAccess access, TeamsTab tab) =>
        access.Grants && tab == TeamsTab.Access;

    /// <summary>Whether Add opens the nominate-cover window.</summary>
    public static bool ShowAskForCover(bool canAsk, TeamsTab tab) =>
        canAsk && tab == TeamsTab.Requests;

    /// <summary>The history view's title. A leader sees the teams they lead; an administrator sees the
    /// whole organisation.</summary>
    public static string HistoryTitle(int rank) =>
        rank >= Administrator ? "Team history" : "History of your teams";

    /// <summary>The retention note under the history view's title.</summary>
    public static string HistoryNote(int rank) =>
        rank >= Administrator
            ? "Every membership and structure change in your organisation, kept 7 years"
            : "Every membership and structure change in the teams you lead, kept 7 years. Changes in teams you do not lead are not shown.";

    /// <summary>The placeholder shown when there is not yet anything to show.</summary>
    public static string HistoryEmptyNote(int rank) =>
        rank >= Administrator
            ? "Changes appear here as they are made. Nothing is written to this log by the system itself."
            : "No changes have been made in the teams you lead. This log covers those teams only.";

    /// <summary>The eyebrow, title, note and "offer observing" flag for the read only view of a team.
    /// Leading is reported ahead of membership, and membership ahead of observing.</summary>
    public static (
        string Eyebrow,
        string Title,
        string Note,
        bool ShowObserving
    ) Relationship(bool isMember, bool leads, bool observing, bool mayObserve, bool managesMembers)
    {
        // Leading outranks membership and membership outranks observing, so a leader who is also a
        // member reads "You lead".
        var eyebrow = leads ? "You lead"
            : isMember ? "You"
            : observing ? "Observing"
            : "Not a member";

        var title = leads ? "You lead this team."
            : isMember ? "You are a member of this team."
            : observing ? "You are not in this team, but you are observing it, so you can read it."
            : "You are not in this team. What you can read here follows from your own access.";

        // Somebody who may manage members needs no pointer to their manager.
        var unable = managesMembers
            ? ""
            : leads
                ? "Ask your manager if someone needs to join or leave it."
                : "Ask your manager if someone needs to join or leave this team.";

        // TrimEnd drops the trailing space left when the manager pointer is empty, giving
        // "Requests for this team come to you."
        var note = leads
            ? $"Requests for this team come to you. {unable}".TrimEnd()
            : unable;

        // Observing is offered only to someone allowed to observe who is not already a member,
        // leader or observer.
        return (eyebrow, title, note, mayObserve && !isMember && !leads && !observing);
    }

    /// <summary>A category is stored as one word but read as several.</summary>
    public static string SpaceOutCategory(string category)
    {
        // An empty category comes back unchanged; indexing the first character would otherwise
        // fail.
        if (category.Length == 0)
        {
            return category;
        }

        // The first character is kept as it is, so "LeaveCover" becomes "Leave cover" with its
        // capital intact.
        var chars = new List<char> { category[0] };

        for (var i = 1; i < category.Length; i++)
        {
            // Each later capital becomes a space and its lower case, so runs of capitals split per
            // letter: "HRTeam" becomes "H r team".
            if (char.IsUpper(category[i]))
            {
                chars.Add(' ');
                chars.Add(char.ToLowerInvariant(category[i]));
            }
            else
            {
                chars.Add(category[i]);
            }
        }

        return new string(chars.ToArray());
    }

    /// <summary>What the create menu may begin. Structure without Members is shown New team only,
    /// because cloning, merging and splitting move people.</summary>
    public static IReadOnlyList<(string Key, string Label, int Select)> CreateFlowsFor(TeamsAccess access)
    {
        // Without the structure right the menu has nothing to offer, whatever other rights are
        // held.
        if (!access.Structure)
        {
            return Array.Empty<(string, string, int)>();
        }

        var flows = new List<(string Key, string Label, int Select)>();
        // Without the members right only flows that move nobody remain, which leaves just New
        // team.
        flows.AddRange(
            CreateFlows.Where(f => access.Members || !MovesPeople.Contains(f.Key))
        );

        return flows;
    }

    /// <summary>Everything the create menu may begin, New team first.</summary>
    public static readonly IReadOnlyList<(string Key, string Label, int Select)> CreateFlows =
    [
        ("standard", "New team", 2),
        ("clone", "Clone a team", 4),
        ("merge", "Merge teams", 4),
        ("split", "Split a team", 4),
    ];

    /// <summary>Cloning, merging and splitting move people and need the members right too.</summary>
    private static readonly HashSet<string> MovesPeople = new() { "clone", "merge", "split" };
}

/// <summary>One box of the team chart, with the boxes beneath it.</summary>
public sealed record ChartCard(
    int Id,
    string Name,
    string Abbr,
    string? LeaderLine,
    string Total,
    string? Split,
    string Kind,
    string Tag,
    string? YourTag,
    bool IsFocus,
    string? DeeperLabel,
    IReadOnlyList<ChartCard> Children)
{
    /// <summary>Whether any boxes sit beneath this one.</summary>
    public bool HasChildren => Children.Count > 0;

    /// <summary>Whether this card may be opened to a deeper level of the same chart.</summary>
    public bool CanGoDeeper => DeeperLabel != null;

}

/// <summary>One step of the chart's breadcrumb trail.</summary>
public sealed record ChartCrumb(int Id, string Name);
