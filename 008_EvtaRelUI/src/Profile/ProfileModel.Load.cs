/*
 * Builds one person's profile screen in a single load: it reads the person, resolves what the
 * viewer may do, narrows those grants by the record's section access, then reads places, reviews,
 * health, staff records, services, plan and dashboard and assembles the tab list. Each read goes
 * to the screen bundle when the bundle reports holding that part, and to the API otherwise; a
 * bundle that belongs to a different person is dropped. The order is fixed: permissions and record
 * access come before anything that reads the access, services come before the service-end
 * assessment and the plan, and tabs come last because they read those results. Most side reads
 * turn a failure into an empty, null or failed value, while a missing person, or a failed read of
 * the person or of permissions, stops the load. The section-key tables and the set properties then
 * answer which tabs and sections are locked, held back, copied out or requestable.
 */
using System.Net;
using Raldalio.Application.DTOs.ClientReviews;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Core.Modules;
using Raldalio.Core.Services;
using Raldalio.Core.Time;
using Raldalio.Client;
using Raldalio.Client.Modules;
using Raldalio.Client.Profile;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The whole profile in one load: the person, what this person may see of them,
/// the tabs that make sense for them to hold.
/// </summary>
public sealed class ProfileModel
{
    /// <summary>
    /// Section keys a staff record may close, each with words naming where it shows. Requestable
    /// keeps a section only when its key is in the table for the person's kind, so a section
    /// missing from here is never offered for request on a staff profile.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> StaffSurfaces =
        new Dictionary<string, string>
        {
            ["hr"]           = "the Human resources tab",
            ["payroll"]      = "the Payroll tab",
            ["bank"]         = "the banking card on Payroll",
            ["staffreviews"] = "the Staff review card on Information",
            ["staffnotes"]   = "the Notes tab",
            ["accesscodes"]  = "the access codes on a meeting place",
        };

    /// <summary>
    /// The same table for clients. "accesscodes" is in both tables, so it can be requested on
    /// either kind of profile.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> ClientSurfaces =
        new Dictionary<string, string>
        {
            ["documents"]    = "the Documents tab",
            ["information"]  = "the Information tab",
            ["contact"]      = "the phones, emails and support network on Information",
            ["accesscodes"]  = "the access codes on a meeting place",
            ["reviews"]      = "the Service review card on Information",
            ["health"]       = "the Health tab",
            ["mental"]       = "the Mental health card on Health",
            ["plans"]        = "the Plan tab",
            ["services"]     = "the Services tab",
            ["funding"]      = "the Funding tab",
            ["history"]      = "the History tab",
            ["notes"]        = "the Notes tab",
        };

    /// <summary>
    /// Pairs of section key and tab key, read by LockedSectionOf. A locked "hr" section closes the
    /// hr, training and documents tabs, while "payroll" closes only the payroll tab.
    /// </summary>
    private static readonly KeyValuePair<string, string>[] StaffTabOf =
    {
        new("hr", "hr"),
        new("hr", "training"),
        new("hr", "documents"),
        new("payroll", "payroll"),
    };

    /// <summary>
    /// The client pairs. A tab can have more than one closing section: "funding" is closed by
    /// either "funding" or "services", and the first match in this order is the one reported. The
    /// distinct keys also drive the section checks for clients in LoadAsync.
    /// </summary>
    private static readonly KeyValuePair<string, string>[] ClientTabOf =
    {
        new("information", "information"),
        new("health", "health"),
        new("medications", "medications"),
        new("plans", "plan"),
        new("services", "services"),
        new("funding", "funding"),
        new("services", "funding"),
        new("history", "history"),
        new("notes", "notes"),
        new("documents", "documents"),
    };

    /// <summary>
    /// LoadAsync sets every required member in one object initialiser. It leaves Health,
    /// HumanResources, Payroll and Services null when the person is not of the matching kind or the
    /// data was not built, so readers check the person's type first.
    /// </summary>
    public required UserDetailDto User { get; init; }
    public required ProfileAccess Access { get; init; }
    public required ProfileBand Band { get; init; }
    public required ProfileInformation Information { get; init; }
    public required ProfileHealth Health { get; init; }
    public required ProfileHumanResources HumanResources { get; init; }
    public required ProfilePayroll Payroll { get; init; }
    public required ProfileServices Services { get; init; }

