/*
 * Turns a viewer's permissions and a profile record's type into an immutable set of yes/no flags
 * that the profile screen reads to decide which tabs and actions to offer. Resolve is the main
 * entry point. It works out a few shared facts once: whether the viewer is an administrator, the
 * record's type, whether the record is the viewer's own, and the viewer's module set. It then
 * fills the flags, mostly through local helpers over ModuleSurfaces, and calls static rules such
 * as ExitGates, ShowsRoster, ShowsSupervisions and NotesSection, which other callers can also use
 * on their own. Instance members such as IsLocked, TabOn, ShowsLeaveTab and the CanChange
 * properties read the resolved flags, together with the Locked set that only an init assignment
 * can supply.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvtaRel.UI.Profile
{
    /// <summary>
    /// What the person opening a user profile may see and change, derived from the
    /// viewing user's permissions and the record's record-type.
    /// </summary>
    public sealed record ProfileAccess(
        bool HrAccess,
        bool PayrollAccess,
        bool BankAccess,
        bool MentalHealthAccess,
        bool CanRequestTermination,
        bool CanSetGstRegistered,
        bool CanEdit,
        bool CanCredit = false,
        bool CreditIsRequest = false,
        bool IsAdministrator = false,
        bool ReviewsAssessments = false,
        bool WritesAssessments = false,
        bool CanApproveExits = false,
        bool CanAdjustFunding = false,
        bool CanManageDeposits = false,
        bool ReadsFundingAsFinance = false,
        bool CanManageServices = false,
        bool CanDeleteClaims = false,
        bool CanAddAuthorisation = false,
        bool CanExitServices = false,
        bool CanWithdrawExits = false,
        bool CanHoldServices = false,
        int? ViewerUserId = null,
        bool Restricted = false,
        bool StaffReviewAccess = true,
        bool NotesAccess = false,
        bool AccessCodesAccess = true,
        bool AccessCodesChangeKey = false,
        bool MentalHealthChangeKey = false,
        bool MentalHealthHeld = false,
        bool CanEditHr = false,
        bool CanChangePosition = false,
        bool CanRehire = false,
        bool CanChangeBankDetails = false,
        bool CanChangePayrollInputs = false,
        bool CanManageAlerts = false,
        bool CanAddContractors = false,
        bool JournalsAccess = false,
        bool ReviewsJournals = false,
        bool WritesJournals = false,
        bool CanManageFunding = false,
        bool MedicationsAccess = false,
        bool CanAddNotes = false,
        bool HistoryAccess = false,
        bool FormsAccess = false,
        bool ReadsRoster = false,
        bool BooksVisits = false,
        bool RosterAccess = false,
        bool OpensTeams = false,
        bool CanAddClaims = false,
        bool ManagesClaims = false,
        bool CanAddPaymentInformation = false,
        bool OpensFundingCentre = false,
        bool CanChangeRates = false,
        bool CanChangeAdminPercentage = false,
        bool CanChangePlannedPurchases = false,
        bool CanChangeServicesPurchased = false,
        bool CanChangeReviewRule = false,
        bool CanChangePaidDirect = false,
        bool ReadsFundingTerms = false,
        bool CanChangePaymentInformation = false,
        bool ReadsAlerts = false,
        bool DocumentsAccess = false,
        bool CanAddDocuments = false,
        bool CanRemoveDocuments = false,
        bool TaxisAccess = false,
        bool TaxisBookingsOnly = false,
        bool LoginsAccess = false,
        bool CanChangeTaxiBookings = false,
        bool CanChangeTaxiAccounts = false,
        bool CanAddPlaces = false,
        bool ReadsFunderBilling = false,
        bool ReadsClientFunding = false,
        bool SupervisionsAccess = false,
        bool OnboardingAccess = false,
        bool CanManageOnboarding = false,
        bool ReadsClientLedger = false,
        bool ReadsPayeeFiles = false,
        bool CanManageTeamMembers = false,
        bool PlanAccess = true,
        bool ReadsServices = true,
        bool ApprovesPayeesOnEntry = false,
        bool StartsAssessments = false,
        bool ReadsRoutineRecord = false,
        bool HealthAccess = true,
        bool DetailsAccess = true,
        bool KeepsNotToBeSent = false,
        bool LeaveBalancesAccess = false)
    {
        /// <summary>
        /// May keep a client from being sent out: USERS_MANAGE_ALERTS over an editable
        /// client record that is not the viewer's own, never for a client viewer.
        /// </summary>
        public static bool KeepsNotToBeSentFor(
            Raldalio.Application.DTOs.Users.UserDetailDto user,
            Raldalio.Application.DTOs.Users.UserPermissionsDto permissions)
        {
            // All five conditions must hold. The cheap field checks run first, so
            // ModuleSurfaces.May is consulted only for an editable client record that belongs to
            // someone else and a viewer who is not a client. For example, a staff viewer with
            // USERS_MANAGE_ALERTS looking at their own client-type record gets false, because the
            // id check fails before the permission is looked at.
            return user.UserType == Raldalio.Core.Enums.UserType.ClientData
                && user.CanEdit
                && permissions.UserId != user.Id
                && !permissions.IsClient
                && Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "USERS_MANAGE_ALERTS");
        }
        /// <summary>
        /// The section keys this view locks.
        /// </summary>
        public IReadOnlySet<string> Locked { get; init; } = new HashSet<string>(StringComparer.Ordinal);

        // The lookup uses the set's own comparer. For the default set this is ordinal and
        // case-sensitive, so "Medications" does not match a locked "medications". Resolve never
        // assigns Locked, so a freshly resolved view locks nothing until a with-expression or
        // initializer supplies keys.
        public bool IsLocked(string sectionKey) => Locked.Contains(sectionKey);

        /// <summary>
        /// Whether a profile tab is on for the given modules; the medications tab
        /// also counts as on when it is locked.
        /// </summary>
        public bool TabOn(string tab, Raldalio.Core.Modules.ModuleSet modules, Raldalio.Core.Modules.ModuleLookups? owners = null)
        {
            // && binds tighter than ||, so this reads as "tab on for the modules" OR
            // ("medications" AND locked). For example, if the module set turns the medications tab
            // off but "medications" is in Locked, TabOn("medications", ...) still returns true.
            // Any other tab name depends only on ProfileTabOn.
            return Raldalio.Client.Modules.ModuleSurfaces.ProfileTabOn(tab, modules, owners)
                || tab == "medications" && IsLocked("medications");
        }

        /// <summary>CLIENTS_VIEW_ACCESS_CODES with CLIENTS_CHANGE_ACCESS_CODES.</summary>
        public bool CanChangeAccessCodes => AccessCodesChangeKey && AccessCodesAccess;

        /// <summary>CLIENTS_MENTAL_HEALTH_CHANGE with access to the section.</summary>
        public bool CanChangeMentalHealth => MentalHealthChangeKey && MentalHealthAccess;

        // Defaults to an empty ordinal set and, like Locked, can only be filled through init.
        // Resolve leaves it empty.
        public IReadOnlySet<string> ReasonLocked { get; init; } = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// The administrator flag and the services gates: manage (SERVICES_MANAGE),
        /// exit (SERVICES_EXIT), approve exits (exit together with a general manager
        /// or administrator) and withdraw exits (SERVICES_EXIT_WITHDRAW).
        /// </summary>
        public static (bool IsAdministrator, bool ManagesServices, bool CanExitServices,
                bool CanApproveExits, bool CanWithdrawExits) ExitGates(
            bool isSuperAdmin, bool administers, int roleRank,
            Func<string, bool> has,
            Raldalio.Core.Modules.ModuleSet? modules = null,
            Raldalio.Core.Modules.ModuleLookups? owners = null)
        {
            // The administrator flag here comes from ManagerRules.IsAdministrator over the
            // super-admin and administers inputs. It is also passed into each May call below, so
            // the services gates see the same administrator status that is returned.
            var admin = Raldalio.Core.ManagerRules.IsAdministrator(isSuperAdmin, administers);
            // With no module set given, every module counts as present. The gates then hinge only
            // on the administrator flag and the has delegate.
            var set = modules ?? Raldalio.Core.Modules.ModuleSet.Everything;
            // SERVICES_MANAGE and the other keys are each checked once, against the same admin
            // flag, delegate, module set and owners, so the gates cannot disagree about which
            // modules apply.
            var manages = Raldalio.Client.Modules.ModuleSurfaces.May(
                admin, has, set, "SERVICES_MANAGE", owners);
            // exits is reused below as a precondition for approving exits, so a viewer who cannot
            // exit services can never approve exits either.
            var exits = Raldalio.Client.Modules.ModuleSurfaces.May(admin, has, set, "SERVICES_EXIT", owners);
            // Tuple order matches the declared names. Approving needs the exit gate plus either
            // general-manager rank or administrator status. For example, exits true with a role
            // rank that is not general manager and admin false gives CanApproveExits false. The
            // same viewer made administrator gives true. Withdrawing is checked on its own key and
            // does not require the exit gate.
            return (admin, manages, exits,
                exits && (Raldalio.Core.ManagerRules.IsGeneralManager(isSuperAdmin, roleRank) || admin),
                Raldalio.Client.Modules.ModuleSurfaces.May(admin, has, set, "SERVICES_EXIT_WITHDRAW", owners));
        }

        /// <summary>
        /// Who may write a review: create, edit or review, or a general manager with
        /// the review key in force.
        /// </summary>
        public static bool WritesAssessmentsFor(Raldalio.Application.DTOs.Users.UserPermissionsDto permissions)
            => Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "CLIENT_REVIEWS_CREATE")
                || Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "CLIENT_REVIEWS_EDIT")
                || Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "PLAN_ASSESSMENTS_REVIEW")
                || Raldalio.Core.ManagerRules.IsGeneralManager(permissions.IsSuperAdmin, permissions.RoleRank)
                    && Raldalio.Client.Modules.ModuleSurfaces.KeyOn("PLAN_ASSESSMENTS_REVIEW", Raldalio.Client.Modules.ModuleSurfaces.SetOf(permissions));

        /// <summary>
        /// Whether the viewer may start a new review.
        /// </summary>
        public static bool StartsAssessmentsFor(Raldalio.Application.DTOs.Users.UserPermissionsDto permissions)
            => Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "CLIENT_REVIEWS_CREATE");

        /// <summary>
        /// May open a review in the window: create for a new one, edit for an existing one.
        /// </summary>
        public static bool SubmitsAssessmentsFor(
            Raldalio.Application.DTOs.Users.UserPermissionsDto permissions,
            Raldalio.Core.Modules.ModuleLookups? owners = null)
            => Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "CLIENT_REVIEWS_CREATE", owners)
                || Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "CLIENT_REVIEWS_EDIT", owners);

        /// <summary>
        /// May read any employee's payroll (PAYROLL_VIEW_ALL).
        /// </summary>
        public static bool ReadsPayrollFor(Raldalio.Application.DTOs.Users.UserPermissionsDto permissions)
            => Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "PAYROLL_VIEW_ALL");

        /// <summary>
        /// May read leave balances: PAYROLL_VIEW_ALL or PAYROLL_VIEW_LEAVE_BALANCES.
        /// </summary>
        public static bool ReadsLeaveBalancesFor(Raldalio.Application.DTOs.Users.UserPermissionsDto permissions)
            => ReadsPayrollFor(permissions)
                || Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "PAYROLL_VIEW_LEAVE_BALANCES");

        /// <summary>
        /// The employee's Leave tab: shown on an employee's record to a viewer who may
        /// read leave balances, or who is that employee.
        /// </summary>
        public bool ShowsLeaveTab(Raldalio.Core.Enums.UserType kind, int recordId)
            => kind == Raldalio.Core.Enums.UserType.Staff
            && (LeaveBalancesAccess || ViewerUserId == recordId);

        /// <summary>
        /// Whether an employee views their own balances without the leave-balance access.
        /// </summary>
        public bool ShowsOwnLeaveBalances(Raldalio.Core.Enums.UserType kind, int recordId)
            => kind == Raldalio.Core.Enums.UserType.Staff
                && ViewerUserId == recordId && !LeaveBalancesAccess;

        public static string OwnLeaveRoute(Raldalio.Application.DTOs.Users.UserPermissionsDto permissions)
            => "/me/leave";

        /// <summary>
        /// May read the person's routine record: the appointments module and
        /// APPOINTMENTS_ROSTER_VIEW, for an administrator or for a viewer who is
        /// neither a client nor in a rostered position.
        /// </summary>
        public static bool ReadsRoutineRecordFor(Raldalio.Application.DTOs.Users.UserPermissionsDto permissions)
            => Raldalio.Client.Modules.ModuleSurfaces.CentreOn("appointments", Raldalio.Client.Modules.ModuleSurfaces.SetOf(permissions))
                && Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "APPOINTMENTS_ROSTER_VIEW")
                && (!permissions.RosteredPosition && !permissions.IsClient || permissions.IsAdministrator);

        /// <summary>
        /// Derives the view from the user's record-type and the viewer's permissions.
        /// </summary>
        public static ProfileAccess Resolve(Raldalio.Application.DTOs.Users.UserDetailDto user, Raldalio.Application.DTOs.Users.UserPermissionsDto permissions)
        {
            // The administrator flag is read straight from the permissions DTO. The admin value
            // that ExitGates computes is discarded below, so IsAdministrator and the other
            // admin-dependent flags follow permissions.IsAdministrator.
            var isAdministrator = permissions.IsAdministrator;
            // isClient and isEmployee describe the record being viewed. permissions.IsClient, used
            // further down, describes the viewer. A client viewer can therefore be looking at a
            // staff record, and the two tests differ.
            var isClient = user.UserType == Raldalio.Core.Enums.UserType.ClientData;
            var isEmployee = user.UserType == Raldalio.Core.Enums.UserType.Staff;
            // Own-record status compares ids only. It widens several gates through HasOrOwn and
            // restricts CanChangePosition to administrators.
            var isOwn = permissions.UserId == user.Id;
            // The module set is computed once here and captured by the local helpers below, so
            // every TabShown and KeyInForce check within one Resolve call uses the same set.
            var set = Raldalio.Client.Modules.ModuleSurfaces.SetOf(permissions);

            // permissions.HasPermission is passed as the has delegate. Only the four service gates
            // are kept from the tuple.
            var (_, managesServices, canExitServices, canApproveExits, canWithdrawExits) = ExitGates(
                permissions.IsSuperAdmin, permissions.IsAdministrator, permissions.RoleRank, permissions.HasPermission, set);
            // Whether the funding record counts as the viewer's own is decided by
            // ClientFundingRules from the viewer id, login ticks and record id. The result feeds
            // ReadsClientFunding, ReadsClientLedger and ReadsPayeeFiles.
            var isOwnClient = Raldalio.Client.Profile.ClientFundingRules.IsOwnFundingRecord(
                permissions.UserId, permissions.LoginTicks, user.Id);

            // Has routes every key through ModuleSurfaces.May with no owners lookup. Flags built
            // from Has therefore respect the module rules. The few places that call
            // permissions.HasPermission directly, such as CreditIsRequest and TaxisBookingsOnly,
            // use the raw permission answer instead.
            bool Has(string key)
                => Raldalio.Client.Modules.ModuleSurfaces.May(permissions, key);

            // && binds tighter than ||. The result is true if the viewer holds the key, or if the
            // rule is true and the key is in force for the module set. For example, on their own
            // record (rule true) a viewer without USERS_VIEW_BANK_DETAILS still gets BankAccess,
            // provided that key is on in the set.
            bool HasOrOwn(bool rule, string key)
                => Raldalio.Client.Modules.ModuleSurfaces.May(permissions, key)
                    || rule && Raldalio.Client.Modules.ModuleSurfaces.KeyOn(key, set);

            // No owners lookup is passed, so tab visibility here depends on the module set alone.
            bool TabShown(string tab)
                => Raldalio.Client.Modules.ModuleSurfaces.ProfileTabOn(tab, set);

            // KeyInForce asks only whether a key is switched on in the module set, not whether the
            // viewer holds it. It is used for the own-record fallback on notes.
            bool KeyInForce(string key)
                => Raldalio.Client.Modules.ModuleSurfaces.KeyOn(key, set);

            // NotesSection returns null for record types other than Staff and ClientData, and
            // notesAccess is then false.
            var notes = NotesSection(user);
            // The notes tab must be shown. The viewer then needs any of the section's keys, or, on
            // their own record, any of those keys merely in force. Any over an empty key list
            // yields false, so a section with no keys never grants access.
            var notesAccess = notes != null && TabShown("notes")
                && (notes.Keys.Any(Has) || isOwn && notes.Keys.Any(KeyInForce));

            // One appointments-centre check gates both ReadsRoster and BooksVisits. Those two
            // flags also exclude any client viewer.
            var appointmentsOn = Raldalio.Client.Modules.ModuleSurfaces.CentreOn("appointments", set);

            // Rules here: BankAccess and MentalHealthHeld widen on the viewer's own record.
            // MentalHealthAccess falls back to the administrator flag when the record carries no
            // visibility value. Non-positive viewer ids become null, so ShowsLeaveTab's own-record
            // test then fails. Bank details change only with both change and view rights.
            // DocumentsAccess needs all read keys (an empty list passes), while add and remove
            // need any. LoginsAccess widens on the viewer's own record only when HeldToTicks is
            // false. Restricted is always false and DetailsAccess always true.
            return new ProfileAccess(
                HrAccess: Has("USERS_VIEW_HR_INFO") && TabShown("hr"),
                PayrollAccess: ReadsPayrollFor(permissions) && TabShown("payroll"),
                BankAccess: HasOrOwn(isOwn, "USERS_VIEW_BANK_DETAILS"),
                MentalHealthAccess: user.ServiceClientDetails?.MentalHealthVisible ?? isAdministrator,
                CanRequestTermination: Has("USERS_REQUEST_TERMINATION"),
                CanSetGstRegistered: Has("SERVICES_FUNDING_SET_GST"),
                CanEdit: user.CanEdit,
                CanCredit: Has("SERVICES_FUNDING_REVIEW") || Has("SERVICES_CREDIT_REQUEST"),
                CreditIsRequest: Raldalio.Core.Funding.ProviderRules.IsRequest(
                    Has("SERVICES_FUNDING_REVIEW"), permissions.HasPermission("SERVICES_CREDIT_REQUEST")),
                IsAdministrator: isAdministrator,
                ReviewsAssessments: Raldalio.Core.ManagerRules.IsGeneralManager(permissions.IsSuperAdmin, permissions.RoleRank),
                WritesAssessments: WritesAssessmentsFor(permissions),
                CanApproveExits: canApproveExits,
                CanAdjustFunding: Has("SERVICES_FUNDING_ADJUST"),
                CanManageDeposits: Has("SERVICES_FUNDING_DEPOSITS"),
                ReadsFundingAsFinance: Has("SERVICES_FUNDING_ADJUST") || Has("SERVICES_FUNDING_FINANCE"),
                CanManageServices: managesServices,
                CanDeleteClaims: Has("SERVICE_CLAIMS_MANAGE"),
                CanAddAuthorisation: Has("SERVICES_AUTHORISATIONS_ADD"),
                CanExitServices: canExitServices,
                CanWithdrawExits: canWithdrawExits,
                CanHoldServices: Has("SERVICES_HOLD"),
                ViewerUserId: permissions.UserId > 0 ? permissions.UserId : null,
                Restricted: false,
                StaffReviewAccess: !isClient
                    || Raldalio.Client.Profile.ClientReviewRules.Reads(isAdministrator, isOwn, permissions.HasPermission, set),
                NotesAccess: notesAccess,
                AccessCodesAccess: Has("CLIENTS_VIEW_ACCESS_CODES"),
                AccessCodesChangeKey: Has("CLIENTS_CHANGE_ACCESS_CODES"),
                MentalHealthChangeKey: user.CanEdit && Has("CLIENTS_MENTAL_HEALTH_CHANGE"),
                MentalHealthHeld: HasOrOwn(isOwn, "CLIENTS_MENTAL_HEALTH_VIEW"),
                CanEditHr: user.CanEdit && Has("USERS_EDIT_HR_INFO"),
                CanChangePosition: user.CanEdit && Has("USERS_CHANGE_POSITION") && (!isOwn || isAdministrator),
                CanRehire: Has("USERS_REHIRE"),
                CanChangeBankDetails: user.CanEdit
                    && HasOrOwn(isOwn, "USERS_CHANGE_BANK_DETAILS")
                    && HasOrOwn(isOwn, "USERS_VIEW_BANK_DETAILS"),
                CanChangePayrollInputs: user.CanEdit && Has("PAYROLL_CHANGE_INPUTS"),
                CanManageAlerts: user.CanEdit && Has("USERS_MANAGE_ALERTS"),
                CanAddContractors: Has("USERS_CREATE_CONTRACTOR"),
                JournalsAccess: Has("CLIENTS_VIEW_OWN") && TabShown("journals"),
                ReviewsJournals: Has("PLAN_JOURNALS_REVIEW"),
                WritesJournals: isClient && Has("PLAN_JOURNALS_CHANGE"),
                CanManageFunding: Has("SERVICES_FUNDING_MANAGE"),
                MedicationsAccess: isClient && TabShown("medications") && Has("MEDICATIONS_VIEW"),
                CanAddNotes: !isClient || Has("CLIENTS_NOTES_CHANGE"),
                HistoryAccess: Has("CLIENTS_HISTORY_VIEW") && TabShown("history"),
                FormsAccess: isClient && Has("CLIENTS_FORMS_VIEW") && TabShown("forms"),
                ReadsRoster: appointmentsOn && !permissions.IsClient && Has("APPOINTMENTS_ROSTER_VIEW"),
                BooksVisits: appointmentsOn && !permissions.IsClient && Has("APPOINTMENTS_ROSTER_CHANGE"),
                RosterAccess: ShowsRoster(user, permissions),
                OpensTeams: Raldalio.Client.Teams.TeamCentreRules.Reveals(isAdministrator, permissions.HasPermission, set),
                CanAddClaims: Has("SERVICE_CLAIMS_MANAGE") || Has("SERVICE_CLAIMS_ADD"),
                ManagesClaims: Has("SERVICE_CLAIMS_MANAGE"),
                CanAddPaymentInformation: Has("SERVICES_FUNDING_MANAGE") || Has("SERVICES_PAYMENT_INFORMATION_ADD"),
                OpensFundingCentre: Raldalio.Client.Funding.FundingCentreTabs.Reveals(isAdministrator, permissions.HasPermission, set),
                CanChangeRates: Has("SERVICES_RATES_CHANGE"),
                CanChangeAdminPercentage: Has("SERVICES_ADMIN_PERCENT_CHANGE"),
                CanChangePlannedPurchases: Has("SERVICES_PLANNED_PURCHASES_CHANGE"),
                CanChangeServicesPurchased: Has("SERVICES_PURCHASED_CHANGE"),
                CanChangeReviewRule: Has("SERVICES_CLAIM_REVIEW_RULE_CHANGE"),
                CanChangePaidDirect: Has("SERVICES_PAID_DIRECT_CHANGE"),
                ReadsFundingTerms: Raldalio.Core.Funding.FundingTermsRules.ReaderKeys.Any(Has),
                CanChangePaymentInformation: Has("SERVICES_FUNDING_MANAGE") || Has("SERVICES_PAYMENT_INFORMATION_CHANGE"),
                ReadsAlerts: Has("USERS_VIEW_ALERTS"),
                DocumentsAccess: Raldalio.Core.Documents.DocumentCategories.PersonFileReadKeys("General", isEmployee).All(Has)
                    && TabShown("documents"),
                CanAddDocuments: Raldalio.Core.Documents.DocumentCategories.PersonFileWriteKeys("General", isEmployee).Any(Has),
                CanRemoveDocuments: Has("DOCUMENTS_DELETE")
                    || Raldalio.Core.Documents.DocumentCategories.PersonFileRemoveKeys("General", isEmployee).Any(Has),
                TaxisAccess: isClient && (Has("TAXIS_VIEW") || Has("TAXI_BOOKINGS_VIEW")) && TabShown("taxis"),
                TaxisBookingsOnly: isClient && !isAdministrator
                    && !permissions.HasPermission("TAXIS_VIEW")
                    && permissions.HasPermission("TAXI_BOOKINGS_VIEW"),
                LoginsAccess: isClient
                    && HasOrOwn(isOwn && !permissions.HeldToTicks, "CLIENTS_LOGINS_CHANGE")
                    && TabShown("logins"),
                CanChangeTaxiBookings: isClient && Has("TAXI_BOOKINGS_CHANGE"),
                CanChangeTaxiAccounts: isClient && Has("TAXI_ACCOUNTS_CHANGE"),
                CanAddPlaces: user.CanEdit && Has("CLIENTS_MANAGE_MEETING_PLACES"),
                ReadsFunderBilling: isClient && (Has("PAYMENTS_VIEW") || Has("PAYMENTS_INVOICE")),
                ReadsClientFunding: isClient && TabShown("funding")
                    && (Raldalio.Client.Profile.ClientFundingRules.ReadsClaims(isAdministrator, permissions.HasPermission, set)
                        || Raldalio.Client.Profile.ClientFundingRules.ReadsLedger(isAdministrator, isOwnClient, permissions.HasPermission, set)),
                SupervisionsAccess: ShowsSupervisions(user, permissions),
                OnboardingAccess: isClient && Has("RESIDENTIAL_VIEW_ONBOARDING") && TabShown("onboarding"),
                CanManageOnboarding: isClient && Has("RESIDENTIAL_MANAGE_ONBOARDING"),
                ReadsClientLedger: isClient && TabShown("funding")
                    && Raldalio.Client.Profile.ClientFundingRules.ReadsLedger(isAdministrator, isOwnClient, permissions.HasPermission, set),
                ReadsPayeeFiles: HasOrOwn(isClient && isOwnClient, "SERVICES_FUNDING_VIEW")
                    || Has("SERVICES_FUNDING_MANAGE")
                    || Has("SERVICES_FUNDING_REVIEW")
                    || Has("SERVICES_FUNDING_FINANCE")
                    || Has("SERVICES_PAYMENT_INFORMATION_CHANGE"),
                CanManageTeamMembers: user.CanEdit && Has("TEAMS_MANAGE"),
                PlanAccess: TabShown("plan"),
                ReadsServices: (Has("SERVICES_VIEW_ALL") || Has("SERVICES_VIEW_OWN")) && TabShown("services"),
                ApprovesPayeesOnEntry: Has("SERVICES_FUNDING_REVIEW"),
                StartsAssessments: StartsAssessmentsFor(permissions),
                ReadsRoutineRecord: ReadsRoutineRecordFor(permissions),
                HealthAccess: TabShown("health"),
                DetailsAccess: true,
                KeepsNotToBeSent: KeepsNotToBeSentFor(user, permissions),
                LeaveBalancesAccess: ReadsLeaveBalancesFor(permissions));
        }

        /// <summary>
        /// The Supervisions tab: on, for a staff viewer, over an employee's record that is
        /// their own or with APPOINTMENTS_SUPERVISION_RUN.
        /// </summary>
        public static bool ShowsSupervisions(
            Raldalio.Application.DTOs.Users.UserDetailDto user,
            Raldalio.Application.DTOs.Users.UserPermissionsDto permissions)
        {
            // Three early exits: the supervisions tab must be on for the viewer's module set, the
            // viewer must not be a client, and the record must be an employee's. For example, a
            // staff viewer opening a client record gets false here whatever their permissions.
            if (!Raldalio.Client.Modules.ModuleSurfaces.ProfileTabOn("supervisions", Raldalio.Client.Modules.ModuleSurfaces.SetOf(permissions))
                || permissions.IsClient
                || user.UserType != Raldalio.Core.Enums.UserType.Staff)
            {
                return false;
            }

            // For a staff viewer on an employee's record, their own record is enough. Otherwise
            // APPOINTMENTS_SUPERVISION_RUN, checked through May, decides.
            return permissions.UserId == user.Id
                || Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "APPOINTMENTS_SUPERVISION_RUN");
        }

        /// <summary>
        /// The Roster tab: on, with APPOINTMENTS_ROSTER_VIEW. A client sees it only on their
        /// own client record; staff see it on an employee's record that is their own or when
        /// not confined to a rostered position, and on any client record but their own.
        /// </summary>
        public static bool ShowsRoster(
            Raldalio.Application.DTOs.Users.UserDetailDto user,
            Raldalio.Application.DTOs.Users.UserPermissionsDto permissions)
        {
            // Used only to lift the rostered-position restriction below. Administrators are never
            // treated as rostered.
            var isAdministrator = permissions.IsAdministrator;
            // The tab check comes first, so a viewer with the permission still sees no roster when
            // the module set turns the tab off.
            if (!Raldalio.Client.Modules.ModuleSurfaces.ProfileTabOn("roster", Raldalio.Client.Modules.ModuleSurfaces.SetOf(permissions)))
            {
                return false;
            }

            // APPOINTMENTS_ROSTER_VIEW is required for every viewer kind, clients included, before
            // any record-type rule is applied.
            if (!Raldalio.Client.Modules.ModuleSurfaces.May(permissions, "APPOINTMENTS_ROSTER_VIEW"))
            {
                return false;
            }

            var isOwn = permissions.UserId == user.Id;
            // Client viewers are settled here and never reach the rostered logic or the switch
            // below.
            if (permissions.IsClient)
            {
                // A client sees the tab only on their own record, and only if that record is
                // client-type. A client viewing their own staff-type record gets false.
                return isOwn && user.UserType == Raldalio.Core.Enums.UserType.ClientData;
            }

            // rostered is true only for a non-administrator whose position is rostered. It
            // restricts staff records alone and has no effect on client records.
            var rostered = permissions.RosteredPosition && !isAdministrator;
            // Worked cases for staff viewers: a rostered non-admin on their own employee record
            // gets true, and on a colleague's gets false. Any staff viewer on another person's
            // client record gets true, and on their own client-type record gets false. Record
            // types other than Staff and ClientData always give false.
            return user.UserType switch
            {
                Raldalio.Core.Enums.UserType.Staff => isOwn || !rostered,
                Raldalio.Core.Enums.UserType.ClientData => !isOwn,
                _ => false,
            };
        }

        /// <summary>
        /// The notes section for the record's type: staff notes for an employee,
        /// notes for a client, none otherwise.
        /// </summary>
        public static Raldalio.Core.RecordSection? NotesSection(Raldalio.Application.DTOs.Users.UserDetailDto user)
        {
            // Returns null for any other record type. It also passes on whatever
            // RecordSections.Find yields, so a missing section ends up as NotesAccess false in
            // Resolve.
            return user.UserType switch
            {
                Raldalio.Core.Enums.UserType.Staff => Raldalio.Core.RecordSections.Find("staffnotes"),
                Raldalio.Core.Enums.UserType.ClientData => Raldalio.Core.RecordSections.Find("notes"),
                _ => null,
            };
        }
    }
}
