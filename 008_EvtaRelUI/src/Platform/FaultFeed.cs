using System.Globalization;
using System.Text;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Platform;

/// <summary>
/// What one poll of this connection's faults and feedback decided to put in the
/// folder: one markdown file per report, and one line per report in the log.
/// </summary>
public sealed class FaultFeed
{
    /// <summary>
    /// Caps the files written per call, separately for faults, feedback activity and new feedback
    /// reports.
    /// </summary>
    public const int MaxPerTurn = 10;

    private IFaultFeedFile file;

    public FaultFeed(IFaultFeedFile file)
    {
        this.file = file;
    }

    public bool IsOn => this.file.Folder != null;
    public string? Folder => this.file.Folder;

    /// <summary>
    /// Writes the poll's appearances — one markdown file per report, then the log lines —
    /// in the order of their ids. A report that cannot be fetched gets a log line without
    /// a file, and past MaxPerTurn one line counts what was not written.
    /// </summary>
    public async Task WriteAsync(IReadOnlyList<FaultWatchRow> appRows, IRaldalioApiClient api)
    {
        if (!this.IsOn || appRows.Count == 0) return;

        // Rows are ordered by id so the files and log lines come out in id order. Only the first
        // MaxPerTurn are fetched.
        var ordered = appRows.OrderBy(r => r.Id).ToList();
        foreach (var row in ordered.Take(MaxPerTurn))
        {
            CrashReportDto? report;
            try
            {
                report = await api.GetCrashReportAsync(row.Id);
            }
            catch (Exception)
            {
                report = null;
            }

            if (report == null)
            {
                this.file.Append(LogLine(row, null, null));
                continue;
            }

            var name = FileName(row);
            this.file.Write(name, FileText(row, report));
            this.file.Append(LogLine(row, report, name));
        }

        // The overflow is logged as one line under the current time, since it has no report time
        // of its own.
        if (ordered.Count > MaxPerTurn)
        {
            var held = ordered.Count - MaxPerTurn;
            this.file.Append($"{Stamp(DateTime.UtcNow)}  +{held} more reports in this half minute were not written; open Faults → Issues");
        }
    }

    /// <summary>
    /// Writes the feedback this watch saw news of: first one file per activity on a
    /// report, named by what happened, then one markdown file per new report (the
    /// picture beside it), each with its log line, in the order of their ids. A picture
    /// that cannot be fetched does not stop the report from being written. The wording
    /// and the zip are AppFeedback's.
    /// </summary>
    public async Task WriteFeedbackAsync(FeedbackWatch watch, IRaldalioApiClient api)
    {
        var activity = watch.Activity ?? Array.Empty<FeedbackReportDto>();
        // Activity can be null and is treated as empty. Nothing is written when the folder is off
        // or there are no reports, no activity and no More.
        if (!this.IsOn || watch.Reports.Count + watch.More + activity.Count == 0) return;

        // Activity past MaxPerTurn is dropped without any withheld line. Only new reports are
        // counted below.
        foreach (var report in activity.OrderBy(r => r.Id).Take(MaxPerTurn))
        {
            var (kind, at) = FeedbackActivity(report);
            // The same report can appear as activity more than once. The file name includes the
            // activity time and kind so each occurrence gets its own file instead of overwriting.
            var name = $"{AsUtc(at).ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture)}-feedback-{report.Id}-{kind.ToLowerInvariant().Replace(' ', '-')}.md";
            this.file.Write(name, FeedbackText.Report(report, report.PictureId.HasValue ? "sent with the report; open it in Faults → Feedback" : null));
            this.file.Append($"{Stamp(at)}  feedback #{report.Id}  {kind.ToUpperInvariant()}  {report.Screen ?? "Unknown screen"}  -> {name}");
        }

        var ordered = watch.Reports.OrderBy(r => r.Id).ToList();
        foreach (var report in ordered.Take(MaxPerTurn))
        {
            var name = FeedbackFileName(report);
            string? receipt = null;
            if (report.PictureId is { } pictureId)
                try
                {
                    var (bytes, pictureName, _) = await api.DownloadDocumentAsync(pictureId);

                    // Named by the picture's own extension.
                    var extension = FeedbackZip.PictureName(pictureName);
                    // The picture takes the report's file name with its own extension, so the two
                    // files sort side by side.
                    var next = Path.ChangeExtension(name, Path.GetExtension(extension));
                    this.file.WriteBytes(next, bytes);
                    receipt = next + ", beside this file";
                }
                catch (Exception ex)
                {
                    receipt = "sent, but it could not be fetched (" + ex.ToUserMessage() + "); open the report in Faults → Feedback";
                }

            this.file.Write(name, FeedbackText.Report(report, receipt));
            this.file.Append(FeedbackLogLine(report, name));
        }

        // Reports cut by MaxPerTurn count toward the withheld total, and so does watch.More. For
        // example, 14 reports with More 3 gives 4 + 3 = 7 withheld.
        var withheld = ordered.Count - Math.Min(ordered.Count, MaxPerTurn) + watch.More;
        if (withheld > 0)
            this.file.Append($"{Stamp(DateTime.UtcNow)}  +{withheld} more feedback reports in this half minute were not written; open Faults → Feedback");
    }

