using Raldalio.Core.Funding;

namespace Raldalio.Application.DTOs.Funding;

/// <summary>One week's share of a support invoice's projection — what the
/// provider's people will be paid for it, derived from their rosters with the
/// provider's own rate card, which is why the amount is theirs to trust.</summary>
public sealed class ProjectedWeekDto
{
    public DateTime WeekStart { get; set; }
    /// <summary>
    /// Shows whether the week's amount came from rosters or from some other source.
    /// </summary>
    public ProjectedSource Source { get; set; }
    public decimal Amount { get; set; }
    public decimal Hours { get; set; }
    public decimal Sleepovers { get; set; }
    public decimal Km { get; set; }
    public int Shifts { get; set; }
    /// <summary>
    /// True when routing supplied the km ahead of the shifts being worked.
    /// </summary>
    public bool KmRoutedAhead { get; set; }
    /// <summary>The kilometres named in the costs below as modelled — a week is
    /// real when these are the shifts' own, an estimate while routing is still
    /// running. Zero when every km the week costs came from the timesheets.</summary>
    public decimal EstimatedKm { get; set; }
    /// <summary>Routing had not reported when this roster was approved — the
    /// kilometres are still coming, the weeks are not.</summary>
    public bool KmStillToCome { get; set; }
    /// <summary>One shift at a time, for the person deciding whether to approve —
    /// a week total alone can't be asked about.</summary>
    public List<ProjectedShiftDto> ShiftList { get; set; } = new();
    /// <summary>Which of a shift was costed against what, and where the cost
    /// came from — what an operator is shown, so an
    /// amount can be asked about rather than taken.</summary>
    public List<ProjectedCost> Costs { get; set; } = new();
    /// <summary>
    /// A plain sentence describing the week, ready to display.
    /// </summary>
    public string Words { get; set; } = string.Empty;
}
