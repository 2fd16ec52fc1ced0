using System;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Enums;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.AppFeedback;

/// <summary>
/// One step of sending.
/// </summary>
public sealed record FeedbackSendStep(string Key, string Label, double Weight)
{
    public FeedbackSendStepState State { get; set; }
}

/// <summary>
/// The rules of the feedback dialog that have no widget in them, kept as functions of the
/// state they read.
/// </summary>
public static class FeedbackFormRules
{
    public const int ClickTrailMost = 20;

    /// <summary>A drawn box must be this big on both sides, or a slip of one pixel is a
    /// "highlight" nobody can ever point at.</summary>
    public const double SmallestBox = 0.008;

    /// <summary>How many areas fit.</summary>
    public const int MostBoxes = 12;

    /// <summary>How far back a failed step still counts as a recent error.</summary>
    public static readonly TimeSpan RecentErrors = TimeSpan.FromMinutes(10);

    // The send's steps, named once.
    public const string StepWords = "words";
    public const string StepRecords = "records";
    public const string StepClicks = "clicks";
    public const string StepWindow = "window";
    public const string StepErrors = "errors";
    public const string StepReport = "report";
    public const string StepPicture = "picture";

    /// <summary>The kind as it goes on the report: the picked one, else the one the form was
    /// opened with, else a bug report.</summary>
    public static FeedbackKind KindAtSend(FeedbackKind? picked, FeedbackOpening opening)
        => picked ?? opening.Kind ?? FeedbackKind.BugReport;

    /// <summary>What the words box is asking, by where the form was opened from and the kind.</summary>
    public static string WordsLabel(FeedbackKind? picked, FeedbackOpening opening)
    {
        if (opening.FromAsk)
            return "Anything to add?";
        // Ask and card openings each keep their own question, whatever kind is picked.
        if (!opening.ForCard)
        {
            var kind = KindAtSend(picked, opening);
            if (kind == FeedbackKind.Suggestion) return "What would you like?";
            // This compares the picked kind and not the kind at send, so HowTo shows this question
            // only when someone picked it.
            if (picked == FeedbackKind.HowTo) return "What are you trying to do?";
            return "What happened?";
        }
        return "What should the card show?";
    }

    /// <summary>Asking for a report, the form has two words boxes side by side: what happened,
    /// and what you expected instead. Every other kind has one.</summary>
    public static bool AsksExpected(FeedbackKind? picked, FeedbackOpening opening)
        => !opening.FromAsk && KindAtSend(picked, opening) == FeedbackKind.BugReport;

    /// <summary>A suggestion's picture starts off and is there to be turned on if somebody
    /// wants to show what they mean.</summary>
    public static bool PictureByDefault(FeedbackKind? picked, FeedbackOpening opening)
        => KindAtSend(picked, opening) != FeedbackKind.Suggestion;

    /// <summary>What the form gathered and marked, sent with the report: whether the kind was
    /// picked, the expected words of a report, the records on the screen, the marks, and the Ask
    /// conversation it follows.</summary>
    public static FeedbackDetails Details(FeedbackKind? picked, FeedbackOpening opening, string expected,
        IReadOnlyList<FeedbackRecordRef> records, IReadOnlyList<FeedbackBox> highlights, int hidden) => new()
    {
        Gathered = true,
        KindPicked = picked is not null,
        Expected = AsksExpected(picked, opening) && !string.IsNullOrWhiteSpace(expected) ? expected.Trim() : null,
        Records = records.ToList(),
        Highlights = highlights.ToList(),
        HiddenAreas = hidden,
        AskConversationId = opening.ConversationId,
    };

    /// <summary>Words are needed unless the form was opened from Ask.</summary>
    public static bool CanSend(string words, FeedbackOpening opening)
        => opening.FromAsk || !string.IsNullOrWhiteSpace(words);

    /// <summary>What is saved as the words: what happened, with what was expected added for
    /// a report.</summary>
    public static string Words(string happened, string expected, FeedbackKind kind, FeedbackOpening opening)
    {
        var words = happened.Trim();
        // Only an Ask form may send empty words (see CanSend), so this line is filled in to keep
        // its report from being blank.
        if (words.Length == 0 && opening.FromAsk)
            words = "Sent from Ask Raldalio: " + (opening.FirstQuestion?.Trim() ?? "the conversation");
        // Expected words are added only to a bug report. They are dropped for other kinds even
        // when typed.
        if (kind == FeedbackKind.BugReport && !string.IsNullOrWhiteSpace(expected))
            words += "\n\nWhat I expected:\n" + expected.Trim();
        return words;
    }

