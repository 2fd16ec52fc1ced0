/*
 * Holds a fixed, static catalogue of modules and answers key lookups against it. All lists the
 * stored modules in catalogue order. The code-only entries PLATFORM, CORE_PRODUCT and UNSORTED are
 * kept beside All and joined to it in Entries. Switchable, Retired and Growth are further
 * read-only lists built at the same time. Lookups go through two case-insensitive dictionaries
 * built once from All: one by current key and one by old key. ByKeyOrAlias consults the old-key
 * dictionary only after the first misses. Code-only and retired keys are in neither dictionary, so
 * the lookup methods never find them.
 */
using Raldalio.Core.Enums;
using Raldalio.Core.Modules;

namespace Raldalio.Core;

/// <summary>
/// The catalogue of modules an organisation can hold. Covers their keys, categories, what each
/// one requires and owns, the code-only entries that are never switched, and the keys that
/// have been retired.
/// </summary>
public static class ModuleCatalog
{
    /// <summary>
    /// Named as a requirement by SIL, QUAVAVAN, RESIDENTIAL, MY_PLAN, SERVICE_AGREEMENTS and HOUSES
    /// in All.
    /// </summary>
    public const string ServicesKey = "SERVICES";

    /// <summary>
    /// Its entry is Reserved, so ByKey finds it, but the Switchable filter (Switchable &amp;&amp;
    /// !Reserved) leaves it out.
    /// </summary>
    public const string ProjectsKey = "PROJECTS";

    public const string SilKey = "SIL";

    /// <summary>
    /// Matched case-insensitively by ByKey, so "quavavan" finds this entry as well.
    /// </summary>
    public const string QuavavanKey = "QUAVAVAN";

    /// <summary>
    /// The RESIDENTIAL service type is a separate entry from HOUSES, and HOUSES is the one that
    /// owns the "residential" centre, route and help centre.
    /// </summary>
    public const string ResidentialKey = "RESIDENTIAL";

    /// <summary>
    /// Catalogued under ModuleCategory.Core, so IsCore returns true for it, as it does for
    /// GOOGLE_PLACES and the CORE_ keys.
    /// </summary>
    public const string PayrollKey = "PAYROLL";

    public const string GooglePlacesKey = "GOOGLE_PLACES";

    public const string HousesKey = "HOUSES";

    public const string MedicationsKey = "MEDICATIONS";

    /// <summary>
    /// Its entry builds its "appointments" centre and phone-tab names with ToLowerInvariant, so
    /// changing this constant changes those names too.
    /// </summary>
    public const string AppointmentsKey = "APPOINTMENTS";

    public const string DemoKey = "DEMO";

    /// <summary>
    /// Its entry is shown as "Properties" and owns four AppointmentCentreController car actions,
    /// while the APPOINTMENTS entry owns that controller as a whole.
    /// </summary>
    public const string PropertyKey = "PROPERTY";

    /// <summary>
    /// INVOICING carries "BILLING" as an old key, so ByKeyOrAlias("billing") returns this entry
    /// while ByKey("billing") returns null and Exists("billing") is false.
    /// </summary>
    public const string InvoicingKey = "INVOICING";

    public const string MyPlanKey = "MY_PLAN";

    public const string ServiceAgreementsKey = "SERVICE_AGREEMENTS";

    /// <summary>The pick-one group the work types belong to.</summary>
    public const string WorkTypeGroup = "work-type";

    /// <summary>
    /// PLATFORM, CORE_PRODUCT and UNSORTED name the code-only entries. None of them is in All, so
    /// ByKey, Exists and IsCore treat them as unknown even though each entry has
    /// ModuleCategory.Core.
    /// </summary>
    public const string PlatformKey = "PLATFORM";

    public const string CoreProductKey = "CORE_PRODUCT";

    public const string UnsortedKey = "UNSORTED";

