/*
 * Defines the catalogue of built-in dashboard cards. Each card id is a string constant, and All
 * turns each id into a DashboardCardDef with a title, a one-line description, an area, a home
 * link, the sizes it can take and a predicate that decides which viewers may have it. Private
 * helpers build those predicates: Card joins any staff gate with a check that refuses clients,
 * ClientCard admits only clients, and Any, AnyFundingKey and LeadsRoster combine permission keys
 * with the viewer's Leads flag. The section lists are spread into All once, when the class's
 * static data is initialised. Separately, Scoped merges the per-section scoped id lists into an
 * ordinal set on first read, and HasLevel answers from Levels.
 */
namespace Raldalio.Core.Dashboards;

/// <summary>Dashboard. Built-in cards about a whole area: the manager lists (to-do, forms, communications).</summary>
public static class DashboardAreaCards
{
    // Plain-word ids. Every available dashboard card is one of these.
    public const string ToDoListByKind = "to-do-list-by-kind";
    public const string ToDoListAgeing = "to-do-list-ageing";
    public const string ToDoListNew = "to-do-list-new";
    public const string ToDoListWithReviewer = "to-do-list-with-reviewer";
    /// <summary>
    /// This is the start of the forms ids built in CommsCards. FormsOpen through FormsComplaints
    /// are in CommsScoped. FormsMine and FormsDrafts are not, and they need FORMS_FILE and
    /// FORMS_DESIGN rather than FORMS_VIEW.
    /// </summary>
    public const string FormsOpen = "forms-open";
    public const string FormsOverdue = "forms-overdue";
    public const string FormsIncidents = "forms-incidents";
    public const string FormsHazards = "forms-hazards";
    /// <summary>
    /// This is the one forms card gated by FORMS_STAFF_INJURY_VIEW. Unlike its neighbours,
    /// FORMS_VIEW alone does not grant it.
    /// </summary>
    public const string FormsStaffInjuries = "forms-staff-injuries";
    public const string FormsComplaints = "forms-complaints";
    public const string FormsMine = "forms-mine";
    public const string FormsDrafts = "forms-drafts";
    /// <summary>
    /// Granted by SURVEY_SEND or FORMS_VIEW. Its id starts "surveys-", not "forms-", even though
    /// its card sits in the Forms area.
    /// </summary>
    public const string SurveysOpen = "surveys-open";
    /// <summary>
    /// The three comms ids are built in CommsCards, and none of them is in Scoped.
    /// CommsMyBroadcasts accepts either broadcast key, while CommsSends, CommsUndeliverable and
    /// CommsBooked need COMMS_SENT_VIEW.
    /// </summary>
    public const string CommsMyBroadcasts = "comms-my-broadcasts";
    public const string CommsSends = "comms-sends";
    public const string CommsUndeliverable = "comms-undeliverable";
    public const string CommsBooked = "comms-booked";
    /// <summary>
    /// The id is the bare word "threads". Its card is titled Skywire, sits in the Skywire area and
    /// needs MAIL_USE.
    /// </summary>
    public const string Threads = "threads";
    /// <summary>
    /// Gated with _ =&gt; true, but Card still refuses clients, so any staff viewer gets it and no
    /// client does. FeedbackToAnswer instead requires Role to equal
    /// PersonalDashboard.Administrator, with no permission key.
    /// </summary>
    public const string FeedbackMine = "feedback-mine";
    public const string FeedbackToAnswer = "feedback-to-answer";
    /// <summary>
    /// SupportClaims through MyGoals are the cards listed directly in All rather than in a section
    /// list. Of these, only the six named in MainScoped are in Scoped.
    /// </summary>
    public const string SupportClaims = "support-claims";
    public const string PaymentsOnHold = "payments-on-hold";
    public const string Invoicing = "invoicing";
    /// <summary>
    /// The property ids share the area "Property". PropertyAttention, PropertyOut, PropertyInStore
    /// and FleetDates need PROPERTY_VIEW. PoolCarsToday also accepts PROPERTY_POOL_CARS, and
    /// PropertyMine needs no key at all.
    /// </summary>
    public const string PropertyAttention = "property-attention";
    public const string PropertyOut = "property-out";
    public const string PropertyInStore = "property-in-store";
    /// <summary>
    /// Its home is the same attention tab that PropertyAttention uses, so both cards link to one
    /// page.
    /// </summary>
    public const string FleetDates = "fleet-dates";
    public const string PoolCarsToday = "pool-cars-today";
    public const string PropertyMine = "property-mine";
    /// <summary>
    /// PayRun and PayrollWaiting need PAYROLL_VIEW_ALL, like most of PayrollCards, but they are
    /// listed directly in All and are not scoped.
    /// </summary>
    public const string PayRun = "pay-run";
    public const string PayrollWaiting = "payroll-waiting";
    /// <summary>
    /// Granted on v.Leads alone, with no permission key, and not scoped. Compare
    /// RosterVarianceToCheck, which also needs APPOINTMENTS_ROSTER_VIEW and
    /// APPOINTMENTS_REVIEW_DECIDE and is in RosterScoped.
    /// </summary>
    public const string MyApprovals = "my-approvals";
    /// <summary>
    /// Needs SERVICES_FUNDING_REVIEW or SERVICES_FUNDING_FINANCE. AnyFundingKey accepts neither
    /// key, so a holder of only the ordinary funding keys does not get this card. It is in
    /// MainScoped.
    /// </summary>
    public const string FundingReview = "funding-review";
    /// <summary>
    /// The id is "funding-underspending", although the constant name has no Funding prefix. Its
    /// card is gated by an inline Any over the same four keys AnyFundingKey holds. It is listed in
    /// MainScoped rather than FundingScoped, and either way it ends up in Scoped.
    /// </summary>
    public const string Underspending = "funding-underspending";
    /// <summary>
    /// Granted by any one of seven forms and survey keys, which is the longest key list passed to
    /// Any in this class.
    /// </summary>
    public const string FormsOnYou = "forms-on-you";
    /// <summary>
    /// Needs VISITORS_VIEW_LOG, as VisitorsNotSignedOut and VisitorsLast30Days do. No visitors id
    /// is in Scoped.
    /// </summary>
    public const string VisitorsOnSite = "visitors-on-site";
    /// <summary>
    /// HousesAttention and BedsFilled need RESIDENTIAL_HOUSES_VIEW, like the residential section
    /// cards. Both are in MainScoped.
    /// </summary>
    public const string HousesAttention = "houses-attention";
    public const string BedsFilled = "beds-filled";
    /// <summary>
    /// ReviewsDue and CredentialsExpiring are the only directly listed cards given ListChartSizes,
    /// so they alone among those cards can take a Chart size as well as a List size.
    /// </summary>
    public const string ReviewsDue = "reviews-due";
    /// <summary>
    /// Gated by PEOPLE_VIEW_MISSING, the same key as PeopleMissingRecords. It is scoped through
    /// MainScoped rather than PeopleScoped.
    /// </summary>
    public const string CredentialsExpiring = "credentials-expiring";
    /// <summary>
    /// Given FigureSizes only, so it offers just Figure and Summary. It needs
    /// APPOINTMENTS_ROSTER_VIEW but not Leads, and it is not scoped.
    /// </summary>
    public const string RosterCover = "roster-cover";
    /// <summary>
    /// Accepts GOVERNANCE_VIEW or GOVERNANCE_BOARD_VIEW. Like every governance id, it is not in
    /// Scoped.
    /// </summary>
    public const string GovernanceAttention = "governance-attention";
    /// <summary>
    /// MyLeave needs no key. MyHours and MyHoursFortnights need APPOINTMENTS_ROSTER_VIEW, and
    /// MyReview needs STAFF_REVIEWS_VIEW_OWN. MyHoursFortnights gets ChartSizes, so it has no List
    /// size.
    /// </summary>
    public const string MyLeave = "my-leave";
    public const string MyHours = "my-hours";
    public const string MyHoursFortnights = "my-hours-fortnights";
    public const string MyReview = "my-review";
    /// <summary>
    /// MyVisits through MyGoals are ClientCards. Their ids start with "client-", their area is
    /// fixed to "Your support", and they are shown only when v.Client is true. The constant names
    /// start with My, but the ids do not.
    /// </summary>
    public const string MyVisits = "client-visits";
    public const string MyWeek = "client-week";
    public const string MyTeam = "client-team";
    public const string MyJournals = "client-journals";
    public const string MyGoals = "client-goals";
    /// <summary>
    /// This starts the funding ids built in FundingCards with AnyFundingKey. A non-client holding
    /// any one of SERVICES_FUNDING_VIEW, SERVICES_FUNDING_MANAGE, SERVICE_CLAIMS_VIEW_ALL or
    /// SERVICE_CLAIMS_MANAGE passes the gate of all seven, from FundingOverspending through
    /// FundingHistory.
    /// </summary>
    public const string FundingOverspending = "funding-overspending";
    public const string FundingAllocationUsed = "funding-allocation-used";
    public const string FundingPace = "funding-pace";
    public const string FundingPaceByCoordinator = "funding-pace-by-coordinator";
    /// <summary>
    /// This id has the "funding-" prefix, while ClaimsProcessed's does not. Both are in
    /// FundingScoped.
    /// </summary>
    public const string ClaimsByMonth = "funding-claims-by-month";
    public const string ClaimsProcessed = "claims-processed";
    /// <summary>
    /// Uses AnyFundingKey like the six cards before it, but it is not in FundingScoped.
    /// </summary>
    public const string FundingHistory = "funding-history";
    /// <summary>
    /// The three services ids need SERVICES_VIEW_ALL, sit in the People area and are in
    /// FundingScoped.
    /// </summary>
    public const string ServicesExpiring = "services-expiring";
    public const string ServicesOnHold = "services-on-hold";
    public const string ServicesStartingEnding = "services-starting-ending";
    /// <summary>
    /// ClaimRunsReady through AgreementsToSend are payments and agreements cards built in
    /// FundingCards, each behind its own keys. None of them is in FundingScoped.
    /// </summary>
    public const string ClaimRunsReady = "claim-runs-ready";
    public const string DirectCredits = "direct-credits";
    /// <summary>
    /// The id "invoiced-by-stream" is worded differently from the constant name. Scoped and Levels
    /// hold id strings, so they compare against the id, ordinally, never against the name.
    /// </summary>
    public const string InvoicedThisYear = "invoiced-by-stream";
    /// <summary>
    /// Accepts any one of three payments keys, including the two that change rates and funder ids.
    /// </summary>
    public const string FunderRatesComing = "funder-rates-coming";
    public const string AgreementsToSend = "agreements-to-send";
    /// <summary>
    /// GovernanceRisks through GovernancePlan need GOVERNANCE_VIEW. GovernanceContractsEnding and
    /// GovernanceHistory accept that key or GOVERNANCE_BOARD_VIEW. The board ids from
    /// GovernanceBoardActions to GovernanceInterests need GOVERNANCE_BOARD_VIEW. No governance id
    /// is in Scoped.
    /// </summary>
    public const string GovernanceRisks = "governance-risks";
    public const string GovernanceCompliance = "governance-compliance";
    public const string GovernanceIncidents = "governance-incidents";
    public const string GovernanceComplaints = "governance-complaints";
    public const string GovernancePolicies = "governance-policies";
    public const string GovernancePlan = "governance-plan";
    public const string GovernanceContractsEnding = "governance-contracts-ending";
    public const string GovernanceBoardActions = "governance-board-actions";
    public const string GovernanceNextMeeting = "governance-next-meeting";
    public const string GovernanceResolutions = "governance-resolutions";
    public const string GovernanceInterests = "governance-interests";
    public const string GovernanceHistory = "governance-history";
    /// <summary>
    /// AdminAccessRequests needs RECORD_ACCESS_DECIDE. AdminSignedInNow, AdminBehindOnUpdates and
    /// AdminLogins need ACCESS_VIEW, AdminPositions needs TENANT_ADMIN_MANAGE_ROLES, and
    /// AdminHistory and AdminExports need TENANT_ADMIN_VIEW_AUDIT_LOG. AdminAccessRequests,
    /// AdminOfflineComputers and AdminPositions are not in GovernanceScoped.
    /// </summary>
    public const string AdminAccessRequests = "admin-access-requests";
    public const string AdminSignedInNow = "admin-signed-in-now";
    public const string AdminBehindOnUpdates = "admin-behind-on-updates";
    public const string AdminLogins = "admin-logins";
    /// <summary>
    /// Combines the role test with a key. Role must equal PersonalDashboard.Administrator and the
    /// viewer must hold OFFLINE_MODE_CHANGE, so an administrator without that key does not get this
    /// card.
    /// </summary>
    public const string AdminOfflineComputers = "admin-offline-computers";
    public const string AdminPositions = "admin-positions";
    public const string AdminHistory = "admin-history";
    public const string AdminExports = "admin-exports";
    /// <summary>
    /// The six fault ids use FaultCentreViewer, which compares Role alone and checks no permission
    /// key. An administrator who is not a client gets them whatever keys they hold, and no other
    /// role does.
    /// </summary>
    public const string FaultsServerNow = "faults-server-now";
    public const string FaultsUnread = "faults-unread";
    public const string FaultsStalls = "faults-stalls";
    public const string FaultsSlowRoutes = "faults-slow-routes";
    public const string FaultsFreezes = "faults-freezes";
    public const string FaultsClaimReads = "faults-claim-reads";
    /// <summary>
    /// FeedbackConsidering, FeedbackDone and FeedbackQuestions share the Fault centre gate,
    /// although their area is "Help and feedback".
    /// </summary>
    public const string FeedbackConsidering = "feedback-considering";
    public const string FeedbackDone = "feedback-done";
    /// <summary>
    /// The id ends "ask-raldalio", while the constant is named FeedbackQuestions.
    /// </summary>
    public const string FeedbackQuestions = "feedback-ask-raldalio";
    /// <summary>
    /// These payroll ids are built in PayrollCards, which lists their gates. No id from
    /// PayrollCodes through PayrollPayQueries is in Scoped.
    /// </summary>
    public const string PayrollCodes = "payroll-codes";
    public const string PayrollApprovedLate = "payroll-approved-late";
    public const string PayrollLeave = "payroll-leave";
    public const string PayrollExpenses = "payroll-expenses";
    public const string PayrollCashOuts = "payroll-cash-outs";
    public const string PayrollHolidays = "payroll-holidays";
    public const string PayrollCompare = "payroll-compare";
    public const string PayrollHoursTrend = "payroll-hours-trend";
    public const string PayrollBalancesWatch = "payroll-balances-watch";
    /// <summary>
    /// Gated only by PAYROLL_CONFIRM_TERMINATIONS, so PAYROLL_VIEW_ALL alone does not grant it.
    /// </summary>
    public const string PayrollPayChanges = "payroll-pay-changes";
    /// <summary>
    /// Gated by FORMS_SEND_OUTSIDE rather than any payroll key.
    /// </summary>
    public const string PayrollNewStaff = "payroll-new-staff";
    public const string PayrollPayQueries = "payroll-pay-queries";
    /// <summary>
    /// ExpensesToApprove and PayQueriesToApprove are granted on Leads alone, and they are the only
    /// payroll ids in Scoped, through PayrollScoped. Their cards sit in the Forms area.
    /// </summary>
    public const string ExpensesToApprove = "expenses-to-approve";
    public const string PayQueriesToApprove = "pay-queries-to-approve";
    /// <summary>
    /// Needs both FORMS_FILE and APPOINTMENTS_ROSTER_VIEW. MyExpenses, by contrast, needs only
    /// FORMS_FILE.
    /// </summary>
    public const string MyPayQueries = "my-pay-queries";
    public const string MyExpenses = "my-expenses";
    /// <summary>
    /// This starts the People ids built in PeopleCards. PeopleHeadcount, PeopleNewStarters and
    /// PeopleOffboarding are gated on v.Leads alone. The first two are in PeopleScoped, and
    /// PeopleOffboarding is not.
    /// </summary>
    public const string PeopleHeadcount = "people-headcount";
    public const string PeopleComingUp = "people-coming-up";
    public const string PeopleNewStarters = "people-new-starters";
    public const string PeopleMissingRecords = "people-missing-records";
    /// <summary>
    /// The id reads "training-required-gaps". Several People constants have ids with other prefixes
    /// (training-, visas-, supervisions-, me-, team-, teams-, staff-), so a name does not predict
    /// its id. This card needs both PEOPLE_VIEW_MISSING and USERS_VIEW_HR_INFO, as
    /// PeopleRightToWork does.
    /// </summary>
    public const string PeopleTrainingRequired = "training-required-gaps";
    public const string PeopleRightToWork = "visas-right-to-work";
    public const string PeopleFirstAid = "training-first-aid-expiring";
    public const string PeopleTrainingUnderWay = "training-in-progress";
    public const string PeopleTrainingLevels = "training-levels";
    public const string PeopleTrainingRequiredComplete = "training-required-complete";
    /// <summary>
    /// Needs both USERS_VIEW_HR_INFO and USERS_CHANGE_TRAINING and gets FigureSizes only. It is not
    /// scoped, unlike the training cards before it.
    /// </summary>
    public const string PeopleTrainingTidy = "training-tidy-up";
    /// <summary>
    /// PeopleSupervisionsComing accepts APPOINTMENTS_SUPERVISION_RUN or APPOINTMENTS_ROSTER_VIEW,
    /// while PeopleSupervisionsOpen needs the run key. Neither is scoped.
    /// </summary>
    public const string PeopleSupervisionsComing = "supervisions-upcoming";
    public const string PeopleSupervisionsOpen = "supervisions-unfinished";
    /// <summary>
    /// The three "me-" ids are granted to every staff viewer: the gate is _ =&gt; true, and Card
    /// refuses clients. PeopleMyManager is the one of the three without a Figure size.
    /// </summary>
    public const string PeopleMyInduction = "me-my-induction";
    public const string PeopleMyCredentials = "me-my-credentials";
    public const string PeopleMyManager = "me-my-manager";
    public const string PeopleTeamRequests = "team-requests-waiting";
    /// <summary>
    /// Needs TEAMS_VIEW plus TEAMS_MANAGE or TENANT_ADMIN_MANAGE_TEAMS. For example, TEAMS_VIEW
    /// with TENANT_ADMIN_MANAGE_TEAMS passes, but TEAMS_MANAGE without TEAMS_VIEW fails.
    /// </summary>
    public const string PeopleTeamsAttention = "teams-health";
    public const string PeopleHistory = "people-history-recent";
    /// <summary>
    /// PeopleStaffNotes needs Leads and STAFF_NOTES_VIEW. PeopleStaffJournals needs Leads,
    /// CLIENTS_VIEW_OWN and either PLAN_JOURNALS_REVIEW or PLAN_JOURNALS_VIEW_WAITING. Neither is
    /// scoped.
    /// </summary>
    public const string PeopleStaffNotes = "staff-notes-recent";
    public const string PeopleStaffJournals = "staff-journals-written";
    public const string PeopleOffboarding = "people-offboarding";
    /// <summary>
    /// Of PlanUpToDate through PlanCaseloadFeed, six need PLAN_JOURNALS_REVIEW. PlanRoutinesDone
    /// uses LeadsRoster("CLIENTS_VIEW_OWN") and is scoped, and PlanCaseloadFeed accepts
    /// CLIENTS_VIEW_OWN or STAFF_NOTES_VIEW.
    /// </summary>
    public const string PlanUpToDate = "plans-up-to-date";
    public const string PlanRoutinesDone = "plans-routines-done";
    public const string PlanAssessmentsOverdue = "assessments-overdue";
    public const string PlanAssessmentsDue = "assessments-due";
    public const string PlanAgreementsToChase = "agreements-to-chase";
    public const string PlanStaffNotWriting = "staff-not-writing";
    public const string PlanJournalsToReview = "journals-to-review";
    public const string PlanCaseloadFeed = "caseload-feed";
    /// <summary>
    /// PlanClientRateShift and PlanClientServices are ClientCards. Although they sit in PlansCards,
    /// their area is "Your support" and only clients get them.
    /// </summary>
    public const string PlanClientRateShift = "client-rate-shift";
    public const string PlanClientServices = "client-services";
    /// <summary>
    /// Granted when DashboardCards.Reads(v, PersonalDashboard.GeneralManager) is true and the
    /// viewer holds SERVICES_VIEW_ALL. It is one of the two PlansScoped ids.
    /// </summary>
    public const string PlansByManager = "plans-by-manager";
    /// <summary>
    /// Each residential id needs RESIDENTIAL_HOUSES_VIEW. ResidentialHandover also needs
    /// RESIDENTIAL_RECEIPTS_VIEW, ResidentialMaintenance needs RESIDENTIAL_PROPERTY_VIEW, and
    /// ResidentialSafetyReviews needs RESIDENTIAL_SAFETY_VIEW.
    /// </summary>
    public const string ResidentialSites = "residential-sites";
    /// <summary>
    /// The only residential id that is not in ResidentialScoped.
    /// </summary>
    public const string ResidentialBriefing = "residential-my-briefing";
    public const string ResidentialHandover = "residential-handover";
    public const string ResidentialCertification = "residential-certification";
    public const string ResidentialAway = "residential-away";
    public const string ResidentialMovingIn = "residential-moving-in";
    public const string ResidentialMaintenance = "residential-maintenance";
    public const string ResidentialSafetyReviews = "residential-safety-reviews";
    /// <summary>
    /// The visitors ids are built in ResidentialCards. VisitorsNotSignedOut and VisitorsLast30Days
    /// need VISITORS_VIEW_LOG, and VisitorsOffices needs VISITORS_MANAGE_OFFICES. None of them is
    /// scoped.
    /// </summary>
    public const string VisitorsNotSignedOut = "visitors-not-signed-out";
    public const string VisitorsLast30Days = "visitors-last-30-days";
    public const string VisitorsOffices = "visitors-offices";
    /// <summary>
    /// PaymentsFortnight and ClientsByService are built in RolesCards. Only ClientsByService is in
    /// Scoped, through RolesScoped.
    /// </summary>
    public const string PaymentsFortnight = "payments-fortnight";
    public const string ClientsByService = "clients-by-service";
    /// <summary>
    /// MyGoalList and MyAgreement are ClientCards built in RolesCards. MyAgreement gets FigureSizes
    /// only.
    /// </summary>
    public const string MyGoalList = "client-goal-list";
    public const string MyAgreement = "client-agreement";
    /// <summary>
    /// RosterMyNextShifts, RosterMyWeek and RosterMyTimesheet need APPOINTMENTS_ROSTER_VIEW, and
    /// RosterMyOpenShifts needs APPOINTMENTS_OPEN_SHIFTS. None of these personal roster ids needs
    /// Leads or is scoped.
    /// </summary>
    public const string RosterMyNextShifts = "roster-my-next-shifts";
    public const string RosterMyWeek = "roster-my-week";
    public const string RosterMyOpenShifts = "roster-my-open-shifts";
    public const string RosterMyTimesheet = "roster-my-timesheet";
    public const string RosterMyAvailability = "roster-my-availability";
    /// <summary>
    /// The lead roster ids run from here. All except RosterLeaveCover are built with LeadsRoster.
    /// RosterToday, RosterOpenShifts, RosterCoverAsked, RosterStaffAway, RosterHolidayCover and
    /// RosterChanges are not in RosterScoped, and the others are.
    /// </summary>
    public const string RosterToday = "roster-today";
    public const string RosterOpenShifts = "roster-open-shifts";
    public const string RosterCoverAsked = "roster-cover-asked";
    public const string RosterStaffAway = "roster-staff-away";
    public const string RosterVarianceToCheck = "roster-variance-to-check";
    public const string RosterLeaveCover = "roster-leave-cover";
    public const string RosterHolidayCover = "roster-holiday-cover";
    public const string RosterStaffHours = "roster-staff-hours";
    public const string RosterClientHoursOver = "roster-client-hours-over";
    /// <summary>
    /// Declared among the hours ids, but built last in RosterCards and not scoped.
    /// </summary>
    public const string RosterChanges = "roster-changes";
    public const string RosterHoursPlanned = "roster-hours-planned";
    public const string RosterClientHours = "roster-client-hours";
    public const string RosterHoursTrend = "roster-hours-trend";
    public const string RosterHoursByKind = "roster-hours-by-kind";
    /// <summary>
    /// The single member of Levels, so HasLevel returns true for this id and for no other.
    /// </summary>
    public const string RosterCancellations = "roster-cancellations";
    public const string RosterCheckInsMade = "roster-check-ins-made";

