using System.Globalization;
using Raldalio.Core;

namespace Raldalio.Client.Appointments;

/// <summary>
/// What the whose and view controls may OFFER, per person: the controls a
/// person never sees are never built.
/// </summary>
public static class ShellViews
{
    /// <summary>
    /// The view keys do not match their labels: Timeline is stored as "variance" and Chart as
    /// "timeline". Compare against the constants, never against the literal words.
    /// </summary>
    public const string Roster = "roster", Timeline = "variance", Timesheet = "timesheet",
        Chart = "timeline", List = "list";

    /// <summary>
    /// What a person is offered. A team gets the roster; a client the
    /// roster, and a client the person <paramref name="leader"/> leads the
    /// timeline and timesheet too; one's own week the roster and timesheet
    /// where <paramref name="rostered"/>, all three otherwise; anyone else
    /// all three where they may review, the roster alone otherwise. The
    /// first listed is the default.
    /// </summary>
    public static IReadOnlyList<string> For(ShellWhose whose, bool rostered, bool canReview, bool leader = false) => whose switch
    {
        ShellWhose.Team => new[] { Roster },
        ShellWhose.Client => leader ? new[] { Roster, Timeline, Timesheet } : new[] { Roster },
        ShellWhose.Mine => rostered ? new[] { Roster, Timesheet } : new[] { Roster, Timeline, Timesheet },
        _ => canReview ? new[] { Roster, Timeline, Timesheet } : new[] { Roster },
    };

    /// <summary>
    /// Any key not matched here, Roster included, reads as "Roster".
    /// </summary>
    public static string Label(string view) => view switch
    {
        Timeline => "Timeline",
        Timesheet => "Timesheet",
        _ => "Roster",
    };

    /// <summary>
    /// A timesheet's tip depends on whether the viewer is a client. Any other unmatched key reads
    /// as the week's shifts.
    /// </summary>
    public static string Tip(string view, bool client) => view switch
    {
        Timeline => "Awaiting review",
        Timesheet when client => "Paid hours approved in the pay period",
        Timesheet => "Paid in the pay period",
        _ => "Shifts in the week",
    };

    /// <summary>
    /// The timesheet's total, read the way it is laid: one decimal,
    /// in the Nz shape.
    /// </summary>
    public static string Hours(double hours) => $"{hours.ToString("0.0", En)} h";

    /// <summary>
    /// Whether a picture of the shifts has more than one shape; a client's
    /// is drawn one way only.
    /// </summary>
    public static bool HasLayoutSwitch(ShellWhose whose) => whose != ShellWhose.Client;

    /// <summary>
    /// The layout a picture is carded by, where there is a choice to make.
    /// </summary>
    public static string Layout(ShellWhose whose, string picked) =>
        whose == ShellWhose.Client ? List : picked == List ? List : Chart;

    /// <summary>
    /// Whether a selection may reach a month. A client's never does.
    /// </summary>
    public static bool HasMonth(ShellWhose whose) => whose != ShellWhose.Client;

    /// <summary>
    /// A month picked where there is no month to show falls back to a week.
    /// </summary>
    public static RosterView.Range Range(RosterView.Range picked, ShellWhose whose) =>
        picked == RosterView.Range.Month && !HasMonth(whose) ? RosterView.Range.Week : picked;

    /// <summary>
    /// Whether an empty day offers to add a shift: only where the viewer may
    /// change the roster, and neither a rostered own week nor a client's.
    /// </summary>
    public static bool AddsShifts(bool canChange, bool rostered, bool client) =>
        canChange && !rostered && !client;

    /// <summary>
    /// Whether a person's menu opens a book on the person's own days. The
    /// roster's does; the timeline's only in the chart layout.
    /// </summary>
    public static bool MenuBooks(string view, string layout) =>
        view == Roster || (view == Timeline && layout == Chart);

    /// <summary>
    /// The hour strip is worth the room where working hours are the story:
    /// a staff member's week, and what a team is for.
    /// </summary>
    public static bool HasHoursStrip(ShellWhose whose) =>
        whose is ShellWhose.Team or ShellWhose.Staff;

    /// <summary>
    /// A team's way of looking at itself. The same answers and the same
    /// clocks, laid differently: rows turn one person tall and give the
    /// day the width; the calendar draws every shift on the one clock.
    /// </summary>
    public static string Label(TeamView view) => view switch
    {
        TeamView.Week => "Week",
        TeamView.Calendar => "Calendar",
        _ => "Team",
    };

    /// <summary>
    /// Any other value, TeamView.Team included, falls to the row-per-person tip.
    /// </summary>
    public static string Tip(TeamView view) => view switch
    {
        TeamView.Week => "Shifts in the week, a row for each person by the day",
        TeamView.Calendar => "Shifts in the week, every one on the day's clock",
        _ => "A row for each person",
    };

    /// <summary>
    /// The pool cars figure's row is shown where pool cars may be seen, on a
    /// team's roster, and not over a month.
    /// </summary>
    public static bool ShowsPoolCars(bool canSeePoolCars, ShellWhose whose, RosterView.Range range) =>
        canSeePoolCars
        && whose == ShellWhose.Team
        && range != RosterView.Range.Month; // no days to supply by

    /// <summary>
    /// How far a surface grows when there is room for it to. A month never
    /// does.
    /// </summary>
    public static ShellZoom Zoom(ShellWhose whose, RosterView.Range range, TeamView view) =>
        range == RosterView.Range.Month ? ShellZoom.None
        : whose == ShellWhose.Team ? view switch
        {
            TeamView.Calendar => ShellZoom.Grid,
            TeamView.Team => ShellZoom.Rows,
            _ => ShellZoom.None,
        }
        : ShellZoom.Grid;

    /// <summary>
    /// This is the Nz culture under a short name. Every number written with it, such as the hour
    /// total, takes that culture's decimal mark.
    /// </summary>
    private static readonly CultureInfo En = NzCulture.Nz;
}
