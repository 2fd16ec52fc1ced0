namespace Raldalio.Core.Roster;

/// <summary>
/// Why a <i>client's</i> slot opened — what the shift list and the next plan count under
/// "Open shifts today": each source keeps its n-columns count
/// (view-shifts-list.jsp:291/666/686, view-next-plan.vm:368). <see cref="NewVisit"/>
/// is the plan's own placement; the rest stand for 2C's fixed migration
/// label, available to any route that opens a client's slot. A worker
/// withdrawal puts their own removal phone in the open's place.
/// </summary>
public enum OpenReason : byte
{
    /// <summary>
    /// The numbers differ from OffReason: ManagerMoved is 10 here and 3 there.
    /// </summary>
    NewVisit = 1,
    Leave = 2,
    WorkerRemoved = 3,
    CannotCome = 4,
    Handover = 5,
    NoShow = 6,
    Termination = 7,
    /// <summary>Open but in a rule conflict the People card carries (2C get_more_shifts_list.vm ts_conflictFlag).</summary>
    RuleConflict = 8,
    /// <summary>A public holiday the client still has on, worked or not (2C next_plan.vm:18-43; closed by the holiday answer's pattern — 2C's own space in the reason is its own defect).</summary>
    HolidayStillSupported = 9,
    /// <summary>The carried-together line: the manager moved the visit, and that ends it too — counted with worker-removed, visited on its own marker (2C's own correction of 2B's N+NS list).</summary>
    ManagerMoved = 10,
    /// <summary>The phone conversion's sibling reasons.</summary>
    ClientAsked = 11,
    StaffMeeting = 12,
    OffSick = Leave,
    SupportStopped = Termination,
    Training = 15,
}