    /// <summary>
    /// One highlight or hidden area from the two corners somebody dragged between.
    /// Null when the drag never had two different places — a click is not an area.
    /// </summary>
    public static FeedbackBox Box(double x1, double y1, double x2, double y2)
    {
        // A NaN or infinite corner gives no area at all, so it is never clamped into a box at an
        // edge.
        if (!double.IsFinite(x1) || !double.IsFinite(y1) || !double.IsFinite(x2) || !double.IsFinite(y2))
            return null;
        // Min and max let the drag start at any corner. Clamping keeps the box inside the picture
        // as fractions from 0 to 1.
        var left = Math.Clamp(Math.Min(x1, x2), 0, 1);
        var top = Math.Clamp(Math.Min(y1, y2), 0, 1);
        var right = Math.Clamp(Math.Max(x1, x2), 0, 1);
        var bottom = Math.Clamp(Math.Max(y1, y2), 0, 1);
        // Checked after clamping, so a drag that runs off the picture is measured only by its part
        // inside. A drag from 0.5 to 0.504 is 0.004 wide, under 0.008, and gives null.
        if (right - left < SmallestBox || bottom - top < SmallestBox)
            return null;
        // Width and height are right minus left and bottom minus top, rounded to four places.
        // Corners at 0.2 and 0.5 give X 0.2 and W 0.3.
        return new FeedbackBox(Round(left), Round(top), Round(right - left), Round(bottom - top));
    }

    private static double Round(double value) => Math.Round(value, 4);

    /// <summary>An area in the picture as percentages of the picture, which is how it was
    /// outlined whatever size it lands at.</summary>
    public static string Style(FeedbackBox box)
        => string.Create(
            System.Globalization.CultureInfo.InvariantCulture,
            $"left:{box.X * 100:0.##}%;top:{box.Y * 100:0.##}%;width:{box.W * 100:0.##}%;height:{box.H * 100:0.##}%");

    /// <summary>How many of the steps went wrong within <see cref="RecentErrors"/> of now.</summary>
    public static int ErrorsSince(IEnumerable<FeedbackStep> steps, DateTime nowUtc)
        => steps.Count(s => nowUtc - s.At <= RecentErrors && FeedbackText.StepWentWrong(s));

    /// <summary>The last <see cref="ClickTrailMost"/> clicks, oldest first.</summary>
    public static IReadOnlyList<FeedbackStep> LastClicks(IEnumerable<FeedbackStep> clicks)
        => clicks.OrderBy(c => c.At).TakeLast(ClickTrailMost).ToList();

    /// <summary>
    /// The breakdown, built from the numbers as they are known; the picture step is only
    /// there when its size is known.
    /// </summary>
    public static List<FeedbackSendStep> Steps(int records, int clicks, int errors, long? pictureBytes)
    {
        var steps = new List<FeedbackSendStep>
        {
            new(StepWords, "Your words and marks", 1),
            new(StepRecords, RecordsStep(records), 1),
            new(StepClicks, ClicksStep(clicks), 1),
            new(StepWindow, "This window, theme and text size", 1),
            new(StepErrors, errors == 1 ? "Recent errors (1)" : errors != 0 ? $"Recent errors ({errors:N0})" : "Recent errors (none)", 1),
            new(StepReport, "Sending the report", 2),
        };
        // The picture's weight of 8 against 7 for all the others lets its upload hold most of the
        // bar, so the bar only moves once the size is known.
        if (pictureBytes is { } bytes)
            steps.Add(new(StepPicture, "The picture · " + Megabytes(bytes), 8));
        return steps;
    }

    /// <summary>What the records step says.</summary>
    public static string RecordsStep(int records) => records switch
    {
        0 => "No records open on the screen",
        1 => "The 1 record on the screen",
        _ => $"The {records:N0} records on the screen",
    };

    /// <summary>What the clicks step says.</summary>
    public static string ClicksStep(int clicks) => clicks switch
    {
        0 => "No clicks recorded",
        1 => "Your last click",
        _ => $"Your last {clicks:N0} clicks",
    };

