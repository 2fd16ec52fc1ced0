using Raldalio.Application.DTOs.Forms;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Manager side of the new-staff form: review what a new employee stated, check their pay in the bank, and act on
/// the record. The form itself is answered by the person out on their own account — the app has no link to their
/// bank once they reach the review.
/// </summary>
public interface IFormNewStaffService
{
    /// <summary>
    /// Null where there is no invitation. The review shows what the new employee stated on the
    /// form.
    /// </summary>
    Task<NewStaffReviewDto?> ReviewAsync(int invitationId);

    /// <summary>
    /// The manager checks the new person's pay in the bank, because the app has no link to their
    /// bank once the form reaches review.
    /// </summary>
    Task<InviteResultDto> CheckBankAsync(int invitationId, string account);

    /// <summary>
    /// Makes a person from the answered form. notTheSame is false by default, so the caller must
    /// pass true explicitly to go ahead when the form seems to match someone already on record.
    /// </summary>
    Task<InviteResultDto> CreateAsync(int invitationId, bool notTheSame = false);

    /// <summary>
    /// Acts on the record using the manager's chosen values from the request.
    /// </summary>
    Task<InviteResultDto> ApplyAsync(int invitationId, ApplyNewStaffRequest request);

    /// <summary>
    /// Closes the invitation without making a person from it.
    /// </summary>
    Task<InviteResultDto> NotHiredAsync(int invitationId);

    /// <summary>
    /// Answered new-staff forms with no person behind them, for the manager to move an answer into an existing person.
    /// </summary>
    Task<List<PendingPayrollFormDto>> PendingAsync(string? name, string? email);

    /// <summary>
    /// The answered values, for the manager to move into an existing person.
    /// </summary>
    Task<PayrollFormValuesDto> ValuesAsync(int invitationId);

    /// <summary>
    /// Moves the answer into the given existing person, as the alternative to CreateAsync for a
    /// form listed by PendingAsync.
    /// </summary>
    Task<InviteResultDto> LinkAsync(int invitationId, int personId);
}
