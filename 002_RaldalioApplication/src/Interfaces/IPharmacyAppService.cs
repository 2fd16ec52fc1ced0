using Raldalio.Application.DTOs.Pharmacies;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The services the person at the pharmacy counter uses: the sitting's own
/// page and the back-office computer login. No login screen; the
/// person after a past starts the application and signs in, sets the
/// computer up and ends the sitting.
///
/// Signing the sitting in is its own rule, with
/// no code and no drawn driver's licence signature. A code is resent only
/// when the person asks; nothing is sent twice on its own, so every email
/// that goes out is answered for.
/// </summary>
public interface IPharmacyAppService
{
    /// <summary>What the badge in the corner reports, read from the sitting the request arrived on.</summary>
    Task<PharmacySittingDto> SittingAsync(CancellationToken ct = default);

    /// <summary>Asks for an account to open a tab under the sitting's pharmacy, and sends its code.</summary>
    Task<PharmacyAppResultDto> SubmitRequestAsync(PharmacyAccountRequest request, CancellationToken ct = default);

    /// <summary>Sends the account request's code again, on the person's asking.</summary>
    Task<PharmacyAppResultDto> ResendRequestCodeAsync(int requestId, CancellationToken ct = default);

    /// <summary>Asks for a code for an engagement already on the person's file.</summary>
    Task<PharmacyAppResultDto> VerifyRequestAsync(int requestId, PharmacyCodeRequest request, CancellationToken ct = default);

    /// <summary>Signs a person with an account in, with the password set to her account.
    /// The code following.</summary>
    Task<PharmacyAppResultDto> SignInAsync(PharmacyPersonSignIn request, CancellationToken ct = default);

    /// <summary>Signs the sitting in on the code read out.</summary>
    Task<PharmacySittingDto> ConfirmAsync(PharmacyPersonCode request, CancellationToken ct = default);

    /// <summary>Asks for a password reset from a computer not signed in.</summary>
    Task<PharmacyAppResultDto> AskPasswordResetAsync(PharmacyPasswordResetAsk request, CancellationToken ct = default);

    /// <summary>The code and the new password, from the same page as the ask.</summary>
    Task<PharmacyAppResultDto> ConfirmPasswordResetAsync(PharmacyPasswordResetConfirm request, CancellationToken ct = default);

    /// <summary>Ends the sitting, and the console and any login opening off it.</summary>
    Task EndAsync(CancellationToken ct = default);
}
