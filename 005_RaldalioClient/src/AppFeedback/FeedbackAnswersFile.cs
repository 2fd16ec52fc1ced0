using System.Text.Json;
using Raldalio.Application.DTOs.Management;
using Raldalio.Core.Enums;

namespace Raldalio.Client.AppFeedback;

// A file of answers to the reports, made elsewhere and brought back. Read gives one line per
// usable answer and a refusal for each one that cannot be used; Preview sets each answer
// against what its report says now.
public static class FeedbackAnswersFile
{
    /// <summary>
    /// The "format" value a file must carry to be read at all; it is compared without regard to
    /// case.
    /// </summary>
    public const string Format = "raldalio-feedback-answers";

    /// <summary>
    /// The answers in the file, and a refusal for each answer that cannot be used. A file that
    /// is not an answers file gives no answers and one refusal.
    /// </summary>
    public static FeedbackAnswersRead Read(string json)
    {
        var refusals = new List<string>();
        var read = new List<FeedbackAnswerLine>();
        JsonDocument doc;
        // Trailing commas and comments are let through, so a hand-edited file still reads; only
        // text that is not JSON at all is refused here.
        try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
        catch (JsonException) { return new FeedbackAnswersRead([], ["This is not an answers file: it does not read as JSON."]); }

        // The document holds pooled memory, so it is disposed once every answer line has been
        // built from it.
        using (doc)
        {
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object
                || !string.Equals(Text(root, "format"), Format, StringComparison.OrdinalIgnoreCase)
                || !root.TryGetProperty("answers", out var lines) || lines.ValueKind != JsonValueKind.Array)
                return new FeedbackAnswersRead([], ["This is not an answers file: it has no \"format\": \"" + Format + "\" and \"answers\" list."]);
            // A file over 500 answers is refused whole rather than read in part, so no import ever
            // takes a silent first slice.
            if (lines.GetArrayLength() > 500)
                return new FeedbackAnswersRead([], [$"The file has {lines.GetArrayLength():N0} answers; import at most {500:N0} at a time."]);

            var n = 0;
            foreach (var item in lines.EnumerateArray())
            {
                // The count starts at 1 so the refusal names the answer as a person counts it,
                // even for items that are not objects.
                n++;
                if (item.ValueKind != JsonValueKind.Object || !item.TryGetProperty("id", out var idNode) || !idNode.TryGetInt32(out var id))
                { refusals.Add($"Answer {n} names no report (its \"id\")."); continue; }

                var stageText = Text(item, "stage");
                if (Stage(stageText) is not { } stage)
                { refusals.Add($"Report {id}: \"{stageText}\" is not a stage."); continue; }

                var reply = Blank(Text(item, "reply"));
                // A reply of only spaces has already become null here, so only real words count
                // toward the 4,000 limit.
                if (reply?.Length > 4000)
                { refusals.Add($"Report {id}: the reply is longer than {4000:N0} characters."); continue; }

                read.Add(new FeedbackAnswerLine(
                    Id: id, Stage: stage, Reply: reply,
                    DoneInVersion: Blank(Text(item, "doneInVersion")),
                    DuplicateOf: Int(item, "duplicateOfId") ?? Int(item, "duplicateOf"),
                    Note: Blank(Text(item, "note")),
                    AsOf: When(item, "asOf"), SenderAt: When(item, "senderAt")));
            }
        }
        // Refusals and usable lines are returned together, so one bad answer never stops the rest.
        return new FeedbackAnswersRead(read, refusals);
    }

    /// <summary>
    /// What the answers would say, against what the reports say now.
    /// </summary>
    public static IReadOnlyList<FeedbackPreviewRow> Preview(IReadOnlyList<FeedbackAnswerLine> answers,
        IReadOnlyList<FeedbackReportDto> reports)
    {
        // ToDictionary throws on a repeated report Id, so the reports passed in must be unique by
        // Id.
        var byId = reports.ToDictionary(r => r.Id);
        var seen = new HashSet<int>();
        var rows = new List<FeedbackPreviewRow>();
        foreach (var answer in answers)
        {
            byId.TryGetValue(answer.Id, out var report);
            // seen.Add is true only the first time an Id appears, so the first answer in file
            // order is the one judged.
            var (state, why) = Judge(answer, report, seen.Add(answer.Id), byId);
            rows.Add(new FeedbackPreviewRow(answer, report, state, why));
        }
        return rows;
    }

    // The first answer to each report is the one used; a second one is refused, not silently decided.
    private static (FeedbackPreviewState State, string? Why) Judge(FeedbackAnswerLine answer, FeedbackReportDto? report, bool first, IReadOnlyDictionary<int, FeedbackReportDto> reports)
    {
        if (!first) return (FeedbackPreviewState.Refused, "Answered twice in this file; the first answer is the one used.");
        if (report == null) return (FeedbackPreviewState.Refused, $"There is no report {answer.Id} here.");
        // A report that repeats another must name a different report that exists here.
        if (answer.Stage == FeedbackStage.SameAsAnother && (answer.DuplicateOf is not { } open || open == answer.Id))
            return (FeedbackPreviewState.Refused, "Same as another needs the report it repeats (\"duplicateOf\").");
        // DuplicateOf is known to be set here because the check above has already refused a
        // missing one.
        if (answer.Stage == FeedbackStage.SameAsAnother && !reports.ContainsKey(answer.DuplicateOf!.Value))
            return (FeedbackPreviewState.Refused, $"There is no report {answer.DuplicateOf!.Value} for it to repeat.");

        // A version only counts for Done and a repeated report only for SameAsAnother, so
        // leftovers on other stages do not make a change.
        var doneIn = answer.Stage == FeedbackStage.Done ? answer.DoneInVersion : null;
        var repeats = answer.Stage == FeedbackStage.SameAsAnother ? answer.DuplicateOf : null;

        // Same stage, same reply, same version and same repeated report: nothing to change.
        if (report.Stage == answer.Stage && Blank(report.Reply) == answer.Reply
            && Blank(report.DoneInVersion) == doneIn
            && report.DuplicateOfId == repeats)
            return (FeedbackPreviewState.NoChange, "It already says this.");
        // A report changed since the draft's asOf is held back for the user to tick; a missing
        // asOf matches only a report that was never changed.
        if (!SameMoment(report.ModifiedAt, answer.AsOf))
            return (FeedbackPreviewState.ChangedSince, "Answered since this was drafted" + (report.ModifiedByName is { } w ? ", by " + w : "") + ". Tick it to replace that answer.");
        // Sender activity a second or more after senderAt, or any activity when the file gives no
        // senderAt, asks for a fresh read first.
        if (report.SenderActivityAt is { } d && Later(d, answer.SenderAt))
            return (FeedbackPreviewState.ChangedSince, "Its sender added to it or changed it since this was drafted. Read it first, then tick it if the answer still stands.");
        return (FeedbackPreviewState.Ready, null);
    }

    // Compared as a moment rather than as a string, to within a second; two missing stamps agree.
    private static bool SameMoment(DateTime? now, DateTime? asOf)
        => (now is null && asOf is null)
           || (now is { } a && asOf is { } b && Math.Abs((Utc(a) - Utc(b)).TotalSeconds) < 1);

    // News from the sender after the file was drafted; a file that does not say when counts as later.
    private static bool Later(DateTime at, DateTime? than)
        => than is not { } a || (Utc(at) - Utc(a)).TotalSeconds >= 1;

    /// <summary>
    /// An unspecified stamp is taken as UTC rather than shifted as local time, so the same file
    /// judges alike on every machine.
    /// </summary>
    private static DateTime Utc(DateTime at) => at.Kind switch
    {
        DateTimeKind.Utc => at,
        DateTimeKind.Local => at.ToUniversalTime(),
        _ => DateTime.SpecifyKind(at, DateTimeKind.Utc)            // the file offers NO zone at all
    };

    // What we write ("planned"), what you would write ("still planned"), what people call it
    // ("need more info"); letters only.
    public static FeedbackStage? Stage(string? text)
    {
        // Everything but letters is dropped and case is folded, so "Won't do", "wont-do" and "WONT
        // DO" all read as "wontdo".
        var letters = new string((text ?? "").Where(char.IsLetter).ToArray()).ToLowerInvariant();
        return letters switch
        {
            "new" => FeedbackStage.New, "needsmoreinfo" or "needsmoreinformation" => FeedbackStage.NeedsMoreInfo,
            "planned" => FeedbackStage.Planned, "done" or "fixed" or "built" => FeedbackStage.Done,
            "notgoingahead" or "wontdo" => FeedbackStage.NotGoingAhead, "sameasanother" or "sameas" or "duplicate" => FeedbackStage.SameAsAnother,
            "considering" or "beingconsidered" => FeedbackStage.Considering,
            _ => null
        };
    }

    private static string? Text(JsonElement item, string name) => item.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    /// <summary>
    /// A number given as a string, such as "12", is not read as an id.
    /// </summary>
    private static int? Int(JsonElement item, string name) => item.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var n) ? n : null;
    private static DateTime? When(JsonElement item, string name)
        => item.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String && v.TryGetDateTime(out var d) ? Utc(d) : null;
    /// <summary>
    /// Whitespace-only text becomes null and the rest is trimmed, so "" and "  " compare as equal
    /// to a missing reply.
    /// </summary>
    private static string? Blank(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
}