    /// <summary>
    /// This is the cache behind Scoped. It is null until Scoped is first read; then the ??= builds
    /// the set, and later reads return it without rebuilding. The set merges MainScoped and each
    /// section's scoped list, so an id listed twice counts once. StringComparer.Ordinal makes
    /// lookups exact and case-sensitive: "Forms-Open" does not match FormsOpen's id.
    /// </summary>
    private static HashSet<string>? s_scoped;

    // The sizes a figure, list or chart card can be shown at.
    private static readonly DashboardSize[] FigureSizes = new[] { DashboardSize.Figure, DashboardSize.Summary };
    /// <summary>
    /// Static readonly fields are initialised in declaration order, before All's initialiser
    /// further down reads them. These arrays must therefore stay declared above All; moved below
    /// it, they would still be null when the cards are built. The same array is passed to every
    /// card that names it.
    /// </summary>
    private static readonly DashboardSize[] ListSizes = new[] { DashboardSize.Figure, DashboardSize.Summary, DashboardSize.List };
    /// <summary>
    /// ChartSizes adds Chart but has no List, so a card given it, such as MyHoursFortnights or
    /// FundingPace, cannot be shown at List size.
    /// </summary>
    private static readonly DashboardSize[] ChartSizes = new[] { DashboardSize.Figure, DashboardSize.Summary, DashboardSize.Chart };
    /// <summary>
    /// The widest set, with four sizes, used by cards that offer both a list and a chart, such as
    /// ReviewsDue, RosterOpenShifts and PlanUpToDate.
    /// </summary>
    private static readonly DashboardSize[] ListChartSizes = new[] { DashboardSize.Figure, DashboardSize.Summary, DashboardSize.List, DashboardSize.Chart };

