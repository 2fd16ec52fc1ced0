/*
 * Holds the demo tour's fixed list of scenarios and the small helpers that build their start links
 * and the records they involve. Each entry in All is built once, when the class is first used,
 * from a dotted key, an area constant, a title, a description, a start route and its records.
 * Routes come from Profile, Visit or a literal path, and records come from Person, Shift, House or
 * Place. Get looks a scenario up by its key. RouteOf turns a record back into a page by its kind,
 * reusing Profile and Visit, so a record's link follows the same patterns as the scenarios' start
 * routes.
 */
namespace Raldalio.Core.Demo;

/// <summary>The demo tour's situations, each with its area, the page to open and the records it involves.</summary>
public static class DemoScenarios
{
    /// <summary>
    /// Each scenario's second argument is one of these strings, and that is how scenarios fall into
    /// areas. Get matches on the key, not the area, so changing one of these values leaves lookups
    /// by key working.
    /// </summary>
    public const string Roster = "Roster";
    public const string People = "People and staff";
    public const string Clients = "Clients";
    public const string Funding = "Funding, claims and invoices";
    public const string Residential = "Residential";
    public const string Pharmacy = "Pharmacy app";
    public const string Visitors = "Visitor Log";
    public const string Comms = "Forms, To do list and Comms";
    public const string Meetings = "Meetings and supervision";
    public const string Access = "Access and permissions";
    public const string Payroll = "Payroll";

