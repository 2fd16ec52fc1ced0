namespace Raldalio.Client.Appointments;

/// <summary>The detail foot act values its users name.</summary>
public enum DetailFootAct
{
    SendToAnother,
    ReviewStaffSide,
    ChangePlace,
    Restore,
    WorkDuringLeave,
    AddNote,
    ClearOutcome,
    Remove,
    CancelVisit,
    EditAppointment,
    ChangeDecision,
    FindCover,
    EditBehindFence,
    EditApproveAgain,
    OpenShift,
    Extend,
    CorrectTimes,
    NotGoneAhead,
    WentAhead,
    SendNow,
    DeletePending,
}
