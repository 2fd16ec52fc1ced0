/*
 * Reports the outcome of a support-mode request. The Ok and Fail factories build its two shapes.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public class SupportModeResponse
{
    public bool Success { get; set; }

    public string Message { get; set; } = string.Empty;

    public string? TenantName { get; set; }

    public static SupportModeResponse Ok(string tenantName) => new()
    {
        Success = true,
        Message = $"Now viewing {tenantName}",
        TenantName = tenantName
    };

    /// <summary>
    /// Fail leaves TenantName null, so TenantName is only set on success.
    /// </summary>
    public static SupportModeResponse Fail(string message) => new()
    {
        Success = false,
        Message = message
    };
}