    // Cards that also have a Critical level.
    private static readonly HashSet<string> Levels = new() { RosterCancellations };
    /// <summary>
    /// Card and ClientCard copy this value onto every card's FigureAcross and set Home from their
    /// home argument. Card also joins the given gate with !v.Client, so a staff card such as
    /// PropertyMine, gated _ =&gt; true, is still refused to a client. ClientCard ignores
    /// permissions and admits exactly the viewers whose Client is true.
    /// </summary>
    internal const int FigureAcross = 4;

    /// <summary>Every card that reads past the viewer's own records, so it can be asked for the people the viewer reaches.</summary>
    public static IReadOnlySet<string> Scoped => s_scoped ??= new HashSet<string>(
        [
            .. MainScoped, .. RolesScoped, .. CommsScoped, .. PeopleScoped, .. RosterScoped,
            .. FundingScoped, .. PayrollScoped, .. PlansScoped, .. ResidentialScoped, .. GovernanceScoped
        ],
        StringComparer.Ordinal);

    /// <summary>
    /// These are the ids of cards listed directly in All that join Scoped. The other directly
    /// listed cards, such as PayRun, MyApprovals or FormsOnYou, are not scoped. Underspending is
    /// here rather than in FundingScoped.
    /// </summary>
    private static IEnumerable<string> MainScoped =>
    [
        FundingReview, Underspending, HousesAttention, BedsFilled, ReviewsDue, CredentialsExpiring
    ];

    /// <summary>
    /// Looks the id up in Levels with the default string equality, which is ordinal and
    /// case-sensitive. As the set stands, it returns true only for the exact id of
    /// RosterCancellations and false for any other, including one that differs only in case.
    /// </summary>
    public static bool HasLevel(string card) => Levels.Contains(card);

    /// <summary>A card shown here: scoped to the viewer's own people, on the tiles it honours.</summary>
    private static DashboardCardDef Card(string id, string title, string line, string area, string home, DashboardSize[] sizes, Func<DashboardViewer, bool> allowed)
        => new(id, title, line, area, sizes, v => !v.Client && allowed(v))
        {
            Home = home,
            FigureAcross = FigureAcross
        };

    /// <summary>Held under any of the task's permissions, which is how most of these cards are granted.</summary>
    private static Func<DashboardViewer, bool> Any(params string[] keys) => v => keys.Any(v.Holds);

    /// <summary>A card for the person being supported, offered only to a client, so a staff member never sees one.</summary>
    private static DashboardCardDef ClientCard(string id, string title, string line, string home, DashboardSize[] sizes)
        => new(id, title, line, "Your support", sizes, v => v.Client)
        {
            Home = home,
            FigureAcross = FigureAcross
        };

    /// <summary>Funding's cards all share the same gate: any of the funding or claims keys.</summary>
    private static Func<DashboardViewer, bool> AnyFundingKey
        => Any("SERVICES_FUNDING_VIEW", "SERVICES_FUNDING_MANAGE", "SERVICE_CLAIMS_VIEW_ALL", "SERVICE_CLAIMS_MANAGE");

