using Raldalio.Application.DTOs.Forms;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Manager side of forms sending: turn the features on, send forms to people, resend or revoke what has gone out.
/// People never enter through this — what they see is the PeopleSide surface.
/// </summary>
public interface IFormSendingService
{
    /// <summary>
    /// Whether forms sending is on, as the manager page shows it.
    /// </summary>
    Task<FormsSendingStateDto> StateAsync();

    /// <summary>
    /// Turns the forms-sending features on or off and returns the resulting state.
    /// </summary>
    Task<FormsSendingStateDto> SetOnAsync(bool on);

    Task<List<NewStaffRowDto>> NewStaffAsync();

    /// <summary>
    /// Shows what would go out for a request without sending anything.
    /// </summary>
    Task<InvitePreviewDto> PreviewAsync(InviteRequest request);

    /// <summary>
    /// Null where the invitation is not found. Otherwise it shows what resending would send.
    /// </summary>
    Task<InvitePreviewDto?> PreviewAgainAsync(int invitationId);

    /// <summary>
    /// Null result means the address has nothing in Raldalio to tell — reported as a failure, never as delivered.
    /// </summary>
    Task<InviteResultDto> SendAsync(InviteRequest request);

    /// <summary>
    /// Null where there is no such invitation to send again.
    /// </summary>
    Task<InviteResultDto?> SendAgainAsync(int invitationId);

    /// <summary>
    /// Null where there is no such invitation. Otherwise it withdraws one that has already gone
    /// out.
    /// </summary>
    Task<InviteResultDto?> RevokeAsync(int invitationId);

    /// <summary>
    /// The messages sent so far under one invitation.
    /// </summary>
    Task<List<SentMessageDto>> MessagesAsync(int invitationId);

    /// <summary>First/next-client statement + help contacts — dropped into new-staff messages.</summary>
    Task<EmploymentSetupDto> EmploymentSetupAsync();

    /// <summary>Where orientation can be done at, to show the manager marking a form done.</summary>
    Task<List<InductionPlaceDto>> InductionPlacesAsync();

    /// <summary>
    /// What orientation has been done about a new-staff form — picked up from the worker's record where nothing was
    /// marked, so a new form isn't being filled out for somebody who already has one on record.
    /// </summary>
    Task<EmploymentRecordDto?> EmploymentRecordAsync(int invitationId);

    /// <summary>
    /// The preview for a complaint invitation, shown before SendComplaintAsync is called.
    /// </summary>
    Task<InvitePreviewDto> PreviewComplaintAsync(ComplaintInviteRequest request);

    Task<InviteResultDto> SendComplaintAsync(ComplaintInviteRequest request);
}