    /// <summary>Every module held in the database, in catalogue order.</summary>
    public static readonly IReadOnlyList<ModuleDefinition> All = new[]
    {
        new ModuleDefinition(17, "CORE_USERS", ModuleCategory.Core, "Users", "User management, profiles, training/certs, and permissions", 100, "E7EE", null),
        new ModuleDefinition(20, "CORE_ROSTER", ModuleCategory.Core, "Roster", "Staff scheduling, shifts, coverage, and availability", 101, "E616", null),
        new ModuleDefinition(26, "CORE_AUTH", ModuleCategory.Core, "Auth", "Authentication, tenant settings, and invitation codes", 102, "E8B8", null),
        new ModuleDefinition(34, "CORE_TEAMS", ModuleCategory.Core, "Teams", "Team structure, membership, and visibility", 103, "E7EF", null),
        new ModuleDefinition(35, "CORE_ROLES", ModuleCategory.Core, "Roles", "Role definitions and permission assignment (rank model)", 104, "E8D7", null),
        new ModuleDefinition(29, "CORE_LEAVE", ModuleCategory.Core, "Leave", "Staff leave requests, approvals, and expenses", 105, "E878", null),
        new ModuleDefinition(3, PayrollKey, ModuleCategory.Core, "Payroll", "Timesheets and pay calculations from roster data", 106, "E7A5", null),
        new ModuleDefinition(16, GooglePlacesKey, ModuleCategory.Core, "Google Places", "Address autocomplete via Google Places API", 107, "E0C8", null),
        new ModuleDefinition(1, ServicesKey, ModuleCategory.WorkType, "Services", "Disability/health support services (SIL, QUAVAVAN, Residential)", 1, "E7EE", null)
        {
            PickOne = WorkTypeGroup
        },
        new ModuleDefinition(2, ProjectsKey, ModuleCategory.WorkType, "Projects", "Project-based work — project clients, projects, phases, tasks", 2, "E8F1", null)
        {
            Reserved = true,
            PickOne = WorkTypeGroup
        },
        new ModuleDefinition(13, SilKey, ModuleCategory.ServiceType, "Supported Independent Living", "Hour-based disability support and funding", 10, "E7EE", new[] { ServicesKey }),
        new ModuleDefinition(14, QuavavanKey, ModuleCategory.ServiceType, "Choices in Community Living", "Dollar-based community living and funding", 11, "E7EE", new[] { ServicesKey }),
        new ModuleDefinition(15, ResidentialKey, ModuleCategory.ServiceType, "Residential", "Residential care and facility management", 12, "E7EE", new[] { ServicesKey }),
        new ModuleDefinition(4, "MESSAGING", ModuleCategory.Feature, "Messaging", "Internal team communication and chat", 20, "E8BD", null)
        {
            AbsentMeansOn = true
        },
        new ModuleDefinition(6, "MOBILE", ModuleCategory.Feature, "Mobile", "Mobile app access (sellable state)", 21, "E8EA", null)
        {
            AbsentMeansOn = true
        },
        new ModuleDefinition(7, DemoKey, ModuleCategory.Feature, "Demo", "Demo state with sample data (sellable state)", 22, "E7FC", null)
        {
            HelpWord = "demo-centre",
            Owns = new ModuleOwns
            {
                Actions = new[] { "DemoController.Scenarios", "DemoController.Outbox" },
                Centres = new[] { "demo" },
                Routes = new[] { "/demo" },
                HelpCentres = new[] { "demo" }
            }
        },
        new ModuleDefinition(10, PropertyKey, ModuleCategory.Feature, "Properties", "Property and asset management", 23, "E80F", null)
        {
            Owns = new ModuleOwns
            {
                Actions = new[]
                {
                    "AppointmentCentreController.FreeCars", "AppointmentCentreController.AssignCar",
                    "AppointmentCentreController.RemoveCar", "AppointmentCentreController.PoolCars"
                }
            }
        },
        new ModuleDefinition(11, InvoicingKey, ModuleCategory.Feature, "Invoicing", "Invoice generation and payment tracking", 24, "E8C7", null)
        {
            AbsentMeansOn = true,
            OldKeys = new[] { "BILLING" }
        },
        new ModuleDefinition(23, "DOCUMENTS", ModuleCategory.Feature, "Documents", "Document storage, management, and sharing", 25, "E873", null)
        {
            AbsentMeansOn = true
        },
        new ModuleDefinition(31, "STAFF_APPRAISALS", ModuleCategory.Feature, "Staff Appraisals", "Performance appraisals and evaluations", 26, "E8FB", null)
        {
            AbsentMeansOn = true
        },
        new ModuleDefinition(12, "FORMS", ModuleCategory.Feature, "Forms", "Custom forms, incidents, hazards, accidents", 27, "E8F9", null)
        {
            AbsentMeansOn = true
        },
        new ModuleDefinition(36, MyPlanKey, ModuleCategory.Feature, "My Plan", "Client plan management and goal tracking", 28, "E8FB", new[] { ServicesKey })
        {
            // MY_PLAN lists SERVICES as a requirement and is itself listed by SERVICE_AGREEMENTS
            // below.
            AbsentMeansOn = true
        },
        new ModuleDefinition(37, ServiceAgreementsKey, ModuleCategory.Feature, "Service Agreements", "Service agreements, sections, and documents", 29, "E8A5", new[] { ServicesKey, MyPlanKey })
        {
            // Lists both SERVICES and MY_PLAN, which puts this entry at the end of a two-step
            // chain: SERVICES, then MY_PLAN, then SERVICE_AGREEMENTS.
            AbsentMeansOn = true
        },
        new ModuleDefinition(38, "NOTES", ModuleCategory.Feature, "Notes", "Client notes and contact logs", 30, "E70B", null)
        {
            AbsentMeansOn = true
        },
        new ModuleDefinition(39, HousesKey, ModuleCategory.Feature, "Houses", "Residential houses, rooms, residents and house staff", 31, "E80F", new[] { ServicesKey })
        {
            // DEMO and HOUSES are the only entries in All that set a HelpWord.
            HelpWord = "houses-and-sites",
            Owns = new ModuleOwns
            {
                Controllers = new[] { "ResidentialHousesController", "ResidentialPharmaciesController" },
                Centres = new[] { "residential" },
                Routes = new[] { "/residential" },
                HelpCentres = new[] { "residential" }
            }
        },
        new ModuleDefinition(40, MedicationsKey, ModuleCategory.Feature, "Medications", "Clients' medication charts, doses and the house round board", 32, "E8F1", null)
        {
            Owns = new ModuleOwns
            {
                Controllers = new[] { "MedicationsController" },
                Tabs = new[] { "residential:meds" },
                ProfileTabs = new[] { "medications" }
            }
        },
        new ModuleDefinition(41, AppointmentsKey, ModuleCategory.Feature, "Roster centre", "The roster, variance review and cover on the new shift model", 33, "E787", null)
        {
            Owns = new ModuleOwns
            {
                Controllers = new[] { "AppointmentCentreController", "LeaveFormsController" },
                Centres = new[] { AppointmentsKey.ToLowerInvariant() },
                Tabs = new[] { "settings:attendance", "settings:travel", "settings:annualleave" },
                ProfileTabs = new[] { "roster", "supervisions" },
                PhoneTabs = new[] { AppointmentsKey.ToLowerInvariant() },
                Routes = new[] { "/appointments" },
                HelpCentres = new[] { "roster" }
            }
        },
    };

