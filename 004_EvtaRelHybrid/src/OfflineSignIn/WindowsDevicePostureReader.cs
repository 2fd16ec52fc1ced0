/*
 * Gathers the TPM, system-drive encryption, Windows Hello, Recall and local administrator readings
 * into one DevicePosture stamped with the clock. ReadAsync starts all five readings before
 * awaiting any, so the wait lasts about as long as the slowest one. Settle turns each failure into
 * that reading's Unknown and logs it. Cancellation is the only exception let through to the
 * caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Logging;
using Windows.Security.Credentials;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>Reads this computer's posture out of the operating system.</summary>
/// <remarks>
/// One reader, one call, so everything that wants the posture reads it together.
///
/// Nothing here decides anything. A reading that fails comes back as Unknown rather than
/// as a refusal.
/// </remarks>
internal sealed class WindowsDevicePostureReader : IDevicePostureReader
{
    /// <summary>
    /// KeyCredentialManager.IsSupportedAsync() is not waited on longer than this.
    /// </summary>
    private static readonly TimeSpan HelloLimit = TimeSpan.FromSeconds(5);

    private readonly ILogger<WindowsDevicePostureReader> logger;
    /// <summary>
    /// A supplied TimeProvider replaces the system clock used for the posture's timestamp.
    /// </summary>
    private readonly TimeProvider _clock;

    public WindowsDevicePostureReader(ILogger<WindowsDevicePostureReader> logger,
                                      TimeProvider? clock = null)
    {
        this.logger = logger;
        _clock = clock ?? TimeProvider.System;
    }

    public async Task<DevicePosture> ReadAsync(CancellationToken cancellationToken = default)
    {
        // The synchronous native readers run on the thread pool, so they overlap with the
        // asynchronous ones.
        var tpm = Task.Run(TpmPresence.Read, cancellationToken);
        var disk = BitLockerReader.ReadSystemDriveAsync(cancellationToken);
        var hello = ReadHelloAsync(cancellationToken);
        var recall = Task.Run(RecallReader.Read, cancellationToken);
        var administrator = Task.Run(LocalAdministratorReader.Read, cancellationToken);

        // The timestamp is taken only after every reading has settled.
        return new DevicePosture(
            await Settle(tpm, TpmPosture.Unknown),
            await Settle(disk, DiskPosture.Unknown),
            await Settle(hello, HelloState.Unknown),
            await Settle(recall, RecallState.Unknown),
            await Settle(administrator, LocalAdministratorState.Unknown),
            _clock.GetUtcNow());
    }

    private async Task<HelloState> ReadHelloAsync(CancellationToken cancellationToken)
    {
        try
        {
            // IsSupportedAsync is capped at HelloLimit. If it runs past five seconds, WaitAsync
            // throws a TimeoutException, which the catch below turns into Unknown.
            bool supported = await KeyCredentialManager.IsSupportedAsync()
                                                       .AsTask(cancellationToken)
                                                       .WaitAsync(HelloLimit, cancellationToken);
            return supported ? HelloState.Set : HelloState.NotSet;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogInformation(ex, "Could not read whether Windows Hello is set up");
            return HelloState.Unknown;
        }
    }

    private async Task<T> Settle<T>(Task<T> reading, T unknown)
    {
        try
        {
            return await reading;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogInformation(ex, "A posture reading failed; it is reported as unknown");
            return unknown;
        }
    }
}
