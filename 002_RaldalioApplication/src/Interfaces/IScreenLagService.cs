/*
 * Stores screen lag batches and reads them back over a number of days, filtered to one app when
 * app is not null.
 */
using Raldalio.Application.DTOs.Management;

namespace Raldalio.Application.Interfaces;

public interface IScreenLagService
{
    Task<int> StoreAsync(ScreenLagBatch batch, CancellationToken ct = default);

    Task<ScreenLagReading> GetAsync(int days, string? app = null, CancellationToken ct = default);
}
