using Raldalio.Application.DTOs.Management;
using Raldalio.Client.Comms;
using Raldalio.Core.Diagnostics;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using System.Globalization;
using System.Text;

namespace Raldalio.Client.AppFeedback;

/// <summary>
/// Words for the feedback screens and the bundle. Pulled out of the form code so a test can say a
/// label is wrong by calling it, without drawing a window, and the same sentence is not written
/// three times and left to agree by luck. Matches <see cref="CommsLetterRules"/> for the rest of
/// the client.
/// </summary>
public static class FeedbackText
{
    /// <summary>What a report is about now. The inbox's default, and what the word means with no one around to ask.</summary>
    public const string ScopeOpen = "open";
    /// <summary>Something done in a release. The colleague goes and has it; it is not still being worked on.</summary>
    public const string ScopeFixed = "fixed";
    /// <summary>Someone answered it to say there is no need for it.</summary>
    public const string ScopeClosed = "closed";
    /// <summary>All of them. The old behaviour, still there when someone wants to look everything up.</summary>
    public const string ScopeAll = "all";

    /// <summary>
    /// This order is the order the reasons are offered in, with Other first.
    /// </summary>
    public static readonly IReadOnlyList<FeedbackWithdrawReason> WithdrawReasons =
    [
        FeedbackWithdrawReason.Other,
        FeedbackWithdrawReason.SortedItself,
        FeedbackWithdrawReason.NotNeeded,
        FeedbackWithdrawReason.Mistake,
    ];

    /// <summary>What the colleague's card should say when the running copy already has the release.</summary>
    public const string ArrivalHave = "You have it";

    /// <summary>What it should say instead when the release only just went out and has not reached this copy yet.</summary>
    public const string ArrivalNext = "Comes with your next update";

    /// <summary>The flag their screen shows. Words, not colour, so it still reads in a plain grey shade.</summary>
    public const string UrgentLabel = "Urgent";

    /// <summary>What the checkbox next to it says.</summary>
    public const string UrgentHint = "Puts this at the top of the list for the people who fix things.";

    /// <summary>
    /// Only Phone and Pharmacy are matched, ignoring case; any other product, empty included, is
    /// called PC.
    /// </summary>
    public static string AppName(string product) =>
        string.Equals(product, "Phone", StringComparison.OrdinalIgnoreCase) ? "Phone"
        : string.Equals(product, "Pharmacy", StringComparison.OrdinalIgnoreCase) ? "Pharmacy app"
        : "PC";

    public static string KindLabel(FeedbackKind kind) => kind switch
    {
        FeedbackKind.NotWorking => "Not working",
        FeedbackKind.Idea => "Idea",
        FeedbackKind.Question => "Question",
        _ => "Feedback",
    };

    /// <summary>
    /// Only Done and Duplicate use the extra arguments. Done's word depends on the kind, and a
    /// blank version adds nothing. Duplicate names the other report only when its id is known.
    /// </summary>
    public static string StageLabel(FeedbackStage stage, FeedbackKind kind, string? doneInVersion = null, int? duplicateOfId = null) => stage switch
    {
        FeedbackStage.New => "New",
        FeedbackStage.NeedInfo => "Needs more information",
        FeedbackStage.Planned => "Planned",
        FeedbackStage.Done => kind switch
        {
            FeedbackKind.Idea => "Built",
            FeedbackKind.Question => "Answered",
            _ => "Fixed",
        } + (string.IsNullOrWhiteSpace(doneInVersion) ? "" : " in " + doneInVersion),
        FeedbackStage.Declined => "Not going ahead",
        FeedbackStage.Duplicate => duplicateOfId is int id ? $"Same as {id}" : "Same as another",
        FeedbackStage.Considering => "Being considered",
        FeedbackStage.Withdrawn => "Withdrawn",
        _ => stage.ToString(),
    };