    /// <summary>
    /// Scenarios in a fixed order, with areas interleaved: later Clients, Residential, Comms and
    /// Meetings entries come after other areas, so grouping by area means gathering them rather
    /// than relying on them being next to each other. Keys are dotted, area first, and every key in
    /// this list is distinct. Get returns the first match, so a repeated key would hide the later
    /// entry. Interpolated routes such as $"/residential/{302}" become /residential/302. Building
    /// the list calls DemoPeople.Name for each Person record, so an exception there fails the
    /// type's initialisation.
    /// </summary>
    public static readonly IReadOnlyList<DemoScenario> All = new[]
    {
        new DemoScenario("roster.sick-call", Roster,
            "Sick call, no cover tomorrow",
            "Kieran Lusk called in sick, so tomorrow night's shift at Birchwood House is open.",
            Visit(90001), new[] { Shift(90001, "Tomorrow night, Birchwood House"), Person(1020) }, true, 1),
        new DemoScenario("roster.critical", Roster,
            "Critical open shift",
            "The open shift is marked Critical, so it is first on the open shifts card.",
            Visit(90001), new[] { Shift(90001, "Tomorrow night, Birchwood House") }, true, 1),
        new DemoScenario("roster.interested", Roster,
            "Staff asked for the shift",
            "Two Birchwood House staff members asked for the open shift, ready to be offered it.",
            Visit(90001), new[] { Shift(90001, "Tomorrow night, Birchwood House") }, true, 1),
        new DemoScenario("roster.missed-check-in", Roster,
            "Missed check-in",
            "This morning's Community shift started without a check-in, so it reads Missed and the urgent popup shows.",
            Visit(90002), new[] { Shift(90002, "This morning, Community team") }, true, 1),
        new DemoScenario("roster.not-to-be-sent", Roster,
            "Not to be sent",
            "One Community team staff member is not to be sent to one client, so booking them is refused.",
            Profile(1132, "roster"), new[] { Person(1132), Person(1053) }, true, 1),
        new DemoScenario("roster.variance-review", Roster,
            "Variance review",
            "Three of last week's shifts wait for review: a late check-in, one away from the place and an early check-out.",
            "/appointments", new[] { Shift(90003, "Late check-in"), Shift(90004, "Away from the place"), Shift(90005, "Early check-out") }, true, 1),
        new DemoScenario("roster.over-funded-hours", Roster,
            "Over funded hours",
            "Two Community clients are rostered for more hours than their service authorisations give.",
            "/people", new[] { Person(1130), Person(1131) }, true, 1),

        new DemoScenario("people.first-aid", People,
            "First aid runs out in five days",
            "Ella Wexford's first aid certificate runs out in five days.",
            Profile(1021, "training"), new[] { Person(1021) }, true, 1),
        new DemoScenario("people.missing-record", People,
            "Missing record",
            "Three staff members have no police check back yet, so they show on the Missing tab.",
            "/people", new[] { Person(1031), Person(1041), Person(1051) }, true, 1),
        new DemoScenario("people.final-probation", People,
            "Final probation review",
            "A new Birchwood House staff member is on day 80 of their probation with the final review not done.",
            Profile(1026), new[] { Person(1026) }, true, 1),
        new DemoScenario("people.leaving", People,
            "Leaving",
            "A Harbour Street staff member leaves in ten days, with the offboarding checklist open.",
            Profile(1035, "onboarding"), new[] { Person(1035) }, true, 1),

        new DemoScenario("clients.safety-alert", Clients,
            "Safety alert",
            "A Harbour Street resident has a safety alert, shown on every tab of the profile.",
            Profile(1110), new[] { Person(1110) }, true, 1),
        new DemoScenario("clients.communication", Clients,
            "Communication needs",
            "A Community client does not speak and needs an interpreter for the family, shown as chips on the profile.",
            Profile(1133), new[] { Person(1133) }, true, 1),
        new DemoScenario("clients.restricted", Clients,
            "Restricted record",
            "Rose Abbott's health tab is locked for a team leader from another house, who has to request access.",
            Profile(1101, "health"), new[] { Person(1101), Person(1011) }, true, 1),

        new DemoScenario("funding.ends-soon", Funding,
            "Funding runs out in four days",
            "Liam Coutts's service authorisation ends in four days, with no new one yet.",
            Profile(1100, "services"), new[] { Person(1100) }, true, 1),
        new DemoScenario("funding.overspending", Funding,
            "Overspending",
            "A Community client's claims have gone past their allocation, so the overspend banner shows.",
            Profile(1134, "funding"), new[] { Person(1134) }, true, 1),
        new DemoScenario("funding.this-week", Funding,
            "This week's spend",
            "Liam Coutts's shifts this week are taken off what is left before they are approved.",
            Profile(1100, "funding"), new[] { Person(1100) }, true, 1),

        new DemoScenario("residential.sites", Residential,
            "Three houses, each its own site",
            "Birchwood House, Harbour Street and Elm Court are residential sites, with their residents and staff on them.",
            "/residential", new[] { House(301, "Birchwood House"), House(302, "Harbour Street"), House(303, "Elm Court") }, true, 2),
        new DemoScenario("residential.away-now", Residential,
            "Two residents away now",
            "One Harbour Street resident is in hospital and another is on holiday, so the site shows two away.",
            $"/residential/{302}", new[] { House(302, "Harbour Street"), Person(1111), Person(1112) }, true, 2),
        new DemoScenario("residential.funding-while-away", Residential,
            "Funding while away",
            "The hospital stay is on day 30, so it is funded at half; the holiday is 12 of the year's 42 days.",
            $"/residential/{302}", new[] { Person(1111), Person(1112) }, true, 2),

        new DemoScenario("pharmacy.hillside", Pharmacy,
            "Hillside Pharmacy looks after Birchwood House",
            "Hillside Pharmacy is set up in Residential, with Birchwood House's residents as its clients.",
            "/residential?tab=pharmacies", new[] { Place("pharmacy", 401, "Hillside Pharmacy"), House(301, "Birchwood House") }, true, 2),
        new DemoScenario("pharmacy.allergy", Pharmacy,
            "Penicillin allergy",
            "A Birchwood House resident is allergic to penicillin, so a medicine that matches is stopped until a reason is given.",
            Profile(1102, "health"), new[] { Person(1102) }, true, 2),

        new DemoScenario("visitors.office", Visitors,
            "The Riverside Road office",
            "The office's Visitor Log is set up, with Helen Cole on reception.",
            "/visitors?tab=offices", new[] { Place("office", 501, "Riverside Road office"), Person(1005) }, true, 2),
        new DemoScenario("visitors.needs-help", Visitors,
            "Needs help to leave",
            "A visitor signed in this morning needs help to leave the building, shown on the roll call.",
            "/visitors?tab=rollcall", new[] { Place("office", 501, "Riverside Road office") }, true, 2),

        new DemoScenario("comms.broadcast", Comms,
            "A notice to read",
            "This week's notice to every staff member is showing, with I have read this.",
            "/comms?tab=broadcasts", new[] { Person(1000) }, true, 2),
        new DemoScenario("comms.manager-cover", Comms,
            "Manager away, with cover",
            "Daniel Brook is on leave this week, and Priya Shah is covering Harbour Street's approvals.",
            Profile(1011), new[] { Person(1011), Person(1012) }, true, 2),
        new DemoScenario("meetings.supervision-today", Meetings,
            "Supervision today",
            "Ruth Marsh supervises Kieran Lusk today, so it is on the roster and waits for Kieran's I'm here.",
            "/appointments", new[] { Person(1010), Person(1020) }, true, 2),

        new DemoScenario("clients.notes", Clients,
            "Notes in their categories",
            "Liam Coutts's Notes tab has notes filed as General, Health and Family contact, and Add note offers the organisation's categories.",
            Profile(1100, "notes"), new[] { Person(1100) }, true, 4),
        new DemoScenario("clients.plan-goals", Clients,
            "A plan with goals",
            "Liam Coutts's plan has two goals running, cooking for the house and the walking group, each with its journal entries.",
            Profile(1100, "plan"), new[] { Person(1100) }, true, 4),
        new DemoScenario("clients.journal-review", Clients,
            "Journal for Ruth Marsh to review",
            "Kieran Lusk wrote a journal entry on Liam Coutts's cooking goal yesterday, and it waits for Ruth Marsh to review it. It is also on Liam's Notes tab, under Journals.",
            $"/people?tab=journals&journal={91301}", new[] { Person(1100), Person(1020), Person(1010) }, true, 4),
        new DemoScenario("residential.briefing", Residential,
            "Notes to read on the way in",
            "Birchwood House has a house note and a note about Rose Abbott from yesterday. As Support Worker, opening the house shows them to read first.",
            $"/residential/{301}", new[] { House(301, "Birchwood House"), Person(1020) }, true, 4),
        new DemoScenario("residential.meds-round", Residential,
            "The medicines round",
            "Birchwood House's Medications tab has each resident's medicines on their rounds, checked, with this morning's breakfast round given.",
            $"/residential/{301}?tab=meds", new[] { House(301, "Birchwood House") }, true, 4),
        new DemoScenario("residential.meds-unchecked", Residential,
            "A new medicine to check",
            "Hillside Pharmacy entered a medicine for Rose Abbott yesterday. It is not checked yet, so the Medications tab counts it.",
            $"/residential/{301}?tab=meds", new[] { Person(1101), Place("pharmacy", 401, "Hillside Pharmacy") }, true, 4),
        new DemoScenario("residential.meds-supply", Residential,
            "Supply due",
            "Frank Ingram's next supply of one medicine is due in two days, so the house is warned.",
            $"/residential/{301}?tab=meds", new[] { Person(1104) }, false, 4),
        new DemoScenario("residential.meds-refused", Residential,
            "A refused dose",
            "Mia Dalton refused her sertraline at breakfast this morning, and again when it was offered after. Birchwood House's Medications tab shows it refused, with why, and Offer again until the round ends at 10am; after that the refusal is final.",
            $"/residential/{301}?tab=meds", new[] { Person(1103) }, false, 4),
        new DemoScenario("residential.meds-critical", Residential,
            "A critical medicine",
            "Liam Coutts's sodium valproate is marked Critical. Record his bedtime dose as withheld or not available, with why, and Ruth Marsh, who leads Birchwood House's team, is told at once.",
            $"/residential/{301}?tab=meds", new[] { Person(1100), Person(1010) }, false, 4),
        new DemoScenario("comms.incident-review", Comms,
            "Incident at Review",
            "Kieran Lusk's incident report about Liam Coutts from last night is at Review, waiting on Ruth Marsh.",
            "/forms", new[] { Person(1020), Person(1100), Person(1010) }, true, 4),
        new DemoScenario("comms.invitation-open", Comms,
            "New staff form sent",
            "Jo Grant sent the payroll information form to a new starter, Hannah Price, two days ago, and it is waiting on her under New staff.",
            "/payroll?tab=newstaff", new[] { Person(1004) }, false, 4),
        new DemoScenario("payroll.last-run", Payroll,
            "Last pay run",
            "The pay run for the fortnight before last is made and closed, with every support worker's hours.",
            "/payroll", new[] { Person(1004) }, true, 4),
        new DemoScenario("payroll.ready", Payroll,
            "A fortnight to pay",
            "The fortnight that has just ended has no pay run yet, and every shift in it has a pay code, so Readiness lets the pay run be made. Before the file, Readiness lists what is left, among it the three shifts in Variance review and the Leave step.",
            "/payroll?tab=readiness", new[] { Person(1004) }, true, 4),
        new DemoScenario("meetings.team-meeting", Meetings,
            "Team meeting with its invitees",
            "Birchwood House has a team meeting in two days, Ruth Marsh hosting, with the house's staff invited.",
            $"/meetings/{95001}", new[] { Person(1010), House(301, "Birchwood House") }, true, 4),

        new DemoScenario("access.rank", Access,
            "Rank hides a record",
            "As Team Leader, open Daniel Brook: he is a team leader too, at the same rank as Ruth Marsh, so his record is locked.",
            Profile(1011), new[] { Person(1010), Person(1011) }, true, 3),
        new DemoScenario("access.not-in-team", Access,
            "Not in your team",
            "As Team Leader, open a Harbour Street support worker: Ruth Marsh leads Birchwood House, so the record is locked: you cannot open this person's record.",
            Profile(1030), new[] { Person(1010), Person(1030) }, true, 3),
    };

