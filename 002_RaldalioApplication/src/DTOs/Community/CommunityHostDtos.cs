/*
 * Plain data shapes passed between the community moderation screens and the service: rooms that
 * need a new host and the request that changes one, appeals against notices and the decision on
 * them, sent notices and how they were tracked, client sign-in rows, and moderator rows. Each
 * detail type wraps its list row in a Row property, so the list and the detail share one row
 * shape. Only the login result has behaviour: its success flag is worked out from Problem.
 */
using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Community;

public sealed class CommunityHostChangeRoomDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string HostName { get; set; } = string.Empty;
    public int MemberCount { get; set; }
    /// <summary>
    /// Audience and PostMode are free strings that default to "Clients" and "Chat". Nothing here
    /// limits them to a fixed set of values.
    /// </summary>
    public string Audience { get; set; } = "Clients";
    public string PostMode { get; set; } = "Chat";
    public string? RequestNote { get; set; }
    /// <summary>
    /// Both suggestion fields are nullable and stay null when no suggestion was made.
    /// </summary>
    public string? SuggestedName { get; set; }
    public int? SuggestedParticipantId { get; set; }
}

public sealed class ChangeCommunityHostRequest
{
    public int NewHostParticipantId { get; set; }
    public bool OldHostLeaves { get; set; }
    public string Reason { get; set; } = string.Empty;
}

public sealed class CommunityAppealRowDto
{
    public int Id { get; set; }
    public string PersonName { get; set; } = string.Empty;
    public string Against { get; set; } = string.Empty;
    public string NoticeKind { get; set; } = "Warning";
    public string Line { get; set; } = string.Empty;
    public DateTime CreatedUtc { get; set; }
    public DateTime DueUtc { get; set; }
    public string Status { get; set; } = "Open";
    public bool Locked { get; set; }
}

public sealed class CommunityAppealDetailDto
{
    /// <summary>
    /// Row starts as an empty row instead of null, so code that reads the detail can use Row.Id
    /// without a null check.
    /// </summary>
    public CommunityAppealRowDto Row { get; set; } = new();
    public string AgainstDetail { get; set; } = string.Empty;
    public string OriginalReason { get; set; } = string.Empty;
    public string Warnings { get; set; } = string.Empty;
    public string PersonSays { get; set; } = string.Empty;
    public string? MessageWho { get; set; }
    public string? MessageText { get; set; }
    public string? DecidedByName { get; set; }
    public string? Reply { get; set; }
}

public sealed class DecideCommunityAppealRequest
{
    /// <summary>
    /// Decision is a plain string that starts empty. Nothing in this type checks it against allowed
    /// choices.
    /// </summary>
    public string Decision { get; set; } = string.Empty;
    public string Reply { get; set; } = string.Empty;
    public string? StaffNote { get; set; }
}

public sealed class CommunitySentNoticeRowDto
{
    public int Id { get; set; }
    public int ParticipantId { get; set; }
    public string PersonName { get; set; } = string.Empty;
    public string Kind { get; set; } = "Warning";
    public string KindLabel { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? Place { get; set; }
    public DateTime SentUtc { get; set; }
    /// <summary>
    /// A notice that nobody has set a tracking state for reads "Not tracked".
    /// </summary>
    public string TrackStatus { get; set; } = "Not tracked";
    public bool NeedsFollowUp { get; set; }
}

public sealed class CommunitySentNoticeDetailDto
{
    public CommunitySentNoticeRowDto Row { get; set; } = new();
    public string Text { get; set; } = string.Empty;
    public bool CanRemind { get; set; }
    public bool CanAskSupport { get; set; }
    public List<CommunityReportEventDto> History { get; set; } = new();
    public string TrackNote { get; set; } = string.Empty;
}

public sealed class CommunitySentNoticesDto
{
    public List<CommunitySentNoticeRowDto> Rows { get; set; } = new();
    /// <summary>
    /// These counts are set on their own beside Rows and are not worked out from it, so whoever
    /// fills the object has to keep them in step.
    /// </summary>
    public int WaitingForUnderstanding { get; set; }
    public int NotOpened { get; set; }
    public int UnderstoodOrOpened { get; set; }
}

public sealed class CommunityClientLoginRowDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool HasLogin { get; set; }
    public string? Username { get; set; }
    public bool SignInActive { get; set; }
    public bool MustChangePassword { get; set; }
    public DateTime? LastSignInUtc { get; set; }
    public bool InCommunity { get; set; }
}

public sealed class CommunityLoginResultDto
{
    /// <summary>
    /// Ok has no setter and is true only while Problem is null. An empty-string Problem still
    /// counts as a refusal.
    /// </summary>
    public bool Ok => Problem is null;
    public string? Problem { get; set; }
    public string? Username { get; set; }
    public string? TemporaryPassword { get; set; }
    public string? Note { get; set; }

    /// <summary>
    /// Refused fills only Problem, so Username and TemporaryPassword stay null on a refusal.
    /// </summary>
    public static CommunityLoginResultDto Refused(string problem) => new() { Problem = problem };

    /// <summary>
    /// Made never sets Problem, so Ok is true even if all three arguments are null.
    /// </summary>
    public static CommunityLoginResultDto Made(string? username, string? temporaryPassword, string? note) =>
        new() { Username = username, TemporaryPassword = temporaryPassword, Note = note };
}

public sealed class CommunityModeratorRowDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool ByPosition { get; set; }
    public bool Granted { get; set; }
    public DateTime? GrantedUtc { get; set; }
    public string? GrantedByName { get; set; }
}
