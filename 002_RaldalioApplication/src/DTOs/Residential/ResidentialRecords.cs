namespace Raldalio.Application.DTOs.Residential;

public sealed class AddAreaDssItemRequest
{
    public int ClientId { get; set; }
    public string Description { get; set; } = string.Empty;
    public DateTime EndDate { get; set; }
    public DateTime EventDate { get; set; }
    public string EventType { get; set; } = string.Empty;
    public int HouseId { get; set; }
    public string Month { get; set; } = string.Empty;
    public string Region { get; set; } = string.Empty;
    public string Year { get; set; } = string.Empty;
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
}

public sealed class DssResidentDto
{
    public int ClientId { get; set; }
    public int HouseId { get; set; }
}