    /// <summary>
    /// Stages that are not listed, such as Declined, Duplicate and Withdrawn, get the muted tone.
    /// </summary>
    public static string StageTone(FeedbackStage stage) => stage switch
    {
        FeedbackStage.New => "info",
        FeedbackStage.NeedInfo => "warn",
        FeedbackStage.Planned => "info",
        FeedbackStage.Considering => "info",
        FeedbackStage.Done => "good",
        _ => "muted",
    };

    /// <summary>The people who fix things part still waiting on them; a title colour is not all the shade shows.</summary>
    public static bool IsOpen(FeedbackStage stage) => FeedbackStages.IsOpen(stage);

    /// <summary>
    /// Their reports split in two: the ones still worth showing, those with a new answer first,
    /// then the ones closed and last answered (or sent) more than 30 days ago.
    /// </summary>
    public static (IReadOnlyList<FeedbackSentDto> New, IReadOnlyList<FeedbackSentDto> Older) ForSender(IReadOnlyList<FeedbackSentDto> mine, DateTime nowUtc)
    {
        var cutoff = nowUtc.AddDays(-30);
        // A report only drops to Older when all three hold: nothing new is unread, its stage is
        // closed, and its last answer (or its sent time when never answered) is before the cutoff.
        // A new answer keeps an old report up top.
        bool Old(FeedbackSentDto r) => !r.NewAnswer && FeedbackStages.IsClosed(r.Stage) && (r.AnsweredAt ?? r.SentAt) < cutoff;
        // OrderByDescending on a bool puts true first. The sort is stable, so within each group
        // the incoming order is kept. Together the two lists hold every report exactly once.
        return (mine.Where(r => !Old(r)).OrderByDescending(r => r.NewAnswer).ToList(),
            mine.Where(Old).ToList());
    }

    public static string OlderLabel(int count) => $"Older ({count:N0})";

    /// <summary>
    /// Which part a report belongs to on the page they see. Open means there is something for them
    /// to do. Fixed means it was done; anything else that is no longer open is closed.
    /// </summary>
    public static string SenderScope(FeedbackStage stage) =>
        FeedbackStages.IsOpen(stage) ? ScopeOpen : stage == FeedbackStage.Done ? ScopeFixed : ScopeClosed;

    /// <summary>
    /// What a scope shows. Reports with a new answer are kept whatever part they then sit in,
    /// because those are the ones they opened the screen to read.
    /// </summary>
    public static IReadOnlyList<FeedbackSentDto> InScope(IReadOnlyList<FeedbackSentDto> mine, string scope) =>
        scope == ScopeAll ? mine : mine.Where(r => r.NewAnswer || SenderScope(r.Stage) == scope).ToList();

    /// <summary>
    /// Counts by stage alone, unlike InScope, which also keeps reports with a new answer. The open,
    /// fixed and closed counts therefore add up to the all count, while a list can show more rows
    /// than its button's count.
    /// </summary>
    public static int ScopeCount(IReadOnlyList<FeedbackSentDto> mine, string scope) =>
        scope == ScopeAll ? mine.Count : mine.Count(r => SenderScope(r.Stage) == scope);

    /// <summary>
    /// Open when there is anything open, otherwise the lot: a screen that opens on an empty part and
    /// makes them find another button has taught them nothing. The buttons are how they get back.
    /// </summary>
    public static string DefaultScope(IReadOnlyList<FeedbackSentDto> mine) =>
        mine.Any(r => FeedbackStages.IsOpen(r.Stage)) ? ScopeOpen : ScopeAll;