    /// <summary>
    /// Built once by a static property initialiser, which runs with the static readonly field
    /// initialisers in textual order, after the size arrays and Levels. The directly listed cards
    /// come first, then each section list is spread in this order: Roles, Comms, People, Roster,
    /// Funding, Payroll, Plans, Residential, Governance. The section properties are
    /// expression-bodied and build a new list on each read, but only this initialiser reads them,
    /// so each card is made once.
    /// </summary>
    public static IReadOnlyList<DashboardCardDef> All { get; } =
    [
        Card(SupportClaims, "Support claims", "Weeks to generate, when the next run is due, and generated claims not yet paid.", "Payments", "/payments?tab=generate", ListSizes, Any("PAYMENTS_VIEW", "PAYMENTS_CLAIM_RUN")),
        Card(PaymentsOnHold, "Payments on hold", "Claims held back from payment, of all those waiting to be paid, longest held first.", "Payments", "/payments?tab=queue", ListSizes, Any("PAYMENTS_VIEW", "PAYMENTS_DECIDE", "PAYMENTS_RUN")),
        Card(Invoicing, "Invoicing", "Invoice runs drafted and not yet sent, and invoices the funder has not settled.", "Payments", "/payments?tab=invoices", ListSizes, Any("PAYMENTS_VIEW", "PAYMENTS_INVOICE")),
        Card(PropertyAttention, "Property needing attention", "Vehicle dates, things held by someone leaving, long repairs, lost items, pool cars not back.", "Property", "/property?tab=attention", ListSizes, Any("PROPERTY_VIEW")),
        Card(PropertyOut, "Property out", "Company property issued to people now, by kind, and who holds each.", "Property", "/property?tab=out", ListSizes, Any("PROPERTY_VIEW")),
        Card(PropertyInStore, "Property in store", "What is in the store to hand out, by kind and office.", "Property", "/property?tab=instore", ListSizes, Any("PROPERTY_VIEW")),
        Card(FleetDates, "Fleet WoF, rego and service", "Vehicles with a WoF, registration or service due or lapsed.", "Property", "/property?tab=attention", ListSizes, Any("PROPERTY_VIEW")),
        Card(PoolCarsToday, "Pool cars today", "Pool cars booked, out, free and not brought back today.", "Property", "/property?tab=cars", ListSizes, Any("PROPERTY_VIEW", "PROPERTY_POOL_CARS")),
        Card(PropertyMine, "What you hold", "Company property signed out to you, and your pool car bookings.", "Property", "/me", ListSizes, _ => true),
        Card(PayRun, "Next pay run", "When the next pay day is, and what still stops the pay file being made.", "Payroll", "/payroll?tab=readiness", ListSizes, Any("PAYROLL_VIEW_ALL")),
        Card(PayrollWaiting, "Shifts waiting for approval", "Shifts not yet approved for the pay, and when approvals are due.", "Payroll", "/payroll?tab=locking", ListSizes, Any("PAYROLL_VIEW_ALL")),
        Card(MyApprovals, "Your shifts to approve", "Your team's shifts waiting for you to approve before the pay.", "Roster", "/appointments?review=team", ListSizes, v => v.Leads),
        Card(FundingReview, "Waiting on your review", "Payments, claims and write-offs waiting for your review, oldest first.", "Funding", "/funding?tab=review", ListSizes, Any("SERVICES_FUNDING_REVIEW", "SERVICES_FUNDING_FINANCE")),
        Card(Underspending, "Clients underspending", "Clients more than a quarter under what their allocation allows so far, furthest under first.", "Funding", "/funding?tab=overview", ListSizes, Any("SERVICES_FUNDING_VIEW", "SERVICES_FUNDING_MANAGE", "SERVICE_CLAIMS_VIEW_ALL", "SERVICE_CLAIMS_MANAGE")),
        Card(FormsOnYou, "Forms waiting on you", "Forms to decide, act on, sign off or answer, overdue first.", "Forms", "/forms", ListSizes, Any("FORMS_FILE", "FORMS_VIEW", "FORMS_HISTORY_VIEW", "FORMS_DESIGN", "FORMS_PUBLISH", "SURVEY_SEND", "FORMS_COMPLAINTS_SEND")),
        Card(VisitorsOnSite, "Visitors on site", "Who is signed in at your offices now, and who needs help.", "Visitors", "/visitors?tab=onsite", ListSizes, Any("VISITORS_VIEW_LOG")),
        Card(HousesAttention, "Houses needing attention", "Certificates, checks and records due at the houses you reach.", "Residential", "/residential?tab=attention", ListSizes, Any("RESIDENTIAL_HOUSES_VIEW")),
        Card(BedsFilled, "Beds filled", "Residents in the houses you reach, of the beds there, with who is moving in and who is away.", "Residential", "/residential?tab=sites", ListSizes, Any("RESIDENTIAL_HOUSES_VIEW")),
        Card(ReviewsDue, "Staff reviews due", "Staff reviews and probation ends overdue or due in the next 30 days, and the share of staff up to date.", "People", "/people?tab=reviews", ListChartSizes, Any("STAFF_REVIEWS_VIEW_ALL")),
        Card(CredentialsExpiring, "Credentials expiring", "Staff credentials expired, failed or running out, and every gap in a required record, by record.", "People", "/people?tab=missing", ListChartSizes, Any("PEOPLE_VIEW_MISSING")),
        Card(RosterCover, "Roster to see to", "Shifts with nobody on them in the next two weeks, and shifts to check.", "Roster", "/appointments", FigureSizes, Any("APPOINTMENTS_ROSTER_VIEW")),
        Card(GovernanceAttention, "Governance needing attention", "High risks, compliance due, open complaints and policies past review.", "Governance", "/governance?tab=overview", ListSizes, Any("GOVERNANCE_VIEW", "GOVERNANCE_BOARD_VIEW")),
        Card(MyLeave, "Your leave", "The leave you have available, by kind.", "My record", "/me/leave", ListSizes, _ => true),
        Card(MyHours, "Your hours this fortnight", "The hours you have worked and are rostered, against your target, and what needs action.", "My record", "/me/roster", ListSizes, Any("APPOINTMENTS_ROSTER_VIEW")),
        Card(MyHoursFortnights, "Your hours, fortnight by fortnight", "Your paid hours each pay period against your target, the last six fortnights.", "My record", "/me/roster", ChartSizes, Any("APPOINTMENTS_ROSTER_VIEW")),
        Card(MyReview, "Your next review", "Your next staff review and when it is due, with the rest of your reviews.", "My record", "/me/hr", ListSizes, Any("STAFF_REVIEWS_VIEW_OWN")),
        ClientCard(MyVisits, "Your next shifts", "Who is coming next, and when.", "/me/roster", ListSizes),
        ClientCard(MyWeek, "Your support this week", "Your hours of support this week, and how many people came.", "/me/roster", FigureSizes),
        ClientCard(MyTeam, "Your support team", "The people who support you, most often first.", "/myteam", ListSizes),
        ClientCard(MyJournals, "What your team wrote", "The latest your support team wrote about your days.", "/me/plan", ListSizes),
        ClientCard(MyGoals, "Your goals", "How each part of your life is going, and your next plan review.", "/me/plan", ListSizes),
        .. RolesCards,
        .. CommsCards,
        .. PeopleCards,
        .. RosterCards,
        .. FundingCards,
        .. PayrollCards,
        .. PlansCards,
        .. ResidentialCards,
        .. GovernanceCards
    ];

    // The work-list cards, behind TO_DO_LIST_VIEW, with the forms, communications, Skywire and feedback cards.
    private static IReadOnlyList<DashboardCardDef> CommsCards =>
    [
        Card(ToDoListByKind, "What is in your To do list", "Your To do list by kind, in the To do list's own order, with the oldest or urgent in each.", "To do list", "/to-do-list", [DashboardSize.Summary, DashboardSize.List], Any("TO_DO_LIST_VIEW")),
        Card(ToDoListAgeing, "How long work has waited", "Your To do list by how long each thing has waited, and how many have waited a week or more.", "To do list", "/to-do-list", ListSizes, Any("TO_DO_LIST_VIEW")),
        Card(ToDoListNew, "New since you last looked", "What has come into your To do list since you last opened it.", "To do list", "/to-do-list", ListSizes, Any("TO_DO_LIST_VIEW")),
        Card(ToDoListWithReviewer, "Sent by you, with someone else", "What you sent that is now waiting on somebody else: payment information, forms and supervisions you follow.", "To do list", "/to-do-list", ListSizes, Any("TO_DO_LIST_VIEW")),
        Card(FormsOpen, "Open forms", "Every open form you can read, who it is waiting on, and for how long.", "Forms", "/forms?reading=waiting", ListSizes, Any("FORMS_VIEW")),
        Card(FormsOverdue, "Forms past their target", "Open forms past their step's target, and who is holding them.", "Forms", "/forms", ListSizes, Any("FORMS_VIEW")),
        Card(FormsIncidents, "Incidents", "Incidents filed in the last 30 days against the 30 before, by level.", "Forms", "/forms", ListSizes, Any("FORMS_VIEW")),
        Card(FormsHazards, "Hazards reported", "Hazard reports still open, so they are made safe and closed.", "Forms", "/forms", ListSizes, Any("FORMS_VIEW")),
        Card(FormsStaffInjuries, "Staff injuries", "Accident forms about staff: open now, and this year.", "Forms", "/forms", ListSizes, Any("FORMS_STAFF_INJURY_VIEW")),
        Card(FormsComplaints, "Complaint forms open", "Complaints still open, and how long since each came in.", "Forms", "/forms", ListSizes, Any("FORMS_VIEW")),
        Card(FormsMine, "Forms you filed", "Where your own forms are up to: leave, expenses, incidents.", "Forms", "/forms", ListSizes, Any("FORMS_FILE")),
        Card(FormsDrafts, "Form designs not published", "Form designs with changes saved and not yet published.", "Forms", "/forms?tab=designs", ListSizes, Any("FORMS_DESIGN")),
        Card(SurveysOpen, "Surveys out", "Surveys still open, and how many people have answered.", "Forms", "/forms?tab=surveys", ListSizes, Any("SURVEY_SEND", "FORMS_VIEW")),
        Card(CommsMyBroadcasts, "Your broadcasts", "Your broadcasts showing now, and how many have confirmed they read them.", "Communications", "/comms?tab=broadcasts", ListSizes, Any("COMMS_BROADCAST_TEAMS", "COMMS_BROADCAST_EVERYONE")),
        Card(CommsSends, "Mail merges sent", "Your organisation's recent emails and texts, and how they landed.", "Communications", "/comms?tab=sent", ListSizes, Any("COMMS_SENT_VIEW")),
        Card(CommsUndeliverable, "Did not arrive", "Emails and texts from the last 30 days that did not arrive and are still to fix on the profile.", "Communications", "/comms?tab=undeliverable", ListSizes, Any("COMMS_SENT_VIEW")),
        Card(CommsBooked, "Sends booked", "Mail merges booked to go out later.", "Communications", "/comms?tab=sent", ListSizes, Any("COMMS_SENT_VIEW")),
        Card(Threads, "Skywire", "Your threads with something new, the ones waiting on you, and the newest.", "Skywire", "/mail", ListSizes, Any("MAIL_USE")),
        // The person who sent feedback, for the answers to it, and the administrator who answers it.
        Card(FeedbackMine, "Answers to your feedback", "Whether the team has answered the bug reports and ideas you sent.", "Help and feedback", "/settings?tab=feedback", ListSizes, _ => true),
        Card(FeedbackToAnswer, "Feedback to answer", "Send feedback reports nobody has answered yet.", "Help and feedback", "/faults", ListSizes, v => v.Role == PersonalDashboard.Administrator)
    ];