    /// <summary>Sign-in, accounts and the background jobs of the platform itself. Never switched.</summary>
    public static readonly ModuleDefinition Platform = new(0, PlatformKey, ModuleCategory.Core, "Platform", "Sign-in, accounts, the Fault centre and the jobs that keep Raldalio running", 0, null, null)
    {
        Switchable = false,
        Owns = new ModuleOwns
        {
            Controllers = new[] { "PlatformController", "PlatformCrashQueueController", "WebPushController", "WhatsNewController" },
            UpkeepJobs = new[]
            {
                "SessionCleanupService", "ActivityCleanupService", "DiagnosticsRetentionService", "TerminationLapseService",
                "OfflineRegisterSweep", "FormRetentionService", "RetentionPurgeService", "EncryptionResealService",
                "SealedIdentifierBackfillService", "ProcessLifeService", "PerfWriterService", "StallWatcherService",
                "PerfHousekeepingService", "CpuSamplerService", "PermissionSyncAtStartService", "ModelWarmupService"
            },
            HostJobs = new[] { "CutoverSweepService", "PhonePushService" }
        }
    };

    /// <summary>The product every organisation has. Never switched.</summary>
    public static readonly ModuleDefinition CoreProduct = new(0, CoreProductKey, ModuleCategory.Core, "Core product", "The rostering and payroll product every organisation has", 0, null, null)
    {
        Switchable = false,
        Owns = new ModuleOwns
        {
            Controllers = new[]
            {
                "ClientPlanController", "DemoController", "CommunityController", "CommunityStaffController",
                "MailSettingsController", "SystemTeamsController", "OutlookCalendarController", "OutlookCalendarSettingsController"
            },
            KeyGroups = new[] { "Community", "Demo" },
            NotificationKinds = new[] { "medicineNotGiven" },
            StateJobs = new[] { "CarRepeatSweep" },
            SurfaceJobs = new[] { "OutlookCalendarSync" },
            ToDoListKinds = new[] { "meetingaction", "meetingminutes", "meetingproposal" },
            ClaudeAreas = new[] { "Messages" }
        }
    };

