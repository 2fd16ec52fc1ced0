/*
 * Two stateless lookups over RosterAct: a switch expression picks an icon name and a pattern test
 * picks the dangerous acts, so callers may use either one alone and in any order.
 */
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments.Grid;

/// <summary>
/// The icon for each roster menu act, and which acts are shown as dangerous.
/// </summary>
public static class GridMenuLook
{
    /// <summary>
    /// Some icons are shared, so the icon alone does not tell acts apart: Group, GroupToggle and
    /// RangeMonth all give "layers", and GroupCancel, GoToday and RemoveSick all give "back". Any
    /// act not named here falls to "more", so this never throws.
    /// </summary>
    public static string Icon(RosterAct act) => act switch
    {
        RosterAct.Open or RosterAct.OpenShift => "document",
        RosterAct.Edit => "pencil",
        RosterAct.FillSeat => "users",
        RosterAct.Copy => "copy",
        RosterAct.Cancel => "out",
        RosterAct.PoolCar => "car",
        RosterAct.CreateExpense => "receipt",
        RosterAct.Group or RosterAct.GroupToggle => "layers",
        RosterAct.GroupDone => "check",
        RosterAct.GroupCancel => "back",
        RosterAct.NewHere => "plus",
        RosterAct.NewSupervision => "meet",
        RosterAct.Availability => "hours",
        RosterAct.ShowThisDay => "calendar",
        RosterAct.GoToday => "back",
        RosterAct.GoToDate => "search",
        RosterAct.RangeDay => "card",
        RosterAct.RangeWeek => "list",
        RosterAct.RangeMonth => "layers",
        RosterAct.GoToRoster or RosterAct.PopOutRoster => "person",
        RosterAct.DeletePending => "trash",
        RosterAct.SendNow => "send",
        RosterAct.HolidayWorked => "run",
        RosterAct.HolidayTaken => "home",
        RosterAct.WorkDuringLeave => "run",
        RosterAct.WorkSeriesDuringLeave => "refresh",
        RosterAct.OffSick => "heart",
        RosterAct.RemoveSick => "back",
        RosterAct.SendToAnother => "transfer",
        RosterAct.Extend => "hours",
        RosterAct.ChangePlace => "pin",
        RosterAct.NotGoneAhead => "flag",
        RosterAct.CorrectTimes => "refresh",
        RosterAct.Approve => "tick",
        _ => "more",
    };

    /// <summary>
    /// True for exactly two acts, Cancel and DeletePending; every other act, unlisted ones
    /// included, gives false.
    /// </summary>
    public static bool Danger(RosterAct act)
        => act is RosterAct.Cancel or RosterAct.DeletePending;
}
