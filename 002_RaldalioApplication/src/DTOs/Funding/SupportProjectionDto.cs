namespace Raldalio.Application.DTOs.Funding;

/// <summary>What approving the rosters would add to the claim, and why it hasn't.
///
/// <see cref="RosterNotRead"/> and an empty <see cref="Weeks"/> are different
/// statements: the first says the amount is unknown, the second says it's
/// computed and came to nothing.</summary>
public sealed class SupportProjectionDto
{
    public int ServiceDocumentId { get; set; }
    public List<ProjectedWeekDto> Weeks { get; set; } = new();
    /// <summary>
    /// Computed every time it is read and never stored; it is zero both when nothing was read and
    /// when nothing is due.
    /// </summary>
    public decimal Total => Weeks.Sum(w => w.Amount);

    /// <summary>The sentence the UI shows verbatim. Null when the roster was read.</summary>
    public string? RosterNotRead { get; set; }
}
