using Raldalio.Application.DTOs.Management;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace EvtaRel.UI.AppFeedback;

/// <summary>
/// The honest, small picture of a person's own feedback on their "Your reports" page.
///
/// Their own page, so plain words only: <em>sent</em>, <em>answered</em>, <em>new answer</em>.
///
/// All pure: a DTO in, text out.
/// </summary>
public static class YourReports
{
    /// <summary>How many already-answered reports the page shows before there is a link to the rest.</summary>
    public const int AnsweredShown = 3;

    /// <summary>
    /// Where each of the person's own reports belongs: new answers and replies at the top, then
    /// what is still open, then the most recently answered ones.
    /// </summary>
    public static Groups Group(IReadOnlyList<FeedbackSentDto> mine)
    {
        // A report with a new answer or in the Replied stage goes only here, even if still open;
        // the other two groups exclude it, so no report appears twice.
        var newAnswers = mine
            .Where(HasNewAnswer)
            .OrderByDescending(m => m.NewAnswer)
            .ThenByDescending(m => m.AnsweredAt ?? m.SentAt)
            .ToList();

        var stillOpen = mine
            .Where(m => !HasNewAnswer(m) && FeedbackText.IsOpen(m.Stage))
            .OrderByDescending(m => m.SentAt)
            .ToList();

        // Only the AnsweredShown most recent are kept, but Total still counts every report, so the
        // page can tell there are more.
        var answered = mine
            .Where(m => !HasNewAnswer(m) && !FeedbackText.IsOpen(m.Stage))
            .OrderByDescending(m => m.AnsweredAt ?? m.SentAt)
            .Take(AnsweredShown)
            .ToList();

        // Total is the full input count, not the sum of the three lists, because answered reports
        // are cut off.
        return new Groups(newAnswers, stillOpen, answered, mine.Count);
    }

    /// <summary>
    /// "2 sent · 1 has a new answer", or the honest nothing there is.
    /// </summary>
    public static string Line(int total, int fresh)
    {
        // Checked first, so an empty list never shows a count of zero or a new-answer part.
        if (total == 0) return "Nothing sent yet";

        // N0 groups thousands, so 1234 reads "1,234 sent".
        var sent = total == 1 ? "1 sent" : $"{total:N0} sent";

        return fresh == 0
            ? sent
            : $"{sent} · {(fresh == 1 ? "1 has a new answer" : $"{fresh:N0} have a new answer")}";
    }

    /// <summary>
    /// The small sub-line in the list: where it is, and the first words of an answer.
    /// A report nobody has answered yet says when it was sent instead.
    ///
    /// "Sent 12 May · not answered yet" / "Done · "What you sent, left bare…""
    /// </summary>
    public static string Under(FeedbackSentDto report, DateTime nowUtc)
    {
        var where = FeedbackText.StageLabel(report.Stage, report.Kind, report.DoneInVersion);

        // Only a New report with no answer time shows the sent date; any other report shows its
        // stage label.
        if (report.Stage == FeedbackStage.New && report.AnsweredAt is null)
        {
            return $"Sent {Sent(report.SentAt, nowUtc)} · not answered yet";
        }

        if (string.IsNullOrEmpty(report.Reply)) return where;

        // The reply is cut to its first line, at most 60 characters, and quoted after the stage.
        return where + " · \"" + FeedbackText.FirstLine(report.Reply, 60) + "\"";
    }

    // Today, or a day and a month.
    private static string Sent(DateTime sentUtc, DateTime nowUtc)
    {
        // Both instants are marked UTC before conversion so an Unspecified kind is not read as
        // local time; the day is compared in NzClock time, not UTC.
        var sent = NzClock.FromUtc(DateTime.SpecifyKind(sentUtc, DateTimeKind.Utc)).Date;
        var now = NzClock.FromUtc(DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc)).Date;

        // Invariant culture keeps month names fixed, e.g. "12 May", whatever the UI culture is.
        return sent == now ? "today" : sent.ToString("d MMM", System.Globalization.CultureInfo.InvariantCulture);
    }

    internal static bool HasNewAnswer(FeedbackSentDto m) => m.NewAnswer || m.Stage == FeedbackStage.Replied;

    /// <summary>The person's reports, by where they are.</summary>
    public sealed record Groups(
        IReadOnlyList<FeedbackSentDto> NewAnswers,
        IReadOnlyList<FeedbackSentDto> StillOpen,
        IReadOnlyList<FeedbackSentDto> Answered,
        int Total)
    {
        public int NewCount => NewAnswers.Count;
    }
}
