/*
 * A service type's list row: its id and name, with flags for claims, residential use and funding.
 */
namespace Raldalio.Application.DTOs.Services;

public sealed class ServiceTypeListDto
{
    public bool AllowsClaims { get; set; }
    public int Id { get; set; }
    public bool IsResidential { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool UsesFunding { get; set; }
}
