namespace Raldalio.Application.Interfaces;

/// <summary>
/// The bit of trust between a USB drive and a cloud service:
/// a Firebase registration token, kept as the phone's standing push signature.
/// The server neither has nor keeps a token of its own, it keeps, per phone, one
/// <b>anchor</b>: a hash of what issued at setup and a hash of what the phone can
/// prove later, so re-registering only TAKES OVER on the same anchor (52.53.3.3.b). Redeemed by the
/// anchor, not by the firebase key (the key is the thing that rotates). A platform the firebase
/// token turns out to be for is yielded, never assumed (52.53.3.3.c). Kept in the account's own
/// database, and anchored to its tenant, so it stops being honoured the day
/// the tenant is no longer fully integrated.
/// </summary>
public interface IPhonePushTokenService
{
    /// <summary>
    /// Takes only the Firebase token. Which phone it belongs to comes from the request context, and
    /// re-registering takes over only on the same anchor.
    /// </summary>
    Task<PhonePushTokenAnswer> SetAsync(string token, CancellationToken ct = default);

    /// <summary>True everywhere the phone did say. True also where it did
    /// not, which is the same answer the phone gets if its token turns
    /// out to have been already gone.</summary>
    Task<bool> ForgetAsync(CancellationToken ct = default);
}
