namespace Raldalio.Application.DTOs.StaffReviews;

/// <summary>One item of a staff review's evidence: its reading, or the line saying there was no
/// data, and the page where it can be put right.</summary>
public sealed class StaffReviewEvidenceItemDto
{
    public string Label { get; set; } = string.Empty;
    public string? Route { get; set; }
    public string? RouteLabel { get; set; }
    public string? NoData { get; set; }
    public string Headline { get; set; } = string.Empty;
    public List<string> Lines { get; set; } = [];
    /// <summary>Indices into Lines of the lines shown as warnings.</summary>
    public List<int> WarnLines { get; set; } = [];
}

public sealed class StaffReviewSignatureDto
{
    public string Name { get; set; } = string.Empty;
}
