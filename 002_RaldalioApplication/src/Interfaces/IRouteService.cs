/*
 * Looks up Route values from JourneyRules for batches of (FromOwner, ToOwner) pairs, keyed by
 * those tuples. Tuples compare by value, so (3, 7) and (7, 3) are distinct keys.
 */
using static Raldalio.Core.Roster.JourneyRules;

namespace Raldalio.Application.Interfaces;

public interface IRouteService
{
    Task<Dictionary<(int FromOwner, int ToOwner), Route>> RoutesAsync(
        IReadOnlyCollection<(int FromOwner, int ToOwner)> pairs,
        CancellationToken ct = default);

    Task<Dictionary<(int FromOwner, int ToOwner), Route>> RoutesOnceAsync(
        IReadOnlyCollection<(int FromOwner, int ToOwner)> pairs,
        CancellationToken ct = default);
}
