/*
 * Holds an immutable snapshot of one plan review for offline copy use: identity, type and status
 * with their display text, people involved, lifecycle timestamps, participants, meetings, and
 * int-keyed domains, goals and risks. The records only carry data; all members are init-only, so a
 * copy is built once with an object initializer and then read. Non-nullable strings, lists,
 * dictionaries and nested records default to empty or new instances, so readers can enumerate or
 * dereference them without null checks.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Offline.Copy;

public sealed record CopyPlanReview
{
    public int Id { get; init; }
    public DateTime Date { get; init; }
    public string Short { get; init; } = string.Empty;
    public MyPlanAssessmentType Type { get; init; }
    public string TypeDisplay { get; init; } = string.Empty;
    public MyPlanAssessmentStatus Status { get; init; }
    public bool IsInitial { get; init; }
    public string StatusDisplay { get; init; } = string.Empty;

    /// <summary>
    /// Unlike the display strings above, these names and the comment have no default and may be
    /// null.
    /// </summary>
    public string? AuthorName { get; init; }
    public string? ReviewerName { get; init; }
    public string? ReviewComment { get; init; }
    public string? InReviewByName { get; init; }
    public int? InReviewById { get; init; }
    public DateTime? InReviewSince { get; init; }

    public MyPlanParticipationLevel ParticipationLevel { get; init; }
    public string ParticipationDisplay { get; init; } = string.Empty;

    public DateTime Created { get; init; }
    public DateTime? Submitted { get; init; }
    public DateTime? Reviewed { get; init; }
    public DateTime? Completed { get; init; }
    public DateTime? Livened { get; init; }

    public string? ContactMethodDisplay { get; init; }

    public IReadOnlyList<CopyPlanParticipant> Participants { get; init; } = [];
    public IReadOnlyList<CopyPlanMeeting> Meetings { get; init; } = [];
    public string? InformationSources { get; init; }

    /// <summary>
    /// Trigger is the only nested record here without a default instance, so it alone needs a null
    /// check before use.
    /// </summary>
    public CopyPlanTrigger? Trigger { get; init; }
    public CopyPlanVoice Voice { get; init; } = new();
    public CopyPlanSummary Summary { get; init; } = new();

    public CopyPlanOutcomeCounts Counts { get; init; } = new();

    /// <summary>
    /// Defaults to an empty Dictionary exposed through the read-only interface, so lookups on an
    /// unfilled copy simply find nothing.
    /// </summary>
    public IReadOnlyDictionary<int, CopyPlanReviewDomain> Domains { get; init; }
        = new Dictionary<int, CopyPlanReviewDomain>();

    public IReadOnlyDictionary<int, CopyPlanReviewGoal> Goals { get; init; }
        = new Dictionary<int, CopyPlanReviewGoal>();

    public IReadOnlyDictionary<int, CopyPlanReviewRisk> Risks { get; init; }
        = new Dictionary<int, CopyPlanReviewRisk>();

    public IReadOnlyList<CopyPlanAboutMe> AboutMe { get; init; } = [];

    public string SupportTypeDisplay { get; init; } = string.Empty;
}

/// <summary>
/// One entry of Participants; Name defaults to empty while Role may be null.
/// </summary>
public sealed record CopyPlanParticipant
{
    public string Name { get; init; } = string.Empty;
    public string? Role { get; init; }
    public bool IsClient { get; init; }
}
