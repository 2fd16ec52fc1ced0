using System.Text.Json.Serialization;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Dashboards;

/// <summary>The catalogue of dashboard cards, and what each can be shown as.</summary>
/// <remarks>
/// <para>
/// A card's <b>identifier</b> is stored against someone's dashboard, so once a release names it
/// it is not renamed (<c>dashboards-and-settings-guide</c>): a renamed id would be lost because
/// a card is replaced by its own identifier, and someone's page would quietly go back to the
/// built-in card.
/// </para>
/// </remarks>
public static class DashboardCards
{
    /// <summary>
    /// Each identifier is stored against people's dashboards, so it must stay as it is once a
    /// release has named it. A different value would leave saved dashboards pointing at a card that
    /// no longer exists.
    /// </summary>
    public const string RolePage = "role-page";
    public const string Reminders = "reminders";
    public const string YourShift = "your-shift";
    public const string Broadcasts = "broadcasts";
    public const string CriticalIncidents = "critical-incidents";
    public const string ToDoList = "to-do-list";

    /// <summary>
    /// The rows the To do list holds waiting, as a card of rows (<c>todo-dashboard-card-guide</c>
    /// — <c>to-do-list-rows</c>). From 1.1.23. One list or all of them the card carries — its
    /// <c>Kinds</c>, like the dashboard's own <c>Board</c> column.
    /// </summary>
    public const string ToDoListList = "to-do-list-list";

    /// <summary>
    /// The most kinds one card can hold — a cap, so a settings value cannot carry an arbitrary
    /// list into the query (<c>todo-dashboard-card-guide</c>).
    /// </summary>
    public const int MaxKinds = 40;

    /// <summary>
    /// The longest one kind id can be — one To do kind, dotted words at most; a Nursing Note kind
    /// (<c>kind-plugin.nursing.note</c>) runs beyond twenty letters, so the limit allows for that
    /// (<c>todo-dashboard-card-guide</c>, <c>native-plugin-kinds</c>).
    /// </summary>
    public const int MaxKindLength = 60;
    /// <summary>
    /// This identifier is shared by MyDashboardCard below. Only a client viewer sees that card,
    /// because its viewer test is v.Client.
    /// </summary>
    public const string MyDashboard = "my-dashboard";

    /// <summary>Your dashboard — the page each person opens, its areas taken as their record shows them.</summary>
    public static readonly DashboardCardDef MyDashboardCard = new(
        MyDashboard, "Your dashboard",
        "Your next shifts, your support team, your goals and your services, as your record shows them.",
        "My record", [DashboardSize.Content],
        Allowed: v => v.Client);
    /// <summary>
    /// This card is shown only to a viewer whose position has a manager dashboard (a Role), as
    /// the card shows that dashboard. Its only size is Content, so it can only ever fill the content shape.
    /// </summary>
    public static readonly DashboardCardDef RolePageCard = new(
        RolePage, "Your manager dashboard",
        "The dashboard of your position, as it was, with its own views.",
        "Dashboard", [DashboardSize.Content], Allowed: v => v.Role is not null);

    /// <summary>
    /// Whether a card of that kind takes its kinds (<c>todo-dashboard-card-guide</c> — either
    /// card; <c>dashboard-row-kinds</c> — or a dashboard's Board column).
    /// </summary>
    public static bool TakesKinds(string card) => card is ToDoList or ToDoListList;

    /// <summary>
    /// Whether a card of that kind gathers its numbers around an Active list's scope, and so is
    /// told one — its caseload sizes, its figures, its dates and its work.
    /// </summary>
    public static bool TakesScope(string card) => DashboardAreaCards.Scoped.Contains(card);

