namespace Raldalio.Application.DTOs.Agreements;

/// <summary>
/// All agreement rows of one service line, plus the Information and Community Access agreement
/// state shown apart from the rows.
/// </summary>
public class LineAgreementsDto
{
    public string LineLabel { get; set; } = string.Empty;

    public string SentLine { get; set; } = string.Empty;

    public string ActLabel { get; set; } = string.Empty;

    public string ActSub { get; set; } = string.Empty;

    public bool IsEnded { get; set; }

    public List<LineAgreementRowDto> Rows { get; set; } = new();

    /// <summary>
    /// True when an Information &amp; Community Access agreement has
    /// been generated on the line.
    /// </summary>
    public bool HasAct { get; set; }

    /// <summary>
    /// Null while no such agreement exists on the line.
    /// </summary>
    public int? ActAgreementId { get; set; }

    public bool ActGenerates { get; set; }
}
