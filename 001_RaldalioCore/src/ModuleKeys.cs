using System.Diagnostics.CodeAnalysis;

namespace Raldalio.Core;

/// <summary>
/// Legacy string module keys and the conversions between their formats.
///
/// Stays only for the files that still read it — everything else has moved to the
/// catalogue's keys and their constants.
/// </summary>
[Obsolete("Use the module catalogue's keys (ModuleCatalog and its key constants, ModuleSet.IsOn). ModuleKeys stays only for the files that still read it.")]
[SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Nested constant classes match the original key format; tied to seed/schema rows.")]
public static class ModuleKeys
{
    /// <summary>
    /// Converts a module key to its DB format: UPPER_SNAKE_CASE.
    /// Example: "core_users" → "CORE_USERS".
    /// </summary>
    public static string ToDbFormat(string moduleKey)
    {
        // Only changes the case, so separators are kept. "core.users" becomes "CORE.USERS", not
        // the snake-case form.
        return moduleKey.ToUpperInvariant();
    }

    /// <summary>
    /// Converts a module key to its Permission.Module format: dot.notation.
    /// Example: "core_users" → "core.users".
    /// </summary>
    public static string ToPermissionFormat(string moduleKey)
    {
        // Replaces every underscore, so multi-word keys gain several dots: "core_client_reviews"
        // becomes "core.client.reviews".
        return moduleKey.Replace("_", ".");
    }

    /// <summary>
    /// Converts a Permission.Module value back to a module key.
    /// Example: "core.users" → "core_users".
    /// </summary>
    public static string FromPermissionFormat(string permissionModule)
    {
        // Inverse of ToPermissionFormat only for keys that contain no dots of their own.
        return permissionModule.Replace(".", "_");
    }

    /// <summary>
    /// Normalizes a module key to lowercase with underscore separators.
    /// </summary>
    public static string Normalize(string moduleKey)
    {
        // Null, empty and whitespace input all give an empty string, which matches no group, so
        // the Is* checks below return false for them.
        if (string.IsNullOrWhiteSpace(moduleKey))
        {
            return string.Empty;
        }

        // Underscores are kept, so the DB form "CORE_USERS" and the permission form "core.users"
        // both normalise to "core_users".
        return moduleKey.ToLowerInvariant().Replace(".", "_");
    }

    /// <summary>
    /// Checks if a module key is a core module.
    /// </summary>
    public static bool IsCore(string moduleKey)
    {
        var normalized = Normalize(moduleKey);
        // Array Contains compares ordinally, which works here because Normalize has already
        // lower-cased the key.
        return Core.All.Contains(normalized);
    }

    /// <summary>
    /// Checks if a module key is a WorkType module.
    /// </summary>
    public static bool IsWorkType(string moduleKey)
    {
        var normalized = Normalize(moduleKey);
        // WorkType.All holds only "projects", so "services" is not a work type here.
        return WorkType.All.Contains(normalized);
    }

    /// <summary>
    /// Checks if a module key is a ServiceType module.
    /// </summary>
    public static bool IsServiceType(string moduleKey)
    {
        var normalized = Normalize(moduleKey);
        return ServiceType.All.Contains(normalized);
    }

    /// <summary>
    /// Checks if a module key is a Feature module.
    /// </summary>
    public static bool IsFeature(string moduleKey)
    {
        var normalized = Normalize(moduleKey);
        return Feature.All.Contains(normalized);
    }

    /// <summary>
    /// Gets all module keys across all groups.
    /// </summary>
    public static string[] AllModules => Core.All
        .Concat(WorkType.All)
        .Concat(ServiceType.All)
        .Concat(Feature.All)
        .ToArray();

    /// <summary>
    /// Core infrastructure modules in module_config. Cannot be disabled.
    /// </summary>
    public static class Core
    {
        public const string Users = "core_users";

        public const string Teams = "core_teams";

        public const string Clients = "core_clients";

        public const string Roster = "core_roster";

        public const string Incidents = "core_incidents";

        public const string Documents = "core_documents";

        public const string Assessments = "core_assessments";

        public const string Goals = "core_goals";

        public const string ClientReviews = "core_client_reviews";

        public const string StaffReviews = "core_staff_reviews";

        public const string Leave = "core_leave";

        public const string Transport = "core_transport";

        public const string ProfileChanges = "core_profile_changes";

        public const string Notifications = "core_notifications";

        public const string Feedback = "core_feedback";

        /// <summary>
        /// These legacy core keys do not match the catalogue's core entries; many of them are
        /// retired or listed as features there.
        /// </summary>
        public static readonly string[] All =
        {
            Users, Teams, Clients, Roster, Incidents, Documents, Assessments,
            Goals, ClientReviews, StaffReviews, Leave, Transport, ProfileChanges,
            Notifications, Feedback
        };
    }

    /// <summary>
    /// WorkType modules define what type of work the organization does.
    /// Pick ONE per organization.
    /// </summary>
    public static class WorkType
    {
        /// <summary>
        /// Legacy: Disability/health support services. Now resolved to a service type (SIL/QUAVAVAN/Residential).
        /// </summary>
        [Obsolete("Use ServiceType.SIL, ServiceType.QUAVAVAN, or ServiceType.Residential instead.")]
        public const string Services = "services";

        public const string Projects = "projects";

        /// <summary>
        /// Services is left out on purpose, as it now resolves to a service type.
        /// </summary>
        public static readonly string[] All = { Projects };
    }

    /// <summary>
    /// ServiceType modules define which service funding parts this org uses.
    /// Multiple can be enabled per org (QUAVAVAN-only, SIL-only, SIL+QUAVAVAN, SIL+Residential, etc).
    /// </summary>
    public static class ServiceType
    {
        public const string SIL = "sil";

        public const string QUAVAVAN = "quavavan";

        public const string Residential = "residential";

        public static readonly string[] All = { SIL, QUAVAVAN, Residential };
    }

    /// <summary>
    /// Feature modules are extras that can be enabled independently.
    /// </summary>
    public static class Feature
    {
        public const string Payroll = "payroll";

        public const string Messaging = "messaging";

        public const string Reporting = "reporting";

        public const string Mobile = "mobile";

        public const string Invoicing = "invoicing";

        public const string GooglePlaces = "google_places";

        public const string AttendanceVerification = "attendance_verification";

        [Obsolete("Use Feature.Invoicing instead.")]
        public const string Billing = "billing";

        /// <summary>
        /// Still lists reporting and attendance_verification, which the catalogue has retired.
        /// Billing is left out, so it counts as no group.
        /// </summary>
        public static readonly string[] All = { Payroll, Messaging, Reporting, Mobile, Invoicing, GooglePlaces, AttendanceVerification };
    }

    /// <summary>
    /// Permission.Module values use dot.notation format.
    /// These are NOT interchangeable with ModuleKeys — permissions use "core.users" while
    /// module_config uses "core_users". Keep these mappings explicit to avoid mistakes.
    /// </summary>
    public static class Permission
    {
        public const string Auth = "core.auth";

        public const string Users = "core.users";

        public const string Clients = "core.clients";

        public const string Roster = "core.roster";

        public const string Documents = "core.documents";

        public const string Assessments = "core.assessments";

        public const string Goals = "core.goals";

        public const string Reviews = "core.reviews";

        public const string Leave = "core.leave";

        public const string Transport = "core.transport";

        public const string Incidents = "core.incidents";

        public const string Notifications = "core.notifications";

        public const string Feedback = "core.feedback";

        public const string Expenses = "core.expenses";

        public const string Services = "services";

        public const string Payroll = "payroll";

        public const string Projects = "projects";

        public const string Reports = "reports";

        public static readonly string[] All =
        {
            Auth, Users, Clients, Roster, Documents, Assessments, Goals, Reviews, Leave, Transport,
            Incidents, Notifications, Feedback, Expenses, Services, Payroll, Projects, Reports
        };
    }
}