    /// <summary>
    /// The client's service-end assessment, or null when the profile is not a
    /// client's or their services did not load.
    /// </summary>
    public ClientEndAssessment? ServiceEnd { get; init; }

    /// <summary>
    /// The client's dashboard — live services, hours against authorisation,
    /// the weekly review — or null when she is not a client, or the read failed.
    /// </summary>
    public required ClientDashboardDto? Dashboard { get; init; }

    /// <summary>Whether the record access closes the section until it is requested.</summary>
    private static bool OnRequest(ProfileRecordAccessDto access, string key) => access.Closes(key);

    /// <summary>The open record a person may see open but must say why to enter.</summary>
    private static bool WantsReason(ProfileRecordAccessDto access, string key) => access.WantsReason(key);

    /// <summary>
    /// Takes the section access from the bundle when it holds "record-access", else from the API.
    /// An exception from either yields null, and a null access leaves every section set empty and
    /// skips the narrowing in LoadAsync.
    /// </summary>
    private static async Task<ProfileRecordAccessDto?> LoadRecordAccessAsync(IRaldalioApiClient api, int userId, ScreenBundle? screen)
    {
        try
        {
            return screen?.Has("record-access") == true
                ? await screen.RecordAccessAsync()
                : await api.GetProfileRecordAccessAsync(userId);
        }
        catch { return null; }
    }

    /// <summary>
    /// LoadAsync leaves Plan null when the plan is locked, not granted, or the read failed; in the
    /// failed case PlanFailure carries the message and Dashboard is null as well.
    /// </summary>
    public required ClientPlanReadDto? Plan { get; set; }
    public required string? PlanFailure { get; init; }

    /// <summary>
    /// The tabs this person may see — filtered by
    /// <see cref="ProfileAccess.TabOn"/> — in the order they draw.
    /// </summary>
    public required IReadOnlyList<ProfileTab> Tabs { get; init; }


    /// <summary>The record access for this person's sections, or null when it did not load.</summary>
    public ProfileRecordAccessDto? RecordAccess { get; init; }

    /// <summary>
    /// The sections under a request, and those that want a reason where
    /// reasons are enforced.
    /// </summary>
    public IReadOnlySet<string> OnRequestSections => RecordAccess is null
        ? new HashSet<string>(StringComparer.Ordinal)
        : (IReadOnlySet<string>)RecordAccess.Sections
            .Where(x => x.State == "request" || (RecordAccess.ReasonsEnforced && x.State == "reason"))
            .Select(x => x.Key).ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// The sections copied out of her care.
    /// </summary>
    public IReadOnlySet<string> NotInCopySections => RecordAccess is null
        ? new HashSet<string>(StringComparer.Ordinal)
        : (IReadOnlySet<string>)RecordAccess.Sections
            .Where(x => x.State == "notincopy")
            .Select(x => x.Key).ToHashSet(StringComparer.Ordinal);

    /// <summary>The sections the record access holds back.</summary>
    public IReadOnlySet<string> HeldBackSections => RecordAccess is null
        ? new HashSet<string>(StringComparer.Ordinal)
        : (IReadOnlySet<string>)RecordAccess.HeldBack.ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// The sections a person may ask for: those under a request that the
    /// staff or client surfaces name.
    /// </summary>
    public IReadOnlyList<ProfileSectionAccessDto> Requestable => RecordAccess is null
        ? (IReadOnlyList<ProfileSectionAccessDto>)new List<ProfileSectionAccessDto>()
        : (this.IsStaff ? StaffSurfaces : this.IsClient ? ClientSurfaces : null) is { } surfaces
            ? RecordAccess.Sections.Where(x => x.State == "request" && surfaces.ContainsKey(x.Key)).ToList()
            : new List<ProfileSectionAccessDto>();

    /// <summary>
    /// The section that locked a tab closed, or null when the tab is open.
    /// </summary>
    public string? LockedSectionOf(string tabKey)
    {
        // A person who is neither client nor staff has no pairs, so every tab reads as open. For a
        // client asking about "funding", ("funding","funding") is tried before
        // ("services","funding"); with only "services" locked, "services" is returned.
        var pairs = this.IsClient ? ClientTabOf : this.IsStaff ? StaffTabOf : null;
        // When no pair matches, FirstOrDefault gives a default pair whose Key is null, and that
        // null is how an open tab is reported.
        return pairs?.FirstOrDefault(x => x.Value == tabKey && this.Access.IsLocked(x.Key)).Key;
    }

