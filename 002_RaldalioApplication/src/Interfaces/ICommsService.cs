/*
 * Declares the messaging operations behind the comms pages. They cover sending to people and
 * following or stopping a send, test sends and Outlook copies, opt-outs, sender, domain and
 * text-account setup, invitation wording, letters, uploaded files, letterhead and signature, send
 * history, undeliverable messages, broadcasts and groups. Most calls return a small write or setup
 * result DTO rather than throwing. Two members have default bodies, so an implementation may leave
 * them out.
 */
using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Core.Comms;

namespace Raldalio.Application.Interfaces;

public interface ICommsService
{
    Task<CommsCentreDto> GetCentreAsync();

    /// <summary>
    /// Everyone the person could notify.
    /// </summary>
    Task<List<CommsPersonDto>> ListPeopleAsync();

    /// <summary>
    /// Returns the same result type that GetSendProgressAsync gives back for a send id.
    /// </summary>
    Task<CommsSendResultDto> SendAsync(SendCommsRequest request);

    /// <summary>How a send stands now.</summary>
    Task<CommsSendResultDto> GetSendProgressAsync(int id);

    /// <summary>
    /// Takes the same request as TestSendAsync but answers with Outlook copies instead of a test
    /// result.
    /// </summary>
    Task<CommsOutlookCopiesDto> TestOutlookAsync(TestCommsRequest request);

    Task<CommsTestResultDto> TestSendAsync(TestCommsRequest request);

    /// <summary>Stops a send that is still being worked through.</summary>
    Task<CommsWriteResultDto> StopSendAsync(int id);

    /// <summary>
    /// Outlook copies are looked up by send id, and ReportOutlookAsync names both the send and one
    /// message within it.
    /// </summary>
    Task<CommsOutlookCopiesDto> GetOutlookCopiesAsync(int sendId);
    Task<CommsWriteResultDto> ReportOutlookAsync(int sendId, int messageId, CommsOutlookResultRequest request);
    Task<CommsWriteResultDto> SetOptOutAsync(CommsOptOutRequest request);

    /// <summary>
    /// Every setup change below returns a CommsSetupResultDto, and adding, checking and removing a
    /// domain all take the same CommsDomainRequest.
    /// </summary>
    Task<CommsSetupDto> GetSetupAsync();
    Task<CommsSetupResultDto> SaveSenderAsync(SaveCommsSenderRequest request);
    Task<CommsSetupResultDto> AddDomainAsync(CommsDomainRequest request);
    Task<CommsSetupResultDto> CheckDomainAsync(CommsDomainRequest request);
    Task<CommsSetupResultDto> RemoveDomainAsync(CommsDomainRequest request);
    Task<CommsSetupResultDto> SaveTextAccountAsync(SaveCommsTextAccountRequest request);
    Task<InvitationWordingDto> GetInvitationWordingAsync();
    Task<InvitationWordingResultDto> SaveInvitationWordingAsync(SaveInvitationWordingRequest request);

    Task<CommsTestResultDto> TestInvitationWordingAsync(TestInvitationWordingRequest request);

    Task<List<CommsLetterDto>> ListLettersAsync();

    Task<CommsWriteResultDto> SaveLetterAsync(SaveCommsLetterRequest request);
    Task<CommsWriteResultDto> RemoveLetterAsync(int id);

    /// <summary>
    /// The content stream comes with its length and content type as separate arguments, and the
    /// kind decides what the file is for.
    /// </summary>
    Task<CommsFileUploadResultDto> UploadFileAsync(CommsFileKind kind, string fileName, string contentType, Stream content, long length);

    Task<CommsFileContentDto?> GetFileAsync(int id);

    /// <summary>
    /// The same DTO type is read here and written back through SaveLetterheadAsync, while printing
    /// uses its own DTO.
    /// </summary>
    Task<CommsLetterheadDto> GetLetterheadAsync();

    Task<CommsPrintLetterheadDto> GetPrintLetterheadAsync();
    Task<CommsWriteResultDto> SaveLetterheadAsync(CommsLetterheadDto request);

    /// <summary>
    /// Read and saved as the same CommsSignatureDto type.
    /// </summary>
    Task<CommsSignatureDto> GetSignatureAsync();

    Task<CommsWriteResultDto> SaveSignatureAsync(CommsSignatureDto request);

    Task<List<CommsSendRowDto>> ListSendsAsync();
    Task<CommsSendDetailDto?> GetSendAsync(int id);

    /// <param name="all">Whether to include messages already cleared</param>
    Task<List<CommsUndeliverableDto>> ListUndeliverableAsync(bool all = false);
    /// <summary>
    /// Broadcasts can be created, withdrawn and confirmed by id, and ListShowingBroadcastsAsync
    /// lists those currently showing.
    /// </summary>
    Task<CommsBroadcastsDto> ListBroadcastsAsync();
    Task<CommsBroadcastDetailDto?> GetBroadcastAsync(int id);

    Task<CommsWriteResultDto> CreateBroadcastAsync(NewBroadcastRequest request);
    Task<CommsWriteResultDto> WithdrawBroadcastAsync(int id);
    Task<List<CommsShowingBroadcastDto>> ListShowingBroadcastsAsync();
    Task<CommsWriteResultDto> ConfirmBroadcastAsync(int id);

    /// <summary>
    /// Groups are read, created, changed, tidied and deleted by id, and GetGroupPeopleAsync returns
    /// a nullable result.
    /// </summary>
    Task<List<CommsGroupDto>> ListGroupsAsync();
    Task<CommsGroupPeopleDto?> GetGroupPeopleAsync(int id);

    Task<CommsWriteResultDto> CreateGroupAsync(NewCommsGroupRequest request);

    Task<CommsWriteResultDto> ChangeGroupAsync(int id, ChangeCommsGroupRequest request);

    Task<CommsWriteResultDto> TidyGroupAsync(int id);

    Task<CommsWriteResultDto> DeleteGroupAsync(int id);

    /// <summary>
    /// An implementation that does not override this gives an empty list, so no reply rows appear.
    /// </summary>
    Task<List<ManagerToDoListRowDto>> GetReplyToDoListRowsAsync() => Task.FromResult(new List<ManagerToDoListRowDto>());

    /// <summary>
    /// Without an override this refuses with a message rather than throwing.
    /// </summary>
    Task<CommsWriteResultDto> ClearUndeliverableAsync(ClearUndeliverableRequest request)
        => Task.FromResult(CommsWriteResultDto.Refused("Clearing is not available."));
}
