using Raldalio.Application.DTOs.Auth;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The server's only question for a phone signs in at login: <b>what</b> it manages
/// is account by account, and the answer is case by case, so no list of them
/// exists to be asked. Redeemed before anyone is signed in,
/// because someone is not signed in at all at that point.
/// </summary>
public interface IPhoneSetupCodeRedeemer
{
    /// <summary>The server does not know the code means, so the names do not
    /// either: the account is named by what the company has it as, what the
    /// screen says in caps is what is printed on the letter.
    /// A link names the phone once a staff member has chosen it, and no one
    /// may sign in without his doing so.</summary>
    Task<PhoneOutcome<PhoneSetupCodeResponse>> RedeemAsync(string code, string? address,
        CancellationToken ct = default);

    /// <summary>Must run where this tenant's connection is the account's
    /// own, not where the phone is standing, since the letter makes
    /// the phone so that neither of those is ambiguous before it runs.
    /// Lets are not remembered: a change of it moves the
    /// gate, and a phone made under the old gate was made without it, so
    /// no drive outlasts the answer and the phone is made again.</summary>
    Task<PhoneRefusal> PasswordRefusalAsync(Guid tenantId, CancellationToken ct = default);
}
