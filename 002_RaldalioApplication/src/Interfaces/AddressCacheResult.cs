namespace Raldalio.Application.Interfaces;

/// <summary>
/// The answer from an address-lookup cache: the address as it is shown, and
/// its coordinates when they are known.
/// </summary>
public record AddressCacheResult(string? DisplayAddress, decimal? Latitude, decimal? Longitude);