    /// <summary>Whether a locked section closes the tab.</summary>
    public bool IsTabLocked(string tabKey) => this.LockedSectionOf(tabKey) is not null;

    /// <summary>Is the section copied out of her care?</summary>
    public bool IsNotInCopy(string sectionKey) => NotInCopySections.Contains(sectionKey);

    /// <summary>The user's meeting places, read by the Information tab.</summary>
    public required IReadOnlyList<MeetingPlaceDto> Places { get; init; }

    /// <summary>Is this profile a member of staff's? UserType is the switch, never the subclass.</summary>
    public bool IsStaff => this.User.UserType == UserType.Staff;

    /// <summary>Is this profile a client's?</summary>
    public bool IsClient => this.User.UserType == UserType.Client;

    /// <summary>
    /// What this person is, in words: <c>Staff</c> or <c>Client</c> for a
    /// person, the word the type already is for anyone else.
    /// </summary>
    public string PersonType =>
        this.IsClient ? "Client" :
        this.IsStaff ? "Staff" :
        ProfileFormat.Humanize(this.User.UserType.ToString());

    /// <summary>
    /// Whether the profile's one row-level action shows at all: the staff
    /// lifecycle action, or a client's exit when it is offered.
    /// </summary>
    public bool ShowLifecycleAction =>
        LifecycleVisible(this.User, this.Access) ||
        (this.IsClient && ClientExitShown(this.Access, this.ServiceEnd));

    /// <summary>The staff row: the commands' own access, the status the person is in.</summary>
    public static bool LifecycleVisible(UserDetailDto u, ProfileAccess a) =>
        u.UserType == UserType.Staff
        && (u.Status == UserStatus.Terminated ? a.CanRehire : a.CanRequestTermination);

    /// <summary>
    /// A client's exit shows only with the exit permission and an assessment that offers it, so a
    /// null assessment, as after a failed services load, hides it. LifecycleVisible covers staff: a
    /// rehire when they are terminated, a termination request otherwise.
    /// </summary>
    public static bool ClientExitShown(ProfileAccess access, ClientEndAssessment? end) =>
        access.CanExitServices && end?.IsOffered == true;

    /// <summary>
    /// Whether the maps address is offered: a client's profile with a maps value.
    /// </summary>
    public bool HasMaps => this.IsClient && !string.IsNullOrEmpty(this.Information.MapsValue);

    /// <summary>
    /// Was the call refused as outside the person's service?
    /// </summary>
    public static bool IsRefusedOpen(Exception ex) =>
        ex is ApiException { StatusCode: HttpStatusCode.Forbidden }
        or System.Net.Http.HttpRequestException { StatusCode: HttpStatusCode.Forbidden };

    /// <summary>
    /// What one person's profile has to say, read through the profile's
    /// screen bundle.
    /// </summary>
    public static async Task<ProfileModel> LoadBundledAsync(
        IRaldalioApiClient api, int userId, IProfileHost? host = null)
    {
        // The bundle is fetched for the same id; LoadAsync still checks whose person it holds and
        // falls back to direct reads if it is someone else's.
        var screen = await api.GetProfileScreenAsync(userId);
        return await LoadAsync(api, userId, screen, host);
    }

