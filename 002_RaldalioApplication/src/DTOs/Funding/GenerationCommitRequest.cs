namespace Raldalio.Application.DTOs.Funding;

/// <summary>A mark placed at Decide, carried to the command.</summary>
public class GenerationCommitRequest
{
    /// <summary>The marks placed at Decide, one per service line.</summary>
    public List<GenerationMarkDto> Marks { get; set; } = new();

    /// <summary>Left out of the run.</summary>
    public List<int> LeftOut { get; set; } = new();

    /// <summary>Financial Supports only: the staff ruling that no fee is due,
    /// recorded per line.</summary>
    public List<GenerationMarkDto> NoFeeDue { get; set; } = new();
}

public class GenerationMarkDto
{
    /// <summary>
    /// One mark per service line is expected. Nothing here stops duplicates.
    /// </summary>
    public int ServiceLineId { get; set; }
    public string Note { get; set; } = string.Empty;
}
