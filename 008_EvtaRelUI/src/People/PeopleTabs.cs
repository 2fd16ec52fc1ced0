using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Modules;

namespace EvtaRel.UI.People;

/// <summary>
/// Which tabs show inside the People page—each decided by its permission
/// and, for most, by whether the tab is switched on.
/// </summary>
public static class PeopleTabs
{
    /// <summary>
    /// Whether the services tab shows—taken by SERVICES_VIEW_ALL.
    /// </summary>
    public static bool ShowsServices(bool allAccess, UserPermissionsDto p) =>
        May(allAccess, p, "SERVICES_VIEW_ALL") && TabOn(p, "services");

    /// <summary>
    /// Whether the missing tab shows.
    /// </summary>
    public static bool ShowsMissing(bool allAccess, UserPermissionsDto p) =>
        May(allAccess, p, "PEOPLE_VIEW_MISSING") && TabOn(p, "missing");

    /// <summary>
    /// Whether the training tab shows—qualifications.
    /// </summary>
    public static bool ShowsTraining(bool allAccess, UserPermissionsDto p) =>
        May(allAccess, p, "USERS_VIEW_HR_INFO") && TabOn(p, "training");

    /// <summary>
    /// Whether the police-checks tab shows—the right alone.
    /// </summary>
    public static bool ShowsPoliceChecks(bool allAccess, UserPermissionsDto p) =>
        May(allAccess, p, "USERS_VIEW_HR_INFO");

    /// <summary>
    /// Whether the history tab shows.
    /// </summary>
    public static bool ShowsHistory(bool allAccess, UserPermissionsDto p) =>
        May(allAccess, p, "CLIENTS_HISTORY_VIEW") && TabOn(p, "history");

    /// <summary>
    /// Whether the taxis tab shows.
    /// </summary>
    public static bool ShowsTaxis(bool allAccess, UserPermissionsDto p) =>
        May(allAccess, p, "TAXIS_VIEW") && TabOn(p, "taxis");

    /// <summary>
    /// Whether the taxi accounts may be changed.
    /// </summary>
    public static bool ChangesTaxis(bool allAccess, UserPermissionsDto p) =>
        May(allAccess, p, "TAXI_ACCOUNTS_CHANGE");

    /// <summary>
    /// Whether the service reviews tab shows.
    /// </summary>
    public static bool ShowsReviews(bool allAccess, UserPermissionsDto p) =>
        May(allAccess, p, "STAFF_REVIEWS_VIEW_ALL") && TabOn(p, "reviews");

    /// <summary>
    /// Whether the journals tab shows.
    /// </summary>
    public static bool ShowsJournals(bool allAccess, UserPermissionsDto p) =>
        May(allAccess, p, "PLAN_JOURNALS_REVIEW") && TabOn(p, "journals");

    /// <summary>
    /// Whether the feed tab shows—either clients' own notes or staff notes.
    /// </summary>
    public static bool ShowsFeed(bool allAccess, UserPermissionsDto p) =>
        (May(allAccess, p, "CLIENTS_VIEW_OWN") || May(allAccess, p, "STAFF_NOTES_VIEW"))
            && TabOn(p, "feed");

    /// <summary>
    /// Whether the hours tab shows—the right and the roster together.
    /// </summary>
    public static bool ShowsHours(bool allAccess, UserPermissionsDto p) =>
        May(allAccess, p, "PEOPLE_VIEW_HOURS")
            && May(allAccess, p, "APPOINTMENTS_ROSTER_VIEW") && TabOn(p, "hours");

    /// <summary>
    /// Every permission check goes through the shared module rules, with allAccess passed so a
    /// full-access user is decided there too.
    /// </summary>
    private static bool May(bool allAccess, UserPermissionsDto p, string key) =>
        ModuleSurfaces.May(allAccess, p.HasPermission, ModuleSurfaces.SetOf(p), key);

    /// <summary>
    /// Tabs are looked up under the "people" page, so the same tab name on another page is switched
    /// separately.
    /// </summary>
    private static bool TabOn(UserPermissionsDto p, string tab) =>
        ModuleSurfaces.TabOn("people", tab, ModuleSurfaces.SetOf(p));
}