    /// <summary>How much of the sending is finished, where a working step is half counted.</summary>
    public static double Progress(IReadOnlyList<FeedbackSendStep> steps)
    {
        var total = steps.Sum(s => s.Weight);
        // A list with no steps, or only weightless ones, shows no progress and never divides by
        // zero.
        if (total <= 0) return 0;
        // A working step counts half its weight and any other state counts nothing. With the
        // picture step (8) working and the rest done, progress is (7 + 4) / 15, about 0.73.
        var done = steps.Sum(s => s.State switch
        {
            FeedbackSendStepState.Done => s.Weight,
            FeedbackSendStepState.Working => s.Weight / 2,
            _ => 0,
        });
        return Math.Clamp(done / total, 0, 1);
    }

    /// <summary>A byte count in megabytes, whole kilobytes under a megabyte.</summary>
    public static string Megabytes(long bytes)
        => bytes < 1024 * 1024
            ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{Math.Max(1, (long)Math.Round(bytes / 1024.0)):N0} KB")
            : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{bytes / (1024.0 * 1024):0.0} MB");

    /// <summary>The picture line, in words.</summary>
    public static string PictureLine(string screen, bool sent, int highlights, int hidden)
    {
        if (!sent)
            return "Not sent";
        var parts = new List<string>();
        // Areas that are not there are left out, so a picture with neither area shows just the
        // screen.
        if (highlights > 0) parts.Add(highlights == 1 ? "1 highlight" : $"{highlights:N0} highlights");
        if (hidden > 0) parts.Add(hidden == 1 ? "1 hidden area" : $"{hidden:N0} hidden areas");
        return parts.Count == 0 ? screen : screen + ", with " + string.Join(" and ", parts);
    }

    /// <summary>Which records were open, grouped by kind regardless of case: the count, the
    /// kind in lower case (with an s added for more than one, unless it already ends in s),
    /// then each record number, e.g. "3 beds (#13991, #13992, #13993)".</summary>
    public static string RecordsLine(IReadOnlyList<FeedbackRecordRef> records)
        => records.Count == 0
            ? "None open on the screen"
            : string.Join(", ", records
                .GroupBy(r => r.Kind, System.StringComparer.OrdinalIgnoreCase)
                .Select(g =>
                {
                    // The group takes the kind from its first record, trimmed and lowered. "Bed"
                    // and "bed" join one group, but " bed" with a space is a different key, so it
                    // forms its own group.
                    var kind = g.First().Kind.Trim().ToLowerInvariant();
                    var n = g.Count();
                    // The s is only added to the kind's last letter. "bus" with three records
                    // stays "3 bus".
                    var word = n == 1 ? kind : kind.EndsWith('s') ? kind : kind + "s";
                    return $"{n:N0} {word} ({string.Join(", ", g.Select(r => "#" + r.Id))})";
                }));

    /// <summary>How many clicks are in the user's reach, in words.</summary>
    public static string ClicksLine(int clicks) => clicks switch
    {
        0 => "None recorded",
        1 => "Your last click",
        _ => $"Your last {clicks:N0} clicks",
    };

    /// <summary>The window, the theme and the text size as one line, with the version on
    /// the end.</summary>
    public static string WindowLine(IReadOnlyList<FeedbackFact> facts, string version)
    {
        var parts = new List<string>();
        // The exact labels "Window", "Look" and "Text size" are matched, and only the first fact
        // with each label is used.
        var window = facts.FirstOrDefault(f => f.Label == "Window");
        if (window is not null) parts.Add(window.Value);
        var look = facts.FirstOrDefault(f => f.Label == "Look");
        if (look is not null) parts.Add(look.Value);
        var textSize = facts.FirstOrDefault(f => f.Label == "Text size");
        if (textSize is not null) parts.Add("text " + textSize.Value);
        // Raldalio and the version are added only when a version is given, and they always go
        // last.
        if (!string.IsNullOrWhiteSpace(version)) parts.Add("Raldalio " + version);
        return parts.Count == 0 ? "Not recorded" : string.Join(", ", parts);
    }

    /// <summary>How much of what was written is sent, in words — the opening line cut to
    /// something a side note can hold, with a note on whether the expected half is there.</summary>
    public static string WordsLine(string words, bool expected)
    {
        // Only the first line is shown, kept to at most 80 characters as FeedbackText.FirstLine
        // cuts it.
        var line = FeedbackText.FirstLine(words, 80);
        return expected ? "\"" + line + "\" and what you expected" : "\"" + line + "\"";
    }
}
