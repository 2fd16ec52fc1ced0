using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Pull side of the address cache. The client asks how an address is spelled
/// while the worker is typing it; a hit fills the form in, and a miss falls
/// through to whatever lookup the client has of its own.
/// </summary>
public interface IAddressCacheService
{
    /// <summary>
    /// Called while the worker is typing, so an empty list is a miss, and the client then falls
    /// back to its own lookup.
    /// </summary>
    Task<List<string>> SearchAsync(string query, CancellationToken cancellationToken = default);
    /// <summary>
    /// Same search as SearchAsync, with coordinates returned for each hit.
    /// </summary>
    Task<List<AddressCacheResult>> SearchWithCoordinatesAsync(string query, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns null when the address is not cached; inside a hit, either coordinate may still be
    /// null.
    /// </summary>
    Task<(decimal?, decimal?)?> GetCoordinatesAsync(string address, CancellationToken cancellationToken = default);
    /// <summary>
    /// Latitude and longitude are nullable, so an address can be cached without a position.
    /// </summary>
    Task SaveAsync(string displayAddress, decimal? latitude, decimal? longitude, CancellationToken cancellationToken = default);
}
