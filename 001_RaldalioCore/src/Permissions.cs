namespace Raldalio.Core;

/// <summary>
/// Keep permissions grouped by capability, then align back to shared users-role concepts.
/// </summary>
public static class Permissions
{
    /// <summary>Appointment-centre permissions.</summary>
    public static class AppointmentCentre
    {
        /// <summary>
        /// Every value in this file is a const string. The compiler copies its text into each
        /// assembly that uses it, so changing a value means rebuilding every user of it. Any code
        /// already stored under the old text stops matching the new value.
        /// </summary>
        public const string RosterView = "APPOINTMENTS_ROSTER_VIEW";
        public const string RosterChange = "APPOINTMENTS_ROSTER_CHANGE";
        public const string ReviewDecide = "APPOINTMENTS_REVIEW_DECIDE";
        public const string RosterDelete = "APPOINTMENTS_ROSTER_DELETE";
        public const string FenceChange = "APPOINTMENTS_FENCE_CHANGE";
        public const string SupervisionRun = "APPOINTMENTS_SUPERVISION_RUN";
        public const string FeedbackView = "APPOINTMENTS_FEEDBACK_VIEW";
        public const string InternalNotes = "APPOINTMENTS_INTERNAL_NOTES";
        public const string TimesheetsView = "APPOINTMENTS_TIMESHEETS_VIEW";
        /// <summary>Broader than APPOINTMENTS_*: staff hours reconciliation, also granted to Client Coordinator and Reporting (read/export).</summary>
        public const string StaffHoursView = "STAFF_HOURS_VIEW";
        public const string AvailabilityAsk = "APPOINTMENTS_AVAILABILITY_ASK";
        public const string OpenShifts = "APPOINTMENTS_OPEN_SHIFTS";
        public const string AttendanceRecord = "APPOINTMENTS_ATTENDANCE_RECORD";
        public const string RecordAbsence = "APPOINTMENTS_RECORD_ABSENCE";
        public const string AvailabilityRequest = "APPOINTMENTS_AVAILABILITY_REQUEST";
        public const string RosterShare = "APPOINTMENTS_ROSTER_SHARE";

        /// <summary>
        /// All is a hand-kept list, separate from the constants above. A code declared in this
        /// class appears here only if it is also written into this array. SupervisionRun,
        /// FeedbackView and InternalNotes are not listed, so granting "all appointment rights" from
        /// this array does not include them.
        /// </summary>
        public static readonly string[] All = new[]
        {
            RosterView, RosterChange, ReviewDecide, RosterDelete, FenceChange,
            TimesheetsView, StaffHoursView, AvailabilityAsk, OpenShifts,
            AttendanceRecord, RecordAbsence, AvailabilityRequest, RosterShare
        };
    }

    /// <summary>
    /// This class has no link to ResidentialPharmacies or Pharmacy. Holding a medication right does
    /// not grant anything in those groups, and holding a right there does not grant anything here.
    /// </summary>
    public static class Medications
    {
        public const string View = "MEDICATIONS_VIEW";
        public const string Change = "MEDICATIONS_CHANGE";
        public const string Decide = "MEDICATIONS_DECIDE";
        public const string DosesChange = "MEDICATIONS_DOSES_CHANGE";
        public const string ReviewsDecide = "MEDICATIONS_REVIEWS_DECIDE";
        /// <summary>Covers full resident charts: identification, allergies and scheduled medication.</summary>
        public const string ViewChart = "MEDICATIONS_VIEW_CHART";
        public const string ManageChart = "MEDICATIONS_MANAGE_CHART";
        public const string RecordAdministration = "MEDICATIONS_RECORD_ADMINISTRATION";
        public const string ViewAdministrationHistory = "MEDICATIONS_VIEW_ADMINISTRATION_HISTORY";
        public const string Verify = "MEDICATIONS_VERIFY";
        public const string ManageAllergies = "MEDICATIONS_MANAGE_ALLERGIES";

        /// <summary>
        /// This array covers only the first five medication codes. The chart, administration,
        /// verification and allergy rights from ViewChart onward must be granted one by one,
        /// because granting from this array leaves them out.
        /// </summary>
        public static readonly string[] All = new[] { View, Change, Decide, DosesChange, ReviewsDecide };
    }

    /// <summary>
    /// Both this class and Residential use the RESIDENTIAL_ prefix, but their codes never coincide:
    /// for example RESIDENTIAL_HOUSES_VIEW here and RESIDENTIAL_VIEW_SITES there. Matching on the
    /// prefix alone would mix the two groups.
    /// </summary>
    public static class ResidentialHouses
    {
        public const string View = "RESIDENTIAL_HOUSES_VIEW";
        public const string Change = "RESIDENTIAL_HOUSES_CHANGE";
        /// <summary>
        /// RoomsDelete uses RESIDENTIAL_ROOMS_ rather than RESIDENTIAL_HOUSES_. A check written
        /// against the HOUSES prefix would miss it.
        /// </summary>
        public const string RoomsDelete = "RESIDENTIAL_ROOMS_DELETE";
        public const string TenancyView = "RESIDENTIAL_TENANCY_VIEW";
        public const string TenancyChange = "RESIDENTIAL_TENANCY_CHANGE";
        public const string BandsView = "RESIDENTIAL_BANDS_VIEW";
        public const string ResidentsChange = "RESIDENTIAL_RESIDENTS_CHANGE";
        public const string ResidentsDelete = "RESIDENTIAL_RESIDENTS_DELETE";
        public const string AbsencesChange = "RESIDENTIAL_ABSENCES_CHANGE";
        public const string AbsencesDelete = "RESIDENTIAL_ABSENCES_DELETE";
        public const string StaffChange = "RESIDENTIAL_STAFF_CHANGE";
        public const string LogChange = "RESIDENTIAL_LOG_CHANGE";
        public const string LogEdit = "RESIDENTIAL_LOG_EDIT";
        public const string ReceiptsView = "RESIDENTIAL_RECEIPTS_VIEW";
        public const string SettingsChange = "RESIDENTIAL_SETTINGS_CHANGE";
        public const string FundView = "RESIDENTIAL_FUND_VIEW";
        public const string FundChange = "RESIDENTIAL_FUND_CHANGE";
        public const string FundDecide = "RESIDENTIAL_FUND_DECIDE";
        public const string PropertyView = "RESIDENTIAL_PROPERTY_VIEW";
        public const string PropertyChange = "RESIDENTIAL_PROPERTY_CHANGE";
        public const string PropertyDelete = "RESIDENTIAL_PROPERTY_DELETE";
        public const string SafetyView = "RESIDENTIAL_SAFETY_VIEW";
        public const string SafetyChange = "RESIDENTIAL_SAFETY_CHANGE";
        public const string SafetyDecide = "RESIDENTIAL_SAFETY_DECIDE";
        public const string SafetyDelete = "RESIDENTIAL_SAFETY_DELETE";
        public const string StaffingChange = "RESIDENTIAL_STAFFING_CHANGE";