    /// <summary>Surfaces no module has been given yet. Never switched.</summary>
    public static readonly ModuleDefinition Unsorted = new(0, UnsortedKey, ModuleCategory.Core, "Unsorted", "Surfaces no module has been given yet", 0, null, null)
    {
        Switchable = false,
        Owns = ModuleUnsorted.Owns
    };

    /// <summary>The entries that exist only in code and are never stored.</summary>
    public static readonly IReadOnlyList<ModuleDefinition> CodeOnly = [Platform, CoreProduct, Unsorted];

    /// <summary>Every module followed by the code-only entries.</summary>
    public static readonly IReadOnlyList<ModuleDefinition> Entries = [.. All, .. CodeOnly];

    /// <summary>The modules an organisation may switch on or off.</summary>
    public static readonly IReadOnlyList<ModuleDefinition> Switchable = All.Where(m => m.Switchable && !m.Reserved).ToList();

    /// <summary>
    /// Keys that no longer have an entry. None of them appears in All, and none of the numeric ids
    /// 5, 8, 9, 19, 28, 30, 32 or 33 is reused there, so ByKey and Exists do not find them.
    /// ATTENDANCE_VERIFICATION has a null id.
    /// </summary>
    public static readonly IReadOnlyList<RetiredModule> Retired =
    [
        new RetiredModule(5, "REPORTING"),
        new RetiredModule(8, "GOALS"),
        new RetiredModule(9, "COMPLIANCE"),
        new RetiredModule(19, "CLIENTS"),
        new RetiredModule(28, "WORKTYPE"),
        new RetiredModule(30, "FEEDBACK"),
        new RetiredModule(32, "TRANSPORT"),
        new RetiredModule(33, "CLIENT_REVIEWS"),
        new RetiredModule(null, "ATTENDANCE_VERIFICATION"),
    ];

    /// <summary>
    /// An empty list; nothing in this class puts entries into it.
    /// </summary>
    public static readonly IReadOnlyList<ModuleGrowth> Growth = [];

    /// <summary>
    /// Built once from All during type initialisation. Static initialisers run in textual order, so
    /// this must stay below All, just as CodeOnly must stay below Platform, CoreProduct and
    /// Unsorted; otherwise it would read null. ToDictionary throws on a duplicate, and under
    /// OrdinalIgnoreCase two keys that differ only in case count as one. A repeated key in All
    /// would therefore fail the initialisation of the whole class.
    /// </summary>
    private static readonly Dictionary<string, ModuleDefinition> _byKey =
        All.ToDictionary(m => m.Key, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Flattens each entry's OldKeys into (old key, entry) pairs; here only INVOICING contributes,
    /// with "BILLING". A repeated old key would throw during initialisation, as in _byKey. An old
    /// key equal to a current key would not throw, and ByKeyOrAlias would return the current key's
    /// entry because it tries ByKey first.
    /// </summary>
    private static readonly Dictionary<string, ModuleDefinition> _byOldKey =
        All.SelectMany(m => m.OldKeys.Select(old => (OldKey: old, Module: m)))
            .ToDictionary(x => x.OldKey, x => x.Module, StringComparer.OrdinalIgnoreCase);

    /// <summary>The module with this key, or null when there is none.</summary>
    public static ModuleDefinition? ByKey(string? key) =>
        key != null && _byKey.TryGetValue(key, out var module) ? module : null;

    /// <summary>The module with this key, or the one that used to carry it as an old key.</summary>
    public static ModuleDefinition? ByKeyOrAlias(string? key) =>
        ByKey(key) ?? (key != null && _byOldKey.TryGetValue(key, out var module) ? module : null);

    /// <summary>
    /// Checks current keys only. Exists("BILLING") and Exists("PLATFORM") are both false, although
    /// ByKeyOrAlias finds "BILLING".
    /// </summary>
    public static bool Exists(string? key) => key != null && _byKey.ContainsKey(key);

    /// <summary>
    /// A null or unknown key gives a null entry, and a null category is not Core, so the result is
    /// false rather than an exception. For example, IsCore("core_users") is true and IsCore("SIL")
    /// is false.
    /// </summary>
    public static bool IsCore(string? key) => ByKey(key)?.Category == ModuleCategory.Core;
}
