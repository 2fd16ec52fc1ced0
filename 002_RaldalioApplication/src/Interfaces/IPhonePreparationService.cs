using Raldalio.Application.DTOs.Access;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Preparing a phone ahead of time: staff make the account a
/// phone is to be made from, and the phone finds it on its own printed link
/// and takes its key and password off anyone's exercise book. Nothing about
/// the account changes after that until the company's next own sitting.
/// Run on the signed-in user's own database.
/// </summary>
public interface IPhonePreparationService
{
    /// <summary>Reserves the setup-code record and mints the token behind the
    /// link, or hands back an unexpired one for this account already made
    /// by this staff member. A second point of contact for the account finds
    /// the one of them the company made rather than a second one.
    /// Refusals are reported in the result, not thrown.</summary>
    Task<PreparePhoneResultDto> PrepareAsync(int userId, CancellationToken ct = default);

    /// <summary>Waited on by the screen that made it: every key the phone has
    /// finished keeping (not the not-yet-sent one) and each password it has
    /// is answered in one go, so two phones make the company two of them
    /// rather than one after another. Finished here is the copy
    /// being kept, not safe kept: the phone still acknowledges.</summary>
    Task<PhonePreparationStateDto> StateAsync(int userId, CancellationToken ct = default);

    /// <summary>What is shown closes the page the printed link waits on as
    /// well as the screen that is shown it. True where there was one
    /// to close, which is also the answer where the token is only a guess.</summary>
    Task<bool> CancelAsync(int userId, CancellationToken ct = default);
}