        /// <summary>
        /// The order here does not follow the order of declaration: BandsView comes last. Treat the
        /// array as a set and never read a right by its position.
        /// </summary>
        public static readonly string[] All = new[]
        {
            View, Change, RoomsDelete,
            TenancyView, TenancyChange, ResidentsChange, ResidentsDelete,
            AbsencesChange, AbsencesDelete, StaffChange,
            LogChange, LogEdit, ReceiptsView, SettingsChange,
            FundView, FundChange, FundDecide,
            PropertyView, PropertyChange, PropertyDelete,
            SafetyView, SafetyChange, SafetyDecide, SafetyDelete,
            StaffingChange,
            BandsView
        };
    }

    public static class ResidentialPharmacies
    {
        /// <summary>
        /// This class has View, Change and Decide, and All holds exactly those three.
        /// </summary>
        public const string View = "RESIDENTIAL_PHARMACIES_VIEW";
        public const string Change = "RESIDENTIAL_PHARMACIES_CHANGE";
        public const string Decide = "RESIDENTIAL_PHARMACIES_DECIDE";

        public static readonly string[] All = new[] { View, Change, Decide };
    }

    /// <summary>
    /// Access has no All array. A caller that wants every access right has to list the constants
    /// itself.
    /// </summary>
    public static class Access
    {
        public const string View = "ACCESS_VIEW";
        public const string ManageLogins = "ACCESS_MANAGE_LOGINS";
        public const string ResetPassword = "ACCESS_RESET_PASSWORD";
        public const string ResetActivation = "ACCESS_RESET_ACTIVATION";
        public const string RemoveDevices = "ACCESS_REMOVE_DEVICES";
        public const string RevokeSessions = "ACCESS_REVOKE_SESSIONS";
        public const string TestPeople = "ACCESS_TEST_PEOPLE";
    }

    public static class Agreements
    {
        /// <summary>Register, view, print, delete and retrieve signed document archives.</summary>
        public const string View = "AGREEMENTS_VIEW";
        public const string Author = "AGREEMENTS_AUTHOR";
        public const string Send = "AGREEMENTS_SEND";
    }

    public static class AvailabilityPatterns
    {
        public const string ViewAll = "AVAILABILITY_PATTERNS_VIEW_ALL";
        public const string ViewOwn = "AVAILABILITY_PATTERNS_VIEW_OWN";
        public const string CreateRequest = "AVAILABILITY_PATTERNS_CREATE_REQUEST";
        public const string EditRequest = "AVAILABILITY_PATTERNS_EDIT_REQUEST";
        public const string DeleteRequest = "AVAILABILITY_PATTERNS_DELETE_REQUEST";
        public const string ApproveRequest = "AVAILABILITY_PATTERNS_APPROVE_REQUEST";
        public const string ManageExceptions = "AVAILABILITY_PATTERNS_MANAGE_EXCEPTIONS";
    }

    public static class ClientAgreements
    {
        /// <summary>Manage per-client agreement registrations, edit dates/responsible/links/printed copies.</summary>
        public const string Change = "CLIENT_AGREEMENTS_CHANGE";

        /// <summary>
        /// Sign the printed copy as the person served - records who came in, verifies identification,
        /// signs by proxy, withdraws consent, restores consent or overrides an incomplete signature.
        /// </summary>
        public const string Sign = "CLIENT_AGREEMENTS_SIGN";
    }

    public static class ClientReviews
    {
        /// <summary>All client reviews.</summary>
        public const string ViewAll = "CLIENT_REVIEWS_VIEW_ALL";

        /// <summary>Own submitted and assigned client review callbacks.</summary>
        public const string ViewOwn = "CLIENT_REVIEWS_VIEW_OWN";
        public const string Create = "CLIENT_REVIEWS_CREATE";
        public const string Edit = "CLIENT_REVIEWS_EDIT";
        public const string Delete = "CLIENT_REVIEWS_DELETE";

        /// <summary>Attach an action taken and mark a client review reviewed.</summary>
        public const string Review = "CLIENT_REVIEWS_REVIEW";
        public const string ViewDashboard = "CLIENT_REVIEWS_VIEW_DASHBOARD";
    }

    /// <summary>
    /// Client record permissions, grouped by the consent category each governs. Categories are
    /// decided separately and no one holds them all automatically: holding the right to change the
    /// progress notes says nothing about medications or contacts. Health and mental-health material
    /// are deliberately distinct from the ordinary notes.
    /// </summary>
    public static class Clients
    {
        /// <summary>Every client, with contact detail. Normal records and employees are never visible.</summary>
        public const string ViewAll = "CLIENTS_VIEW_ALL";

