using Raldalio.Application.DTOs.Auth;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The phone's side of preparing a phone ahead of time: taking
/// the token the login screen found in the link, and at the last answering its
/// code and naming its password to be kept. Both run in the account's
/// database; the token is a clue which, the way the phone-setup codes
/// are, and not a place to look.
/// </summary>
public interface IPhonePreparationRedeemer
{
    /// <summary>By token. Claims nothing and keeps nothing, unlike the code
    /// screen: the thing the staff member handed over is the code, not the
    /// token. Wrong token is deliberately the same answer as none at all.</summary>
    Task<PhonePrepareTakeResponse> TakeAsync(PhonePrepareTakeRequest request, string? address,
        CancellationToken ct = default);

    /// <summary>Waited on by the thing displaying it, always by token. The
    /// account's database may be nobody's default database, but the pending
    /// work is what the token led to in it, so it is read there.
    /// </summary>
    Task<PhonePrepareStatusResponse> StatusAsync(string token, string? address,
        CancellationToken ct = default);

    /// <summary>Marks an online code record's <c>SendKey</c> flag,
    /// the one thing the whole feature turns on, and never anything
    /// else about it, by token. <see cref="PhonePrepareSendResponse.Sent"/>
    /// distinguishes "sent" from "was already in flight"; both are
    /// an answer, not an error.</summary>
    Task<PhonePrepareSendResponse> SendKeyAsync(string token, string? address, CancellationToken ct = default);

    /// <summary>The phone's last call on a preparation: makes sure a code
    /// record (creating one this time if the work is not there at all),
    /// has the phone's key, and keeps its password to be set.
    /// The staff member's own request is where this fails
    /// see <see cref="IPhonePreparationService.PrepareAsync"/>, because
    /// nothing is waiting to receive a refusal there.</summary>
    Task<PhonePrepareActivateResponse> ActivateAsync(PhonePrepareActivateRequest request, string? address,
        CancellationToken ct = default);
}
