using System;

namespace Raldalio.Core.Replay;

/// <summary>
/// What the worker's phone hears when it asks which reset of its own record a sign-in begins:
/// an epoch, none, or not known yet.
/// </summary>
public sealed record OfflineEpochRead(OfflineEpochState? Epoch, bool NotKnownYet,
    string? StartId = null)
{
    /// <summary>
    /// The answer was read, and no reset was begun.
    /// </summary>
    public static OfflineEpochRead None { get; } = new(null, NotKnownYet: false);

    /// <summary>
    /// This differs from None only in the flag, so NotKnownYet must be checked before a null Epoch
    /// is taken to mean no reset.
    /// </summary>
    public static OfflineEpochRead NotKnown { get; } = new(null, NotKnownYet: true);

    /// <summary>An answer that was read, with the epoch it began.</summary>
    public static OfflineEpochRead Of(OfflineEpochState? epoch, string? startId) =>
        new(epoch ?? throw new ArgumentNullException(nameof(epoch)),
            NotKnownYet: false, StartId: startId);
}
