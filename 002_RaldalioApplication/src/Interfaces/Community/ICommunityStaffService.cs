/*
 * Declares the staff moderation contract, grouped into reports, rooms, host changes, the audit
 * log, appeals, sent notices, moderator assignment and community settings. Reads of a single
 * report, room, room message page, reported chat, appeal or sent notice return nullable DTOs, so
 * callers must handle null. List reads and actions return non-nullable types.
 */
using Raldalio.Application.DTOs.Community;

namespace Raldalio.Application.Interfaces.Community;

public interface ICommunityStaffService
{
    Task<CommunityStaffOverviewDto> GetOverviewAsync();

    /// <summary>
    /// Every filter is nullable, so status, reason and room id can each be left open.
    /// </summary>
    Task<CommunityReportListDto> ListReportsAsync(string? status, string? reason, int? roomId);
    Task<CommunityReportDetailDto?> GetReportAsync(int id);

    Task<CommunityResultDto> ActOnReportAsync(int id, CommunityReportActionRequest request);
    Task<CommunityResultDto> AddReportNoteAsync(int id, CommunityStaffNoteRequest request);
    Task<CommunityResultDto> ReopenReportAsync(int id);
    /// <summary>
    /// Keyed by report id, not chat id, so a chat is read here through the report that points at
    /// it.
    /// </summary>
    Task<CommunityDirectReviewDto?> ReadReportedChatAsync(int reportId);

    Task<CommunityStaffRoomListDto> ListRoomsAsync();
    Task<CommunityStaffRoomDetailDto?> GetRoomAsync(int id);
    /// <summary>
    /// Pages backward only, by beforeId and limit. The viewer's room read also takes afterId.
    /// </summary>
    Task<CommunityStaffMessagePageDto?> ReadRoomMessagesAsync(int id, long? beforeId, int limit);

    Task<CommunityResultDto> ActOnRoomAsync(int id, CommunityStaffRoomActionRequest request);
    /// <summary>
    /// reason is optional for a staff delete.
    /// </summary>
    Task<CommunityResultDto> DeleteRoomMessageAsync(int roomId, long messageId, string? reason);
    Task<CommunityResultDto> MuteRoomMemberAsync(int roomId, int participantId, bool mute);
    Task<List<CommunityHostChangeRoomDto>> FindRoomsForHostChangeAsync(string? search);
    Task<List<CommunityHostCandidateDto>> ListHostCandidatesAsync(int roomId);
    Task<CommunityResultDto> ChangeHostAsync(int roomId, ChangeCommunityHostRequest request);

    /// <summary>
    /// Both UTC bounds and the three text filters are optional; only limit is required.
    /// </summary>
    Task<CommunityAuditPageDto> ListAuditAsync(
        DateTime? fromUtc, DateTime? toUtc, string? staffName, string? actionType, string? roomName, int limit);

    Task<List<CommunityAppealRowDto>> ListAppealsAsync();
    Task<CommunityAppealDetailDto?> GetAppealAsync(int id);
    Task<CommunityResultDto> DecideAppealAsync(int id, DecideCommunityAppealRequest request);

    Task<CommunitySentNoticesDto> ListSentNoticesAsync();
    Task<CommunitySentNoticeDetailDto?> GetSentNoticeAsync(int id);
    Task<CommunityResultDto> RemindAboutNoticeAsync(int id);
    Task<CommunityResultDto> AskSupportAboutNoticeAsync(int id);

    Task<List<CommunityModeratorRowDto>> ListModeratorsAsync(string? search);
    Task<CommunityResultDto> SetModeratorAsync(int userId, bool moderator);

    Task<CommunitySettingsDto> GetSettingsAsync();
    Task<CommunityResultDto> SaveSettingsAsync(SaveCommunitySettingsRequest request);
}
