namespace Raldalio.Application.DTOs.Services;

public sealed class ServiceTypeListDto
{
    public string AllowsClaims { get; set; } = string.Empty;
    public int Id { get; set; }
    public bool IsResidential { get; set; }
    public string Name { get; set; } = string.Empty;
    public string UsesFunding { get; set; } = string.Empty;
}
