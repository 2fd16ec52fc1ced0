using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline;

/// <summary>
/// The device signing key a signing flow signs with.
/// </summary>
public interface IDeviceSignerSource
{
    /// <summary>
    /// The key this device signs with, or <c>null</c> when there is none.
    /// </summary>
    Task<ISigner?> CurrentAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// Never signs.
/// </summary>
public sealed class NoDeviceSignerSource : IDeviceSignerSource
{
    /// <summary>
    /// Null means this device has no signing key.
    /// </summary>
    public Task<ISigner?> CurrentAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<ISigner?>(null);
}