    /// <summary>
    /// The kinds a card keeps — trimmed, the empties and the over-length dropped, the rest
    /// capped — or none, when there are none (<c>todo-dashboard-card-guide</c>).
    /// </summary>
    public static List<string>? KeptKinds(IEnumerable<string>? kinds)
    {
        // The steps run in a set order: trim, drop empty and over-length ids, remove duplicates,
        // then cap. Because Distinct runs before Take, the cap counts unique kinds. For example,
        // forty-five ids with five repeats keep all forty unique ones. Null input and null entries
        // are both dropped rather than thrown on. The ordinal comparison keeps "Note" and "note"
        // as two separate kinds.
        var kept = (kinds ?? [])
            .Select(k => k?.Trim())
            .Where(k => k is { Length: > 0 } && k.Length <= MaxKindLength)
            .Select(k => k!)
            .Distinct(StringComparer.Ordinal)
            .Take(MaxKinds)
            .ToList();
        // An empty result comes back as null, not as an empty list, so callers cannot tell "no
        // kinds given" apart from "every kind given was dropped".
        return kept.Count > 0 ? kept : null;
    }

    /// <summary>A manager dashboard' area, who reads it, and whether the caller may (<c>manager-dashboard-guide</c>).</summary>
    private static DashboardCardDef Area(string id, string title, string line, string area,
        PersonalDashboard page, params string[] keys) => new(id, title, line, AreaGroup(page),
        [DashboardSize.Chart, DashboardSize.Content],
        Allowed: v => Reads(v, page) && keys.All(v.Holds))
    {
        PageArea = new RoleArea(page, area),
    };

    /// <summary>Whether the caller reads the dashboard' page.</summary>
    public static bool Reads(DashboardViewer viewer, PersonalDashboard page) =>
        viewer.Role == page || (page == 0 && viewer.Role == PersonalDashboard.Administrator);

    /// <summary>The group one of a manager dashboard' cards is under, in Add card.</summary>
    private static string AreaGroup(PersonalDashboard page) => page switch
    {
        PersonalDashboard.Administrator => "Administration",
        PersonalDashboard.GeneralManager => "General manager",
        PersonalDashboard.ServiceManager => "Service manager",
        _ => "Admin assistant",
    };

    /// <summary>
    /// The role dashboard' own cards (<c>manager-dashboard-guide</c>) — one per area.
    /// </summary>
    public static IReadOnlyList<DashboardCardDef> RoleAreas { get; } = [
        // General manager.
        Area("gm-managers", "Support managers", "Each support manager's clients by where their assessments and agreements stand.",
            "managers", PersonalDashboard.GeneralManager, "SERVICES_VIEW_ALL"),
        Area("gm-funding", "Clients overspending", "Clients who have spent past their allocation so far.",
            "funding", PersonalDashboard.GeneralManager, "SERVICES_FUNDING_VIEW"),
        Area("gm-reviews", "Staff reviews by support manager", "Staff reviews due and overdue, by support manager.",
            "reviews", PersonalDashboard.GeneralManager, "STAFF_REVIEWS_VIEW_ALL"),
        // Service manager.
        Area("sm-team", "Your team", "Your staff and clients, and the writing waiting on them.",
            "team", PersonalDashboard.ServiceManager),
        Area("sm-plans", "Plan work outstanding", "Plans, assessments and agreements still to do, by client.",
            "plans", PersonalDashboard.ServiceManager),
        Area("sm-funding", "Clients overspending", "Your clients who have spent past their allocation so far.",
            "fund", PersonalDashboard.ServiceManager, "SERVICES_FUNDING_VIEW"),
        Area("sm-journals", "Journals to review", "Your staff's journal entries waiting for you to approve or return.",
            "journals", PersonalDashboard.ServiceManager, "PLAN_JOURNALS_REVIEW"),
        Area("sm-feed", "Caseload feed", "Everything written about your caseload this week.",
            "feed", PersonalDashboard.ServiceManager),
        Area("sm-pins", "Pinned for assessments", "Entries you pinned for the next assessment.",
            "pins", PersonalDashboard.ServiceManager),
        Area("sm-reviews", "Staff reviews due", "Your staff's reviews coming due and overdue.",
            "reviews", PersonalDashboard.ServiceManager, "STAFF_REVIEWS_VIEW_ALL"),
        // Administrator.
        Area("admin-runs", "Direct credits", "Claims waiting to be paid, on hold and paid, by stream.",
            "runs", PersonalDashboard.Administrator, "PAYMENTS_VIEW"),
        Area("admin-funding", "Clients overspending", "Clients who have spent past their allocation so far.",
            "fund", PersonalDashboard.Administrator, "SERVICES_FUNDING_VIEW"),
        Area("admin-expiring", "Service authorisations expiring", "Service authorisations running out soon.",
            "auth", PersonalDashboard.Administrator, "SERVICES_VIEW_ALL"),
        Area("admin-credentials", "Credentials expiring", "Staff credentials expired, failed or running out.",
            "creds", PersonalDashboard.Administrator),
        // Admin assistant.
        Area("assistant-send", "Agreements to send", "Signed agreements waiting to go to the NASC.",
            "send", PersonalDashboard.AdminAssistant, "AGREEMENTS_SEND"),
        Area("assistant-expiring", "Service authorisations expiring", "Service authorisations running out soon.",
            "auth", PersonalDashboard.AdminAssistant, "SERVICES_AUTHORISATIONS_ADD", "SERVICES_VIEW_ALL"),
    ];

