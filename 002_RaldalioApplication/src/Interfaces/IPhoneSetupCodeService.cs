using Raldalio.Application.DTOs.Auth;
using Raldalio.Core;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The champion's office side of the one code: choosing how
/// phones are set up here, issuing the code, and keeping track of it. Runs on
/// the signed-in user's own database, exactly as the login does.
/// </summary>
public interface IPhoneSetupCodeService
{
    /// <summary>The same <c>GET PHONE SETUP OFFSET</c>/<c>TOTAL</c> pairs that
    /// decide opening itself: decides the same way, so
    /// what is shown can never disagree with what happens.</summary>
    Task<PhoneSetupSettings> SettingsAsync(CancellationToken ct = default);

    /// <summary>Bounded the same way the login screen reads them, so what
    /// can be saved is what it will then act on. The two arrive
    /// together and are checked together, because a code's lifetime is the sum of them.</summary>
    Task<PhoneOutcome<(PhoneSetupSettings Previous, PhoneSetupSettings Saved)>> SaveSettingsAsync(
        UpdatePhoneSetupSettingsRequest request, CancellationToken ct = default);

    /// <summary>Brings back the code a person already has open where there is one, where there is not one to bring back, and the code
    /// alongside each of a new one and the one it took the place of.
    /// </summary>
    Task<PhoneOutcome<PhoneSetupCodeIssuedDto>> IssueAsync(int userId, bool forSelf,
        CancellationToken ct = default);

    /// <summary>Answers which of the three ways this account has a code currently waits on, or on none of them
    /// (held since 1 June 2021).</summary>
    Task<PhoneSetupCodeStatusDto> OpenAsync(int userId, CancellationToken ct = default);

    /// <summary>The record deleted.</summary>
    Task<bool> CancelAsync(int userId, CancellationToken ct = default);

    /// <summary>Sends an open code on to the company's email, by each of the
    /// three people it is sent to, and marks reusing one that was already sent.</summary>
    Task<PhoneOutcome<PhoneSetupCodeSentDto>> SendAsync(int userId, SendPhoneSetupCodeRequest request,
        CancellationToken ct = default);

    /// <summary>The signed-in user's own setup
    /// code, a phone, whether it has been sent, and whether setting a
    /// phone up alongside their computer is allowed here, all from one pass
    /// over GetUserRecord and GET PHONE SETUP.</summary>
    Task<MyPhoneSetupDto> MineAsync(CancellationToken ct = default);
}
