namespace Raldalio.Core.Roster;

/// <summary>
/// How a share's travel is charged where the arrival could not be reproduced.
/// </summary>
public enum GroupShareCharge : byte
{
    /// <summary>Reproduced from the shared arrival.</summary>
    NextAppointment = 1,
    /// <summary>Against the author's travel.</summary>
    ToLine = 2,
    /// <summary>Either the author's share valued nothing to charge, or there is no author — the divided arrival takes it.</summary>
    NotCharged = 3,
    None = NotCharged,
    InsideVisit = ToLine,
    FundingLine = ToLine,
    NotClaimed = NotCharged,
}