    /// <summary>A figure on a manager dashboard that opens a screen (<c>manager-dashboard-guide</c>).</summary>
    private static DashboardCardDef Figure(string id, string title, string line,
        PersonalDashboard page, string key, string? opens, params string[] keys) => new(
            id, title, line, AreaGroup(page), [DashboardSize.Figure, DashboardSize.Summary],
            Allowed: v => Reads(v, page) && keys.All(v.Holds))
    {
        PageFigure = new RoleFigure(page, key, opens),
        // The four figures into one row (manager-dashboard-flow-card-fix-guide) — three left
        // half a panel.
        FigureAcross = 4,
    };

    /// <summary>The role dashboard' own figures, one line each (<c>manager-dashboard-guide</c>).</summary>
    public static IReadOnlyList<DashboardCardDef> RoleFigures { get; } = [
        Figure("gm-fig-overdue", "Assessments overdue", "Clients whose assessment is past its deadline.",
            PersonalDashboard.GeneralManager, "overdue", "managers", "SERVICES_VIEW_ALL"),
        Figure("gm-fig-waiting", "Waiting on your approval", "Plan reviews and exits waiting for you. Opens the To do list.",
            PersonalDashboard.GeneralManager, "waiting", null),
        Figure("gm-fig-agreements", "Agreements not finalised", "Agreements still on their way to being signed.",
            PersonalDashboard.GeneralManager, "agree", "managers", "AGREEMENTS_VIEW"),
        Figure("gm-fig-overspending", "Clients overspending", "How many clients have spent past their allocation.",
            PersonalDashboard.GeneralManager, "overfunding", "funding", "SERVICES_FUNDING_VIEW"),
        Figure("gm-fig-reviews", "Staff reviews overdue", "Staff reviews past their date.",
            PersonalDashboard.GeneralManager, "reviews", "reviews", "STAFF_REVIEWS_VIEW_ALL"),
        Figure("sm-fig-team", "Your team", "How many staff and clients you look after.",
            PersonalDashboard.ServiceManager, "team", "team"),
        Figure("sm-fig-plans", "Plan work outstanding", "Plans, assessments and agreements still to do.",
            PersonalDashboard.ServiceManager, "plans", "plans"),
        Figure("sm-fig-overspending", "Clients overspending", "How many of your clients have spent past their allocation.",
            PersonalDashboard.ServiceManager, "fund", "fund", "SERVICES_FUNDING_VIEW"),
        Figure("sm-fig-journals", "Journals to review", "Journal entries waiting for you.",
            PersonalDashboard.ServiceManager, "journals", "journals", "PLAN_JOURNALS_REVIEW"),
        Figure("sm-fig-reviews", "Staff reviews due", "Your staff's reviews coming due and overdue.",
            PersonalDashboard.ServiceManager, "reviews", "reviews", "STAFF_REVIEWS_VIEW_ALL"),
        Figure("sm-fig-feed", "Caseload feed", "What was written about your caseload this week.",
            PersonalDashboard.ServiceManager, "feed", "feed"),
        Figure("admin-fig-claims", "Claims ready to be paid", "Confirmed claims ready for the next run, the rest of the queue, and periods ready to invoice.",
            PersonalDashboard.Administrator, "runs", "runs", "PAYMENTS_VIEW"),
        Figure("admin-fig-overspending", "Clients overspending", "How many clients have spent past their allocation.",
            PersonalDashboard.Administrator, "fund", "fund", "SERVICES_FUNDING_VIEW"),
        Figure("admin-fig-expiring", "Service authorisations expiring", "How many service authorisations end soon or have ended.",
            PersonalDashboard.Administrator, "auth", "auth", "SERVICES_VIEW_ALL"),
        Figure("admin-fig-credentials", "Credentials expiring", "How many staff credentials are expiring, expired or failed.",
            PersonalDashboard.Administrator, "creds", "creds"),
        Figure("assistant-fig-send", "Agreements to send", "How many signed agreements wait to go to the NASC.",
            PersonalDashboard.AdminAssistant, "send", "send", "AGREEMENTS_SEND"),
        Figure("assistant-fig-expiring", "Service authorisations expiring", "How many service authorisations end soon or have ended.",
            PersonalDashboard.AdminAssistant, "auth", "auth", "SERVICES_AUTHORISATIONS_ADD", "SERVICES_VIEW_ALL"),
    ];

