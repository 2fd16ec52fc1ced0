namespace Raldalio.Core.Property;

/// <summary>
/// What is said of one service against today's odometer and date — the word, its tone, and
/// the hint beside the cadence. A plain record so the UI carries no logic of its own: the
/// app computes it, the card only lays it out.
/// </summary>
/// <remarks>An overdue service is the one state that asks to be answered, hence the error
/// tone; a soon-due one the warn; anything else is plain grey.</remarks>
public sealed record VehicleServiceDue(
    string Word,
    string Tone,
    string DueLine,
    string EveryLine,
    int? NextKm,
    int? KmLeft,
    DateTime? DueDate,
    bool ByTime)
{
    /// <summary>True when the service carries a tone: soon-due or overdue.</summary>
    public bool IsDue => Tone.Length > 0;

    /// <summary>True when the service is past due.</summary>
    public bool IsOverdue => Tone == "error";
}
