/*
 * Stores screen load batches and reads them back over a number of days, filtered to one app when
 * app is not null.
 */
using Raldalio.Application.DTOs.Management;

namespace Raldalio.Application.Interfaces;

public interface IScreenLoadService
{
    Task<int> StoreAsync(ScreenLoadBatch batch, CancellationToken ct = default);

    Task<ScreenLoadReading> GetAsync(int days, string? app = null, CancellationToken ct = default);
}
