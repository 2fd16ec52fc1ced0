/*
 * Declares eleven community request and response classes, all without members. None holds a
 * property, so none of them can carry data between caller and server.
 */
namespace Raldalio.Application.DTOs.Community;

public sealed class CommunityAuditPageDto
{
}

public sealed class CommunityFeedCommentDto
{
}

public sealed class CommunityFeedImageDto
{
}

public sealed class CommunityFeedPostDto
{
}

public sealed class CommunityHostCandidateDto
{
}

public sealed class CommunityJoinRequestDto
{
}

public sealed class CommunityPinnedMessageDto
{
}

public sealed class CommunitySearchHitDto
{
}

public sealed class CommunitySettingsDto
{
}

public sealed class PostCommunityFeedRequest
{
}

public sealed class SaveCommunitySettingsRequest
{
}