        public const string ViewOwn = "CLIENTS_VIEW_OWN";
        public const string ManageMeetingPlaces = "CLIENTS_MANAGE_MEETING_PLACES";
        public const string ViewAccessCodes = "CLIENTS_VIEW_ACCESS_CODES";
        public const string ChangeAccessCodes = "CLIENTS_CHANGE_ACCESS_CODES";
        /// <summary>
        /// In these codes the category comes before the verb, as in CLIENTS_MENTAL_HEALTH_VIEW. The
        /// member names put the verb first, so do not build the code text from the member name.
        /// </summary>
        public const string ViewMentalHealth = "CLIENTS_MENTAL_HEALTH_VIEW";
        public const string ChangeMentalHealth = "CLIENTS_MENTAL_HEALTH_CHANGE";
        public const string ChangeNotes = "CLIENTS_NOTES_CHANGE";
        public const string EditNotes = "CLIENTS_NOTES_EDIT";
        public const string ViewHistory = "CLIENTS_HISTORY_VIEW";
        public const string ViewForms = "CLIENTS_FORMS_VIEW";
        public const string ViewContactDetails = "CLIENTS_VIEW_CONTACT_DETAILS";
        public const string ViewResidentContactDetails = "CLIENTS_VIEW_RESIDENT_CONTACT_DETAILS";
        /// <summary>
        /// This code is separate from Roster.SignIn and from the SignIn class. All three are
        /// different rights.
        /// </summary>
        public const string SignInForOne = "CLIENTS_SIGN_IN_FOR_ONE";
        /// <summary>
        /// Create, disable, reset and assign portal logins for a client. Separate from viewing the
        /// logins, which is under <see cref="TenantAdmin.ManageRoles"/>. An incomplete client portal
        /// is disabled and cannot be hidden from someone with this permission.
        /// </summary>
        public const string ChangeLogins = "CLIENTS_LOGINS_CHANGE";
    }

    public static class Comms
    {
        public const string MergeSend = "COMMS_MERGE_SEND";
        public const string LettersChange = "COMMS_LETTERS_CHANGE";
        public const string LetterheadChange = "COMMS_LETTERHEAD_CHANGE";
        public const string GroupsManage = "COMMS_GROUPS_MANAGE";
        public const string BroadcastTeams = "COMMS_BROADCAST_TEAMS";
        public const string BroadcastEveryone = "COMMS_BROADCAST_EVERYONE";
        public const string SentView = "COMMS_SENT_VIEW";
    }

    public static class Community
    {
        public const string RoomsViewAll = "COMMUNITY_ROOMS_VIEW_ALL";
        public const string Moderate = "COMMUNITY_MODERATE";
        public const string Suspend = "COMMUNITY_SUSPEND";
        public const string RoomTransfer = "COMMUNITY_ROOM_TRANSFER";
        public const string SettingsEdit = "COMMUNITY_SETTINGS_EDIT";
        public const string DmReview = "COMMUNITY_DM_REVIEW";
        public const string LoginManage = "COMMUNITY_LOGIN_MANAGE";
    }

    public static class Coverage
    {
        /// <summary>
        /// Read the open shifts a casual may pick up. No staff list, no hours, no rosters - ever,
        /// even for a manager acting up on another device.
        /// </summary>
        public const string ViewAvailable = "COVERAGE_VIEW_AVAILABLE";
        /// <summary>
        /// Manage and ViewAvailable are separate codes. Holding Manage does not grant
        /// ViewAvailable, and the reverse is also true.
        /// </summary>
        public const string Manage = "COVERAGE_MANAGE";
    }

    public static class Demo
    {
        /// <summary>Enter the invitation-launched demo app. Sales-assigned staff have it implicitly.</summary>
        public const string Open = "DEMO_OPEN";
    }

    public static class Documents
    {
        public const string ViewAll = "DOCUMENTS_VIEW_ALL";
        public const string ViewOwn = "DOCUMENTS_VIEW_OWN";
        public const string Upload = "DOCUMENTS_UPLOAD";
        public const string Download = "DOCUMENTS_DOWNLOAD";
        public const string Delete = "DOCUMENTS_DELETE";

        /// <summary>Configured restricted categories; <see cref="ViewOwn"/> is enough for ordinary categories.</summary>
        public const string ViewRestricted = "DOCUMENTS_VIEW_RESTRICTED";
    }

    public static class ExpenseClaims
    {
        public const string ViewAll = "EXPENSE_CLAIMS_VIEW_ALL";
        public const string ViewOwn = "EXPENSE_CLAIMS_VIEW_OWN";
        public const string Create = "EXPENSE_CLAIMS_CREATE";
        public const string Edit = "EXPENSE_CLAIMS_EDIT";
        public const string Delete = "EXPENSE_CLAIMS_DELETE";
        public const string Approve = "EXPENSE_CLAIMS_APPROVE";
        public const string ViewDashboard = "EXPENSE_CLAIMS_VIEW_DASHBOARD";
    }

    public static class Feedback
    {
        public const string ViewAll = "FEEDBACK_VIEW_ALL";
        public const string ViewOwn = "FEEDBACK_VIEW_OWN";
        public const string Create = "FEEDBACK_CREATE";
        public const string Edit = "FEEDBACK_EDIT";
        public const string Delete = "FEEDBACK_DELETE";

        /// <summary>Respond, close, reopen and merge feedback records.</summary>
        public const string Review = "FEEDBACK_REVIEW";
        public const string ViewDashboard = "FEEDBACK_VIEW_DASHBOARD";
    }

    public static class Forms
    {
        /// <summary>
        /// File one of the built-in listed forms through Forms &rarr; Anonymous feedback &amp;
        /// services. One route for everyone, kiosk or login: the screen asks who the person is
        /// first, so a database invitation client is accepted on it. Still no record of who sent
        /// a complaint or survey - the register's retention and reporting use the no-button path.
        /// </summary>
        public const string File = "FORMS_FILE";

        /// <summary>Open one form as admin: enter results, save unfinished, withdraw submissions.</summary>
        public const string View = "FORMS_VIEW";

        /// <summary>Create, alter and retire custom form definitions.</summary>
        public const string Design = "FORMS_DESIGN";

        /// <summary>Make a custom form available to the public links or a specific person.</summary>
        public const string Publish = "FORMS_PUBLISH";

        /// <summary>There has only ever been one history for a form - every viewer of it read the same thing.</summary>
        public const string HistoryView = "FORMS_HISTORY_VIEW";

        /// <summary>
        /// Staff injury forms have their own right, apart from View. Holding View does not allow
        /// reading them.
        /// </summary>
        public const string StaffInjuryView = "FORMS_STAFF_INJURY_VIEW";
        public const string SendOutside = "FORMS_SEND_OUTSIDE";
        /// <summary>
        /// Here the code text ends in APPROVE while the member name starts with Approve; the same
        /// inversion applies to SendComplaints. Keep the exact text when matching stored grants.
        /// </summary>
        public const string ApproveMessages = "FORMS_MESSAGES_APPROVE";
        public const string SendComplaints = "FORMS_COMPLAINTS_SEND";
        /// <summary>
        /// This code has SURVEY_ as its prefix rather than FORMS_. A search by the FORMS_ prefix
        /// will not find it.
        /// </summary>
        public const string SendSurveys = "SURVEY_SEND";
    }