    /// <summary>Every card the cards of a page may show — those the viewer can see in the end.</summary>
    public static IReadOnlyList<DashboardCardDef> All { get; } = [
        RolePageCard,
        MyDashboardCard,
        new(ToDoList, "To do list", "How much work is waiting for you in the To do list.",
            "To do list", [DashboardSize.Figure, DashboardSize.Summary],
            Allowed: v => v.Holds("TO_DO_LIST_VIEW")),
        new(ToDoListList, "To do list rows", "The work waiting for you in the To do list, every kind or only the kinds you choose.",
            "To do list", [DashboardSize.List, DashboardSize.Chart, DashboardSize.Content],
            Allowed: v => v.Holds("TO_DO_LIST_VIEW")),
        new(YourShift, "Your shift", "Check in or out of the shift you are on, when there is one.",
            "Roster", [DashboardSize.Summary, DashboardSize.List], Allowed: v => !v.Client),
        new(Reminders, "Your reminders", "Your own reminders, with Add, Done and Snooze.",
            "Reminders", [DashboardSize.List, DashboardSize.Chart, DashboardSize.Content], Allowed: _ => true),
        new(Broadcasts, "Broadcasts", "Messages to staff that are showing now.",
            "Communications", [DashboardSize.List, DashboardSize.Chart], Allowed: _ => true),
        new(CriticalIncidents, "Critical incidents", "Open critical incident reports you can see.",
            "Forms", [DashboardSize.List, DashboardSize.Chart], Allowed: v => !v.Client),
        .. DashboardAreaCards.All,
        .. RoleFigures,
        .. RoleAreas,
    ];

    /// <summary>The card with the identifier given (after a rename), if there is one.</summary>
    public static DashboardCardDef? Find(string id)
    {
        var current = ToDoListRename.NewId(id);
        return All.FirstOrDefault(c => c.Id == current);
    }

    /// <summary>The smallest width (of twelve) and height (of six) a size needs (<c>dashboards-guide</c>).</summary>
    public static (int MinW, int MinH) MinShape(DashboardSize size) => size switch
    {
        DashboardSize.Figure => (2, 1),
        DashboardSize.Summary => (4, 2),
        DashboardSize.List => (4, 4),
        DashboardSize.Chart => (8, 4),
        _ => (12, 6),
    };

