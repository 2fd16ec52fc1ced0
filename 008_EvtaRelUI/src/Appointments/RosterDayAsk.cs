namespace EvtaRel.UI.Appointments;

/// <summary>One outstanding request for a person's day, answered by the next refresh.</summary>
public sealed record RosterDayAsk(int PersonId, DateTime? Day, Action<DateTime> Show)
{
    /// <summary>
    /// Only the dates are compared. A null Day never answers.
    /// </summary>
    public bool Answers(int personId, DateTime day) =>
        personId == PersonId && Day?.Date == day.Date;
}
