using System.Globalization;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client.Comms;
using Raldalio.Core.Time;
using Raldalio.Core.Enums;

namespace Raldalio.Client.AppFeedback;

/// <summary>
/// The feedback form's labels, checks and summary lines, decided where they can be tested.
/// </summary>
public static class FeedbackBugForm
{
    /// <summary>
    /// The order here is the order the choices are shown.
    /// </summary>
    public static readonly IReadOnlyList<FeedbackWentWrong> WentWrongChoices =
        [FeedbackWentWrong.Unsure, FeedbackWentWrong.NotRight, FeedbackWentWrong.WontDo, FeedbackWentWrong.MissingBlocked, FeedbackWentWrong.CantSee];
    public static readonly IReadOnlyList<FeedbackWhen> WhenChoices =
        [FeedbackWhen.JustNow, FeedbackWhen.EarlierToday, FeedbackWhen.AnotherDay];

    /// <summary>
    /// Any value without its own label falls back to its enum name.
    /// </summary>
    public static string Label(FeedbackWentWrong value) => value switch
    {
        FeedbackWentWrong.NotRight => "It did the wrong thing",
        FeedbackWentWrong.WontDo => "It will not let me",
        FeedbackWentWrong.MissingBlocked => "Something is missing",
        FeedbackWentWrong.CantSee => "Hard to read or find",
        _ => value.ToString(),
    };
    public static string Label(FeedbackWhen value) => value switch
    {
        FeedbackWhen.JustNow => "Just now",
        FeedbackWhen.EarlierToday => "Earlier today",
        FeedbackWhen.AnotherDay => "Another day",
        _ => value.ToString(),
    };
    public static string Label(FeedbackHowOften value) => value switch
    {
        FeedbackHowOften.AlwaysHappens => "Every time",
        FeedbackHowOften.SometimesIntermittent => "Sometimes",
        FeedbackHowOften.HappenedOnce => "Not tried again",
        _ => value.ToString(),
    };
    public static string Label(FeedbackImpact value) => value switch
    {
        FeedbackImpact.CannotWork => "I cannot work",
        FeedbackImpact.FoundWayRound => "Found a way round",
        FeedbackImpact.Slows => "It slows me down",
        _ => value.ToString(),
    };

    /// <summary>What still needs an answer.</summary>
    public static IReadOnlyList<string> Missing(FeedbackDetails details, string? heading, bool happenedAtGiven = true)
    {
        var missing = new List<string>();
        if (details.WentWrong is null) missing.Add("What went wrong");
        // Ticking "not about a record" stands in for naming one.
        if (details.Records.Count == 0 && !details.NotAboutRecord) missing.Add("What it is about");
        if (Short(details.Did)) missing.Add("What did you do?");
        if (Short(details.Happened)) missing.Add("What happened?");
        if (Short(details.Expected)) missing.Add("What did you expect to happen?");
        if (details.When is null) missing.Add("When did it happen?");
        else if (details.When != FeedbackWhen.JustNow && !happenedAtGiven) missing.Add(details.When == FeedbackWhen.EarlierToday ? "The time it happened" : "The day it happened");
        if (string.IsNullOrWhiteSpace(heading)) missing.Add("Heading");
        return missing;
    }

    // An answer shorter than fifteen letters still needs more.
    public static bool Short(string? answer) => (answer?.Trim().Length ?? 0) < 15;

    // The title that says why Send is not ready yet.
    public static string? SendTitle(IReadOnlyList<string> missing) => missing.Count switch
    {
        0 => null,
        1 => "Still to answer: " + missing[0],
        _ => $"Still to answer: {missing[0]}, and {missing.Count - 1} more"
    };

    // The caption under an answer that is still too short.
    public static string ShortLine(string? answer) => string.IsNullOrWhiteSpace(answer) ? "Required" : $"A little more, please ({answer.Trim().Length} of {15} letters)";