    public static async Task<ProfileModel> LoadAsync(
        IRaldalioApiClient api, int userId, ScreenBundle? screen = null,
        IProfileHost? host = null)
    {
        // The person comes from the bundle when it has "user", otherwise straight from the API;
        // unlike the side reads, a failure here is not caught and ends the load.
        var user = screen?.Has("user") == true
            ? await screen.UserAsync()
            : await api.GetUserByIdAsync(userId);
        // A null person stops the load, so no partial model is ever built.
        if (user is null) throw new InvalidOperationException("This person no longer exists.");

        // A bundle for another person is set aside and the person read directly.
        if (screen is not null && user.Id != userId)
        {
            // Clearing the bundle sends every later read in this load, from record access to the
            // plan, to the API for the requested id.
            screen = null;
            user = await api.GetUserByIdAsync(userId)
                ?? throw new InvalidOperationException("This person no longer exists.");
        }

        // The viewer's own permissions. ProfileAccess.Resolve joins them with the person to give
        // the first grants, which the record access then narrows.
        var permissions = await api.GetCurrentUserPermissionsAsync();

        var access = ProfileAccess.Resolve(user, permissions);

        // The record access first: the locked sets and the access below read it.
        var recordAccess = await LoadRecordAccessAsync(api, userId, screen);

        // Sections that close a tab or card for this viewer; the set is handed to the access as
        // Locked, and the IsLocked checks below and in BuildTabs consult it.
        var locked = new HashSet<string>(StringComparer.Ordinal);
        // Enter-with-reason matches, kept apart as well as in
        // the union.
        var reasonLocked = new HashSet<string>(StringComparer.Ordinal);
        // Records a section only when the viewer would otherwise hold it: Q("payroll", false) adds
        // nothing even when payroll is closed. A section closed on request goes into locked; one
        // that wants a reason goes into both sets. It is called only where recordAccess is not
        // null.
        void Q(string key, bool held)
        {
            if (!held) return;
            if (OnRequest(recordAccess, key)) locked.Add(key);
            if (WantsReason(recordAccess, key)) { locked.Add(key); reasonLocked.Add(key); }
        }

        // For staff, a held section that is closed on request has its grant cleared, so the HR and
        // payroll records below are not built. A section that only wants a reason keeps its grant
        // and is marked through the locked sets. Leave balances follow the payroll section.
        if (user.UserType == UserType.Staff && recordAccess is not null)
        {
            // A bank grant covers the banking card on Payroll; staff reviews
            // close with the Staff review card on Information.
            Q("hr", access.HrAccess);
            Q("payroll", access.PayrollAccess);
            Q("bank", access.BankAccess);
            // Staff reviews are checked whatever the viewer's review grant, so the review section
            // is marked locked even when the viewer lacks that grant.
            Q("staffreviews", true);
            access = access with
            {
                HrAccess = access.HrAccess && !OnRequest(recordAccess, "hr"),
                PayrollAccess = access.PayrollAccess && !OnRequest(recordAccess, "payroll"),
                LeaveBalancesAccess = access.LeaveBalancesAccess
                    && !OnRequest(recordAccess, "payroll"),
                BankAccess = access.BankAccess && !OnRequest(recordAccess, "bank"),
                StaffReviewAccess = access.StaffReviewAccess
                    && !OnRequest(recordAccess, "staffreviews"),
                AccessCodesAccess = access.AccessCodesAccess
                    && !OnRequest(recordAccess, "accesscodes"),
                Locked = locked,
                ReasonLocked = reasonLocked,
            };
        }

        // For clients, grants are also cleared when the record holds a section back. "contact",
        // "journals" and every tab section in ClientTabOf are checked as held, so those tabs lock
        // even where the viewer lacks the grant. Details access is taken from the hold-back alone,
        // replacing the value Resolve gave.
        if (user.UserType == UserType.Client && recordAccess is not null)
        {
            Q("mental", access.MentalHealthHeld);
            Q("reviews", access.StaffReviewAccess);
            Q("contact", true);
            // Distinct yields the nine distinct section keys, so "services" is checked once even
            // though it pairs with two tabs.
            foreach (var pairs in ClientTabOf.Select(p => p.Key).Distinct())
                Q(pairs, true);
            Q("journals", true);
            access = access with
            {
                MentalHealthAccess = access.MentalHealthAccess
                    && !OnRequest(recordAccess, "mental") && !recordAccess.HoldsBack("mental"),
                StaffReviewAccess = access.StaffReviewAccess
                    && !OnRequest(recordAccess, "reviews") && !recordAccess.HoldsBack("reviews"),
                PlanAccess = access.PlanAccess && !recordAccess.HoldsBack("plans"),
                JournalsAccess = access.JournalsAccess && !recordAccess.HoldsBack("journals"),
                DocumentsAccess = access.DocumentsAccess && !recordAccess.HoldsBack("documents"),
                HealthAccess = access.HealthAccess && !recordAccess.HoldsBack("health"),
                NotesAccess = access.NotesAccess && !recordAccess.HoldsBack("notes"),
                DetailsAccess = !recordAccess.HoldsBack("details"),
                AccessCodesAccess = access.AccessCodesAccess
                    && !OnRequest(recordAccess, "accesscodes"),
                Locked = locked,
                ReasonLocked = reasonLocked,
            };
        }

        // Places fall back to an empty list on failure, so the Information tab is built with none
        // instead of the load stopping.
        var places = await LoadPlacesAsync(api, userId, screen);

        // Uses the narrowed grant, so a review section that is closed on request skips the review
        // read and yields no tiles.
        var reviewTiles = access.StaffReviewAccess
            ? await LoadReviewTilesAsync(api, user, screen)
            : new List<ProfileTile>();

        // The second argument tells the band whether the viewer is looking at their own profile.
        var band = ProfileBand.Build(user, access.ViewerUserId == user.Id);
        var information = ProfileInformation.Build(user, band, places, reviewTiles, access);

        ProfileHealth? health = null;
        if (user.UserType == UserType.Client && user.ServiceClientDetails is { } d)
        {
            // A health section marked "notincopy" means the client's health is copied out of her
            // care; then no disability list is read and Health stays null, which leaves the Health
            // tab without a count.
            var offClient = recordAccess?.Sections.Any(
                x => x.Key == "health" && x.State == "notincopy") == true;
            if (!offClient)
            {
                // A failed disability read passes null to ProfileHealth.Build instead of ending
                // the load.
                var disabilities = await LoadDisabilityListAsync(api);
                health = ProfileHealth.Build(
                    d, disabilities,
                    mentalHealthAccess: access.MentalHealthAccess,
                    mentalHealthLocked: access.IsLocked("mental"));
            }
        }

        ProfileHumanResources? humanResources = null;
        ProfilePayroll? payroll = null;
        if (user.UserType == UserType.Staff && user.StaffDetails is { } sd)
        {
            // HR and payroll are built only when their grant survived the narrowing above; a staff
            // member without staff details gets neither.
            if (access.HrAccess)
                humanResources = ProfileHumanResources.Build(user, sd, access.IsAdministrator);
            if (access.PayrollAccess)
                payroll = ProfilePayroll.Build(user, sd, access);
        }

        // Services and money are one record's — supports sheets and funds.
        ProfileServices? services = null;
        if (user.UserType == UserType.Client)
        {
            // Services resolve to one of three results: locked on this record, no read grant, or a
            // real load. Both refusals are marked Refused, and the load marks Refused only on a
            // 403. The service-end assessment that follows runs only on a result without
            // LoadFailure, so each refusal leaves ServiceEnd null.
            services = access.IsLocked("services")
                ? ProfileServices.Failed(user.Id,
                    "Services is locked for you on this record.")
                    with { Refused = true }
                : !access.ReadsServices
                    ? ProfileServices.Failed(user.Id,
                        "Their services are not open to you.")
                        with { Refused = true }
                    : await LoadServicesAsync(api, user, screen);
        }

        // The client's service end, assessed from the services that loaded.
        ClientEndAssessment? serviceEnd = user.UserType == UserType.Client
            && services is { LoadFailure: null }
            ? ClientServiceEndRules.Assess(
                [.. services.Source.Select(ClientServicesRules.EndLine)],
                isClient: true,
                endedOn: user.Status == UserStatus.Terminated
                    ? user.TerminationDate ?? user.TerminatedAt
                    : null,
                NzClock.Today)
            : null;

        // The dashboard and plan.
        ClientDashboardDto? dashboard = null;
        ClientPlanReadDto? plan = null;
        string? planFailure = null;
        if (user.UserType == UserType.Client)
        {
            // The plan counts as locked when the "plans" section is locked or the plan grant was
            // cleared, and then only the dashboard is read. The services, whether loaded or
            // failed, are passed on for the weekly authorised hours.
            var (dash, p, fail) = await LoadPlanAsync(
                api, user.Id, services,
                planLocked: access.IsLocked("plans") || !access.PlanAccess, screen);
            dashboard = dash;
            plan = p;
            planFailure = fail;
        }

        // Tabs are worked out last because they read the health, HR, payroll, services and plan
        // results built above, along with the module set drawn from the same permissions.
        var model = new ProfileModel
        {
            User = user, Access = access, Band = band, Information = information,
            Health = health, HumanResources = humanResources, Payroll = payroll,
            Services = services, ServiceEnd = serviceEnd,
            Dashboard = dashboard, Plan = plan, PlanFailure = planFailure, Tabs = TabsFor(
                user, access, ModuleSurfaces.SetOf(permissions),
                health: health, humanResources: humanResources, payroll: payroll,
                services: services, plan: plan, host: host),
            Places = places,
            RecordAccess = recordAccess,
        };

        return model;
    }

