namespace EvtaRel.UI.Appointments;

/// <summary>
/// Every action the roster can raise; handlers switch on these values, so adding one means handling
/// it there too.
/// </summary>
public enum RosterAct
{
    Open,
    OpenShift,
    Edit,
    FillSeat,
    Copy,
    Cancel,
    PoolCar,
    CreateExpense,
    Group,
    NewHere,
    Availability,
    ShowThisDay,
    GoToday,
    GoToDate,
    RangeDay,
    RangeWeek,
    RangeMonth,
    GroupToggle,
    GroupDone,
    GroupCancel,
    GoToRoster,
    PopOutRoster,
    NewSupervision,
    DeletePending,
    SendNow,
    HolidayWorked,
    HolidayTaken,
    WorkDuringLeave,
    WorkSeriesDuringLeave,
    OffSick,
    RemoveSick,
    SendToAnother,
    Extend,
    ChangePlace,
    NotGoneAhead,
    CorrectTimes,
    Approve,
    NotAvailable,
    Reading,
}