    /// <summary>
    /// Holds the four To do list ids and six forms ids, FormsOpen through FormsComplaints.
    /// FormsMine, FormsDrafts, SurveysOpen, the comms ids, Threads and both feedback ids are left
    /// out of Scoped.
    /// </summary>
    private static IEnumerable<string> CommsScoped =>
    [
        ToDoListByKind, ToDoListAgeing, ToDoListNew, ToDoListWithReviewer, FormsOpen, FormsOverdue, FormsIncidents, FormsHazards, FormsStaffInjuries, FormsComplaints
    ];

    // The People cards: about the people the viewer reaches. A lead is anyone who sees past their own record.
    private static IReadOnlyList<DashboardCardDef> PeopleCards =>
    [
        Card(PeopleHeadcount, "People you can see", "How many current staff and clients you can see, and by position.", "People", "/people", ListSizes, v => v.Leads),
        // Anyone with PEOPLE_VIEW_COMING_UP, not only a support lead.
        Card(PeopleComingUp, "Birthdays and anniversaries", "Staff birthdays and work anniversaries coming up, of the staff you can see.", "People", "/people", ListSizes, Any("PEOPLE_VIEW_COMING_UP")),
        Card(PeopleNewStarters, "New starters", "Staff who started in the last 30 days, of the staff you can see.", "People", "/people", ListSizes, v => v.Leads),
        Card(PeopleMissingRecords, "Missing records", "Required records nobody has filled in, across your people.", "People", "/people?tab=missing", ListSizes, Any("PEOPLE_VIEW_MISSING")),
        Card(PeopleTrainingRequired, "Required training not done", "Staff who have not done a course their position requires.", "People", "/people?tab=missing", ListSizes, v => v.Holds("PEOPLE_VIEW_MISSING") && v.Holds("USERS_VIEW_HR_INFO")),
        Card(PeopleRightToWork, "Right to work", "Staff visas ended or ending, and immigration status not recorded.", "People", "/people?tab=missing", ListSizes, v => v.Holds("PEOPLE_VIEW_MISSING") && v.Holds("USERS_VIEW_HR_INFO")),
        Card(PeopleFirstAid, "First aid running out", "First aid certificates that have run out or run out in the next 90 days.", "People", "/people?tab=training", ListSizes, Any("USERS_VIEW_HR_INFO")),
        Card(PeopleTrainingUnderWay, "Training under way", "Courses started and not finished, and finished courses still waiting for a certificate.", "People", "/people?tab=training", ListSizes, Any("USERS_VIEW_HR_INFO")),
        Card(PeopleTrainingLevels, "Staff by training level", "How many staff hold each training level, and how many hold none.", "People", "/people?tab=training", ListSizes, Any("USERS_VIEW_HR_INFO")),
        Card(PeopleTrainingRequiredComplete, "Required training complete", "For each course a position requires, how many staff in those positions have completed it.", "People", "/people?tab=training", ChartSizes, Any("USERS_VIEW_HR_INFO")),
        Card(PeopleTrainingTidy, "Training tidy up", "How much of the imported training still needs naming, merging or a course made.", "People", "/people?tab=training", FigureSizes, v => v.Holds("USERS_VIEW_HR_INFO") && v.Holds("USERS_CHANGE_TRAINING")),
        Card(PeopleSupervisionsComing, "Your supervisions", "Supervisions you run or attend in the next two weeks.", "My record", "/me/supervisions", ListSizes, Any("APPOINTMENTS_SUPERVISION_RUN", "APPOINTMENTS_ROSTER_VIEW")),
        Card(PeopleSupervisionsOpen, "Supervisions left open", "Supervisions you ran that are past their end and not finished yet.", "My record", "/me/supervisions", ListSizes, Any("APPOINTMENTS_SUPERVISION_RUN")),
        Card(PeopleMyInduction, "Your induction", "Your induction weeks, whose turn it is, and what is left.", "My record", "/me/hr", ListSizes, _ => true),
        Card(PeopleMyCredentials, "Your credentials and training", "Your police check, licence and visa dates, and your training.", "My record", "/me/hr", ListSizes, _ => true),
        Card(PeopleMyManager, "Your manager", "Who your manager is and how to reach them, and your primary team.", "My record", "/me", [DashboardSize.Summary, DashboardSize.List], _ => true),
        Card(PeopleTeamRequests, "Team requests waiting on you", "Cover asks to you, and access and team membership requests for you to decide.", "Teams", "/teams?tab=requests", ListSizes, Any("TEAMS_VIEW")),
        Card(PeopleTeamsAttention, "Teams needing attention", "Teams with no leader, and people with no primary team.", "Teams", "/teams", ListSizes, v => v.Holds("TEAMS_VIEW") && (v.Holds("TEAMS_MANAGE") || v.Holds("TENANT_ADMIN_MANAGE_TEAMS"))),
        // The history log, of the people the viewer can open.
        Card(PeopleHistory, "Recent changes to people", "What changed on people's records lately: positions, teams, terminations and record edits.", "People", "/people?tab=history", ListSizes, Any("CLIENTS_HISTORY_VIEW")),
        // The feed, of the staff the viewer manages.
        Card(PeopleStaffNotes, "Notes about your staff", "Notes written about your staff in the last 7 days, newest first.", "People", "/people?tab=feed", ListSizes, v => v.Leads && v.Holds("STAFF_NOTES_VIEW")),
        Card(PeopleStaffJournals, "Journals your staff wrote", "How many journal entries each writer added about your clients in the last 7 days, and how many wait for review.", "People", "/people?tab=feed", ListSizes, v => v.Leads && v.Holds("CLIENTS_VIEW_OWN") && (v.Holds("PLAN_JOURNALS_REVIEW") || v.Holds("PLAN_JOURNALS_VIEW_WAITING"))),
        // Who has left and is still being offboarded.
        Card(PeopleOffboarding, "Still offboarding", "Staff and clients who have left and are still being offboarded, and what is holding each.", "People", "/people", ListSizes, v => v.Leads)
    ];

    /// <summary>
    /// Holds twelve People ids. PeopleTrainingTidy, the supervisions ids, the three "me-" ids,
    /// PeopleTeamRequests, PeopleStaffNotes, PeopleStaffJournals and PeopleOffboarding are not
    /// scoped.
    /// </summary>
    private static IEnumerable<string> PeopleScoped =>
    [
        PeopleHeadcount, PeopleComingUp, PeopleNewStarters, PeopleMissingRecords,
        PeopleTrainingRequired, PeopleTrainingRequiredComplete, PeopleRightToWork, PeopleFirstAid, PeopleTrainingUnderWay,
        PeopleTrainingLevels, PeopleTeamsAttention, PeopleHistory
    ];

    // The Roster cards, behind the roster permission (APPOINTMENTS_ROSTER_VIEW). A card about other people's
    // rosters needs a lead who holds the roster permission and any further keys the card names.
    private static Func<DashboardViewer, bool> LeadsRoster(params string[] more)
        => v => v.Leads && v.Holds("APPOINTMENTS_ROSTER_VIEW") && more.All(v.Holds);

