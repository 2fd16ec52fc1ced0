using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Agreements;

/// <summary>
/// Holds the two cells of one service line's row; the Can flags decide whether each cell offers a
/// change.
/// </summary>
public class LineAgreementCellsDto
{
    public int LineId { get; set; }

    public AgreementCellDto Agreement { get; set; } = new();

    public HazardCellDto Hazard { get; set; } = new();

    /// <summary>
    /// False once an agreement under development exists: the cell says
    /// "Agreement under development" and offers nothing.
    /// </summary>
    public bool CanChangeAgreement { get; set; }

    public bool CanChangeHazard { get; set; }
}
