/*
 * Holds the data shapes that carry feedback between callers and the application layer. Senders
 * submit a SendFeedbackRequest with an optional FeedbackDetails, and that same details shape comes
 * back inside FeedbackReportDto. The read models FeedbackReportDto, FeedbackMineDto and
 * FeedbackSentDto expose progressively fewer fields. The remaining types carry edits, notes,
 * withdrawals, answers, clearing and batch imports of answers. None of them holds behaviour, and
 * their list properties start empty so callers can add items without creating the list first.
 */
using Raldalio.Application.Help;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Structured details shared unchanged between the sending request and the full report view, so
/// whatever is sent in is read back in the same shape.
/// </summary>
public sealed class FeedbackDetails
{
    /// <summary>
    /// A nullable bool, so null (never set) stays distinct from an explicit false.
    /// </summary>
    public bool? KindPicked { get; set; }

    public bool Gathered { get; set; }

    public int HiddenAreas { get; set; }

    /// <summary>
    /// Only an id is stored here; FeedbackReportDto carries a HelpConversationDto itself in Asked.
    /// </summary>
    public int? AskConversationId { get; set; }

    public FeedbackWentWrong? WentWrong { get; set; }

    public bool NotAboutRecord { get; set; }

    public string? Did { get; set; }

    public string? Happened { get; set; }

    public string? Expected { get; set; }

    /// <summary>
    /// Starts as an empty list, like Records below.
    /// </summary>
    public System.Collections.Generic.List<FeedbackBox> Highlights { get; set; } = new();

    public System.Collections.Generic.List<FeedbackRecordRef> Records { get; set; } = new();

    public FeedbackWhen? When { get; set; }

    /// <summary>
    /// Both When and HappenedAt are optional and independent, so either, both or neither may be
    /// set.
    /// </summary>
    public System.DateTime? HappenedAt { get; set; }

    public FeedbackHowOften? HowOften { get; set; }

    public FeedbackImpact? Impact { get; set; }

    public string? WayRound { get; set; }
}

/// <summary>
/// Input for submitting feedback. Facts, Steps and Words default to empty rather than null.
/// </summary>
public sealed class SendFeedbackRequest
{
    public FeedbackKind Kind { get; set; }

    public string? Heading { get; set; }

    public string? Screen { get; set; }

    public string? Route { get; set; }

    public string? Product { get; set; }

    public string? AppVersion { get; set; }

    public Guid? SendKey { get; set; }

    public bool Urgent { get; set; }

    public FeedbackDetails? Details { get; set; }

    /// <summary>
    /// Non-nullable and defaulting to an empty string, so a request built without text carries ""
    /// rather than null.
    /// </summary>
    public string Words { get; set; } = string.Empty;

    public System.Collections.Generic.List<FeedbackFact> Facts { get; set; } = new();

    public System.Collections.Generic.List<FeedbackStep> Steps { get; set; } = new();
}

/// <summary>
/// The broadest read view of a report, including the sender's id and name, who last modified or
/// cleared it, and the full note list.
/// </summary>
public sealed class FeedbackReportDto
{
    public int Id { get; set; }

    public FeedbackKind Kind { get; set; }

    public FeedbackStage Stage { get; set; }

    public string? Heading { get; set; }

    public string? Screen { get; set; }

    public string? Route { get; set; }

    public string? Product { get; set; }

    public string? AppVersion { get; set; }

    public FeedbackDetails? Details { get; set; }

    public Raldalio.Application.Help.HelpConversationDto? Asked { get; set; }

    public string? Reply { get; set; }

    public string? DoneInVersion { get; set; }

    public int? DuplicateOfId { get; set; }

    public System.Guid? PictureId { get; set; }

    public DateTime SentAt { get; set; }

    public int SentById { get; set; }

    public string SentByName { get; set; }

    public DateTime? ModifiedAt { get; set; }

    public string? ModifiedByName { get; set; }

    /// <summary>
    /// Read together with ClearedByName below; both are nullable.
    /// </summary>
    public DateTime? ClearedAt { get; set; }

    /// <summary>When the answer went to the sender; null until one is sent.</summary>
    public DateTime? ResponseSentAt { get; set; }

    public string? ClearedByName { get; set; }

    public DateTime? ChangedAt { get; set; }

    public DateTime? SenderAddedAt { get; set; }

    public DateTime? SenderActivityAt { get; set; }

    public bool TheyAdded { get; set; }

    public bool Urgent { get; set; }

    public DateTime? UrgentAt { get; set; }

    public string Words { get; set; } = string.Empty;

    public System.Collections.Generic.List<FeedbackFact> Facts { get; set; } = new();

    public System.Collections.Generic.List<FeedbackStep> Steps { get; set; } = new();

    public System.Collections.Generic.List<FeedbackNoteDto> Notes { get; set; } = new();
}

/// <summary>
/// One entry in a report's note history. Apart from Id, Kind and At, every field is nullable, so
/// readers must treat each one as possibly absent.
/// </summary>
public sealed class FeedbackNoteDto
{
    public int Id { get; set; }

    public FeedbackNoteKind Kind { get; set; }

    public string? Words { get; set; }

    public string? Heading { get; set; }

    public FeedbackKind? PreviousKind { get; set; }

    public FeedbackStage? Stage { get; set; }

    public string? DoneInVersion { get; set; }

    public int? DuplicateOfId { get; set; }

