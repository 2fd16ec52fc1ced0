namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Which vault an offline-sign-in key belongs to: the
/// (<paramref name="TenantId"/>, <paramref name="AccountId"/>) pair.
/// </summary>
public readonly record struct VaultAccount(Guid TenantId, Guid AccountId);

/// <summary>
/// The result of a vault operation that has no value beyond success, exposed alongside its
/// failure category. See <see cref="VaultResult{T}"/>.
/// </summary>
public class VaultResult
{
  /// <summary><see cref="VaultError.None"/> when <see cref="Succeeded"/>.</summary>
  public VaultError Error { get; }

  /// <summary>
  /// Success is defined only by the error, so WindowsCode and RetryAt carry meaning only on a
  /// failure.
  /// </summary>
  public bool Succeeded => Error == VaultError.None;

  /// <summary>
  /// The platform's own code for a failure, kept on the result.
  /// </summary>
  public int? WindowsCode { get; }

  /// <summary>
  /// When the operation may be tried again, if the failure reports it.
  /// </summary>
  public DateTimeOffset? RetryAt { get; }

  private protected VaultResult(VaultError error, int? windowsCode, DateTimeOffset? retryAt)
  {
    Error = error;
    WindowsCode = windowsCode;
    RetryAt = retryAt;
  }

  /// <summary>
  /// A failure must name a reason; passing VaultError.None throws, so Ok is the only way to make a
  /// success.
  /// </summary>
  public static VaultResult Fail(VaultError error, int? windowsCode = null, DateTimeOffset? retryAt = null) =>
      new(CheckedFailure(error), windowsCode, retryAt);

  /// <summary>
  /// Shared with the typed result so both Fail overloads reject None the same way.
  /// </summary>
  private protected static VaultError CheckedFailure(VaultError error)
  {
    if (error == VaultError.None)
      throw new ArgumentOutOfRangeException(nameof(error), "A failure needs a reason.");
    return error;
  }

  /// <summary>
  /// One shared instance serves every untyped success; the result is immutable, so sharing it is
  /// harmless.
  /// </summary>
  public static VaultResult Ok { get; } = new(VaultError.None, null, null);
}

/// <summary>
/// Like <see cref="VaultResult"/> with a value attached on success. <see cref="Value"/> is only
/// meaningful when <see cref="VaultResult.Succeeded"/> is true.
/// </summary>
public sealed class VaultResult<T> : VaultResult
{
  private VaultResult(VaultError error, T? value, int? windowsCode, DateTimeOffset? retryAt)
      : base(error, windowsCode, retryAt) =>
      Value = value;

  public T? Value { get; }

  /// <summary>
  /// Only this factory sets a value; every failure carries default for Value.
  /// </summary>
  public static VaultResult<T> Success(T value) => new(VaultError.None, value, null, null);

  /// <summary>
  /// Hides the base Fail so a typed caller gets a typed result, with the same None check.
  /// </summary>
  public new static VaultResult<T> Fail(VaultError error, int? windowsCode = null, DateTimeOffset? retryAt = null) =>
      new(CheckedFailure(error), default, windowsCode, retryAt);

  /// <summary>Lift an existing failure to a typed result, keeping its whole detail.</summary>
  public static VaultResult<T> From(VaultResult failure) => Fail(failure.Error, failure.WindowsCode, failure.RetryAt);
}

/// <summary>
/// Device-derived key material, kept behind this boundary so the device key, the PIN wrapping and
/// the signing primitive can move behind one interface without changing a caller.
///
/// Failure is a value, not an exception.
/// </summary>
public interface IKeyVault
{
  Task<VaultResult<byte[]>> EnsureDeviceKeyAsync(CancellationToken cancellationToken = default);
  Task<VaultResult<byte[]>> GetDevicePublicKeyAsync(CancellationToken cancellationToken = default);
  /// <summary>
  /// Signs the data as given, unlike SignDigestWithDeviceKeyAsync, which takes a digest already
  /// computed.
  /// </summary>
  Task<VaultResult<byte[]>> SignWithDeviceKeyAsync(byte[] data, CancellationToken cancellationToken = default);

  /// <summary>
  /// Signs a digest the server computed. <paramref name="sha256Digest"/> is the 32
  /// bytes as the server sent them, not the request it describes.
  /// </summary>
  Task<VaultResult<byte[]>> SignDigestWithDeviceKeyAsync(byte[] sha256Digest, CancellationToken cancellationToken = default);

  Task<VaultResult> DeleteDeviceKeyAsync(CancellationToken cancellationToken = default);

  /// <summary>
  /// Keys are per VaultAccount, so the same account id under two tenants holds two separate keys.
  /// </summary>
  Task<VaultResult<byte[]>> CreatePinKeyAsync(VaultAccount account, PinSecret pin, CancellationToken cancellationToken = default);
  Task<VaultResult<byte[]>> GetPinPublicKeyAsync(VaultAccount account, CancellationToken cancellationToken = default);

  Task<VaultResult<byte[]>> UnwrapAsync(VaultAccount account, byte[] ciphertext, PinSecret pin, CancellationToken cancellationToken = default);
  Task<VaultResult> DeletePinKeyAsync(VaultAccount account, CancellationToken cancellationToken = default);
}

/// <summary>
/// A vault for a device without a key store: every operation reports that as a failure rather
/// than throwing from it.
/// </summary>
public sealed class UnavailableKeyVault : IKeyVault
{
  /// <summary>
  /// One failure, NoTpm, stands for every operation, so callers handle a missing key store in a
  /// single place.
  /// </summary>
  private static Task<VaultResult<byte[]>> None()
    => Task.FromResult(VaultResult<byte[]>.Fail(VaultError.NoTpm));

  public Task<VaultResult<byte[]>> EnsureDeviceKeyAsync(CancellationToken cancellationToken = default)
      => None();

  public Task<VaultResult<byte[]>> GetDevicePublicKeyAsync(CancellationToken cancellationToken = default)
      => None();

  public Task<VaultResult<byte[]>> SignWithDeviceKeyAsync(byte[] data, CancellationToken cancellationToken = default)
      => None();

  public Task<VaultResult<byte[]>> SignDigestWithDeviceKeyAsync(byte[] sha256Digest, CancellationToken cancellationToken = default)
      => None();

  /// <summary>
  /// Even a delete fails here rather than reporting success, since there is no key store to delete
  /// from.
  /// </summary>
  public Task<VaultResult> DeleteDeviceKeyAsync(CancellationToken cancellationToken = default)
      => Task.FromResult(VaultResult.Fail(VaultError.NoTpm));

  public Task<VaultResult<byte[]>> CreatePinKeyAsync(VaultAccount account, PinSecret pin, CancellationToken cancellationToken = default)
      => None();

  public Task<VaultResult<byte[]>> GetPinPublicKeyAsync(VaultAccount account, CancellationToken cancellationToken = default)
      => None();

  public Task<VaultResult<byte[]>> UnwrapAsync(VaultAccount account, byte[] ciphertext, PinSecret pin, CancellationToken cancellationToken = default)
      => None();

  public Task<VaultResult> DeletePinKeyAsync(VaultAccount account, CancellationToken cancellationToken = default)
      => Task.FromResult(VaultResult.Fail(VaultError.NoTpm));
}
