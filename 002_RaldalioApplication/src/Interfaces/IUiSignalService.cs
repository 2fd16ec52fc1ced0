using Raldalio.Application.DTOs.Management;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The Design hub's capture/read service for desktop UI signals.
/// Outlives the MAUI client by design — the same data answers reviews and support
/// questions long after the device that produced it is gone.
/// </summary>
public interface IUiSignalService
{
    /// <summary>
    /// Stores one client's signals under the bearer's identity and returns how many
    /// rows were written. Fire-and-forget from the client's point of view, so this
    /// must never throw to vary its return: an empty or malformed batch is a no,
    /// not an error.
    /// </summary>
    Task<int> StoreAsync(UiSignalBatch batch, CancellationToken ct = default);

    /// <summary>
    /// The trailing-window reading. Read-only and tenant-scoped by routing — a viewer
    /// cannot ask for another tenant's signals no matter what they pass in.
    /// </summary>
    Task<UiSignalReading> GetAsync(int days, string? app = null, CancellationToken ct = default);
}
