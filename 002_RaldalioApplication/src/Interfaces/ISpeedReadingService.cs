using Raldalio.Application.DTOs.Management;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The manager's speed reading over a period of streamed sittings.
/// </summary>
public interface ISpeedReadingService
{
    /// <summary>The reading for a period of days.</summary>
    Task<SpeedReading> GetAsync(int days);
}
