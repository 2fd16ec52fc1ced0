/*
 * A service shape for an agency roster shift, identified by a string key and a shift id, with its
 * start, its end and who invoiced it.
 */
namespace Raldalio.Application.DTOs.Services;

public sealed class AgencyRosterShiftDto
{
    public DateTime End { get; set; }
    public string? InvoicedBy { get; set; }
    public string Key { get; set; } = string.Empty;
    public int ShiftId { get; set; }
    public DateTime Start { get; set; }
}

public sealed class CreateServiceTypeDto
{
}

public sealed class UpdateServiceTypeDto
{
}
