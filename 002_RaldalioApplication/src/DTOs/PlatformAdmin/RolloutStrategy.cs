namespace Raldalio.Application.DTOs.PlatformAdmin;

/// <summary>
/// How a switch lands.
/// </summary>
public enum RolloutStrategy
{
    /// <summary>Same at every site.</summary>
    Global,
    /// <summary>Only the sites named.</summary>
    Targeted,
    /// <summary>
    /// Declared without a description and with no explicit number.
    /// </summary>
    Gradual
}