    public FeedbackWithdrawReason? Reason { get; set; }

    public string? Screen { get; set; }

    public System.Guid? PictureId { get; set; }

    public DateTime At { get; set; }

    public string? ByName { get; set; }

    public System.Collections.Generic.List<FeedbackFileDto> Files { get; set; } = new();
}

/// <summary>
/// A positional record, so two instances with the same Id, Name, ContentType and Bytes compare
/// equal.
/// </summary>
public sealed record FeedbackFileDto(
    Guid Id,
    string Name,
    string ContentType,
    long Bytes);

/// <summary>
/// A narrower view than FeedbackReportDto: it has no sender identity, Details, Route, Facts or
/// Steps, and it adds answer state and MayMarkUrgent.
/// </summary>
public sealed class FeedbackMineDto
{
    public int Id { get; set; }

    public FeedbackKind Kind { get; set; }

    public FeedbackStage Stage { get; set; }

    public string? Heading { get; set; }

    public string? Screen { get; set; }

    public string? Product { get; set; }

    public string? AppVersion { get; set; }

    public string? Reply { get; set; }

    public string? DoneInVersion { get; set; }

    public int? DuplicateOfId { get; set; }

    public System.Guid? PictureId { get; set; }

    public DateTime SentAt { get; set; }

    public DateTime? AnsweredAt { get; set; }

    public bool NewAnswer { get; set; }

    public bool Answered { get; set; }

    public DateTime? ChangedAt { get; set; }

    public bool Urgent { get; set; }

    public bool MayMarkUrgent { get; set; }

    public string Words { get; set; } = string.Empty;
    public System.Collections.Generic.List<FeedbackNoteDto> Notes { get; set; } = new();
}

/// <summary>
/// Here Urgent is bool? rather than the plain bool on SendFeedbackRequest, so it can be left null.
/// </summary>
public sealed class ChangeFeedbackRequest
{
    public FeedbackKind Kind { get; set; }

    public string? Heading { get; set; }

    public bool? Urgent { get; set; }

    public string Words { get; set; } = string.Empty;
}

public sealed class AddFeedbackNoteRequest
{
    public string? Screen { get; set; }

    public string? Product { get; set; }

    public string? AppVersion { get; set; }

    public Guid? SendKey { get; set; }

    public string Words { get; set; } = string.Empty;
}

/// <summary>
/// Both fields are optional, so an empty request is still a valid object.
/// </summary>
public sealed class WithdrawFeedbackRequest
{
    public FeedbackWithdrawReason? Reason { get; set; }

    public string? Words { get; set; }
}

/// <summary>
/// A list-row form of FeedbackMineDto that leaves out Notes, AppVersion, DuplicateOfId, PictureId
/// and MayMarkUrgent.
/// </summary>
public sealed class FeedbackSentDto
{
    public int Id { get; set; }

    public FeedbackKind Kind { get; set; }

    public FeedbackStage Stage { get; set; }

    public string? Heading { get; set; }

    public string? Screen { get; set; }

    public string? Reply { get; set; }

    public string? DoneInVersion { get; set; }

    public string? Product { get; set; }

    public DateTime SentAt { get; set; }

    public DateTime? AnsweredAt { get; set; }

    public bool NewAnswer { get; set; }

    public bool Answered { get; set; }

    public DateTime? ChangedAt { get; set; }

    public bool Urgent { get; set; }

    public string Words { get; set; } = string.Empty;
}

/// <summary>
/// Activity and ActivityAt default to null, so the record can be built from just LatestId, Reports
/// and More.
/// </summary>
public sealed record FeedbackWatch(
    int LatestId,
    System.Collections.Generic.IReadOnlyList<FeedbackReportDto> Reports,
    int More,
    System.Collections.Generic.IReadOnlyList<FeedbackReportDto>? Activity = null,
    System.DateTime? ActivityAt = null);

/// <summary>
/// Cleared defaults to true, so a request built from ids alone carries true.
/// </summary>
public sealed record ClearFeedbackRequest(System.Collections.Generic.IReadOnlyList<int> Ids, bool Cleared = true);

/// <summary>
/// Left unsealed because FeedbackImportAnswer derives from it.
/// </summary>
public class AnswerFeedbackRequest
{
    public FeedbackStage Stage { get; set; }

    public string? Reply { get; set; }

    public string? DoneInVersion { get; set; }

    public int? DuplicateOfId { get; set; }

    public System.DateTime? SenderActivitySeen { get; set; }

    public bool SenderActivityKnown { get; set; }
}

/// <summary>
/// Adds an Id so each answer in a batch names its report while reusing every answer field.
/// </summary>
public sealed class FeedbackImportAnswer : AnswerFeedbackRequest
{
    public int Id { get; set; }
}

public sealed class ImportFeedbackAnswersRequest
{
    public System.Collections.Generic.List<FeedbackImportAnswer> Answers { get; set; } = new();

    /// <summary>
    /// Defaults to true through the initializer, so an object created without setting it keeps
    /// true.
    /// </summary>
    public bool ClearClosed { get; set; } = true;
}

/// <summary>
/// Three counts plus the list of skipped entries, returned from one import.
/// </summary>
public sealed record ImportFeedbackAnswersResult(
    int Answered,
    int Cleared,
    int SendersTold,
    System.Collections.Generic.IReadOnlyList<FeedbackImportSkip> Skipped);
