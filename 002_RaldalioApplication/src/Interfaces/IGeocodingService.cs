using Raldalio.Application.DTOs.Geocoding;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Geocodes and autocompletes addresses. The free address sources (OpenStreetMap's
/// Nominatim) are too slow and too unreliable to query live for every keystroke, so
/// this caches every result it sees — a repeat lookup never leaves the building, and
/// most things anyone searches for are searched for more than once.
/// </summary>
public interface IGeocodingService
{
    /// <summary>
    /// Suggestions for a typed fragment, from the local cache. Never reaches out to an
    /// external source — what `cache.Add` has not been given is not here.
    /// </summary>
    Task<List<AddressCacheResult>> AutocompleteAsync(string query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Latitude and longitude for an address — from the cache where there's a hit,
    /// otherwise from Nominatim, caching whatever comes back (including a miss, so the
    /// same unknown address isn't asked twice).
    /// </summary>
    Task<(decimal? Latitude, decimal? Longitude)> ResolveCoordinatesAsync(string address, CancellationToken cancellationToken = default);

    /// <summary>
    /// Coordinates together with the suburb, city and state Nominatim already knows for them
    /// — the same lookup and the same cache as
    /// <see cref="ResolveCoordinatesAsync"/>, holding out what that discards.
    /// </summary>
    Task<AddressDetailsDto> ResolveAddressDetailsAsync(string address, CancellationToken cancellationToken = default);
}