    /// <summary>The four prose answers, in the order the sender wrote them.</summary>
    public static string Words(FeedbackDetails details)
    {
        var sb = new System.Text.StringBuilder();
        Section(sb, "What I did", details.Did);
        Section(sb, "What happened", details.Happened);
        Section(sb, "What I expected", details.Expected);
        // The way round is written only when the impact says one was found, so text left from an
        // earlier choice is not sent.
        if (details.Impact == FeedbackImpact.FoundWayRound && !string.IsNullOrWhiteSpace(details.WayRound))
            Section(sb, "What I did instead", details.WayRound);
        // TrimEnd removes the blank line after the last section; with no sections the result is
        // empty.
        return sb.ToString().TrimEnd();
    }
    private static void Section(System.Text.StringBuilder sb, string label, string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        sb.AppendLine($"{label}:");
        sb.AppendLine(text.Trim());
        sb.AppendLine();
    }

    /// <summary>
    /// "What did you do?" from the steps gathered before the form opened: oldest first, a step
    /// repeated straight after itself written once, and only the last few, numbered.
    /// </summary>
    public static string DidFromSteps(IReadOnlyList<FeedbackStep> steps, int most = 8)
    {
        var lines = new List<string>();
        // OrderBy is stable, so steps with the same At keep the order they were gathered in.
        foreach (var step in steps.OrderBy(s => s.At))
        {
            var line = step.Kind switch
            {
                "screen" => "Went to " + step.Text,
                "record" => "Opened " + step.Text,
                "click" => "Pressed " + step.Text,
                _ => null
            };
            // Only a step repeated straight after itself is dropped: A, B, A gives three lines.
            if (line != null && (lines.Count == 0 || lines[^1] != line)) lines.Add(line);
        }
        // With 11 lines and most 8 this skips 3 and keeps lines 4 to 11, numbered 1 to 8.
        var last = lines.Skip(Math.Max(0, lines.Count - most)).ToList();
        return string.Join("\n", last.Select((l, i) => $"{i + 1}. {l}"));
    }

    // A heading is cut at the first line of the words.
    public static string HeadingOf(string words) => FeedbackText.FirstLine(words, 120);

    /// <summary>The form's line about when: the time for "Earlier today", the date for another day.</summary>
    public static string WhenLine(FeedbackDetails details)
    {
        if (details.When is not { } stage) return "Not said";
        if (details.HappenedAt is not { } stamp) return Label(stage);
        // HappenedAt is held as UTC whatever its Kind says, then shown in NzClock time.
        var at = NzClock.FromUtc(DateTime.SpecifyKind(stamp, DateTimeKind.Utc));
        return stage == FeedbackWhen.EarlierToday
            ? Label(stage) + ", " + at.ToString("h:mm tt", CultureInfo.InvariantCulture).ToLowerInvariant()
            : Label(stage) + ", " + at.ToString("d MMM yyyy", CultureInfo.InvariantCulture);
    }

    /// <summary>The record's label and when, joined by " · "; just when if there is no label.</summary>
    public static string RecordWhere(string? label, string when) => string.IsNullOrWhiteSpace(label) ? when : $"{label.Trim()} · {when}";
    /// <summary>The shift's own line: its title, its day and its span.</summary>
    public static string ShiftLabel(string title, DateTime start, DateTime end) => $"{title.Trim()} · {start.ToString("ddd d MMM", Appointments.RosterView.En)}, {Appointments.RosterView.Span(start, end)}";

    /// <summary>"What it is about" as the sender named it.</summary>
    public static string RecordsLine(FeedbackDetails details)
        => details.Records.Count > 0 ? string.Join(" · ", details.Records)
           : !details.Gathered ? "Not about one shift, person or form"
           : "No record was open on the screen";
}

/// <summary>
/// A file chosen for a support note.
/// </summary>
public sealed record FeedbackFilePick(string Name, string ContentType, byte[] Bytes)
{
    public long Size => Bytes.Length;
    /// <summary>Human size, for the block and the list entry.</summary>
    public string SizeLine => CommsLetterRules.Size(Size);
}
