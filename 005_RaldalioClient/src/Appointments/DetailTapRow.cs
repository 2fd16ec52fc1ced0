namespace Raldalio.Client.Appointments;

/// <summary>
/// The middle line of a tappable row: what, when, where, and what the person has
/// put against it.
/// </summary>
public sealed record DetailTapRow(
    string What,
    string When,
    string? Place,
    bool Far,
    bool Withdrawn,
    IReadOnlyList<string> Answers,
    bool Uncertain = false);