    /// <summary>
    /// LeadsRoster() with no extra keys reduces to Leads plus APPOINTMENTS_ROSTER_VIEW, because All
    /// over an empty array is true. LeadsRoster("PEOPLE_VIEW_HOURS", "STAFF_HOURS_VIEW") also needs
    /// both named keys. For RosterMyAvailability, a lead holding APPOINTMENTS_ROSTER_CHANGE is
    /// refused, while a lead without it, or any non-lead, holding APPOINTMENTS_AVAILABILITY_ASK
    /// gets the card. RosterLeaveCover goes to a lead or to a holder of LEAVE_COVER_CHANGE, and
    /// neither needs the roster key.
    /// </summary>
    private static IReadOnlyList<DashboardCardDef> RosterCards =>
    [
        Card(RosterMyNextShifts, "Your next shifts", "Where you are going next and when, and your shifts for the next two weeks.", "My record", "/me/roster", ListSizes, Any("APPOINTMENTS_ROSTER_VIEW")),
        Card(RosterMyWeek, "Your week", "How many shifts and rostered hours you have this week, day by day.", "My record", "/me/roster", ListSizes, Any("APPOINTMENTS_ROSTER_VIEW")),
        Card(RosterMyOpenShifts, "Shifts you could take", "Shifts offered to you to answer, and open shifts you could ask for.", "Roster", "/appointments/open-shifts", ListSizes, Any("APPOINTMENTS_OPEN_SHIFTS")),
        Card(RosterMyTimesheet, "Your timesheet", "Your shifts in this pay, which are approved and which a manager is still checking.", "My record", "/me/roster", ListSizes, Any("APPOINTMENTS_ROSTER_VIEW")),
        // One of the worker's, and only for the roster they do not also build.
        Card(RosterMyAvailability, "Your availability requests", "What you asked your manager to change about when you work, and what they decided.", "My record", "/me/roster", ListSizes, v => v.Holds("APPOINTMENTS_AVAILABILITY_ASK") && (!v.Leads || !v.Holds("APPOINTMENTS_ROSTER_CHANGE"))),
        Card(RosterToday, "Today on the roster", "How today is going in your team: done, under way, missed, open and cancelled shifts.", "Roster", "/appointments", ListSizes, LeadsRoster()),
        Card(RosterOpenShifts, "Open shifts to fill", "Shifts with nobody on them in the next two weeks, Critical first.", "Roster", "/appointments", ListChartSizes, LeadsRoster()),
        // Leads who can change the roster only.
        Card(RosterCoverAsked, "Staff asking for shifts", "Open shifts a staff member has asked for or said yes to, waiting for you to give.", "Roster", "/appointments", ListSizes, LeadsRoster("APPOINTMENTS_ROSTER_CHANGE")),
        Card(RosterStaffAway, "Staff away", "Who in your team is on leave today and over the next two weeks.", "Roster", "/appointments", ListSizes, LeadsRoster()),
        Card(RosterVarianceToCheck, "Variance review", "Shifts waiting for you to check in the last four weeks, by staff member.", "Roster", "/appointments?review=team", ListSizes, LeadsRoster("APPOINTMENTS_REVIEW_DECIDE")),
        Card(RosterLeaveCover, "Covering approvals", "Whose approvals you are covering while they are away, who covers yours, and asks waiting on you.", "Teams", "/teams?tab=requests", ListSizes, v => v.Leads || v.Holds("LEAVE_COVER_CHANGE")),
        Card(RosterHolidayCover, "Public holiday cover", "Clients who must be covered and are still short on the public holidays of the next six weeks.", "Roster", "/appointments", ListSizes, LeadsRoster()),
        Card(RosterStaffHours, "Staff hours against target", "Staff under or over their target hours this pay period.", "People", "/appointments?tab=hours", ListChartSizes, LeadsRoster("PEOPLE_VIEW_HOURS", "STAFF_HOURS_VIEW")),
        Card(RosterClientHoursOver, "Services over funded hours", "Client services whose rostered hours run over what is funded this claim period.", "People", "/appointments?tab=hours", ListSizes, LeadsRoster("PEOPLE_VIEW_HOURS")),
        Card(RosterHoursPlanned, "Hours planned and rostered", "Hours rostered against what client services plan for this claim period, by team.", "People", "/appointments?tab=hours", ChartSizes, LeadsRoster("PEOPLE_VIEW_HOURS")),
        Card(RosterClientHours, "Client hours against planned", "Whether client services are rostered to the hours they plan for this claim period.", "People", "/appointments?tab=hours", ChartSizes, LeadsRoster("PEOPLE_VIEW_HOURS")),
        Card(RosterHoursTrend, "Planned and rostered hours over time", "Hours rostered and worked against what client services plan, for each of the last six claim periods.", "People", "/appointments?tab=hours", ChartSizes, LeadsRoster("PEOPLE_VIEW_HOURS")),
        Card(RosterHoursByKind, "Rostered hours by shift type", "Hours each week by kind of work, the last 8 weeks worked and the next 4 rostered.", "Roster", "/appointments", ChartSizes, LeadsRoster()),
        Card(RosterCancellations, "Cancellations and what happened", "Shifts cancelled, stood down or that did not go ahead each week, by what happened.", "Roster", "/appointments", ChartSizes, LeadsRoster()),
        Card(RosterCheckInsMade, "Check-ins made", "Late and missed check-ins each week over the last four weeks, and the share checked in.", "Roster", "/appointments?review=team", ChartSizes, LeadsRoster("APPOINTMENTS_REVIEW_DECIDE")),
        Card(RosterChanges, "Roster changes", "What changed on the roster today, and who changed it.", "Roster", "/appointments", ListSizes, LeadsRoster())
    ];

    /// <summary>
    /// RosterVarianceToCheck through RosterCheckInsMade, leaving out RosterHolidayCover and
    /// RosterChanges. RosterToday, RosterOpenShifts, RosterCoverAsked, RosterStaffAway and the
    /// personal roster ids are also not scoped.
    /// </summary>
    private static IEnumerable<string> RosterScoped =>
    [
        RosterVarianceToCheck, RosterLeaveCover, RosterStaffHours, RosterClientHoursOver, RosterHoursPlanned, RosterClientHours, RosterHoursTrend, RosterHoursByKind, RosterCancellations, RosterCheckInsMade
    ];

    // The Plans cards, for those who review plans and journals, and the client's own plan cards.
    private static IReadOnlyList<DashboardCardDef> PlansCards =>
    [
        Card(PlanUpToDate, "Plans up to date", "Your clients whose assessment, service authorisation, agreement and yearly review are all current.", "Plans", "/to-do-list", ListChartSizes, Any("PLAN_JOURNALS_REVIEW")),
        Card(PlanAssessmentsOverdue, "Assessments overdue", "Clients past the fortnight their assessment had to be done in, longest first.", "Plans", "/to-do-list", ListChartSizes, Any("PLAN_JOURNALS_REVIEW")),
        Card(PlanAssessmentsDue, "Assessments due", "Clients whose assessment falls due inside the fortnight, soonest first.", "Plans", "/to-do-list", ListSizes, Any("PLAN_JOURNALS_REVIEW")),
        Card(PlanAgreementsToChase, "Agreements to chase", "Service agreements not published, not signed or not finalised, and how long each has waited.", "Plans", "/to-do-list", ListSizes, Any("PLAN_JOURNALS_REVIEW")),
        Card(PlanStaffNotWriting, "Staff not writing", "Staff on your caseload who have written no journal entry or note in the last week, quietest first.", "Journals", "/people?tab=journals", ListSizes, Any("PLAN_JOURNALS_REVIEW")),
        Card(PlanJournalsToReview, "Journal entries to review", "Journal entries waiting for you to approve or return, oldest first.", "Journals", "/people?tab=journals", ListSizes, Any("PLAN_JOURNALS_REVIEW")),
        Card(PlanCaseloadFeed, "Caseload feed", "What staff wrote about your clients in the last week, newest first.", "Journals", "/people?tab=feed", ListSizes, Any("CLIENTS_VIEW_OWN", "STAFF_NOTES_VIEW")),
        Card(PlansByManager, "Plans up to date by support manager", "Each support manager's clients by where their plan stands, as shares, most overdue first.", "Plans", "/to-do-list", ChartSizes, v => DashboardCards.Reads(v, PersonalDashboard.GeneralManager) && v.Holds("SERVICES_VIEW_ALL")),
        Card(PlanRoutinesDone, "Routines done", "Your clients' timed routines over the last four weeks, and how many were done at check-out.", "Plans", "/people", ChartSizes, LeadsRoster("CLIENTS_VIEW_OWN")),

        // Those being supported, looking at their own shifts and services.
        ClientCard(PlanClientRateShift, "How was your shift", "Say how your latest shifts went, or that nobody came.", "/me/dashboard", ListSizes),
        ClientCard(PlanClientServices, "Your services", "Each service you have, and its term.", "/me/services", ListSizes)
    ];

    /// <summary>
    /// Only PlansByManager and PlanRoutinesDone. The PLAN_JOURNALS_REVIEW cards, PlanCaseloadFeed
    /// and the two client cards are not in Scoped.
    /// </summary>
    private static IEnumerable<string> PlansScoped => [PlansByManager, PlanRoutinesDone];

    // Payroll cards, behind the Payroll menu's keys, and the approval cards for a manager's own team.
    private static DashboardSize[] PayrollSummaryListSizes => [DashboardSize.Summary, DashboardSize.List];