    public static class Governance
    {
        /// <summary>Read board members and people auto-appointed from the users table.</summary>
        public const string View = "GOVERNANCE_VIEW";

        /// <summary>Add people with no user account - auto-appointed ones stay where they are.</summary>
        public const string Change = "GOVERNANCE_CHANGE";

        /// <summary>Board-specific access; also granted through Governance and the Board module.</summary>
        public const string BoardView = "GOVERNANCE_BOARD_VIEW";
        public const string BoardChange = "GOVERNANCE_BOARD_CHANGE";
        public const string ContractsChange = "GOVERNANCE_CONTRACTS_CHANGE";
    }

    public static class HazardAssessments
    {
        /// <summary>One right covers add, edit and remove - an assessment may be registered but not yet matched to a house.</summary>
        public const string Change = "CLIENT_HAZARD_CHANGE";
    }

    /// <summary>
    /// Support Services incident/Alert records. Deliberately separate from progress notes and
    /// looser than Residential: most Support Services staff have no upload right, so a restricted
    /// note must never be their only way to report a reportable event. The reporter signs on the
    /// server, and anyone they name in a report is routed back to this same right.
    /// </summary>
    public static class Incidents
    {
        /// <summary>Every incident/Alert record, including the named people.</summary>
        public const string ViewAll = "INCIDENTS_VIEW_ALL";

        /// <summary>Own reported incidents, plus any where the reporter named this staff member.</summary>
        public const string ViewOwn = "INCIDENTS_VIEW_OWN";
        /// <summary>
        /// Create is separate from both view rights. A user may be able to file an incident without
        /// being able to read other people's incidents.
        /// </summary>
        public const string Create = "INCIDENTS_CREATE";
        public const string ViewDashboard = "INCIDENTS_VIEW_DASHBOARD";

        /// <summary>The Service Manager completes the management review of a reportable event.</summary>
        public const string CompleteServiceManagerReview = "INCIDENTS_SERVICE_MANAGER_REVIEW";

        /// <summary>The Director completes the operational review of a reportable event.</summary>
        public const string CompleteSeniorManagementReview = "INCIDENTS_SENIOR_MANAGEMENT_REVIEW";
    }

    public static class Inductions
    {
        public const string ViewAll = "INDUCTIONS_VIEW_ALL";
        public const string Manage = "INDUCTIONS_MANAGE";
    }

    public static class LeaveCover
    {
        /// <summary>
        /// Who is working within 50 km of a house. Manager read, with administrator manage.
        /// No supervisors: supervisors are affiliated with people they do not support, so
        /// aggregated against a house they become resident locators. No casuals either.
        /// </summary>
        public const string Change = "LEAVE_COVER_CHANGE";
    }

    public static class LeaveForms
    {
        /// <summary>
        /// The code is LEAVE_DECIDE, without a FORMS suffix. This differs from the LeaveRequests
        /// codes, which all start with LEAVE_REQUESTS_.
        /// </summary>
        public const string Decide = "LEAVE_DECIDE";

        /// <summary>File a leave request with someone else's name on it - manager/admin only.</summary>
        public const string FileForOthers = "LEAVE_FILE_FOR_OTHERS";
    }

    public static class LeaveRequests
    {
        /// <summary>
        /// LeaveRequests and LeaveForms are separate classes, each with its own approval code:
        /// LEAVE_REQUESTS_APPROVE and LEAVE_DECIDE. Holding one does not grant the other.
        /// </summary>
        public const string ViewAll = "LEAVE_REQUESTS_VIEW_ALL";
        public const string ViewOwn = "LEAVE_REQUESTS_VIEW_OWN";
        public const string Create = "LEAVE_REQUESTS_CREATE";
        public const string Edit = "LEAVE_REQUESTS_EDIT";
        public const string Delete = "LEAVE_REQUESTS_DELETE";
        public const string Approve = "LEAVE_REQUESTS_APPROVE";
        public const string ViewDashboard = "LEAVE_REQUESTS_VIEW_DASHBOARD";
        public const string ViewTeamCoverage = "LEAVE_REQUESTS_VIEW_TEAM_COVERAGE";
    }

    public static class Mail
    {
        /// <summary>Read, reply to and manage staff mail and signatures. Is no longer how a branch gets an inbox.</summary>
        public const string Use = "MAIL_USE";
        public const string ClientUse = "MAIL_CLIENT_USE";

        /// <summary>
        /// The code text does not follow the member name. Match on the exact string.
        /// </summary>
        public const string Assist = "MAIL_RALDALIO";
    }

    public static class Meetings
    {
        /// <summary>Run or end a meeting.</summary>
        public const string Run = "MEETINGS_RUN";
    }

    public static class Mobile
    {
        /// <summary>Open the last synced staff record without a network request, on this device only.</summary>
        public const string OfflineLogin = "MOBILE_OFFLINE_LOGIN";
    }

    /// <summary>
    /// Offline operation is per staff member and fails closed, except for the small staying-online
    /// utility screens which stay available when there is no network.
    /// </summary>
    public static class Offline
    {
        /// <summary>Open any screen without connectivity. No effect on the screen itself.</summary>
        public const string Access = "OFFLINE_ACCESS";

        /// <summary>Switch the mobile app, and the Android/Chromium app, into Offline mode while connected.</summary>
        public const string Mode = "OFFLINE_MODE";

        /// <summary>
        /// ModeChange is a separate code from Mode. A check for one does not cover the other.
        /// </summary>
        public const string ModeChange = "OFFLINE_MODE_CHANGE";

        /// <summary>Storm Watch: service status, responsible person and custom restriction, all tenants.</summary>
        public const string StormWatchChange = "OFFLINE_STORM_WATCH_CHANGE";

        /// <summary>Dead offline devices and lockouts still inside the retention window.</summary>
        public const string RevocationListView = "OFFLINE_REVOCATION_LIST_VIEW";

