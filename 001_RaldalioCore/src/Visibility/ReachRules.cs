/*
 * Works out which teams a staff member's reach covers and why, and describes the reach depths and
 * the areas the reach applies to. Seed picks a starting depth from the authority band and the
 * worked-with flag. Explain takes each set of starting teams (member, led, covered, granted and
 * observed) and passes it through MarkBelow and Mark into one map from team to reason.
 * TeamsReached keeps only that map's keys.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Visibility;

public sealed record TeamNode(int Id, int? ParentId, int? LeaderId, bool IsLive);

public static class ReachRules
{
    public const string OneSetting = "all";

    /// <summary>
    /// Keys match ignoring case, and the first area in Areas order wins; the result is null when no
    /// key matches.
    /// </summary>
    public static ReachArea? AreaOf(string key) => Areas.FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.OrdinalIgnoreCase));
    public static string Label(ReachDepth depth) => depth switch
    {
        ReachDepth.WorkedWith => "Worked with",
        ReachDepth.TheirTeams => "Their teams",
        ReachDepth.OneBelow => "One below",
        _ => "All below",
    };

    public static string Line(ReachDepth depth) => depth switch
    {
        ReachDepth.WorkedWith => "themselves, the clients they are booked with, and the staff on those clients",
        ReachDepth.TheirTeams => "the people in the teams they are in or lead, and no team below",
        ReachDepth.OneBelow => "the people in the teams they are in or lead, and in the teams directly under those",
        _ => "the people in the teams they are in or lead, and in every team under those",
    };

    /// <summary>
    /// True for exactly the bands where Seed ignores workedWithOnly: HrAdmin, and every band from
    /// Supervisor through Finance in enum order.
    /// </summary>
    public static bool IsFixed(AuthorityLevel band) => band == AuthorityLevel.HrAdmin || band is >= AuthorityLevel.Supervisor and <= AuthorityLevel.Finance;

    /// <summary>
    /// Band checks come before the flag, so a Finance band with workedWithOnly false still seeds
    /// WorkedWith, while any other band seeds from the flag alone.
    /// </summary>
    public static ReachDepth Seed(AuthorityLevel band, bool workedWithOnly) =>
        band is >= AuthorityLevel.Supervisor and <= AuthorityLevel.Finance ? ReachDepth.WorkedWith :
        band == AuthorityLevel.HrAdmin ? ReachDepth.AllBelow :
        workedWithOnly ? ReachDepth.WorkedWith : ReachDepth.AllBelow;

    public static readonly ReachArea Staff = new("staff", "Staff", "People, profiles, History", "People", ViewKey: null);
    public static readonly ReachArea Clients = new("clients", "Clients", "People, profiles, History", "People", ViewKey: null);
    public static readonly ReachArea Roster = new("roster", "Roster and shifts", "Roster centre, Cover", "Roster", ViewKey: "APPOINTMENTS_ROSTER_VIEW");
    public static readonly ReachArea Variance = new("variance", "Variance review", "Roster centre › Review", "Roster", ViewKey: "APPOINTMENTS_REVIEW_DECIDE");
    public static readonly ReachArea Forms = new("forms", "Forms", "Incidents, expenses, leave and the rest", "Forms", ViewKey: "FORMS_VIEW");
    public static readonly ReachArea Notes = new("notes", "Staff notes", "Profile › Notes", "Notes and plans", ViewKey: "STAFF_NOTES_VIEW");
    public static readonly ReachArea Plans = new("plans", "Journals and plans", "MyPlan, assessments, journal review", "Notes and plans", ViewKey: null);
    public static readonly ReachArea Funding = new("funding", "Funding and claims", "Funding centre, claim runs", "Money", true, "SERVICES_FUNDING_VIEW");
    public static readonly ReachArea Payments = new("payments", "Payments", "Payments centre, invoices", "Money", true, "PAYMENTS_VIEW");
    public static readonly ReachArea Payroll = new("payroll", "Payroll and expenses", "Payroll centre, expenses for paying", "Money", true, "PAYROLL_VIEW_ALL");
    public static readonly ReachArea Houses = new("houses", "Houses and residents", "Residential centre, the house terminal", "Residential", ViewKey: "RESIDENTIAL_HOUSES_VIEW");
    public static readonly ReachArea Dashboards = new("dash", "Dashboards and caseload", "Manager dashboard, plan alerts, missing records", "Dashboards", ViewKey: null);

    /// <summary>
    /// Static readonly fields initialise in textual order, so this list must stay below the area
    /// fields it names; placed above them, it would hold nulls.
    /// </summary>
    public static readonly IReadOnlyList<ReachArea> Areas = [Staff, Clients, Roster, Variance, Forms, Notes, Plans, Funding, Payments, Payroll, Houses, Dashboards];

    /// The teams this staff's reach covers, each with why it was kept:
    /// their own teams, the teams they lead or cover, the grants from
    /// their own teams and the teams they observe. The strongest reason
    /// wins a team more than one can name.
    public static Dictionary<int, ReachWhy> Explain(TeamTree tree, int userId, IEnumerable<int> memberOf, IEnumerable<int> covered,
        IEnumerable<TeamGrant> grants, ReachDepth depth, bool withMemberTeams = true, IEnumerable<int>? observed = null)
    {
        // WorkedWith reach is not based on teams, so it returns an empty map.
        var why = new Dictionary<int, ReachWhy>();
        if (depth == ReachDepth.WorkedWith) return why;

        // Only live member teams count, both as roots and as the teams grants may come from, even
        // when withMemberTeams leaves the member teams themselves out.
        var member = memberOf.Where(tree.IsLive).ToHashSet();
        // The depth handed to the tree below each root is 0 for TheirTeams, 1 for OneBelow, and
        // int.MaxValue, meaning no limit, for AllBelow.
        var levels = depth switch { ReachDepth.TheirTeams => 0, ReachDepth.OneBelow => 1, _ => int.MaxValue };

        // Mark keeps the winning reason whichever pass reaches a team first, so the order of these
        // passes does not change the result.
        if (withMemberTeams)
            foreach (var root in member) MarkBelow(tree, why, root, levels, ReachWhy.Member, ReachWhy.BelowMember);
        foreach (var team in tree.LedBy(userId)) MarkBelow(tree, why, team, levels, ReachWhy.Leads, ReachWhy.BelowLed);
        // Covered teams share BelowLed with led teams for the teams under them, while the covered
        // team itself is marked Covering.
        foreach (var team in covered.Where(tree.IsLive)) MarkBelow(tree, why, team, levels, ReachWhy.Covering, ReachWhy.BelowLed);
        // Without IncludeDescendants a grant uses level 0, the same depth as TheirTeams, whatever
        // depth was asked for.
        foreach (var grant in grants.Where(g => member.Contains(g.FromTeamId) && tree.IsLive(g.ToTeamId)))
            MarkBelow(tree, why, grant.ToTeamId, grant.IncludeDescendants ? levels : 0, ReachWhy.Granted, ReachWhy.BelowGrant);
        foreach (var team in observed ?? []) if (tree.IsLive(team)) MarkBelow(tree, why, team, levels, ReachWhy.Observing, ReachWhy.BelowObserved);
        return why;
    }

    public static HashSet<int> TeamsReached(TeamTree tree, int userId, IEnumerable<int> memberOf, IEnumerable<int> covered,
        IEnumerable<TeamGrant> grants, ReachDepth depth, bool withMemberTeams = true, IEnumerable<int>? observed = null)
    {
        var teams = new HashSet<int>();
        foreach (var team in Explain(tree, userId, memberOf, covered, grants, depth, withMemberTeams, observed).Keys) teams.Add(team);
        return teams;
    }

    /// The stronger reason keeps the row.
    private static void Mark(Dictionary<int, ReachWhy> why, int team, ReachWhy reason)
    {
        // A lower ReachWhy value replaces the stored one, so the order of the enum decides which
        // reason is stronger.
        if (!why.TryGetValue(team, out var existing) || reason < existing) why[team] = reason;
    }

    private static void MarkBelow(TeamTree tree, Dictionary<int, ReachWhy> why, int root, int levels, ReachWhy self, ReachWhy below)
    {
        // A fresh set for each root means a reached team equal to the root gets self, and every
        // other reached team gets below.
        var reached = new HashSet<int>();
        tree.AddBelow(root, levels, reached);
        foreach (var team in reached) Mark(why, team, team == root ? self : below);
    }
}

/// One area a staff's reach applies to.
public sealed record ReachArea(string Key, string Label, string Where, string Group, bool EveryoneWithKey = false, string? ViewKey = null);

/// A team's reach into another team, with or without the teams below it.
public sealed record TeamGrant(int FromTeamId, int ToTeamId, bool IncludeDescendants);
