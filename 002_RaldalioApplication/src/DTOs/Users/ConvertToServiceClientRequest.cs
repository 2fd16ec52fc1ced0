namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// Optional identity and assignment detail supplied with Make-Client.
/// </summary>
public class ConvertToServiceClientRequest
{
    /// <summary>
    /// Unlike CreateUserRequest, there is no [Nhi] check on this NHI number.
    /// </summary>
    public string? NHINumber { get; set; }
    public string? SWNNumber { get; set; }
    public string? ExternalReference { get; set; }
    public int? LeadSupportWorkerId { get; set; }
    public int? PrimaryDisabilityId { get; set; }
}