        /// <summary>Whether someone uses the application app on a phone at all.</summary>
        public const string Phone = "OFFLINE_PHONE";

        /// <summary>
        /// This code sits in the Offline class but has the PHONE_ prefix, not OFFLINE_. A prefix
        /// search over this group will miss it.
        /// </summary>
        public const string PhoneBiometric = "PHONE_BIOMETRIC_SIGN_IN";
    }

    public static class Payments
    {
        public const string View = "PAYMENTS_VIEW";
        public const string Decide = "PAYMENTS_DECIDE";
        public const string Run = "PAYMENTS_RUN";
        /// <summary>
        /// The code text (PAYMENTS_CLAIM_RUN) does not follow the member name, and neither does
        /// InvoiceFunders (PAYMENTS_INVOICE). Match on the string itself.
        /// </summary>
        public const string CreateClaimRuns = "PAYMENTS_CLAIM_RUN";
        public const string InvoiceFunders = "PAYMENTS_INVOICE";
        public const string MarkClaimed = "PAYMENTS_MARK_CLAIMED";
        public const string RatesChange = "PAYMENTS_RATES_CHANGE";
        public const string FunderIdsChange = "PAYMENTS_FUNDER_IDS_CHANGE";
    }

    public static class Payroll
    {
        public const string ViewAll = "PAYROLL_VIEW_ALL";
        public const string ViewOwn = "PAYROLL_VIEW_OWN";

        /// <summary>Pay or hold pay-period terminations for the whole tenant. Do not grant this through My site payroll.</summary>
        public const string ConfirmTerminations = "PAYROLL_CONFIRM_TERMINATIONS";
        public const string Run = "PAYROLL_RUN";
        public const string Close = "PAYROLL_CLOSE";

        /// <summary>Correct imported payroll inputs without re-importing the CSV.</summary>
        public const string ChangeInputs = "PAYROLL_CHANGE_INPUTS";

        /// <summary>
        /// Move leave balances outside a normal payroll: adjustment, reset, rebuild, re-anchor.
        /// Viewing balances is exposure too, so both are gated - the read right serves the payroll
        /// administration screen (holiday balances and warnings), not the review's everyday display.
        /// </summary>
        public const string ChangeLeaveBalances = "PAYROLL_CHANGE_LEAVE_BALANCES";
        /// <summary>
        /// This read right is separate from ChangeLeaveBalances, so either can be granted without
        /// the other.
        /// </summary>
        public const string ViewLeaveBalances = "PAYROLL_VIEW_LEAVE_BALANCES";

        /// <summary>Add or remove public holidays from an open pay period.</summary>
        public const string DecidePublicHolidays = "PAYROLL_DECIDE_PUBLIC_HOLIDAYS";

        /// <summary>
        /// ApproveShifts lives in Payroll, apart from the Roster and Timesheet rights. Approving
        /// shifts here grants nothing in those groups.
        /// </summary>
        public const string ApproveShifts = "PAYROLL_APPROVE_SHIFTS";
        public const string ApproveEmploymentDocuments = "PAYROLL_APPROVE_EMPLOYMENT_DOCUMENTS";
        /// <summary>
        /// This code is separate from Residential.ViewExpenses and from the ExpenseClaims rights.
        /// </summary>
        public const string ViewExpenses = "PAYROLL_VIEW_EXPENSES";
    }

    public static class Pharmacy
    {
        public const string ManageOrganizations = "PHARMACY_MANAGE_ORGANIZATIONS";
        public const string ManageStaff = "PHARMACY_MANAGE_STAFF";
        public const string ManageClientAssignments = "PHARMACY_MANAGE_CLIENT_ASSIGNMENTS";
        public const string ViewOwnClients = "PHARMACY_VIEW_OWN_CLIENTS";
    }

    public static class PlanAssessments
    {
        public const string Review = "PLAN_ASSESSMENTS_REVIEW";
    }

    public static class PlanJournals
    {
        public const string Review = "PLAN_JOURNALS_REVIEW";
        public const string Change = "PLAN_JOURNALS_CHANGE";
        public const string ViewWaiting = "PLAN_JOURNALS_VIEW_WAITING";
    }

    public static class ProfileChangeRequests
    {
        public const string ViewAll = "PROFILE_CHANGE_REQUESTS_VIEW_ALL";
        public const string ViewOwn = "PROFILE_CHANGE_REQUESTS_VIEW_OWN";
        public const string Create = "PROFILE_CHANGE_REQUESTS_CREATE";
        public const string Edit = "PROFILE_CHANGE_REQUESTS_EDIT";
        public const string Delete = "PROFILE_CHANGE_REQUESTS_DELETE";
        public const string Approve = "PROFILE_CHANGE_REQUESTS_APPROVE";
    }

    public static class Property
    {
        /// <summary>
        /// PoolCars is the only Property right with no verb in its code.
        /// </summary>
        public const string PoolCars = "PROPERTY_POOL_CARS";

        /// <summary>Read office houses, bases and parking - not residential.</summary>
        public const string View = "PROPERTY_VIEW";

        public const string Change = "PROPERTY_CHANGE";
        public const string Delete = "PROPERTY_DELETE";

    }

    public static class RecordAccess
    {
        public const string Decide = "RECORD_ACCESS_DECIDE";
    }

    public static class ReferenceData
    {
        public const string DemographicChange = "REFERENCE_DEMOGRAPHIC_CHANGE";
        public const string FundingChange = "REFERENCE_FUNDING_CHANGE";
        /// <summary>
        /// The member name says AssessmentCoverage, but the code is REFERENCE_ASSESSMENT_CHANGE.
        /// Match on the string.
        /// </summary>
        public const string AssessmentCoverageChange = "REFERENCE_ASSESSMENT_CHANGE";
    }

    /// <summary>
    /// Reporting filters people by eligibility, and the answer reaches screen, spreadsheet and PDF.
    /// Tightening this without the eligibility code would blank the errors page for Team Coordinator.
    /// </summary>
    public static class Reports
    {
        /// <summary>
        /// Reports has a single right, so every report screen is gated by this one code.
        /// </summary>
        public const string View = "REPORTS_VIEW";
    }

