namespace Raldalio.Application.Interfaces;

/// <summary>
/// The pay file's waterline as a VALUE: the instant the cut was made and the shift ids it holds.
/// </summary>
public sealed record PayFileCut(DateTime MadeAtUtc, IReadOnlySet<int> ShiftIds);
