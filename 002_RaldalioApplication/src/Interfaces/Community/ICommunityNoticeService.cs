/*
 * Declares the viewer's notices: a list, read, open and acknowledge steps and an appeal, all
 * addressed by int notice id, plus a badge pulse.
 */
using Raldalio.Application.DTOs.Community;

namespace Raldalio.Application.Interfaces.Community;

public interface ICommunityNoticeService
{
    Task<CommunityNoticesDto> ListAsync();
    Task<CommunityResultDto> MarkReadAsync(int noticeId);
    Task<CommunityResultDto> OpenAsync(int noticeId);
    Task<CommunityResultDto> AcknowledgeAsync(int noticeId);
    Task<CommunityResultDto> AppealAsync(int noticeId, SendAppealRequest request);
    /// <summary>Cheap unread pulse for the shell badge and active-tab refresh.</summary>
    Task<CommunityPulseDto> GetPulseAsync();
}