    /// <summary>Residential houses are shared service sites. Residential Charge Sheet is no longer a right: ordinary users enter site details on the clients report page.</summary>
    public static class Residential
    {
        public const string ViewSites = "RESIDENTIAL_VIEW_SITES";
        public const string ManageSites = "RESIDENTIAL_MANAGE_SITES";
        public const string ViewResidents = "RESIDENTIAL_VIEW_RESIDENTS";
        public const string ManageResidents = "RESIDENTIAL_MANAGE_RESIDENTS";
        public const string ManageRates = "RESIDENTIAL_MANAGE_RATES";
        public const string SubmitExpenses = "RESIDENTIAL_SUBMIT_EXPENSES";
        public const string ViewExpenses = "RESIDENTIAL_VIEW_EXPENSES";
        public const string ApproveExpenses = "RESIDENTIAL_APPROVE_EXPENSES";
        public const string ViewDamageReports = "RESIDENTIAL_VIEW_DAMAGE_REPORTS";
        public const string ManageDamageReports = "RESIDENTIAL_MANAGE_DAMAGE_REPORTS";
        public const string ViewNotes = "RESIDENTIAL_VIEW_NOTES";
        public const string ManageNotes = "RESIDENTIAL_MANAGE_NOTES";
        public const string ManageHousehold = "RESIDENTIAL_MANAGE_HOUSEHOLD";

        /// <summary>Record what residential can fix. No host files or staff events.</summary>
        public const string ViewRooms = "RESIDENTIAL_VIEW_ROOMS";
        public const string ManageRooms = "RESIDENTIAL_MANAGE_ROOMS";
        public const string ViewHazards = "RESIDENTIAL_VIEW_HAZARDS";
        public const string ManageHazards = "RESIDENTIAL_MANAGE_HAZARDS";
        public const string ViewTradeProviders = "RESIDENTIAL_VIEW_TRADE_PROVIDERS";
        public const string ManageTradeProviders = "RESIDENTIAL_MANAGE_TRADE_PROVIDERS";
        public const string ViewMaintenance = "RESIDENTIAL_VIEW_MAINTENANCE";
        public const string ManageMaintenance = "RESIDENTIAL_MANAGE_MAINTENANCE";
        public const string ViewSecurity = "RESIDENTIAL_VIEW_SECURITY";
        public const string ManageSecurity = "RESIDENTIAL_MANAGE_SECURITY";
        public const string ViewFireSafety = "RESIDENTIAL_VIEW_FIRE_SAFETY";
        public const string ManageFireSafety = "RESIDENTIAL_MANAGE_FIRE_SAFETY";
        public const string ViewDssSheets = "RESIDENTIAL_VIEW_DSS_SHEETS";
        public const string ManageDssSheets = "RESIDENTIAL_MANAGE_DSS_SHEETS";
        /// <summary>
        /// Regional DSS sheets have a manage right of their own and no separate view right.
        /// ViewDssSheets is the only view code for DSS sheets.
        /// </summary>
        public const string ManageRegionalDssSheets = "RESIDENTIAL_MANAGE_REGIONAL_DSS_SHEETS";
        public const string ViewOnboarding = "RESIDENTIAL_VIEW_ONBOARDING";
        public const string ManageOnboarding = "RESIDENTIAL_MANAGE_ONBOARDING";
        public const string ViewLeave = "RESIDENTIAL_VIEW_LEAVE";
        public const string ManageLeave = "RESIDENTIAL_MANAGE_LEAVE";
        public const string ManageShiftSwaps = "RESIDENTIAL_MANAGE_SHIFT_SWAPS";
        public const string ViewAssets = "RESIDENTIAL_VIEW_ASSETS";
        public const string ManageAssets = "RESIDENTIAL_MANAGE_ASSETS";
        public const string ViewAcknowledgementAudit = "RESIDENTIAL_VIEW_ACKNOWLEDGEMENT_AUDIT";
        /// <summary>
        /// This is a skip right. Holding it bypasses the acknowledgement step and does not grant
        /// any view.
        /// </summary>
        public const string SkipFeedAcknowledgement = "RESIDENTIAL_SKIP_FEED_ACKNOWLEDGEMENT";
    }

    public static class Roster
    {
        public const string ViewAll = "ROSTER_VIEW_ALL";
        public const string ViewOwn = "ROSTER_VIEW_OWN";
        public const string Create = "ROSTER_CREATE";
        public const string Edit = "ROSTER_EDIT";
        public const string Delete = "ROSTER_DELETE";
        /// <summary>
        /// Manage is a separate code from Create, Edit and Delete. Holding Manage implies none of
        /// them.
        /// </summary>
        public const string Manage = "ROSTER_MANAGE";
        public const string Accept = "ROSTER_ACCEPT";
        public const string Unlock = "ROSTER_UNLOCK";
        /// <summary>
        /// EditPast is separate from Edit. A check on past shifts must name this code.
        /// </summary>
        public const string EditPast = "ROSTER_EDIT_PAST";
        public const string SignIn = "ROSTER_SIGN_IN";
        public const string ViewAttendance = "ROSTER_VIEW_ATTENDANCE";
        public const string ManageAttendance = "ROSTER_MANAGE_ATTENDANCE";
    }

    public static class ServiceClaims
    {
        public const string ViewAll = "SERVICE_CLAIMS_VIEW_ALL";
        public const string ViewOwn = "SERVICE_CLAIMS_VIEW_OWN";
        public const string Manage = "SERVICE_CLAIMS_MANAGE";
        public const string Add = "SERVICE_CLAIMS_ADD";
    }

    public static class ServiceFunding
    {
        /// <summary>Read a service's funding detail - plan, packages, rates, contractor split and notes. Opening the Funding worksheet needs <see cref="Services.ViewOwn"/> instead and is never a bypass; holding <see cref="Manage"/> or <see cref="Finance"/> alone is not enough without it.</summary>
        public const string View = "SERVICES_FUNDING_VIEW";
        public const string Manage = "SERVICES_FUNDING_MANAGE";
        public const string AddPaymentInformation = "SERVICES_PAYMENT_INFORMATION_ADD";
        public const string ChangePaymentInformation = "SERVICES_PAYMENT_INFORMATION_CHANGE";
        public const string RatesChange = "SERVICES_RATES_CHANGE";