    /// <summary>
    /// What a report's latest news adds up to, and when: "urgent" when it was marked
    /// urgent after it was sent and after its sender's last note and its last change,
    /// "changed" when its last change is newer than that note, and otherwise what the
    /// sender's last note did.
    /// </summary>
    public static (string Kind, DateTime At) FeedbackActivity(FeedbackReportDto report)
    {
        var latest = report.Notes.Where(FeedbackText.BySender).OrderBy(n => n.At).LastOrDefault();
        var urgent = report.Urgent ? report.UrgentAt : null;
        // The urgent mark only counts if it falls more than one second after SentAt. A report sent
        // already urgent therefore reads as added or changed, not urgent.
        if (urgent is DateTime urgentAt && urgentAt > report.SentAt.AddSeconds(1)
            && (latest == null || urgentAt >= latest.At)
            && (report.ChangedAt is not DateTime underInspection || urgentAt >= underInspection))
            return ("urgent", urgentAt);
        // A change at the same instant as the sender's last note counts as "changed", because of
        // >=.
        if (report.ChangedAt is DateTime changedAt && (latest == null || changedAt >= latest.At))
            return ("changed", changedAt);
        // With no sender note and no change, the time falls back from SenderAddedAt to SentAt.
        if (latest == null)
            return ("added", report.SenderAddedAt ?? report.SentAt);
        var action = latest.Kind == FeedbackNoteKind.DeveloperWithdrawn ? "withdrawn"
            : latest.Kind == FeedbackNoteKind.DeveloperRepeated ? "sent again"
            : latest.Kind == FeedbackNoteKind.DeveloperRecurred ? "still happening"
            : latest.Kind == FeedbackNoteKind.DeveloperChanged ? "changed"
            : "added";
        return (action, latest.At);
    }

    /// <summary>The report's own timestamp as a comparable, sortable file name.</summary>
    public static string FeedbackFileName(FeedbackReportDto report)
        => $"{AsUtc(report.SentAt).ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture)}-feedback-{report.Id}.md";

    /// <summary>One log line per new feedback report: its kind, urgency, product, screen and file.</summary>
    public static string FeedbackLogLine(FeedbackReportDto report, string fileName)
    {
        var flags = report.Urgent ? "  URGENT" : "";
        // Any kind other than Idea or Question is shown as BUG. Labels are padded to five
        // characters so the columns line up.
        var kind = report.Kind switch { FeedbackKind.Idea => "IDEA ", FeedbackKind.Question => "ASK  ", _ => "BUG  " };
        var version = (report.Product ?? "Desktop") + " " + (report.AppVersion ?? "?");
        return $"{Stamp(report.SentAt)}  feedback #{report.Id}  {kind}{flags}  {version}  {report.Screen ?? "Unknown screen"}  -> {fileName}";
    }

    /// <summary>The report's own timestamp as a comparable, sortable file name.</summary>
    public static string FileName(FaultWatchRow row)
        => $"{AsUtc(row.Date).ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture)}-{row.Id}.md";

    /// <summary>
    /// One log line per fault. Produced with the file name when the archived report could
    /// be read at all.
    /// </summary>
    public static string LogLine(FaultWatchRow row, CrashReportDto? report, string? fileName)
    {
        // BACK takes precedence over NEW. Any other row shows as known.
        var state = row.Back ? "BACK " : row.NewSignature ? "NEW  " : "known";
        var location = report != null ? FaultCopy.ProductName(report) + " " + FailureRules.Version(report) : row.Source ?? "?";
        // Falls back from the row's signature to the report's exception type, then to a fixed
        // placeholder.
        var name = row.Signature ?? report?.ExceptionType ?? "(no signature)";
        var attachment = fileName ?? "(the report could not be read — open it in Faults by its id)";
        return $"{Stamp(row.Date)}  #{row.Id}  {state}  {location}  {name}  -> {attachment}";
    }

    /// <summary>
    /// One failure's markdown, one per archived report. Past the header, the words are FaultCopy's.
    /// </summary>
    public static string FileText(FaultWatchRow row, CrashReportDto report)
    {
        var text = new StringBuilder();
        text.AppendLine($"Report id    {row.Id}");
        text.AppendLine($"Signature    {row.Signature ?? "— (none: this report could not be grouped)"}");
        text.AppendLine($"State        {(row.Back ? "BACK — marked fixed in this version or an earlier one, and it fired again" : row.NewSignature ? $"NEW — no report of this signature on file from before the last {24} hours" : "Known — this signature has fired before")}");
        text.AppendLine();
        text.Append(FaultCopy.Report(report, showProvider: true));
        return text.ToString();
    }

    /// <summary>
    /// Every stamp is written as UTC with a trailing Z, in the invariant culture.
    /// </summary>
    private static string Stamp(DateTime utc) => AsUtc(utc).ToString("yyyy-MM-dd HH:mm:ss'Z'", CultureInfo.InvariantCulture);

    /// <summary>An unspecified value is taken as UTC, not converted.</summary>
    private static DateTime AsUtc(DateTime value) => value.Kind == DateTimeKind.Unspecified
        ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : value.ToUniversalTime();
}