    /// <summary>
    /// The tabs this person may see: every tab the profile holds, kept where
    /// the access turns it on for the modules.
    /// </summary>
    public static List<ProfileTab> TabsFor(
        UserDetailDto user, ProfileAccess access, ModuleSet modules,
        ProfileHealth? health = null, ProfileHumanResources? humanResources = null,
        ProfilePayroll? payroll = null, ProfileServices? services = null,
        ClientPlanReadDto? plan = null, ModuleLookups? owners = null,
        IProfileHost? host = null)
    {
        // Tabs are built in draw order first, then each is kept only when the access turns it on
        // for the modules and owners; LoadAsync passes no owners.
        return BuildTabs(user, access, health, humanResources, payroll, services, plan, host)
            .Where(tab => access.TabOn(tab.Key, modules, owners))
            .ToList();
    }

    private static List<ProfileTab> BuildTabs(
        UserDetailDto user, ProfileAccess access, ProfileHealth? health,
        ProfileHumanResources? humanResources, ProfilePayroll? payroll,
        ProfileServices? services, ClientPlanReadDto? plan, IProfileHost? host)
    {
        // The list order is the draw order. Several tabs are added when their section is locked as
        // well as when granted, so a locked tab stays in the list for IsTabLocked to report; the
        // others appear only with their grant.
        var isStaff = user.UserType == UserType.Staff;
        var isClient = user.UserType == UserType.Client;
        var tabs = new List<ProfileTab>();

        // Offboarding leads the list, and only for staff or clients whom the offboarding words
        // count as having left.
        if ((isStaff || isClient) && Offboarding.OffboardingWords.HasLeft(user.Status, user.TerminationDate))
            tabs.Add(new ProfileTab("offboarding", "Offboarding", null, null));
        if (isClient)
            tabs.Add(new ProfileTab("dashboard", "Dashboard", null, null));
        tabs.Add(new ProfileTab("information", "Information", null, null));
        if (access.RosterAccess)
            tabs.Add(new ProfileTab("roster", "Roster", null, null));
        // Services, funding and medications also appear when locked, even though the viewer cannot
        // read them.
        if (isClient && (access.ReadsServices || access.IsLocked("services")))
            tabs.Add(new ProfileTab("services", "Services", services?.TabCount, null));
        if (isClient && (access.ReadsClientFunding || access.IsLocked("funding")))
            tabs.Add(new ProfileTab("funding", "Funding", null, null));
        if (isClient && access.TaxisAccess)
            tabs.Add(new ProfileTab("taxis", "Taxis", null, null));
        if (isClient && access.HealthAccess)
            tabs.Add(new ProfileTab("health", "Health", health?.TabCount, null));
        if (isClient && (access.MedicationsAccess || access.IsLocked("medications")))
            tabs.Add(new ProfileTab("medications", "Medications", null, null));
        if (isClient && access.OnboardingAccess)
            tabs.Add(new ProfileTab("onboarding", "Onboarding", null, null));
        if (isClient && access.LoginsAccess)
            tabs.Add(new ProfileTab("logins", "Logins", null, null));
        if (isClient && access.PlanAccess)
        {
            // A plan with no assessment that still holds a live plan shows no count.
            int? planCount = plan is not null && plan.HasNoAssessment && ClientPlanRules.HoldsLive(plan)
                ? null
                : plan?.History.Count;
            tabs.Add(new ProfileTab("plan", "Plan", planCount, ClientPlanRules.TabWord(plan)));
        }
        // HR and training share one condition, since StaffTabOf closes both with the "hr" section.
        if (isStaff && (access.HrAccess || access.IsLocked("hr")))
            tabs.Add(new ProfileTab("hr", "Human resources", humanResources?.TabCount, null));
        if (isStaff && (access.HrAccess || access.IsLocked("hr")))
            tabs.Add(new ProfileTab("training", "Training", null, null));
        if (isStaff && (access.PayrollAccess || access.IsLocked("payroll")))
            tabs.Add(new ProfileTab("payroll", "Payroll", payroll?.TabCount, null));
        if (access.ShowsLeaveTab(user.UserType, user.Id))
            tabs.Add(new ProfileTab("leave", "Leave balances", null, null));
        if (isStaff && access.SupervisionsAccess)
            tabs.Add(new ProfileTab("supervisions", "Supervisions", null, null));
        // Clients get forms here and staff get them further down; the two conditions cannot both
        // hold, so the "forms" key appears at most once.
        if (isClient && access.FormsAccess)
            tabs.Add(new ProfileTab("forms", "Forms", null, null));
        if (access.NotesAccess || access.IsLocked("notes"))
            tabs.Add(new ProfileTab("notes", "Notes", null, null));
        // Documents are placed by kind: non-staff after Notes, on the documents grant or lock;
        // staff after Forms, where an "hr" lock also shows it, matching StaffTabOf.
        if (!isStaff && (access.DocumentsAccess || access.IsLocked("documents")))
            tabs.Add(new ProfileTab("documents", "Documents", null, null));
        if (isStaff && access.JournalsAccess)
            tabs.Add(new ProfileTab("journals", "Journals", null, null));
        if (isStaff)
            tabs.Add(new ProfileTab("forms", "Forms", null, null));
        if (isStaff && (access.DocumentsAccess || access.IsLocked("hr")))
            tabs.Add(new ProfileTab("documents", "Documents", null, null));
        if (access.HistoryAccess || access.IsLocked("history"))
            tabs.Add(new ProfileTab("history", "History", null, null));

        // After the order is set, the host removes any tab it does not offer for this person; with
        // no host every built tab stays.
        if (host is not null)
            tabs.RemoveAll(t => !host.Offers(user, t.Key));

        return tabs;
    }