        /// <summary>Per-package administration and supports coordination percentages.</summary>
        public const string AdminPercentageChange = "SERVICES_ADMIN_PERCENT_CHANGE";
        public const string PlannedPurchasesChange = "SERVICES_PLANNED_PURCHASES_CHANGE";
        public const string ServicesPurchasedChange = "SERVICES_PURCHASED_CHANGE";
        public const string ClaimReviewRuleChange = "SERVICES_CLAIM_REVIEW_RULE_CHANGE";
        /// <summary>
        /// The code ends in SET_GST, which the member name does not match exactly. Match on the
        /// string.
        /// </summary>
        public const string SetGstRegistered = "SERVICES_FUNDING_SET_GST";

        /// <summary>Per-category administration deduction against Support Connect and PACE contractor.</summary>
        public const string PaidDirectChange = "SERVICES_PAID_DIRECT_CHANGE";
        public const string CreditRequest = "SERVICES_CREDIT_REQUEST";
        public const string ContractorIdentityChange = "SERVICES_CONTRACTOR_IDENTITY_CHANGE";
        public const string ContractorContactChange = "SERVICES_CONTRACTOR_CONTACT_CHANGE";
        public const string Review = "SERVICES_FUNDING_REVIEW";
        /// <summary>
        /// Finance, Review, Adjust and Deposits are each independent codes, and none of them
        /// implies View.
        /// </summary>
        public const string Finance = "SERVICES_FUNDING_FINANCE";
        public const string Adjust = "SERVICES_FUNDING_ADJUST";
        public const string Deposits = "SERVICES_FUNDING_DEPOSITS";
    }

    public static class Services
    {
        public const string ViewAll = "SERVICES_VIEW_ALL";
        public const string ViewOwn = "SERVICES_VIEW_OWN";
        public const string Manage = "SERVICES_MANAGE";
        /// <summary>
        /// The code puts AUTHORISATIONS before ADD, the reverse of the member name. The same
        /// applies to WithdrawExit, whose code is SERVICES_EXIT_WITHDRAW.
        /// </summary>
        public const string AddAuthorisation = "SERVICES_AUTHORISATIONS_ADD";
        public const string Exit = "SERVICES_EXIT";
        public const string WithdrawExit = "SERVICES_EXIT_WITHDRAW";
        public const string Hold = "SERVICES_HOLD";
    }

    /// <summary>
    /// Who may start a session on a given kind of device. Deliberately kept separate from editing
    /// the maximum session length (<see cref="Services.Manage"/>), which fails open when its sibling
    /// settings fail to load - a transient outage must not be able to switch a guard on. These work
    /// the other way: when one cannot be loaded it is treated as denied.
    /// <see cref="TenantAdmin.ManageRoles"/> still controls who can grant either.
    /// </summary>
    public static class SignIn
    {
        /// <summary>Re-entering the device PIN at a shared kiosk, shaken hand or change screen.</summary>
        public const string Device = "SIGN_IN_DEVICE";

        /// <summary>Unlocking the active session with the platform authenticator (MOBILE-067).</summary>
        public const string WindowsHello = "SIGN_IN_WINDOWS_HELLO";
        /// <summary>
        /// CodeOnNewDevice is a separate right from Device and WindowsHello. A check for one
        /// sign-in method does not cover the others.
        /// </summary>
        public const string CodeOnNewDevice = "SIGN_IN_CODE_NEW_DEVICE";
    }

    public static class StaffReviews
    {
        /// <summary>All staff reviews.</summary>
        public const string ViewAll = "STAFF_REVIEWS_VIEW_ALL";

        /// <summary>Only your supervisees' staff reviews.</summary>
        public const string ViewOwn = "STAFF_REVIEWS_VIEW_OWN";
        public const string Create = "STAFF_REVIEWS_CREATE";
        public const string Edit = "STAFF_REVIEWS_EDIT";
        public const string Delete = "STAFF_REVIEWS_DELETE";

        /// <summary>Move a staff review through Open, Overdue, Waiting and Closed, and mark it reviewed.</summary>
        public const string Review = "STAFF_REVIEWS_REVIEW";
        public const string ViewDashboard = "STAFF_REVIEWS_VIEW_DASHBOARD";

        /// <summary>
        /// Record that a new staff member has passed or failed probation. A probationer is never
        /// rated; this settles the matter exactly once.
        /// </summary>
        public const string DecideProbation = "STAFF_REVIEWS_DECIDE_PROBATION";
    }

    public static class Taxis
    {
        /// <summary>Event hire, air and rental car bookings. Separate from taxi account bookings.</summary>
        public const string View = "TAXIS_VIEW";

        /// <summary>Taxi account bookings only, including travel from another branch. Client Coordinator and Residential have it.</summary>
        public const string BookingsView = "TAXI_BOOKINGS_VIEW";
        /// <summary>
        /// BookingsChange and AccountsChange use the TAXI_ prefix, while View uses TAXIS_. Prefix
        /// matching across this class needs both forms.
        /// </summary>
        public const string BookingsChange = "TAXI_BOOKINGS_CHANGE";
        public const string AccountsChange = "TAXI_ACCOUNTS_CHANGE";
    }

    public static class Teams
    {
        public const string Manage = "TEAMS_MANAGE";
        public const string Observe = "TEAMS_OBSERVE";
        public const string AccessChange = "TEAMS_ACCESS_CHANGE";
        public const string ViewMembership = "TEAMS_VIEW_MEMBERSHIP";
        public const string View = "TEAMS_VIEW";
    }

    public static class TenantAdmin
    {
        /// <summary>
        /// ManageRoles is the right that other comments in this file name as the control over
        /// granting rights.
        /// </summary>
        public const string ManageRoles = "TENANT_ADMIN_MANAGE_ROLES";
        public const string ManageTeams = "TENANT_ADMIN_MANAGE_TEAMS";
        public const string ManageInvitationCodes = "TENANT_ADMIN_MANAGE_INVITATION_CODES";
        public const string ManageAssessmentCategories = "TENANT_ADMIN_MANAGE_ASSESSMENT_CATEGORIES";
        public const string ManageSystemConfig = "TENANT_ADMIN_MANAGE_SYSTEM_CONFIG";
        public const string ViewSettings = "TENANT_ADMIN_VIEW_SETTINGS";
        public const string ManageSettings = "TENANT_ADMIN_MANAGE_SETTINGS";

