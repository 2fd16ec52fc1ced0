using Raldalio.Application.DTOs.Forms;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Manager side of the update-my-details form: review what a person asked to change and accept or refuse it.
/// </summary>
public interface IFormChangeService
{
    /// <summary>
    /// Null where no record exists for the id. Gives the manager what the person asked to change,
    /// for accepting or refusing.
    /// </summary>
    Task<FormChangeReviewDto?> ReviewAsync(int recordId);

    /// <summary>
    /// Checks the given bank account against the record before a change is accepted. The result
    /// reports the outcome of the check.
    /// </summary>
    Task<FormMoveResultDto> CheckBankAsync(int recordId, string account);
}
