/*
 * Starting actions for a visit. None is zero, and Default is another name for it.
 */
namespace EvtaRel.UI.Appointments;

public enum VisitStart
{
    None,
    Cancel,
    Remove,
    AddNote,
    PoolCar,
    Expense,
    BehindFence,
    Attendance,
    RecordTimes,
    ChangePlace,
    NotGoneAhead,
    CorrectTimes,
    Default = None,
}