        /// <summary>The record of who changed what. Read-only: nothing here writes or deletes it.</summary>
        public const string ViewAuditLog = "TENANT_ADMIN_VIEW_AUDIT_LOG";
    }

    /// <summary>
    /// Manager approval of timesheets before they reach Payroll. Widget shows only to managers and
    /// above on a tenant running this workflow; it does not sit in the default granted roles.
    /// </summary>
    public static class Timesheet
    {
        /// <summary>
        /// ViewAll is the only code in this class.
        /// </summary>
        public const string ViewAll = "TIMESHEET_VIEW_ALL";
    }

    public static class ToDoList
    {
        public const string View = "TO_DO_LIST_VIEW";
    }

    public static class TransportCardRequests
    {
        public const string ViewAll = "TRANSPORT_CARD_REQUESTS_VIEW_ALL";
        public const string ViewOwn = "TRANSPORT_CARD_REQUESTS_VIEW_OWN";
        public const string Create = "TRANSPORT_CARD_REQUESTS_CREATE";
        public const string Approve = "TRANSPORT_CARD_REQUESTS_APPROVE";
        public const string Manage = "TRANSPORT_CARD_REQUESTS_MANAGE";
    }

    public static class Users
    {
        public const string ViewAll = "USERS_VIEW_ALL";
        public const string ViewOwn = "USERS_VIEW_OWN";
        public const string Create = "USERS_CREATE";

        /// <summary>
        /// Create a user for a person being served, from Support Services &rarr; Clients and
        /// Members. Deliberately separate from <see cref="Create"/>: staff setup needs HR input,
        /// payroll and a personnel file that have no meaning for a client, and a resident in
        /// Residential has their own portal and therefore neither of these rights.
        /// </summary>
        public const string CreateClient = "USERS_CREATE_CLIENT";

        /// <summary>
        /// Create a user for an external contractor, from Support Services &rarr; Providers &amp;
        /// other contacts. On its own this makes a login with no access beyond being able to sign
        /// in: it seeds no role, team or support area, so an invited contractor still designs their
        /// own screen (MESSAGING_DESIGN_FOR_CONTRACTORS). A directory entry without a personnel
        /// file, a client record or a set of hired applications behind it.
        /// </summary>
        public const string CreateContractor = "USERS_CREATE_CONTRACTOR";
        public const string Edit = "USERS_EDIT";
        public const string Delete = "USERS_DELETE";
        public const string ApproveAccess = "USERS_APPROVE_ACCESS";

        /// <summary>
        /// Personal info and a referee may be seen by someone who cannot change them - a referee
        /// therefore keeps its own right below, so plain profile viewing cannot quietly include the
        /// people named on a reference.
        /// </summary>
        public const string ViewHRInfo = "USERS_VIEW_HR_INFO";
        public const string EditHRInfo = "USERS_EDIT_HR_INFO";
        public const string RequestTermination = "USERS_REQUEST_TERMINATION";
        public const string ViewTerminated = "USERS_VIEW_TERMINATED";
        public const string ViewAlerts = "USERS_VIEW_ALERTS";
        public const string ManageAlerts = "USERS_MANAGE_ALERTS";
        /// <summary>
        /// This code has the ROLES_ prefix, not USERS_. Impersonating a role and impersonating a
        /// user are separate rights.
        /// </summary>
        public const string ImpersonateRole = "ROLES_IMPERSONATE";
        public const string Impersonate = "USERS_IMPERSONATE";

        /// <summary>See staff bank account numbers. Payroll, the supervisor team, and the staff member themselves have it implicitly.</summary>
        public const string ViewBankDetails = "USERS_VIEW_BANK_DETAILS";

        /// <summary>
        /// These codes use the PEOPLE_ prefix, not USERS_. A search by the USERS_ prefix will not
        /// find them.
        /// </summary>
        public const string ViewMissing = "PEOPLE_VIEW_MISSING";
        public const string ViewHours = "PEOPLE_VIEW_HOURS";
        public const string ViewStaffWorkContact = "PEOPLE_VIEW_STAFF_WORK_CONTACT";
        public const string ViewManagerWorkContact = "PEOPLE_VIEW_MANAGER_WORK_CONTACT";
        public const string ViewComingUp = "PEOPLE_VIEW_COMING_UP";
        public const string ViewTraining = "USERS_VIEW_TRAINING";
        public const string ChangeTraining = "USERS_CHANGE_TRAINING";
        public const string DeleteTraining = "USERS_DELETE_TRAINING";
        /// <summary>
        /// Changing bank details is a separate right from ViewBankDetails. Neither one implies the
        /// other.
        /// </summary>
        public const string ChangeBankDetails = "USERS_CHANGE_BANK_DETAILS";
        public const string ChangePosition = "USERS_CHANGE_POSITION";
        public const string Rehire = "USERS_REHIRE";
        public const string FinishOffboarding = "USERS_FINISH_OFFBOARDING";
        /// <summary>
        /// Staff note codes use STAFF_NOTES_, not USERS_, even though they sit in Users.
        /// </summary>
        public const string ViewStaffNotes = "STAFF_NOTES_VIEW";
        public const string EditStaffNotes = "STAFF_NOTES_EDIT";
    }

    public static class Visitors
    {
        /// <summary>Use the guest sign-in on a shared device.</summary>
        public const string RunKiosk = "VISITORS_RUN_KIOSK";

        /// <summary>See who has signed in, and the kiosk conversations.</summary>
        public const string ViewLog = "VISITORS_VIEW_LOG";

        /// <summary>Sign a visitor out, or enter one by hand.</summary>
        public const string ManageLog = "VISITORS_MANAGE_LOG";

        /// <summary>Office branches, host groups and the room books - the settings this is configured from.</summary>
        public const string ManageOffices = "VISITORS_MANAGE_OFFICES";
    }

    public static class Writing
    {
        /// <summary>
        /// CheckSend is the only right in Writing.
        /// </summary>
        public const string CheckSend = "WRITING_CHECK_SEND";
    }
}
