using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The phone sign-in core -- the enrolment ritual, sign-in, PIN change and
/// biometric. The endpoint that calls it is anonymous and the tenant is
/// chosen by the path, so it opens its own tenant scope, carrying no user. Working
/// from the phone id (or the browser's challenge) keeps the screen unsure whether
/// the number is even registered.
/// </summary>
public interface IPhoneSignInService
{
    /// <summary>Step one: the device's challenge for the (scope, direction) it names.</summary>
    Task<PhoneOutcome<PhoneChallengeResponse>> ChallengeAsync(Guid phoneId, DeviceCheckSession session, CancellationToken ct = default);

    /// <summary>Step two: a signed enrolment payload, opening a confirmation code.</summary>
    Task<PhoneOutcome<PhoneEnrolResponse>> EnrolAsync(Guid phoneId, SignedDeviceRequest request, CancellationToken ct = default);

    /// <summary>Step one from the browser, with the administrator's one-time set-up pass -- the move out of the enrolment gap.</summary>
    Task<PhoneOutcome<PhoneChallengeResponse>> ChallengeForSetUpAsync(Guid phoneId, string setUpPass, CancellationToken ct = default);

    /// <summary>Step two with the pass, opening the enrolment code or, where close none,
    /// confirming at once -- the move out of the enrolment gap.</summary>
    Task<PhoneOutcome<PhoneEnrolResponse>> EnrolWithPassAsync(Guid phoneId, SignedDeviceRequest request, string setUpPass, CancellationToken ct = default);

    /// <summary>One step: open the session the PIN earns, or wear off an offline day.</summary>
    Task<PhoneOutcome<PhoneSignInResponse>> SignInAsync(Guid phoneId, SignedDeviceRequest request, string userAgent, CancellationToken ct = default);

    /// <summary>Change the PIN from signed in -- the proof for the OLD one.</summary>
    Task<PhoneOutcome<PhonePinChangedResponse>> ChangePinAsync(Guid phoneId, SignedDeviceRequest request, CancellationToken ct = default);

    /// <summary>Register biometric sign-in on a signed-in phone (201 when new).</summary>
    Task<PhoneOutcome<PhoneBiometricRegisteredResponse>> RegisterBiometricAsync(Guid phoneId, SignedDeviceRequest request, CancellationToken ct = default);

    /// <summary>Take it off from signed in.</summary>
    Task<PhoneOutcome<PhoneBiometricRemovedResponse>> RemoveBiometricAsync(Guid phoneId, SignedDeviceRequest request, CancellationToken ct = default);

    /// <summary>One step instead of a PIN: open the session the BIOMETRIC earns.
    /// The signed invitation's client_type and user agent attach to the session as
    /// the PIN path's do. Anything amiss reads as Invalid (THE LOGIN TEST holds).</summary>
    Task<PhoneOutcome<PhoneSignInResponse>> BiometricSignInAsync(Guid phoneId, SignedDeviceRequest request, string userAgent, CancellationToken ct = default);

    /// <summary>Remove this phone -- ending every session it runs and deleting its undrained actions (Unlinked).</summary>
    Task<PhoneOutcome<PhoneRemovedResponse>> RemoveAsync(Guid phoneId, SignedDeviceRequest request, CancellationToken ct = default);

    /// <summary>Arm offline working from the server after a score-backed failure -- a one-time allowance.</summary>
    Task<PhoneOutcome<PhoneOfflineGrant>> ArmOfflineAsync(Guid phoneId, SignedDeviceRequest request, CancellationToken ct = default);
}
