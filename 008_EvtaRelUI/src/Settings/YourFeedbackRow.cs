using Raldalio.Application.DTOs.Management;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Settings;

/// <summary>
/// One of your own pieces of feedback — the product, the kind, the stage,
/// when it was sent and when it was answered.
/// </summary>
public sealed class YourFeedbackRow
{
    /// <summary>Scope wording for a piece of feedback still open.</summary>
    public const string InProgress = "In progress";

    /// <summary>Scope wording for a piece of feedback that is fixed.</summary>
    public const string Fixed = "Fixed";

    /// <summary>Scope wording for any other piece of feedback.</summary>
    public const string Closed = "Closed";

    public YourFeedbackRow(FeedbackSentDto source, string product, string runningVersion)
    {
        Source = source;
        // The heading comes from the heading and the words together, so a blank heading can still
        // get a title.
        Heading = FeedbackText.Title(source.Heading, source.Words);
        Words = source.Words;
        Kind = FeedbackText.KindLabel(source.Kind);
        Screen = string.IsNullOrWhiteSpace(source.Screen) ? "Unknown screen" : source.Screen;
        // Stage is built in a fixed order: stage, then arrival, then urgent, then new answer.
        // Arrival is lowercased so it reads mid-line.
        var stage = FeedbackText.StageLabel(source.Stage, source.Kind, source.DoneInVersion);
        var arrival = FeedbackText.Arrival(source, product, runningVersion);
        if (arrival is not null)
        {
            stage = stage + " · " + arrival.ToLowerInvariant();
        }

        if (source.Urgent)
        {
            stage += " · urgent";
        }

        Stage = source.NewAnswer ? stage + " · new answer" : stage;
        // A new answer forces the "warn" tone whatever the stage's own tone would be.
        Tone = source.NewAnswer ? "warn" : FeedbackText.StageTone(source.Stage);
        App = FeedbackText.AppName(source.Product);
        // Dates are turned into NZ time before formatting, so the shown day can differ from the
        // UTC day of SentAt.
        Sent = NzStamp.ToStamp(NzClock.ToNz(source.SentAt), "d MMM yyyy");
        SentSort = source.SentAt.Ticks;
        Answered = source.AnsweredAt is { } at ? NzStamp.ToStamp(NzClock.ToNz(at), "d MMM yyyy") : "Not yet";
        // Unanswered rows sort as 0 ticks, so in ascending order they come before every answered
        // row.
        AnsweredSort = source.AnsweredAt is { } sortAt ? sortAt.Ticks : 0L;
        // Any scope other than "open" or "fixed", including an unknown one, is shown as Closed.
        Scope = FeedbackText.SenderScope(source.Stage) switch
        {
            "open" => InProgress,
            "fixed" => Fixed,
            _ => Closed,
        };
    }

    /// <summary>What was sent, for the detail.</summary>
    public FeedbackSentDto Source { get; }

    /// <summary>The reference a person quotes; <see cref="Number"/> is how the table shows it.</summary>
    public int Id => Source.Id;

    /// <summary>The reference as shown: <c>#2100</c>.</summary>
    public string Number => "#" + Source.Id;

    /// <summary>Does this row need something from the user? A new answer, or a stage that is answered.</summary>
    public bool WaitingOnThem => Source.NewAnswer || Source.Stage == FeedbackStage.Answered;

    /// <summary>The heading, as the feedback text rules title it.</summary>
    public string Heading { get; }

    /// <summary>The words written.</summary>
    public string Words { get; }

    /// <summary>The kind of feedback, as a label.</summary>
    public string Kind { get; }

    /// <summary>What was on screen when it was sent, or "Unknown screen".</summary>
    public string Screen { get; }

    /// <summary>What has happened since it was sent, with its arrival, urgency and any new answer.</summary>
    public string Stage { get; }

    /// <summary>
    /// The display tone is "warn" when there is a new answer, and otherwise whatever the stage
    /// gives.
    /// </summary>
    public string Tone { get; }

    /// <summary>The product it was sent about.</summary>
    public string App { get; }

    /// <summary>
    /// The sent date in NZ time as "d MMM yyyy". Sort by SentSort, not by this text.
    /// </summary>
    public string Sent { get; }

    /// <summary>Ticks of when it was sent, only ever to order rows by.</summary>
    public long SentSort { get; }

    /// <summary>"Not yet" rather than a blank where there is no answer.</summary>
    public string Answered { get; }

    /// <summary>
    /// Ticks of the answer time, or 0 when there is none, used only for ordering.
    /// </summary>
    public long AnsweredSort { get; }

    /// <summary>
    /// Where the feedback sits: in progress, fixed or closed.
    /// </summary>
    public string Scope { get; }
}
