using Raldalio.Application.DTOs.AppointmentCentre;
using static EvtaRel.UI.Components.DsTabBar;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// Which tabs a viewer sees, and what they read.
/// </summary>
public static class AppointmentTabs
{
    /// <summary>
    /// Tab ids. HasPrimary compares the tab against these, so renaming one changes which tabs get
    /// the primary action.
    /// </summary>
    public const string Mine = "mine", Team = "team", Cover = "cover", Hours = "hours", Review = "review",
        Trends = "trends", Timesheets = "timesheets", Holidays = "holidays", History = "history";

    public static List<Tab> For(ApptViewerDto viewer, ApptCountsDto counts, bool hours = false, int? hoursOver = null)
    {
        // A rostered viewer gets only this one tab, and it returns early, so their other
        // permissions never add tabs.
        if (viewer.IsRostered)
            return new()
            {
                new(Mine, "Roster", null, "calendar")
            };

        var tabs = new List<Tab> { new(Mine, "My roster", null, "calendar") };
        if (viewer.CanSeeTeams) tabs.Add(new(Team, "Team roster", null, "users"));
        // With null counts, the badge and note are null and the tab is not Critical. A zero count
        // still shows "0" here, unlike Holidays.
        if (viewer.IsLeader)
            tabs.Add(new(Cover, "Cover", counts?.CoverOpen.ToString(), "seat", false, false, CoverNote(counts),
                Warn: counts?.CoverCritical == true));
        // Insert(0) puts Hours before My roster. The badge only shows for a positive hoursOver, so
        // null or 0 gives no badge and no note.
        if (hours && viewer.IsLeader)
            tabs.Insert(0, new(Hours, "Hours", hoursOver is > 0 ? hoursOver.Value.ToString("N0") : null, Hours,
                Note: hoursOver is > 0 ? "Client lines and staff over their hours" : null));
        if (viewer.CanReview)
            tabs.Add(new(Review, "Variance review", counts?.ReviewToCheck.ToString(), "check",
                Warn: counts?.ReviewToCheck > 0));
        if (viewer.CanReview) tabs.Add(new(Trends, "Trends", null, "chart"));
        if (ShowsTimesheets(viewer)) tabs.Add(new(Timesheets, "Timesheets", null, "form"));
        // The badge, note and Critical flag appear only when HolidaysShort is above zero, so a
        // zero count shows nothing.
        if (viewer.IsLeader)
            tabs.Add(new(Holidays, "Public holidays", counts?.HolidaysShort is > 0 ? counts.HolidaysShort.ToString() : null,
                "calendar", Note: counts?.HolidaysShort > 0 ? "Must-cover clients short on a public holiday in the next six weeks" : null,
                Warn: counts?.HolidaysShort > 0));
        if (viewer.IsLeader) tabs.Add(new(History, "History", null, "clock"));
        return tabs;
    }

    /// <summary>The note a leader's Cover tab carries about open shifts in the next fortnight.</summary>
    public static string CoverNote(ApptCountsDto? counts) =>
        counts == null ? null
        : counts.CoverCritical ? "Open shifts in the next 14 days · at least one is Critical"
        : "Open shifts in the next 14 days";

    /// <summary>Whether the viewer sees the Timesheets tab.</summary>
    public static bool ShowsTimesheets(ApptViewerDto viewer) => viewer.CanSeeTimesheets;

    /// <summary>
    /// Whether the toolbar offers its primary action: a viewer who can make changes, is neither
    /// rostered nor a client, and is on the Mine, Team or Review tab.
    /// </summary>
    public static bool HasPrimary(ApptViewerDto viewer, string tab) =>
        viewer.CanChange && !viewer.IsRostered && !viewer.IsClient && tab is Mine or Team or Review;
}