    /// <summary>The user's meeting places, from the bundle when it holds them.</summary>
    private static async Task<List<MeetingPlaceDto>> LoadPlacesAsync(
        IRaldalioApiClient api, int userId, ScreenBundle? screen)
    {
        try
        {
            // The bundle answers only when it reports holding "places"; otherwise the places come
            // from the API.
            return screen?.Has("places") == true
                ? await screen.PlacesAsync()
                : await api.GetMeetingPlacesAsync(userId);
        }
        catch { return new List<MeetingPlaceDto>(); }
    }

    /// <summary>
    /// Builds three tiles: next review, last review and reviewer. Any failure in the reads or the
    /// formatting gives no tiles at all instead of partial ones. A person who is neither staff nor
    /// client gets three "Not recorded" tiles.
    /// </summary>
    private static async Task<List<ProfileTile>> LoadReviewTilesAsync(
        IRaldalioApiClient api, UserDetailDto user, ScreenBundle? screen)
    {
        try
        {
            var today = DateTime.Today;
            DateTime? nextReview = null;
            DateTime? lastReview = null;
            string? reviewer = null, reviewType = null;

            if (user.UserType == UserType.Staff)
            {
                var reviews = screen?.Has("staff-reviews") == true
                    ? await screen.StaffReviewsAsync()
                    : await api.GetStaffReviewsForUserAsync(user.Id);
                // For staff, the next review is the earliest scheduled one not yet reviewed, and
                // the last is the most recently reviewed, converted with NzClock.ToNz.
                var next = reviews.Where(r => r.ScheduledDate is not null && r.ReviewedAt is null)
                                  .MinBy(r => r.ScheduledDate);
                nextReview = next?.ScheduledDate;
                reviewType = next?.ReviewTypeDisplay;
                var last = reviews.Where(r => r.ReviewedAt is not null).MaxBy(r => r.ReviewedAt);
                lastReview = last?.ReviewedAt is { } d ? NzClock.ToNz(d) : null;
                reviewer = last?.ReviewedByManagerName;
            }
            else if (user.UserType == UserType.Client)
            {
                var reviews = screen?.Has("client-reviews") == true
                    ? await screen.ClientReviewsAsync()
                    : await api.GetClientReviewsForClientAsync(user.Id);
                // For clients, the next review is the latest next-review date on any review, which
                // is null when there are no reviews or none has a date. The reviewer falls back to
                // the coordinator's name.
                nextReview = reviews.Max(r => r.NextReviewDate);
                var last = reviews.Where(r => r.ReviewDate is not null).MaxBy(r => r.ReviewDate);
                lastReview = last?.ReviewDate;
                reviewer = last?.ReviewedByManagerName ?? last?.CoordinatorName;
            }

            // Overdue means the next date is before today; due means within 56 days from today. A
            // review 30 days out is "Due", one 60 days out has no badge, and one dated yesterday
            // reads "Was due" with the attention tone.
            var overdue = nextReview is { } n && n.Date < today;
            var soon = nextReview is { } a && !overdue && a.Date <= today.AddDays(56);

            // The last value of each tile says whether anything was recorded for it.
            return
            [
                new("Next review",
                    nextReview is { } v ? (overdue ? $"Was due {ProfileFormat.Day(v)}" : ProfileFormat.Day(v)) : "Not recorded",
                    reviewType,
                    overdue ? "Overdue" : soon ? "Due" : null,
                    overdue ? BadgeTone.Attention : BadgeTone.Neutral,
                    nextReview is not null),
                new("Last review",
                    lastReview is { } lr ? NzStamp.ToStamp(lr, "d MMM yyyy") : "Not recorded",
                    null,
                    null,
                    BadgeTone.Neutral,
                    lastReview is not null),
                new("Reviewed by",
                    reviewer ?? "Not recorded",
                    null,
                    null,
                    BadgeTone.Neutral,
                    reviewer is not null),
            ];
        }
        catch { return new List<ProfileTile>(); }
    }

