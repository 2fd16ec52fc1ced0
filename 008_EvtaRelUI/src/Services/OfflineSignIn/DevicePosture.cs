using Raldalio.Core.Offline;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// What can be told about the firmware root and the system drive on this device.
/// Nothing read here is a secret.
/// </summary>
public sealed record DevicePosture(
  TpmPosture Tpm,
  DiskPosture SystemDrive,
  HelloState Hello,
  RecallState Recall,
  LocalAdministratorState LocalAdministrator,
  DateTimeOffset ReadAtUtc)
{
  /// <summary>True only when the device meets what an enrolment relies on.</summary>
  public bool MeetsOfflineFloor =>
      Tpm is { State: TpmState.Ready, Version: TpmVersion.Tpm20 } &&
      SystemDrive.State == DiskProtection.On;

  /// <summary>
  /// Every indicator is unknown, so MeetsOfflineFloor is false for a posture made here; only the
  /// read time is real.
  /// </summary>
  public static DevicePosture UnknownAt(DateTimeOffset readAtUtc) =>
      new(TpmPosture.Unknown, DiskPosture.Unknown, HelloState.Unknown, RecallState.Unknown,
          LocalAdministratorState.Unknown, readAtUtc);
}

/// <summary>
/// Reads the posture; an indicator that cannot be read comes back as unknown.
/// </summary>
public interface IDevicePostureReader
{
  /// <summary>
  /// An indicator that cannot be read is reported as unknown rather than thrown, so a caller always
  /// gets a whole posture.
  /// </summary>
  Task<DevicePosture> ReadAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// A reader that reports everything unknown. For a build that cannot read the posture at all,
/// and in tests.
/// </summary>
public sealed class UnknownDevicePostureReader : IDevicePostureReader
{
  private readonly TimeProvider _clock;

  /// <summary>
  /// With no clock given, the system clock stamps the read; tests pass their own to fix the time.
  /// </summary>
  public UnknownDevicePostureReader(TimeProvider? clock = null) => _clock = clock ?? TimeProvider.System;

  public Task<DevicePosture> ReadAsync(CancellationToken cancellationToken = default) =>
      Task.FromResult(DevicePosture.UnknownAt(_clock.GetUtcNow()));
}