    /// <summary>
    /// Ten of these cards accept PAYROLL_VIEW_ALL, and PayrollExpenses also accepts
    /// PAYROLL_VIEW_EXPENSES. PayrollPayChanges needs PAYROLL_CONFIRM_TERMINATIONS, PayrollNewStaff
    /// needs FORMS_SEND_OUTSIDE, the two approval cards need Leads, and the two own cards need
    /// FORMS_FILE. PayrollSummaryListSizes is a property, so PayrollLeave and PayrollCompare each
    /// receive a new array.
    /// </summary>
    private static IReadOnlyList<DashboardCardDef> PayrollCards =>
    [
        Card(PayrollCodes, "Pay code problems", "Shifts, leave and pay lines that would reach the pay file with no pay code or a retired one.", "Payroll", "/payroll?tab=readiness", ListSizes, Any("PAYROLL_VIEW_ALL")),
        Card(PayrollApprovedLate, "Paid late, to key by hand", "Shifts from an earlier fortnight approved after its pay period closed, to key into PaySauce by hand.", "Payroll", "/payroll?tab=readiness", ListSizes, Any("PAYROLL_VIEW_ALL")),
        Card(PayrollLeave, "Leave for this pay run", "Whether this fortnight's leave is processed, and leave that cannot be paid as it stands.", "Payroll", "/payroll?tab=run", PayrollSummaryListSizes, Any("PAYROLL_VIEW_ALL")),
        // Everything a manager has not yet sent up to pay, waiting for them and waiting with payroll.
        Card(PayrollExpenses, "Expenses for the next pay", "Expense claims approved and waiting for the pay run, and those still with a manager.", "Payroll", "/payroll?tab=expenses", ListSizes, Any("PAYROLL_VIEW_ALL", "PAYROLL_VIEW_EXPENSES")),
        Card(PayrollCashOuts, "Leave cash-outs to pay", "Approved leave cash-outs the next pay run will pay.", "Payroll", "/payroll?tab=run", ListSizes, Any("PAYROLL_VIEW_ALL")),
        Card(PayrollHolidays, "Public holiday shifts to decide", "Shifts on a public holiday still to be decided as worked or taken.", "Payroll", "/payroll?tab=holidays", ListSizes, Any("PAYROLL_VIEW_ALL")),
        Card(PayrollCompare, "This fortnight against the last", "Staff whose hours changed by a fifth or more since last fortnight, to check before the upload.", "Payroll", "/payroll?tab=compare", PayrollSummaryListSizes, Any("PAYROLL_VIEW_ALL")),
        Card(PayrollHoursTrend, "Hours paid by fortnight", "The hours, staff and lines in each pay file made in Raldalio, newest first.", "Payroll", "/payroll?tab=run", ListSizes, Any("PAYROLL_VIEW_ALL")),
        Card(PayrollBalancesWatch, "Leave balances to watch", "Staff with a leave balance below zero, or annual leave built up past four weeks.", "Payroll", "/payroll?tab=balances", ListSizes, Any("PAYROLL_VIEW_ALL")),
        Card(PayrollPayChanges, "Pay changes to key into PaySauce", "Terminations waiting to be keyed into PaySauce and confirmed.", "Payroll", "/payroll?tab=changes", ListSizes, Any("PAYROLL_CONFIRM_TERMINATIONS")),
        Card(PayrollNewStaff, "New staff for PaySauce", "New staff invited to send their details, who has sent them back, and who is still to review.", "Payroll", "/payroll?tab=newstaff", ListSizes, Any("FORMS_SEND_OUTSIDE")),

        // Pay queries approved by the staff member's manager, waiting for payroll.
        Card(PayrollPayQueries, "Pay queries to finalise", "Pay queries staff raised on a shift, approved by their manager, waiting for payroll.", "Payroll", "/payroll?tab=run", ListSizes, Any("PAYROLL_VIEW_ALL")),
        // What your team has sent up to pay, waiting on you, and what you have sent yourself.
        Card(ExpensesToApprove, "Expense claims to approve", "Expense claims waiting for your review or pay approval.", "Forms", "/forms", ListSizes, v => v.Leads),
        Card(PayQueriesToApprove, "Pay queries to approve", "Pay queries from your staff waiting for your approval.", "Forms", "/forms", ListSizes, v => v.Leads),
        Card(MyPayQueries, "Your pay queries", "The pay queries you have raised, and where each one is.", "My record", "/forms", ListSizes, v => v.Holds("FORMS_FILE") && v.Holds("APPOINTMENTS_ROSTER_VIEW")),
        Card(MyExpenses, "Your expense claims", "Your expense claims and whether each is with your manager, approved or paid.", "My record", "/forms", ListSizes, Any("FORMS_FILE"))
    ];

    /// <summary>
    /// Only the two lead approval cards. The payroll office cards, MyPayQueries and MyExpenses are
    /// not in Scoped.
    /// </summary>
    private static IEnumerable<string> PayrollScoped =>
    [
        ExpensesToApprove, PayQueriesToApprove
    ];

    // Mixed cards: payments, clients by service, and the client's own goals and agreement.
    private static IReadOnlyList<DashboardCardDef> RolesCards =>
    [
        Card(PaymentsFortnight, "Direct credits this fortnight", "This fortnight's claims for each funding stream: waiting to be paid, on hold and paid.", "Payments", "/payments?tab=fortnight", ListSizes, Any("PAYMENTS_VIEW", "PAYMENTS_DECIDE", "PAYMENTS_RUN")),
        Card(ClientsByService, "Clients by service type", "Clients with a current service line, by service type.", "People", "/people?tab=services", ListSizes, Any("SERVICES_VIEW_ALL")),
        ClientCard(MyGoalList, "Goals on your plan", "The goals on your plan and where each one stands.", "/me/plan", ListSizes),
        ClientCard(MyAgreement, "Your service agreement", "Your service agreement while it is out for signing.", "/me/plan", FigureSizes)
    ];

    /// <summary>
    /// ClientsByService only. PaymentsFortnight and the two client cards are not scoped.
    /// </summary>
    private static IEnumerable<string> RolesScoped => [ClientsByService];

    // Residential cards, behind Residential and the sites the viewer reaches, and the Visitors cards, behind the
    // Visitors section and its read keys.
    private static IReadOnlyList<DashboardCardDef> ResidentialCards =>
    [
        Card(ResidentialSites, "Your sites", "The sites you can see, with their houses, beds and staff.", "Residential", "/residential?tab=sites", ListSizes, Any("RESIDENTIAL_HOUSES_VIEW")),
        Card(ResidentialBriefing, "Notes to read", "The house and site notes you have still to read before you start.", "Residential", "/residential", ListSizes, Any("RESIDENTIAL_HOUSES_VIEW")),
        Card(ResidentialHandover, "Shift started, notes not read", "Staff who checked in at a house over an hour ago with the house notes still unread.", "Residential", "/residential?tab=attention", ListSizes, v => v.Holds("RESIDENTIAL_HOUSES_VIEW") && v.Holds("RESIDENTIAL_RECEIPTS_VIEW")),
        Card(ResidentialCertification, "House certification", "Houses whose certification has run out or runs out in the next 60 days.", "Residential", "/residential?tab=sites", ListSizes, Any("RESIDENTIAL_HOUSES_VIEW")),
        Card(ResidentialAway, "Residents away", "How many residents are away from each house now, and the absences open past two weeks.", "Residential", "/residential?tab=sites", ListSizes, Any("RESIDENTIAL_HOUSES_VIEW")),
        Card(ResidentialMovingIn, "Moving in", "Residents due to move in, and move-in checklists not finished.", "Residential", "/residential?tab=sites", ListSizes, Any("RESIDENTIAL_HOUSES_VIEW")),
        Card(ResidentialMaintenance, "House maintenance due", "Maintenance at the houses you can see that is overdue or due in the next week.", "Residential", "/residential?tab=sites", ListSizes, v => v.Holds("RESIDENTIAL_HOUSES_VIEW") && v.Holds("RESIDENTIAL_PROPERTY_VIEW")),
        Card(ResidentialSafetyReviews, "Safety reviews due", "Open hazards and evacuation plans whose review is overdue or due in the next week.", "Residential", "/residential?tab=sites", ListSizes, v => v.Holds("RESIDENTIAL_HOUSES_VIEW") && v.Holds("RESIDENTIAL_SAFETY_VIEW")),
        // The offices tile stays behind the management key it reads.
        Card(VisitorsNotSignedOut, "Not signed out", "People still signed in at an office from an earlier day.", "Visitors", "/visitors?tab=onsite", ListSizes, Any("VISITORS_VIEW_LOG")),
        Card(VisitorsLast30Days, "Visitors in the last 30 days", "Sign-ins at each office in the last 30 days, staff left out, and the busiest day.", "Visitors", "/visitors?tab=history", ListSizes, Any("VISITORS_VIEW_LOG")),
        Card(VisitorsOffices, "Offices and kiosks", "Each office's kiosks, who can be visited there and who is signed in now.", "Visitors", "/visitors?tab=offices", ListSizes, Any("VISITORS_MANAGE_OFFICES"))
    ];

    /// <summary>
    /// Every residential id except ResidentialBriefing, and none of the visitors ids.
    /// </summary>
    private static IEnumerable<string> ResidentialScoped =>
    [
        ResidentialSites, ResidentialHandover, ResidentialCertification, ResidentialAway, ResidentialMovingIn, ResidentialMaintenance, ResidentialSafetyReviews
    ];

    // Governance and Administration cards, each behind the menu keys that open their sections.
    // The Fault centre tiles are on the Administrator's dashboard and on nobody else's.
    private static bool FaultCentreViewer(DashboardViewer v) => v.Role == PersonalDashboard.Administrator;

