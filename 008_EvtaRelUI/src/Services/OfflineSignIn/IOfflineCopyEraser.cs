namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Asked to erase this device's local sign-in data for an account.
/// <para>
/// Returned <c>false</c> means the local data could not be erased.
/// </para>
/// </summary>
public interface IOfflineCopyEraser
{
  /// <summary>
  /// The reason lets an implementation treat one cause of erasure differently from another.
  /// </summary>
  Task<bool> EraseCopyAsync(VaultAccount account, OfflineEraseReason reason, CancellationToken cancellationToken = default);
}

/// <summary>The no-op eraser used until the local store is on the device.</summary>
public sealed class NoOfflineCopyEraser : IOfflineCopyEraser
{
  /// <summary>
  /// Reports success even though nothing is erased, so callers go on as if the data were removed.
  /// </summary>
  public Task<bool> EraseCopyAsync(VaultAccount account, OfflineEraseReason reason, CancellationToken cancellationToken = default)
      => Task.FromResult(true);
}
