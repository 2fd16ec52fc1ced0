/*
 * Declares the community feed contract: paging posts by an optional beforeId cursor and a limit,
 * posting, editing, deleting and reporting posts and their comments, emoji reactions, search, and
 * image upload and retrieval. A parallel trio of ListClientFeed, ListClientFeedComments and
 * GetClientFeedImage methods mirrors the list, comment and image reads.
 */
using Raldalio.Application.DTOs.Community;

namespace Raldalio.Application.Interfaces.Community;

public interface ICommunityFeedService
{
    /// <summary>
    /// beforeId is nullable, so a page can be requested without a cursor; limit sets the page size.
    /// </summary>
    Task<CommunityFeedPageDto> ListAsync(long? beforeId, int limit);
    Task<CommunityResultDto> PostAsync(PostCommunityFeedRequest request);
    Task<CommunityResultDto> EditAsync(long postId, EditCommunityFeedRequest request);
    Task<CommunityResultDto> DeleteAsync(long postId);
    Task<CommunityResultDto> ReportPostAsync(long postId, CommunityReportRequest request);
    Task<CommunityFeedCommentsDto> ListCommentsAsync(long postId);
    Task<List<CommunityFeedSearchHitDto>> SearchAsync(string query, int limit);
    /// <summary>
    /// A new comment's body uses EditCommunityFeedRequest, the same type used to edit a post or a
    /// comment.
    /// </summary>
    Task<CommunityResultDto> CommentAsync(long postId, EditCommunityFeedRequest request);
    Task<CommunityResultDto> EditCommentAsync(long commentId, EditCommunityFeedRequest request);
    Task<CommunityResultDto> DeleteCommentAsync(long commentId);
    Task<CommunityResultDto> ReportCommentAsync(long commentId, CommunityReportRequest request);
    Task<CommunityResultDto> ReactToPostAsync(long postId, string emoji);
    Task<CommunityResultDto> ReactToCommentAsync(long commentId, string emoji);
    /// <summary>
    /// Takes the raw stream with its length and an optional content type, and returns a dedicated
    /// upload DTO rather than CommunityResultDto.
    /// </summary>
    Task<CommunityFeedImageUploadResultDto> UploadImageAsync(
        string fileName, string? contentType, Stream content, long length, string altText);
    /// <summary>
    /// The result is nullable, so callers must handle null.
    /// </summary>
    Task<CommunityFeedImageContentDto?> GetImageAsync(long imageId);
    Task<CommunityFeedPageDto> ListClientFeedAsync(long? beforeId, int limit);
    Task<CommunityFeedCommentsDto> ListClientFeedCommentsAsync(long postId);
    Task<CommunityFeedImageContentDto?> GetClientFeedImageAsync(long imageId);
}