    /// <summary>
    /// A person record takes its name from DemoPeople.Name by id, so scenarios give only ids, as in
    /// Person(1100). RouteOf sends a "person" record to Profile(id), which is the profile with no
    /// tab.
    /// </summary>
    private static DemoRecord Person(int id) => new("person", id, DemoPeople.Name(id));
    /// <summary>
    /// Shift records keep the name they are given, here a time and place or a variance reason.
    /// RouteOf sends them to Visit(id), the same link a roster scenario starts on: Shift(90001,
    /// ...) pairs with Visit(90001).
    /// </summary>
    private static DemoRecord Shift(int id, string name) => new("shift", id, name);
    /// <summary>
    /// House records keep the house name. RouteOf sends a "house" record to /residential/{id}, so
    /// House(301, ...) links to /residential/301, the page several Birchwood House scenarios open.
    /// </summary>
    private static DemoRecord House(int id, string name) => new("house", id, name);
    /// <summary>
    /// Place passes its kind through unchanged. In All it is only "pharmacy" or "office", the two
    /// place kinds RouteOf maps, to the Residential pharmacies tab and the Visitor Log offices tab.
    /// Any other kind gets a null route from RouteOf.
    /// </summary>
    private static DemoRecord Place(string kind, int id, string name) => new(kind, id, name);
    /// <summary>
    /// Builds a profile link with an optional tab: Profile(1021, "training") gives
    /// /people/1021?tab=training, and Profile(1110) gives /people/1110. The tab goes in as written,
    /// with no escaping, so it must already be a plain query value like the ones used here.
    /// </summary>
    private static string Profile(int id, string? tab = null) => tab is null ? $"/people/{id}" : $"/people/{id}?tab={tab}";
    /// <summary>
    /// Shift links come from the roster's ShiftRoute.For, so a shift's address is set in one place.
    /// Both the scenarios' start routes and RouteOf's "shift" case go through here, so they give
    /// the same link for the same id.
    /// </summary>
    private static string Visit(int shiftId) => Raldalio.Core.Roster.ShiftRoute.For(shiftId);

    /// <summary>
    /// Matches the key exactly and case-sensitively. An unknown key makes First throw
    /// InvalidOperationException rather than return null, so callers must pass a key that appears
    /// in All.
    /// </summary>
    public static DemoScenario Get(string key) => All.First(s => s.Key == key);

    /// <summary>Where to go to see a record, from its kind; null when it has no page of its own.</summary>
    public static string? RouteOf(DemoRecord record) => record.Kind switch
    {
        "person" => Profile(record.Id),
        "shift" => Visit(record.Id),
        "house" => $"/residential/{record.Id}",
        "pharmacy" => "/residential?tab=pharmacies",
        "office" => "/visitors?tab=offices",
        _ => null,
    };
}
