using Raldalio.Core.Replay;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Reads the database clock for the check-in attempt limits (offline check-ins model,
/// section 5). Anonymous and charges nothing: the reading is an input, never an outcome,
/// so the transport refusals a listener paid for profile 1's version-one attempt are not
/// part of it and spend nothing here. The reading is taken once, against the still-open
/// replay recorder, and SAVED in a replay file like any other input — so replay
/// reproduces the limits against the same instant. Live defects (the column is missing or
/// the role cannot see it) propagate: the listener's bare catch fails the attempt closed.
/// </summary>
public interface IOfflineEpoch
{
    /// <summary>
    /// A single reading of the database clock, taken once per attempt and saved with the replay so
    /// a replay meets the same limits; read faults are passed to the caller.
    /// </summary>
    Task<OfflineEpochRead> ReadAsync(CancellationToken cancellationToken = default);
}
