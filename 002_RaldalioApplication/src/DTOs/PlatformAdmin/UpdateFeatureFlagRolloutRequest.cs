namespace Raldalio.Application.DTOs.PlatformAdmin;

/// <summary>
/// The nullable percentage and tenant list are optional settings next to the chosen strategy.
/// </summary>
public class UpdateFeatureFlagRolloutRequest
{
    public string FlagKey { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to enabled when the field is left out of the request.
    /// </summary>
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Percentage rollout, 0-100.
    /// </summary>
    public int? Percentage { get; set; }

    /// <summary>
    /// Target tenant ids.
    /// </summary>
    public Guid[]? TargetTenants { get; set; }

    public RolloutStrategy Strategy { get; set; }
}