    /// <summary>
    /// The plan and its dashboard. A locked plan is not requested.
    /// </summary>
    private static async Task<(ClientDashboardDto?, ClientPlanReadDto?, string?)> LoadPlanAsync(
        IRaldalioApiClient api, int clientId, ProfileServices? services, bool planLocked,
        ScreenBundle? screen)
    {
        // Weekly authorised hours come from the service lines and are null when services are
        // absent. The bundle's dashboard is used only when it was built for this client and these
        // hours, so a dashboard computed for other hours is not reused.
        var weekly = services is null ? null :
            ServiceLineHours.AuthorisedWeekly(services.Source);
        try
        {
            var dashboardTask = screen?.HasDashboardFor(clientId, weekly) == true
                ? screen.DashboardAsync()
                : api.GetClientDashboardAsync(clientId, weekly);

            // A locked plan resolves to null at once, without a request.
            var planTask = planLocked
                ? Task.FromResult<ClientPlanReadDto?>(null)
                : screen?.Has("plan") == true
                    ? screen.PlanAsync()
                    : api.GetClientPlanAsync(clientId);

            // Both reads run together. If either fails, both results are dropped, dashboard and
            // plan come back null, and the failure's user message becomes the plan failure.
            await Task.WhenAll(dashboardTask, planTask);
            return (await dashboardTask, await planTask, null);
        }
        catch (Exception ex) { return (null, null, ex.ToUserMessage()); }
    }

    private static async Task<List<DisabilityDto>?> LoadDisabilityListAsync(IRaldalioApiClient api)
    {
        // A failed read of the disability list returns null instead of throwing.
        try { return await api.GetDisabilitiesAsync(true); }
        catch { return null; }
    }

    /// <summary>
    /// A client's supports — every service line, with its rates and the
    /// cases that travel with it.
    /// </summary>
    private static async Task<ProfileServices> LoadServicesAsync(
        IRaldalioApiClient api, UserDetailDto user, ScreenBundle? screen)
    {
        try
        {
            // A read failure becomes a failed services result carrying the user message, marked
            // Refused when IsRefusedOpen sees a 403 from either exception type.
            var lines = screen?.Has("service-lines") == true
                ? await screen.ServiceLinesAsync()
                : await api.GetServiceLinesForClientAsync(user.Id);
            // The supervisor's name goes along with the lines into the built services.
            return ProfileServices.Build(user.Id, lines, user.SupervisorName);
        }
        catch (Exception ex) { return ProfileServices.Failed(user.Id, ex.ToUserMessage()) with { Refused = IsRefusedOpen(ex) }; }
    }

}
