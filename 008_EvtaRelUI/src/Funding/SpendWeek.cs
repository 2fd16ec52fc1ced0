using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;

namespace EvtaRel.UI.Funding;

/// <summary>
/// One week of a term: what was claimed in it, what of that is not paid yet, and what is
/// booked but not claimed.
/// </summary>
public sealed record SpendWeek(
    int Index,
    DateTime From,
    DateTime To,
    decimal Spent,
    decimal NotPaid,
    bool Reached,
    IReadOnlyList<ServiceClaimListDto> Claims,
    decimal Projected,
    IReadOnlyList<ProjectedWeekDto> Coming)
{
    /// <summary>What of the week's spending is paid or acknowledged.</summary>
    public decimal Paid => Spent - NotPaid;

    /// <summary>Spent, and booked but not yet claimed.</summary>
    public decimal WithProjected => Spent + Projected;
}

/// <summary>A card of the stats strip: its label, its figure, the line under it.</summary>
public sealed record SpendFigure(string Label, string Value, string Note, bool OverAllowance = false)
{
    public bool Over => OverAllowance;
}
