using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Auth;

/// <summary>First half of the signed-request proof-of-possession: the server gives a fresh nonce,
/// which the phone then signs with its private key.</summary>
public sealed record PhoneChallengeResponse(string Nonce, DateTime ServerUtc, DateTime ExpiresUtc);

/// <summary>
/// Replaces is nullable and defaults to null, so an enrolment that supersedes nothing can leave it
/// out.
/// </summary>
public sealed record PhoneEnrolRequest(
    string PublicKey,   // base64 X.509 SPKI
    string DeviceName, string Model, string OsVersion, string AppVersion,
    string KeyStorage,  // "StrongBox" | "TPM" | "Software"
    string Pin,
    Guid? Replaces = null); // optional: an older phone-bound credential this one supersedes

/// <summary>
/// Replaced is an array rather than a single id, so a response may list several superseded
/// credentials or none.
/// </summary>
public sealed record PhoneEnrolResponse(
    Guid PhoneId, DateTime EnrolledAt,
    Guid UserAccountId, string SignInName, string FirstName, Guid TenantId, string TenantName,
    Guid[] Replaced);

/// <summary>
/// Sign-in carries only the PIN, app version and an optional offline wrong-PIN count, with no key
/// or nonce, so the proof of possession must travel outside this record.
/// </summary>
public sealed record PhoneSignInRequest(
    string Pin,
    string? AppVersion = null,
    int? OfflineWrongPins = null);                     // phone-claimed wrong-PIN streak while OFFLINE

public sealed record PhoneBiometricRegisterRequest(
    string Pin,            // proof of presence — the biometric-or-PIN gate
    string PublicKeySpki); // base64 — a dedicated key, distinct from the auth key

public sealed record PhoneBiometricRegisteredResponse(DateTime SetAt);

public sealed record PhoneBiometricRemovedResponse(bool WasOn);
