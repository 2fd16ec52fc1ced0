using System.Text;
using System.Text.Json;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Client.Offline;
using Raldalio.Core;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client;

/// <summary>Signs a body destined for a phone enrolment or sign-in route. The route is part of what
/// is signed, so a body signed for one route never passes for another.</summary>
public sealed class PhoneSignedRequest
{
    /// <summary>
    /// Private so that every instance comes from Prepare, where the body bytes and the hash in the
    /// request are produced from the same serialization.
    /// </summary>
    private PhoneSignedRequest(byte[] body, DeviceRequest request)
    {
        Body = body;
        Request = request;
    }

    /// <summary>The exact bytes of the body. Sign these bytes and send them, so the server hashes
    /// the same ones the key signed.</summary>
    public byte[] Body { get; }

    /// <summary>The route, timestamp, nonce and body hash the server reads. Not a signature.</summary>
    public DeviceRequest Request { get; }

    /// <summary>The bytes the phone signs: the request's canonical form.</summary>
    public byte[] ToSign => Encoding.UTF8.GetBytes(Request.Canonical);

    /// <summary>
    /// Each factory pairs one body type with one route. A new route needs its own factory so the
    /// path that is signed matches the path the body is posted to.
    /// </summary>
    public static PhoneSignedRequest Enrol(Guid phoneId, string nonce, PhoneEnrolRequest body, DateTime signedAtUtc) =>
        Prepare(PhoneSignInRoutes.Enrol(phoneId), phoneId, nonce, body, signedAtUtc);

    public static PhoneSignedRequest SignIn(Guid phoneId, string nonce, PhoneSignInRequest body, DateTime signedAtUtc) =>
        Prepare(PhoneSignInRoutes.SignIn(phoneId), phoneId, nonce, body, signedAtUtc);

    public static PhoneSignedRequest BiometricSignIn(Guid phoneId, string nonce, PhoneBiometricSignInRequest body, DateTime signedAtUtc) =>
        Prepare(PhoneSignInRoutes.BiometricSignIn(phoneId), phoneId, nonce, body, signedAtUtc);

    public static PhoneSignedRequest RegisterBiometric(Guid phoneId, string nonce, PhoneBiometricRegisterRequest body, DateTime signedAtUtc) =>
        Prepare(PhoneSignInRoutes.Biometric(phoneId), phoneId, nonce, body, signedAtUtc);

    /// <summary>
    /// The remove calls have no fields of their own, but they still send an empty
    /// PhoneRemoveRequest so that a body is serialized, hashed and signed like every other route.
    /// </summary>
    public static PhoneSignedRequest RemoveBiometric(Guid phoneId, string nonce, DateTime signedAtUtc) =>
        Prepare(PhoneSignInRoutes.BiometricRemove(phoneId), phoneId, nonce, new PhoneRemoveRequest(), signedAtUtc);

    public static PhoneSignedRequest ChangePin(Guid phoneId, string nonce, PhoneChangePinRequest body, DateTime signedAtUtc) =>
        Prepare(PhoneSignInRoutes.Pin(phoneId), phoneId, nonce, body, signedAtUtc);

    public static PhoneSignedRequest ArmOffline(Guid phoneId, string nonce, PhoneArmOfflineRequest body, DateTime signedAtUtc) =>
        Prepare(PhoneSignInRoutes.Offline(phoneId), phoneId, nonce, body, signedAtUtc);

    public static PhoneSignedRequest Remove(Guid phoneId, string nonce, DateTime signedAtUtc) =>
        Prepare(PhoneSignInRoutes.Remove(phoneId), phoneId, nonce, new PhoneRemoveRequest(), signedAtUtc);

    /// <summary>Both halves of one request, together: the bytes that were signed and the header that
    /// carries them. A call taking the two can sign one and send the other.</summary>
    public PhoneSignedBody Signed(ReadOnlySpan<byte> signature) => new(
        Body,
        new DeviceRequestSignature(
            Request.Nonce,
            DeviceRequest.FormatTime(Request.TimeUtc),
            Convert.ToBase64String(signature)));

    /// <summary>
    /// The serialized bytes are kept and reused. If the body were serialized again at send time, a
    /// change in property order or escaping would give bytes that no longer match the signed hash.
    /// </summary>
    private static PhoneSignedRequest Prepare<T>(
        string path, Guid phoneId, string nonce, T body, DateTime signedAtUtc)
    {
        var canonical = JsonSerializer.SerializeToUtf8Bytes(body, Json);
        // A Local or Unspecified time is converted before it is signed. Note that ToUniversalTime
        // treats Unspecified as local time.
        var time = signedAtUtc.Kind == DateTimeKind.Utc ? signedAtUtc : signedAtUtc.ToUniversalTime();

        return new PhoneSignedRequest(canonical, DeviceRequest.Create("POST", path, nonce, canonical, phoneId, time));
    }

    /// <summary>
    /// Web defaults use camelCase names. Changing these options changes the bytes and therefore the
    /// hash, so the phone and the server must serialize the same way.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
}
