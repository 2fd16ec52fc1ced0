using Raldalio.Core.Offline;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The store revokes — the one path those four rows
/// reach, because no controller may reach them. The comparison
/// rule in writing: revocation is larger or missing, NEVER delayed.
/// </summary>
public interface IOfflineRevocation
{
    /// <summary>
    /// Each of these calls is how a change elsewhere reaches revocation; a revocation is applied or
    /// missing, never delayed, so callers must invoke it when the change happens.
    /// </summary>
    Task HolderEndedAsync(int userId, Guid? userAccountId, OfflineStatusReason why, CancellationToken ct = default);
    /// <summary>
    /// Termination being requested is a revocation trigger of its own, separate from the holder
    /// ending.
    /// </summary>
    Task TerminationRequestedAsync(int userId, Guid? userAccountId, CancellationToken ct = default);
    /// <summary>
    /// A saved position changes what every holder of that role may carry, so it is keyed by role,
    /// not by user.
    /// </summary>
    Task PositionSavedAsync(int roleId, CancellationToken ct = default);
    /// <summary>
    /// Several holders moved together are passed as one collection; an empty collection names no
    /// one.
    /// </summary>
    Task HoldersMovedAsync(System.Collections.Generic.IReadOnlyCollection<int> userIds, CancellationToken ct = default);
    /// <summary>
    /// Ends offline access that rested on a naming of this user.
    /// </summary>
    Task NamingEndedAsync(int userId, CancellationToken ct = default);
    /// <summary>
    /// The organisation narrowing its scope revokes for the reason given.
    /// </summary>
    Task OrganisationNarrowedAsync(OfflineNarrowing why, CancellationToken ct = default);
}
