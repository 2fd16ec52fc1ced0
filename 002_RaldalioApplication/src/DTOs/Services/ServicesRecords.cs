namespace Raldalio.Application.DTOs.Services;

public sealed class AgencyRosterShiftDto
{
    public string End { get; set; } = string.Empty;
    public string? InvoicedBy { get; set; }
    public string Key { get; set; } = string.Empty;
    public int ShiftId { get; set; }
    public bool Start { get; set; }
}

public sealed class CreateServiceTypeDto
{
}

public sealed class UpdateServiceTypeDto
{
}
