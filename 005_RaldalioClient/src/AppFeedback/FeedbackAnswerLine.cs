using Raldalio.Application.DTOs.Management;
using Raldalio.Core.Enums;

namespace Raldalio.Client.AppFeedback;

/// <summary>One usable answer read from an answers file (<see cref="FeedbackAnswersFile.Read"/>).</summary>
public sealed record FeedbackAnswerLine(
    int Id, FeedbackStage Stage, string? Reply, string? DoneInVersion, int? DuplicateOf, string? Note,
    DateTime? AsOf, DateTime? SenderAt);

/// <summary>What an answers file held: its usable answers, and a refusal for each one that could not be used.</summary>
public sealed record FeedbackAnswersRead(IReadOnlyList<FeedbackAnswerLine> Answers, IReadOnlyList<string> Problems);

/// <summary>One answer set against what its report says now (<see cref="FeedbackAnswersFile.Preview"/>).</summary>
public sealed record FeedbackPreviewRow(FeedbackAnswerLine Answer, FeedbackReportDto? Report, FeedbackPreviewState State, string? Why)
{
    /// <summary>Ready answers, and ones answered since they were drafted, may be ticked; the rest may not.</summary>
    public bool Tickable => State is FeedbackPreviewState.Ready or FeedbackPreviewState.ChangedSince;

    /// <summary>Only a ready answer starts ticked: one changed since waits for the user.</summary>
    public bool TickedAtFirst => State == FeedbackPreviewState.Ready;

    /// <summary>
    /// The answer as the import sends it: a version only for Done and a repeated report only for
    /// SameAsAnother, as the preview judged it, and the sender activity the report showed.
    /// </summary>
    public FeedbackImportAnswer ToRequest() => new()
    {
        Id = Answer.Id,
        Stage = Answer.Stage,
        Reply = Answer.Reply,
        DoneInVersion = Answer.Stage == FeedbackStage.Done ? Answer.DoneInVersion : null,
        DuplicateOfId = Answer.Stage == FeedbackStage.SameAsAnother ? Answer.DuplicateOf : null,
        SenderActivitySeen = Report?.SenderActivityAt,
        SenderActivityKnown = Report is not null,
    };
}
