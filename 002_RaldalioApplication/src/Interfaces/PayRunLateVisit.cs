namespace Raldalio.Application.Interfaces;

/// <summary>
/// Visits the review shows with no accepted request to show beside them.
/// </summary>
public sealed record PayRunLateVisit(
    string Key, int WorkerId, string? KindName, DateTime Start,
    double PaidHours)
{
    /// <summary>
    /// Left null unless set in the initializer, because it is not part of the positional
    /// parameters.
    /// </summary>
    public int? ShiftId { get; init; }

    public bool Keyed { get; init; }
}
