/*
 * Shapes for residential DSS work. One request adds an area item tied to a house, a region, an
 * event type and a separate month and year. Two payment comment shapes follow, one of them with a
 * flag for comments that ask something of us.
 */
namespace Raldalio.Application.DTOs.Residential;

public sealed class AddAreaDssItemRequest
{
    /// <summary>
    /// Nullable, so an area item can be sent with no resident at all.
    /// </summary>
    public int? ClientId { get; set; }
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Optional. EventDate is required and always carries a value.
    /// </summary>
    public DateTime? EndDate { get; set; }
    public DateTime EventDate { get; set; }
    public Raldalio.Core.Enums.DssEventType EventType { get; set; }
    public int HouseId { get; set; }
    public int Month { get; set; }
    public Raldalio.Core.Enums.ResidentialRegion Region { get; set; }
    public int Year { get; set; }
}

public sealed class AddDssCommentSheetItemRequest
{
}

public sealed class DssPaymentComment
{
    public string Name { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
}

public sealed class DssPaymentCommentDto
{
    public string Name { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    /// <summary>The comment asks something of us.</summary>
    public bool AsksUs { get; set; }
}

public sealed class DssResidentDto
{
    public int ClientId { get; set; }
    public int HouseId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string HouseName { get; set; } = string.Empty;
}