    /// <summary>
    /// The green line under a report once what it asked for has gone out. Only when the report is
    /// done, came from this app, and both the release it went out in and the running release read
    /// as versions.
    /// </summary>
    public static string? Arrival(FeedbackSentDto report, string product, string runningVersion)
    {
        // Only a finished report, and only one sent from this same product, gets a line. The
        // product is compared ignoring case, so "phone" and "Phone" match. Anything else returns
        // null and the card shows no line.
        if (report.Stage != FeedbackStage.Done || !string.Equals(report.Product, product, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        // If either version fails to read, nothing is shown rather than a guess. A bare "7" fails,
        // because Version needs at least a major and a minor part. So do an empty or null
        // DoneInVersion and an unreadable running version.
        if (ReadVersion(report.DoneInVersion) is not { } fixedIn || ReadVersion(runningVersion) is not { } running)
        {
            return null;
        }
        // This compares Version values, not strings. Running "1.10.0" against a fix in "1.9.2"
        // gives ArrivalHave, where an ordinal string compare would put "1.10" before "1.9".
        // Missing parts count as -1, so "1.2" reads as lower than "1.2.0".
        return running >= fixedIn ? ArrivalHave : ArrivalNext;
    }

    /// <summary>
    /// The version before any pre-release or build part. Release names may be written as
    /// <c>v1.2.3</c>, and a pre-release carries <c>1.2.3-beta</c> or <c>+commit</c> — left in, the
    /// whole thing fails to parse and the green line never shows for the one shape a tester would
    /// be running.
    /// </summary>
    private static Version? ReadVersion(string? text) =>
        Version.TryParse((text ?? string.Empty).Trim().TrimStart('v', 'V').Split(['-', '+', ' '])[0], out var v) ? v : null;

    /// <summary>What one read of the answers did, for the line under it once a read has run.</summary>
    public static string ImportLine(ImportFeedbackAnswersResult result)
    {
        // Zero, one and many each have their own sentence so the count and the noun always agree.
        var line = result.Answered == 0 ? "No report was answered." : result.Answered == 1 ? "Answered 1 report." : $"Answered {result.Answered:N0} reports.";
        if (result.Cleared > 0)
        {
            line += $" Cleared {result.Cleared:N0} from the list; they are under Cleared.";
        }
        if (result.SendersTold > 0)
        {
            // Only non-zero counts add a sentence, so a run that did nothing reads as the first
            // sentence alone.
            line += result.SendersTold == 1 ? " Told the person who sent it." : $" Told {result.SendersTold:N0} people, once each.";
        }
        return line;
    }

    /// <summary>The heading the answer should carry, or what is left of the words when it was left without one.</summary>
    public static string Title(string heading, string words) =>
        string.IsNullOrWhiteSpace(heading) ? FirstLine(words) : heading.Trim();

    /// <summary>What the inbox currently shows as waiting on an answer: never reviewed, or added to since, and not cleared.</summary>
    public static int Waiting(IEnumerable<FeedbackReportDto> reports) =>
        reports.Count(r => (r.Stage == FeedbackStage.New || r.TheyAdded) && r.ClearedAt is null);

    /// <summary>
    /// Whether the urgent checkbox should be there: only at the point where the report leaves the
    /// screen. "Add anything" is someone putting extra words on their own report, which is not the
    /// moment to be saying it outranks someone else's.
    /// </summary>
    public static bool OffersUrgent(bool mayMarkUrgent, bool adding) => mayMarkUrgent && !adding;

    /// <summary>What a reader is told the mark did, after a save that changed it.</summary>
    public static string UrgentSaid(bool urgent) =>
        urgent ? "Marked urgent. It is at the top of the list for the people who fix things." : "No longer marked urgent.";

    /// <summary>A marked report that is still open goes ahead of everything else.</summary>
    public static bool ComesFirst(FeedbackReportDto report) => report.Urgent && FeedbackStages.IsOpen(report.Stage);

    /// <summary>
    /// The inbox's own order: the marked ones first, then the order it was asked for. The sort is
    /// stable, so rows otherwise keep their place.
    /// </summary>
    public static List<FeedbackReportDto> UrgentFirst(IEnumerable<FeedbackReportDto> reports) =>
        reports.OrderBy(r => ComesFirst(r) ? 0 : 1).ToList();

    public static string ReasonLabel(FeedbackWithdrawReason reason) => reason switch
    {
        FeedbackWithdrawReason.SortedItself => "It sorted itself out",
        FeedbackWithdrawReason.NotNeeded => "I do not need it now",
        FeedbackWithdrawReason.Mistake => "I sent it by mistake",
        _ => "Something else",
    };

    /// <summary>Who said a conversation line, from the point of view being written for.</summary>
    public static string NoteWho(FeedbackNoteDto note, bool sender) => note.Kind switch
    {
        FeedbackNoteKind.Sent => sender ? "You added" : "They added",
        FeedbackNoteKind.Answered => !sender ? (note.ByName ?? "Answered") : "Raldalio team",
        FeedbackNoteKind.Edited => sender ? "You changed it" : "They changed it",
        FeedbackNoteKind.Withdrawn => sender ? "You withdrew it" : "They withdrew it",
        FeedbackNoteKind.Sent2 => sender ? "You sent it again" : "They sent it again",
        FeedbackNoteKind.StillHappening => sender ? "You said it is still happening" : "They say it is still happening",
        _ => "",
    };

    /// <summary>Every line but an answer is the sender's.</summary>
    public static bool BySender(FeedbackNoteDto note) => note.Kind != FeedbackNoteKind.Answered;

    /// <summary>The words a line carries, not counting the title which has its own field.</summary>
    public static string? NoteWords(FeedbackNoteDto note) => note.Kind switch
    {
        FeedbackNoteKind.Edited => null,
        FeedbackNoteKind.Withdrawn => note.Reason is { } r ? ReasonLabel(r) + (note.Words is null ? "" : ". " + note.Words) : note.Words,
        _ => note.Words,
    };

    /// <summary>
    /// The notes with, for each, whether it was an answer that moved the report to another stage.
    /// </summary>
    public static IReadOnlyList<(FeedbackNoteDto Note, bool Stage)> Conversation(IReadOnlyList<FeedbackNoteDto> notes,
        FeedbackStage first = FeedbackStage.New)
    {
        var rows = new List<(FeedbackNoteDto, bool)>();
        // The starting stage defaults to New. An answer that sets New at the start is therefore
        // not shown as a move.
        var before = first;
        foreach (var note in notes)
        {
            // The stage change is worked out against the stage before this note, so this has to
            // run before `before` is moved on. An answer that repeats the current stage is not
            // flagged. Notes that are not answers, and answers without a stage, never flag and
            // never move the stage.
            var changed = note.Kind == FeedbackNoteKind.Answered && note.Stage is { } s && s != before;
            if (note.Kind == FeedbackNoteKind.Answered && note.Stage is { } now)
            {
                before = now;
            }
            rows.Add((note, changed));
        }
        return rows;
    }

    /// <summary>The first line only, cut down to one line of screen.</summary>
    public static string FirstLine(string words, int max = 140)
    {
        // Null words give an empty string, and so does text whose first line is blank after the
        // outer trim.
        var one = (words ?? string.Empty).Trim().Split('\n')[0].Trim();
        // The cut keeps max-1 characters plus the ellipsis, so the result is never longer than
        // max. With the default 140, a 200-character line becomes 139 characters and "…". Trim
        // removes a trailing '\r' left by splitting Windows line ends on '\n'.
        return one.Length <= max ? one : one[..(max - 1)].TrimEnd() + "…";
    }

    /// <summary>One line for a breadcrumb: what it was, and for a call what came back and how long it took.</summary>
    public static string StepLine(FeedbackStep step) => step.Kind switch
    {
        "call" => $"{step.Text}{(step.Status is { } s ? $" · {s}" : " · no answer")}{(step.Ms is { } ms ? $" · {ms:N0} ms" : "")}",
        _ => step.Text,
    };

    /// <summary>
    /// An unknown kind is printed as it stands rather than hidden.
    /// </summary>
    public static string StepKind(string kind) => kind switch
    {
        "screen" => "Screen",
        "record" => "Record",
        "call" => "Call",
        "problem" => "Problem",
        "connection" => "Connection",
        "click" => "Click",
        _ => kind,
    };

    /// <summary>One picked area, spelled the way the bundle and the screen spell it.</summary>
    public static string BoxLine(FeedbackBox box) => $"from {Pct(box.X)} across, {Pct(box.Y)} down, {Pct(box.W)} wide and {Pct(box.H)} high";

    /// <summary>
    /// Math.Round with no mode rounds a midpoint to even. The invariant culture keeps the digits
    /// the same whatever the reader's regional settings are.
    /// </summary>
    private static string Pct(double fraction) => Math.Round(fraction * 100).ToString("0", CultureInfo.InvariantCulture) + "%";

    /// <summary>How many areas were taken out of the picture.</summary>
    public static string HiddenLine(int areas) => $"{(areas == 1 ? "1 area" : $"{areas:N0} areas")}, blacked out on the sender's computer";

    /// <summary>
    /// The breadcrumb turned into what it was actually about. One click is a thing someone did;
    /// the same request twice running is one thing failing twice, and a wall of the same line
    /// hides the lines either side of it, which is where what was asked and what came back are.
    /// </summary>
    public static IReadOnlyList<FoldedStep> Fold(IReadOnlyList<FeedbackStep> steps)
    {
        var folded = new List<FoldedStep>();
        foreach (var step in steps)
        {
            if (folded.Count > 0)
            {
                var last = folded[^1];
                if (Same(last.Step, step))
                {
                    // Each row keeps the time of the first step in the run, and LastAt follows the
                    // latest repeat. Three identical calls at 10:00:01, :02 and :05 become one row
                    // at 10:00:01 with Count 3 and LastAt 10:00:05.
                    folded[^1] = last with { Count = last.Count + 1, LastAt = step.At };
                    continue;
                }
            }
            folded.Add(new(step, 1, step.At));
        }
        return folded;
    }

    /// <summary>
    /// Ms is not compared, so repeats of one call with the same status fold together even when
    /// their timings differ. Only the first timing is printed. Only neighbouring steps fold; A, B,
    /// A stays three rows.
    /// </summary>
    private static bool Same(FeedbackStep a, FeedbackStep b) =>
        a.Kind == b.Kind && a.Text == b.Text && a.Status == b.Status;

    /// <summary>The line worth catching the eye: a request that got no answer or answered with a failure, or a problem.</summary>
    public static bool StepWentWrong(FeedbackStep step) => step.Kind switch
    {
        "call" => step.Status is null or >= 400,
        "problem" => true,
        _ => false,
    };

    public sealed record FoldedStep(FeedbackStep Step, int Count, DateTime LastAt);

    /// <summary>
    /// Several reports as one file, for the copy button, with a divider between each so they do not
    /// read as one long report.
    /// </summary>
    public static string Reports(IEnumerable<FeedbackReportDto> reports) =>
        string.Join(Environment.NewLine + "---" + Environment.NewLine + Environment.NewLine, reports.Select(r => Report(r)));

    public static string Report(FeedbackReportDto report, string? pictureFile = null,
        IReadOnlyDictionary<Guid, string>? savedAs = null)
    {
        // With no savedAs map at all, every picture and file reads as not in this copy.
        string Where(Guid id) => savedAs is not null && savedAs.TryGetValue(id, out var f) ? "saved as " + f : "not in this copy";
        var sb = new StringBuilder();
        sb.AppendLine($"# Feedback {report.Id} · {KindLabel(report.Kind)} · {StageLabel(report.Stage, report.Kind, report.DoneInVersion, report.DuplicateOfId)}");
        sb.AppendLine();
        if (!string.IsNullOrWhiteSpace(report.Heading))
        {
            Field(sb, "Heading", report.Heading.Trim());
        }
        Field(sb, "Sent", $"{BothClocks(report.SentAt)} by {report.SentByName ?? $"user {report.SentById}"}");
        Field(sb, "Screen", (report.Screen ?? "Unknown screen") + (report.Route is { Length: > 0 } ? $" ({report.Route})" : ""));
        Field(sb, "App", $"{AppName(report.Product)} {report.AppVersion ?? "(version not recorded)"}");
        // A picture file passed in wins over the report's own PictureId.
        Field(sb, "Picture", pictureFile ?? (report.PictureId is null ? "none sent" : "sent, not in this copy"));
        if (report.ModifiedAt is { } m)
        {
            Field(sb, "Answered", BothClocks(m) + (report.ModifiedByName is { } by ? $" by {by}" : ""));
        }
        if (report.ChangedAt is { } changed)
        {
            Field(sb, "Changed by the sender", $"{BothClocks(changed)} (what it said before is in the conversation)");
        }
        if (report.Urgent)
        {
            Field(sb, UrgentLabel, report.UrgentAt is { } urgent ? $"yes, marked by the sender {BothClocks(urgent)}" : "yes, marked by the sender");
        }
        if (report.TheyAdded)
        {
            Field(sb, "They added", "to it since it was last answered");
        }
        if (report.ClearedAt is { } cleared)
        {
            Field(sb, "Cleared from the list", BothClocks(cleared) + (report.ClearedByName is { } by2 ? $" by {by2}" : ""));
        }
        // Gathered details take this branch. Details that exist but were not gathered get the
        // answers section instead, and no details gives neither.
        if (report.Details is { Gathered: true } d)
        {
            sb.AppendLine();
            sb.AppendLine("## Gathered and marked");
            Field(sb, "Kind", d.KindPicked == true ? "picked by the sender" : "worked out, not picked");
            Field(sb, "Records on the screen", FeedbackBugForm.RecordsLine(d));
            if (!string.IsNullOrWhiteSpace(d.Expected))
            {
                Field(sb, "What they expected", d.Expected.Trim());
            }
            foreach (var (box, i) in d.Highlights.Select((b, i) => (b, i)))
            {
                Field(sb, $"Highlight {i + 1}", BoxLine(box));
            }
            if (d.HiddenAreas > 0)
            {
                Field(sb, "Hidden", HiddenLine(d.HiddenAreas));
            }
            if (d.AskConversationId is { } asked)
            {
                Field(sb, "Sent from Ask Raldalio", $"question {asked}");
            }
        }
        else if (report.Details is { } det)
        {
            sb.AppendLine();
            sb.AppendLine("## Their answers");
            Field(sb, "Went wrong", det.WentWrong is { } w ? FeedbackBugForm.Label(w) : "Not said");
            Field(sb, "About", FeedbackBugForm.RecordsLine(det));
            Field(sb, "When", FeedbackBugForm.WhenLine(det));
            Field(sb, "How often", det.HowOften is { } h ? FeedbackBugForm.Label(h) : "Not said");
            Field(sb, "Stops them", det.Impact is { } imp ? FeedbackBugForm.Label(imp) : "Not said");
        }

        // Their own words come before what came with them: a remote reader marks the report from
        // the calls, and the sentence saying what went wrong is what says which of them matters.
        sb.AppendLine();
        sb.AppendLine("## What they said");
        // This assumes Words is not null; Heading and the other optional fields are checked before
        // use, but Words is not.
        sb.AppendLine(report.Words.TrimEnd());

        if (report.Notes.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("## Conversation (oldest first, NZ time)");
            // Each note is written from the reader's side (sender: false), so an answer is shown
            // with the answerer's name where there is one.
            foreach (var (note, moved) in Conversation(report.Notes))
            {
                var line = $"- {BothClocks(note.At)} · {NoteWho(note, sender: false)}";
                if (moved && note.Stage is { } stage)
                {
                    line += $" · {StageLabel(stage, report.Kind, note.DoneInVersion, note.DuplicateOfId)}";
                }
                if (note.Screen is { Length: > 0 } s)
                {
                    line += $" · from {s}";
                }
                if (note.PictureId is not null)
                {
                    line += " · with a picture";
                }
                sb.AppendLine(line);
                // An edit's words are what the screen said before, not something added, so they
                // are kept apart and said as that rather than dropped.
                if (note.Kind == FeedbackNoteKind.Edited)
                {
                    sb.AppendLine("  It said before:");
                    if (!string.IsNullOrWhiteSpace(note.Heading))
                    {
                        sb.AppendLine($"  {note.Heading.Trim()}");
                    }
                    // The old words are printed even when blank, so the "It said before:" heading
                    // always has at least one indented line under it.
                    foreach (var l in (note.Words ?? "").TrimEnd().Split('\n'))
                    {
                        sb.AppendLine($"  {l.TrimEnd()}");
                    }
                }
                else if (NoteWords(note) is { Length: > 0 } w)
                {
                    foreach (var l in w.TrimEnd().Split('\n'))
                    {
                        sb.AppendLine($"  {l.TrimEnd()}");
                    }
                }
                if (note.PictureId is { } noted)
                {
                    sb.AppendLine($"  Picture of the screen: {Where(noted)}");
                }
                // The name and where the copy lies, not the path it has on the sender's computer —
                // that is a document's original, and the reader's machine has never seen it.
                foreach (var f in note.Files)
                {
                    sb.AppendLine($"  File: {f.Name} ({SizeWords(f.Bytes)}), {Where(f.Id)}");
                }
            }
        }
        else if (report.Reply is { Length: > 0 } reply)
        {
            sb.AppendLine();
            sb.AppendLine("## Reply");
            sb.AppendLine(reply.TrimEnd());
        }
        sb.AppendLine();
        sb.AppendLine("## Facts");
        // The heading is always written, so an empty section still says so instead of vanishing.
        // The same applies to the steps section.
        if (report.Facts.Count == 0)
        {
            sb.AppendLine("None recorded.");
        }
        foreach (var fact in report.Facts)
        {
            sb.AppendLine($"- {fact.Label}: {fact.Value}");
        }
        sb.AppendLine();
        sb.AppendLine("## Steps before it was sent (oldest first, NZ time)");
        if (report.Steps.Count == 0)
        {
            sb.AppendLine("None recorded.");
        }
        foreach (var f in Fold(report.Steps))
        {
            var line = $"{StepTime(f.Step.At)}  {StepKind(f.Step.Kind),-10} {StepLine(f.Step)}";
            // Folded rows add a count and the time of the last repeat after the first step's line.
            sb.AppendLine(f.Count > 1 ? line + $"  (×{f.Count}, last {StepTime(f.LastAt)})" : line);
        }
        return sb.ToString();
    }

    /// <summary>The size one place in this client says a size, so a file's size did not read one way in one bundle and another in the next.</summary>
    public static string SizeWords(long bytes) => CommsLetterRules.Size(bytes);

    /// <summary>
    /// What opening a file on the reader's own computer is about to do, said with the file's name:
    /// pictures go to the picture viewer, anything else to the program the computer uses for it.
    /// </summary>
    public static string FileOpenTitle(FeedbackFileDto file) => FeedbackFiles.IsPicture(file.ContentType)
        ? "Open " + file.Name + " in the computer's picture viewer"
        : "Open " + file.Name + " with the program the computer uses for it";

    /// <summary>
    /// The label and value go on one line separated by a colon, so a value containing newlines
    /// would run onto lines of its own.
    /// </summary>
    private static void Field(StringBuilder sb, string label, string value) => sb.AppendLine($"{label}: {value}");

    /// <summary>NZ wall-clock time of day only, for a line whose date is said elsewhere.</summary>
    public static string StepTime(DateTime utc) =>
        NzClock.FromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc)).ToString("HH:mm:ss", CultureInfo.InvariantCulture);

    private static string BothClocks(DateTime utc)
    {
        // SpecifyKind relabels the value without converting it. An Unspecified time is taken as
        // already UTC, and a Local one would be read as if it were UTC.
        var u = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
        return $"{NzClock.FromUtc(u).ToString("d MMM yyyy, HH:mm", CultureInfo.InvariantCulture)} NZ " +
            $"({u.ToString("HH:mm", CultureInfo.InvariantCulture)} UTC)";
    }
}
