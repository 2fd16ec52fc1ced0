using Raldalio.Client.Admin;
using Raldalio.Client.Agreements;
using Raldalio.Client.Funding;
using Raldalio.Client.Meetings;
using Raldalio.Client.Modules;
using Raldalio.Client.Property;
using Raldalio.Client.Teams;
using Raldalio.Client.Visitors;
using Raldalio.Core.Modules;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Shell;

public static class ShellRailRules
{
    // The registry keys of the navigation centres. Adults and clients share one
    // sidebar; only the set differs.
    public const string Dashboard = "dashboard";
    /// <summary>
    /// The values are the registry keys matched by ModuleSurfaces.CentreOn and SettingsCardRules;
    /// renaming one here alone drops that centre.
    /// </summary>
    public const string ToDoList = "to-do-list";
    public const string Mail = "mail";
    public const string People = "people";
    public const string MyTeam = "myteam";
    /// <summary>
    /// A prefix, not a centre: it is not added to the set CentresFor returns.
    /// </summary>
    public const string MyRecordPrefix = "me/";
    // `teams` is the room a leader's team is worked from.
    public const string Teams = "teams";
    public const string Forms = "forms";
    public const string Property = "property";
    public const string Funding = "funding";
    // One surface for managing people's funding accounts: balances, entitlements, coverage usage, and the ledger.
    public const string Payments = "payments";
    // The signing surface for service agreements. Distinct from Forms (authoring) and Policies (governance).
    public const string Agreements = "agreements";
    // Whose pay this account can act on.
    public const string Payroll = "payroll";
    public const string Comms = "comms";
    public const string Governance = "governance";
    public const string Visitors = "visitors";
    // Meetings: a centre rather than a tab, for staff only.
    public const string Meetings = "meetings";
    public const string Residential = "residential";
    // The roster. Staff only.
    public const string Appointments = "appointments";
    public const string Policies = "policies";
    public const string Admin = "admin";
    /// <summary>
    /// Even with demoOn, the demo centre is never added for a client.
    /// </summary>
    public const string Demo = "demo";                // test rig

    // Whether the query string names one form (or survey) by its numeric id.
    public static bool NamesOneForm(string? query)
        => (query ?? string.Empty).TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
               .Select(pair => pair.Split('=', 2))
               .Any(kv => kv.Length == 2
                      && (kv[0].Equals("form", StringComparison.OrdinalIgnoreCase)
                          || kv[0].Equals("survey", StringComparison.OrdinalIgnoreCase))
                      && int.TryParse(Uri.UnescapeDataString(kv[1]), out _));

    // The centres in which a sitting is held: only People, when the account has it.
    public static IReadOnlySet<string> InSitting(IReadOnlySet<string> centres) =>
        centres.Contains(People) ? new HashSet<string>(StringComparer.Ordinal) { People } : new HashSet<string>(StringComparer.Ordinal);

    /// <returns>The centre ids this account qualifies for, less those whose module is switched off.</returns>
    public static IReadOnlySet<string> CentresFor(
        bool allAccess, int rank, Func<string, bool> holds,
        bool decidesRequests = false, string? positionName = null,
        bool reachesHouse = false, bool appointmentsOn = false,
        bool isClient = false, bool ownRecordOnRail = false, bool readsPolicies = false,
        ModuleSet? modules = null, bool demoOn = false, bool viewingAs = false)
    {
        // A null module set means every module is on.
        modules ??= ModuleSet.Everything;
        // Every key check goes through the module set, so a held key still fails when its module
        // is off.
        bool may(string key) => ModuleSurfaces.May(allAccess, holds, modules, key);
        var centres = new HashSet<string>(StringComparer.Ordinal);
        // Dashboard: a client always, an adult when a dashboard applies to them.
        if (isClient || Raldalio.Core.ManagerRules.DashboardFor(false, allAccess, rank, holds) is not null) centres.Add(Dashboard);
        if (may("TO_DO_LIST_VIEW")) centres.Add(ToDoList);
        // A client's Mail card goes while they are viewing someone else's record - it opens their OWN inbox.
        if (isClient ? ModuleSurfaces.May(false, holds, modules, "MAIL_CLIENT_USE") && !viewingAs : may("MAIL_USE")) centres.Add(Mail);
        // Exactly one of MyTeam and People is added; People is the default, even for a client
        // without their own record on the rail.
        if (isClient && ownRecordOnRail) centres.Add(MyTeam); else centres.Add(People);
        if (TeamCentreRules.Reveals(allAccess, holds, modules)) centres.Add(Teams);
        // The roster needs appointments on, a staff account and the roster key all at once.
        if (appointmentsOn && !isClient && may("APPOINTMENTS_ROSTER_VIEW")) centres.Add(Appointments);
        // Residential needs the account to reach a house as well as the view key.
        if (reachesHouse && may("RESIDENTIAL_HOUSES_VIEW")) centres.Add(Residential);
        // Any one of these form or survey keys opens Forms.
        if (may("FORMS_FILE") || may("FORMS_VIEW") || may("FORMS_HISTORY_VIEW") || may("FORMS_DESIGN") || may("FORMS_PUBLISH")
            || may("SURVEY_SEND") || may("FORMS_COMPLAINTS_SEND")) centres.Add(Forms);
        // Policies depends only on the caller's flag, with no key or module check here; the module
        // sweep below can still remove it.
        if (readsPolicies) centres.Add(Policies);
        if (PropertyTabs.Reveals(allAccess, holds, modules)) centres.Add(Property);
        if (FundingCentreTabs.Reveals(allAccess, holds, modules)) centres.Add(Funding);
        if (PaymentsCentreTabs.Reveals(allAccess, holds, modules)) centres.Add(Payments);
        if (AgreementsCentreTabs.Reveals(allAccess, holds, modules)) centres.Add(Agreements);
        // Any one key in PayrollKey opens Payroll, including FORMS_SEND_OUTSIDE.
        if (PayrollKey.Any(may)) centres.Add(Payroll);
        if (CommsKeys.Any(may)) centres.Add(Comms);
        if (may("GOVERNANCE_VIEW") || may("GOVERNANCE_BOARD_VIEW")) centres.Add(Governance);
        if (!isClient && MeetingsCentreRules.Reveals(allAccess, holds, modules)) centres.Add(Meetings);
        if (VisitorsCentreRules.Reveals(allAccess, holds, modules)) centres.Add(Visitors);
        // Admin appears only when at least one admin tab applies.
        if (AdminCentreRules.TabsFor(allAccess, holds, decidesRequests, modules).Count > 0) centres.Add(Admin);
        if (!isClient && Raldalio.Client.Demo.DemoCentreRules.Reveals(demoOn, allAccess, holds, modules)) centres.Add(Demo);
        // Every centre whose module is switched off comes off the rail.
        foreach (var c in centres.ToList()) if (!ModuleSurfaces.CentreOn(c, modules)) centres.Remove(c);
        return centres;
    }

    public static readonly string[] CommsKeys =
    {
        "COMMS_MERGE_SEND", "COMMS_LETTERS_CHANGE", "COMMS_LETTERHEAD_CHANGE",
        "COMMS_BROADCAST_TEAMS", "COMMS_BROADCAST_EVERYONE", "COMMS_SENT_VIEW"
    };

    public static readonly string[] PayrollKey =
    {
        "PAYROLL_VIEW_ALL", "PAYROLL_CONFIRM_TERMINATIONS", "PAYROLL_VIEW_EXPENSES", "FORMS_SEND_OUTSIDE"
    };
}
