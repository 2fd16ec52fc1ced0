using Raldalio.Application.DTOs.Management;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Where "how long did the screen take" persists — the server-reading page's
/// input.
/// </summary>
public interface ISittingHealthService
{
    /// <summary>
    /// Stores a batch of screen timings and returns a count; the readings below are drawn from what
    /// is stored here.
    /// </summary>
    Task<int> StoreSittingsAsync(SittingHealthBatch batch, CancellationToken ct = default);

    /// <summary>
    /// Store DB connection samples; <paramref name="network"/> names the
    /// connection the device reported, null when unknown.
    /// </summary>
    Task<int> StoreConnectionsAsync(ConnectionBatch batch, string? network,
        CancellationToken ct = default);

    /// <summary>
    /// Sittings over the last days; a null app reads every app, as with the month readings.
    /// </summary>
    Task<SittingHealthReading> GetSittingsAsync(int days, string? app = null,
        CancellationToken ct = default);

    /// <summary>
    /// Connection samples over the last days, with null app meaning every app, as for sittings.
    /// </summary>
    Task<ConnectionReading> GetConnectionsAsync(int days, string? app = null,
        CancellationToken ct = default);

    /// <summary>
    /// Folds sittings into month rows and prunes what is older than
    /// <paramref name="pruneCutoff"/>.
    /// </summary>
    Task<int> RollMonthsAsync(DateTime pruneCutoff, DateTime nowUtc,
        CancellationToken ct = default);

    /// <summary>Month-scale readings. `null` app = every app.</summary>
    Task<SpeedMonthReading> GetMonthsAsync(int months, string? app = null,
        CancellationToken ct = default);
}
