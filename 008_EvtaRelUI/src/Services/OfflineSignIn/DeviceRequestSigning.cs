using System.Security.Cryptography;

using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Sealing;

using ClientRequestSignature = Raldalio.Client.Offline.DeviceRequestSignature;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The one place that forms a <see cref="DeviceRequest"/> and puts the device key's signature on
/// it, rather than each caller assembling those lines the same way.
/// </summary>
internal static class DeviceRequestSigning
{
  public static async Task<(ClientRequestSignature Request, DeviceCheckEnding Ending)> SignAsync(
      string path, Guid deviceId, string nonce, byte[] body, ISigner signer, DateTime nowUtc, CancellationToken cancellationToken)
  {
    DeviceRequest request;
    try
    {
      // A request the core type rejects as malformed ends as Refused before any key is touched.
      request = DeviceRequest.Create("POST", path, nonce, body, deviceId, nowUtc);
    }
    catch (ArgumentException)
    {
      return (null, DeviceCheckEnding.Refused);
    }

    try
    {
      // Signing runs off the calling thread; the token only stops it from starting, not a
      // signature already underway.
      byte[] signature = await Task.Run(() => DeviceSignature.Sign(request, signer), cancellationToken)
          .ConfigureAwait(false);
      return (new ClientRequestSignature(nonce, DeviceRequest.FormatTime(request.TimeUtc),
          Convert.ToBase64String(signature)), DeviceCheckEnding.Answered);
    }
    // No device key has been made yet.
    catch (KeyUnwrapException ex) when (ex.Failure == SealFailure.KeyMissing)
    {
      // A missing key is told apart from other sealing failures so the caller can make one rather
      // than give up.
      return (null, DeviceCheckEnding.NoDeviceKey);
    }
    catch (Exception ex) when (ex is CryptographicException or InvalidOperationException)
    {
      // Any other cryptographic or state failure ends as NotSigned; exceptions of other types
      // still propagate.
      return (null, DeviceCheckEnding.NotSigned);
    }
  }

  /// <summary>The server sends the status name; the client reads it back without a case mismatch.</summary>
  public static bool TryStatus(string? text, out OfflineDeviceStatus status)
  {
    status = default;
    string? trimmed = text?.Trim();
    // The leading-letter check turns away numeric text such as "3", which Enum.TryParse would
    // otherwise accept, and IsDefined turns away combined or out-of-range values.
    return !string.IsNullOrEmpty(trimmed) && char.IsAsciiLetter(trimmed[0])
        && Enum.TryParse(trimmed, ignoreCase: true, out status)
        && Enum.IsDefined(status);
  }

  /// <summary>Returns the value as UTC; an unspecified kind is taken to be UTC already.</summary>
  public static DateTime Utc(DateTime value) => value.Kind switch
  {
    DateTimeKind.Utc => value,
    DateTimeKind.Local => value.ToUniversalTime(),
    _ => DateTime.SpecifyKind(value, DateTimeKind.Utc),
  };
}
