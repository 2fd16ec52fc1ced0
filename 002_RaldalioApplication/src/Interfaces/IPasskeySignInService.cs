using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Application.Interfaces;

/// <summary>The passkey orchestrator: when the computer may use the offline
/// copy in place of the server, and everything the computer does to keep and
/// spend it. Every passkey is "set up on the computer".</summary>
public interface IPasskeySignInService
{
    /// <summary>Storing a computer's first passkey. Refused when the account
    /// already has a working sign-in (a stolen computer or a stolen
    /// phone-made password must not add a passkey).</summary>
    Task<PhoneOutcome<PasskeyOptionsResponse>> SetUpOptionsAsync(DeviceCheckSession session, CancellationToken ct = default);

    /// <summary>Confirms the first passkey, or twice twenty-four hours later
    /// two more. Told to ask their phone for their password only when the
    /// change counter promises one is there to answer with.
    /// The answer is their current password OR a trusted phone's code:
    /// the code lands here too, so the phone path never has to
    /// wait out the twenty-four hours.</summary>
    Task<PhoneOutcome<ComputerSetUpResponse>> SetUpAsync(PasskeyAnswerRequest request, DeviceCheckSession session,
        string userAgent, CancellationToken ct = default);

    /// <summary>The day-to-day path: their passkey opens the local copy here,
    /// and only here. Returns null when the local copy is unreadable, and the
    /// caller falls back to the ordinary online password sign-in.</summary>
    Task<PhoneOutcome<PasskeyOptionsResponse>> SignInOptionsAsync(CancellationToken ct = default);
    /// <summary>
    /// Takes the answer to the options from SignInOptionsAsync. The user agent is passed in by the
    /// caller, so the service reads nothing from the request to learn which browser answered.
    /// </summary>
    Task<PhoneOutcome<ComputerSignInResponse>> SignInAsync(PasskeyAnswerRequest request, string userAgent,
        CancellationToken ct = default);

    /// <summary>The passkeys this one is on their way of, newest first.</summary>
    Task<PhoneOutcome<List<PasskeyDto>>> MineAsync(DeviceCheckSession session, CancellationToken ct = default);

    /// <summary>Takes one computer's passkeys away, refused when it would leave
    /// them with none they are still on their way to getting back.</summary>
    Task<PhoneOutcome<ComputerRemovedResponse>> RemoveAsync(Guid id, DeviceCheckSession session,
        CancellationToken ct = default);
}