    /// <summary>
    /// The largest size a card fits in a w × h shape, from the sizes it offers — a small space
    /// shows a card as a figure, a large one as a list (<c>dashboards-guide</c>, 1.1.26). Null
    /// when not even its smallest fits.
    /// </summary>
    public static DashboardSize? Version(DashboardCardDef card, int w, int h) =>
        card.Sizes.Where(s => MinShape(card, s) is var (mw, mh) && mw <= w && mh <= h)
            .Select(s => (DashboardSize?)s)
            .LastOrDefault();

    /// <summary>The smallest width and height it needs at a size — a card's can be wider
    /// (a figure needing four across) where it has one (<c>manager-dashboard-guide</c>).</summary>
    public static (int MinW, int MinH) MinShape(DashboardCardDef card, DashboardSize size) =>
        size == DashboardSize.Figure && card.FigureAcross is { } across
            ? (Math.Max(across, MinShape(size).MinW), MinShape(size).MinH)
            : MinShape(size);

    /// <summary>
    /// What pressing a tile answers (<c>tile-press-guide</c>) — the card's own choices unless it
    /// carries a chart, whose every figure is a bar the press shows in the card's own space with
    /// a Back to the chart (<c>dashboard-chart-press-guide</c>).
    /// </summary>
    public static IReadOnlyList<DashboardPress> Presses(DashboardCardDef card, bool contentCard, bool ownPage) =>
        card switch
        {
            { Home: not null } when DashboardAreaCards.HasLevel(card.Id) =>
                [DashboardPress.InCard, DashboardPress.Side, DashboardPress.Screen, DashboardPress.Nothing],
            { Home: not null } or { Id: ToDoList } or { PageFigure.Opens: null } => [DashboardPress.Screen, DashboardPress.Nothing],
            { PageFigure.Opens: not null } =>
                [.. (contentCard ? new[] { DashboardPress.Content } : []), DashboardPress.Over,
                    DashboardPress.Side, DashboardPress.Beside, .. (ownPage ? new[] { DashboardPress.Window } : []),
                    DashboardPress.Nothing],
            _ => [],
        };

    /// <summary>The words of one (<c>tile-press-guide</c>).</summary>
    public static string PressWord(DashboardPress press) => press switch
    {
        DashboardPress.Content => "Show in the content card",
        DashboardPress.Over => "Open over the dashboard",
        DashboardPress.Side => "Open in a panel at the side",
        DashboardPress.Beside => "Open beside the card",
        DashboardPress.Window => "Open in its own window",
        DashboardPress.Screen => "Go to its screen",
        DashboardPress.InCard => "Show it in the card",
        _ => "Nothing",
    };

    /// <summary>What one does, in the card's own words.</summary>
    public static string PressLine(DashboardPress press) => press switch
    {
        DashboardPress.Content => "In this tab's content card. The card stays marked while it is showing.",
        DashboardPress.Over => "Covers the board until it is closed.",
        DashboardPress.Side => "Slides in from the right, the dashboard dimmed behind.",
        DashboardPress.Beside => "A smaller panel under the card; nothing else is covered.",
        DashboardPress.Window => "A window of its own, for a second screen.",
        DashboardPress.Screen => "Goes to the screen the card comes from.",
        DashboardPress.InCard => "A bar or column pressed shows what is behind it in the card, with Back to the chart. A small card opens it in a panel at the side.",
        _ => "A figure to read only.",
    };

    /// <summary>Whether the card can be the content card at all.</summary>
    public static bool HoldsContent(DashboardCardDef card) => card.PageArea is not null;

    /// <summary>Whose figures a card's filter counts, in a word or two.</summary>
    public static string ScopeWord(DashboardScope? scope) => scope switch
    {
        null => "Everyone",
        { Mode: DashboardScopeMode.Person } => "You only",
        { Teams.Count: 1 } => "One team",
        _ => $"{scope.Teams.Count} teams",
    };

    /// <summary>A size's words, as Add card shows them.</summary>
    public static string SizeWord(DashboardSize size) => size switch
    {
        DashboardSize.Figure => "Figure",
        DashboardSize.Summary => "Summary",
        DashboardSize.List => "List",
        DashboardSize.Chart => "Large",
        _ => "Whole screen",
    };
}