    /// <summary>
    /// Governance cards use GOVERNANCE_VIEW or GOVERNANCE_BOARD_VIEW, and administration cards use
    /// their own keys. Fault centre and feedback cards use FaultCentreViewer, a role check with no
    /// key. Because Card still wraps each gate, a viewer whose Client is true gets none of these
    /// cards, even if their Role is Administrator.
    /// </summary>
    private static IReadOnlyList<DashboardCardDef> GovernanceCards =>
    [
        Card(GovernanceRisks, "High or extreme risks", "Risks rated high or extreme, and those past their review date.", "Governance", "/governance?tab=risks", ListSizes, Any("GOVERNANCE_VIEW")),
        Card(GovernanceCompliance, "Compliance due", "Compliance requirements overdue or due in the next 90 days.", "Governance", "/governance?tab=compliance", ListSizes, Any("GOVERNANCE_VIEW")),
        Card(GovernanceIncidents, "Incidents this quarter", "Incident reports filed this quarter, and major or critical ones still open.", "Governance", "/governance?tab=incidents", ListSizes, Any("GOVERNANCE_VIEW")),
        Card(GovernanceComplaints, "Open complaints", "Complaints not yet resolved, who owns each and how long it has been open.", "Governance", "/governance?tab=incidents", ListSizes, Any("GOVERNANCE_VIEW")),
        Card(GovernancePolicies, "Policies due for review", "Policies and documents past their review date or due soon, and imports not yet checked.", "Governance", "/governance?tab=documents", ListSizes, Any("GOVERNANCE_VIEW")),
        Card(GovernancePlan, "Annual plan progress", "The year's plan actions: complete, on track and at risk.", "Governance", "/governance?tab=plan", ListSizes, Any("GOVERNANCE_VIEW")),
        Card(GovernanceContractsEnding, "Funder contracts ending", "Funder contracts ending within 90 days with no contract to follow them.", "Governance", "/governance?tab=contracts", ListSizes, Any("GOVERNANCE_VIEW", "GOVERNANCE_BOARD_VIEW")),
        Card(GovernanceBoardActions, "Board actions", "Open actions the Board set, and which are overdue.", "Governance", "/governance?tab=actions", ListSizes, Any("GOVERNANCE_BOARD_VIEW")),
        Card(GovernanceNextMeeting, "Next Board meeting", "When the next meeting is, its agenda, and whether the last minutes are still draft.", "Governance", "/governance?tab=meetings", ListSizes, Any("GOVERNANCE_BOARD_VIEW")),
        Card(GovernanceResolutions, "Written resolutions waiting", "Written resolutions not yet signed by every director.", "Governance", "/governance?tab=meetings", ListSizes, Any("GOVERNANCE_BOARD_VIEW")),
        Card(GovernanceInterests, "Interests register", "Interests declared and in force, and those declared since the last meeting.", "Governance", "/governance?tab=interests", ListSizes, Any("GOVERNANCE_BOARD_VIEW")),
        Card(GovernanceHistory, "Governance history", "What changed in the governance registers lately.", "Governance", "/governance?tab=history", ListSizes, Any("GOVERNANCE_VIEW", "GOVERNANCE_BOARD_VIEW")),

        Card(AdminAccessRequests, "Access requests to decide", "Requests to open a record sent to you, and approvals open now.", "Administration", "/admin?tab=positions&view=requests", ListSizes, Any("RECORD_ACCESS_DECIDE")),
        Card(AdminSignedInNow, "Signed in now", "Who is signed in now, on the desktop, the phone and terminals.", "Administration", "/admin?tab=devices", ListSizes, Any("ACCESS_VIEW")),
        Card(AdminBehindOnUpdates, "Behind on updates", "Computers and phones on an older version than the newest one in use.", "Administration", "/admin?tab=devices", ListSizes, Any("ACCESS_VIEW")),
        Card(AdminLogins, "Logins", "Who can sign in, on which apps, and logins never used on the desktop.", "Administration", "/admin?tab=logins", ListSizes, Any("ACCESS_VIEW")),
        Card(AdminOfflineComputers, "Offline computers", "Computers and phones registered for offline sign-in waiting for approval, and any suspended.", "Administration", "/admin?tab=offline", ListSizes, v => v.Role == PersonalDashboard.Administrator && v.Holds("OFFLINE_MODE_CHANGE")),
        Card(AdminPositions, "Positions and holders", "How many people hold each position, and positions nobody holds.", "Administration", "/admin?tab=positions", ListSizes, Any("TENANT_ADMIN_MANAGE_ROLES")),
        Card(AdminHistory, "Admin history", "Recent access and settings changes: accounts, suspensions, positions and configuration.", "Administration", "/admin?tab=history", ListSizes, Any("TENANT_ADMIN_VIEW_AUDIT_LOG")),
        Card(AdminExports, "Exports made", "Who exported which list to a file, and how many rows.", "Administration", "/admin?tab=history", ListSizes, Any("TENANT_ADMIN_VIEW_AUDIT_LOG")),

        Card(FaultsServerNow, "Server right now", "Requests, errors and stalls in the last hour, for the whole server and every organisation on it.", "Fault centre", "/faults", ListSizes, FaultCentreViewer),
        Card(FaultsUnread, "Failures to review", "Crash reports from this app not yet reviewed, grouped into issues.", "Fault centre", "/faults", ListSizes, FaultCentreViewer),
        Card(FaultsStalls, "Stalls", "Times the database stopped answering, not yet reviewed.", "Fault centre", "/faults", ListSizes, FaultCentreViewer),
        Card(FaultsSlowRoutes, "Slowest routes", "The server routes with the slowest 95th percentile over the last 7 days.", "Fault centre", "/faults", ListSizes, FaultCentreViewer),
        Card(FaultsFreezes, "Freezes", "Screens that froze for people in the last 7 days.", "Fault centre", "/faults", ListSizes, FaultCentreViewer),
        Card(FaultsClaimReads, "Unread claim reports", "Claim files the import could not read, waiting to be looked at.", "Fault centre", "/faults", ListSizes, FaultCentreViewer),
        Card(FeedbackConsidering, "Waiting for a decision", "Reports being considered, which only the owner moves on to Planned or Not going ahead.", "Help and feedback", "/faults", ListSizes, FaultCentreViewer),
        Card(FeedbackDone, "Fixed lately", "Feedback marked done in the newest versions.", "Help and feedback", "/faults", ListSizes, FaultCentreViewer),
        Card(FeedbackQuestions, "Questions sent in", "Questions people sent with Send feedback lately, and Ask Raldalio answers rated not helpful.", "Help and feedback", "/faults", ListSizes, FaultCentreViewer)
    ];

    /// <summary>
    /// Despite its name, this list holds only Administration ids: AdminSignedInNow,
    /// AdminBehindOnUpdates, AdminLogins, AdminHistory and AdminExports. No governance register id,
    /// no other admin id and no Fault centre id reaches Scoped.
    /// </summary>
    private static IEnumerable<string> GovernanceScoped =>
    [
        AdminSignedInNow, AdminBehindOnUpdates, AdminLogins, AdminHistory, AdminExports
    ];

    // Funding cards, behind the Funding menu's keys and SERVICE_CLAIMS_VIEW_ALL, the key that opens its Claims tab.
    private static IReadOnlyList<DashboardCardDef> FundingCards =>
    [
        Card(FundingOverspending, "Clients overspending", "Clients who have spent more than their allocation allows so far, most over first.", "Funding", "/funding?tab=overview", ListSizes, AnyFundingKey),
        Card(FundingPace, "Funding pace", "Running service authorisations on pace, overspending and underspending, and by how far.", "Funding", "/funding?tab=overview", ChartSizes, AnyFundingKey),
        Card(FundingPaceByCoordinator, "Funding pace by coordinator", "Whose caseloads hold the overspending and underspending service authorisations.", "Funding", "/funding?tab=overview", ChartSizes, AnyFundingKey),
        Card(FundingAllocationUsed, "Allocation used", "How much of the running allocations has been spent, against what is allowed so far.", "Funding", "/funding?tab=overview", ListChartSizes, AnyFundingKey),
        Card(ClaimsProcessed, "Claims processed", "Claims processed this week, and how the latest stand.", "Funding", "/funding?tab=claims", ListSizes, AnyFundingKey),
        Card(ClaimsByMonth, "Claims by month", "Claims each month this financial year, and how many are paid, processing, pending or on hold.", "Funding", "/funding?tab=claims", ChartSizes, AnyFundingKey),
        Card(FundingHistory, "Funding changes", "The latest changes to funding, claims and payments, and who made them.", "Funding", "/funding?tab=history", ListSizes, AnyFundingKey),
        Card(ServicesExpiring, "Service authorisations expiring", "Service authorisations ending in the next 14 days, and services with no service authorisation in force.", "People", "/people?tab=services", ListSizes, Any("SERVICES_VIEW_ALL")),
        Card(ServicesOnHold, "Services on hold", "Service lines paused now, longest held first.", "People", "/people?tab=services", ListSizes, Any("SERVICES_VIEW_ALL")),
        Card(ServicesStartingEnding, "Services starting and ending", "Services starting in the next 14 days, and those started or ended in the last 14.", "People", "/people?tab=services", ListSizes, Any("SERVICES_VIEW_ALL")),
        Card(ClaimRunsReady, "Claim runs ready", "What each claim run would draw now: administration fees, support claims and setup fees.", "Payments", "/payments?tab=generate", ListSizes, Any("PAYMENTS_CLAIM_RUN")),
        Card(DirectCredits, "Direct credits", "Confirmed claims waiting for a direct credit, and the latest direct credits.", "Payments", "/payments?tab=credits", ListSizes, Any("PAYMENTS_VIEW", "PAYMENTS_DECIDE", "PAYMENTS_RUN")),
        Card(InvoicedThisYear, "Invoiced this year", "The invoice runs each funding stream has been sent since 1 July.", "Payments", "/payments?tab=invoices", ListSizes, Any("PAYMENTS_VIEW", "PAYMENTS_INVOICE")),
        Card(FunderRatesComing, "Funder rates coming in", "Funder rate changes dated ahead, soonest first.", "Payments", "/payments?tab=rates", ListSizes, Any("PAYMENTS_VIEW", "PAYMENTS_RATES_CHANGE", "PAYMENTS_FUNDER_IDS_CHANGE")),
        Card(AgreementsToSend, "Agreements to send", "Signed agreements waiting to go to the NASC, oldest signed first.", "Agreements", "/agreements?tab=submit", ListSizes, Any("AGREEMENTS_VIEW", "AGREEMENTS_SEND"))
    ];

    // Which of the tiles above also reads past a viewer's records, so the ones that do
    // can offer the people the viewer reaches, as well as themselves.
    private static IEnumerable<string> FundingScoped =>
    [
        FundingOverspending, FundingAllocationUsed, FundingPace, FundingPaceByCoordinator,
        ClaimsProcessed, ClaimsByMonth,
        ServicesExpiring, ServicesOnHold, ServicesStartingEnding
    ];
}
