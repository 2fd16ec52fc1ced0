using Raldalio.Application.DTOs.Management;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Platform;

/// <summary>How a failure report and the failures queue are worded.</summary>
public static class FailureRules
{
    /// <summary>How often the report was seen, counting the identical repeats that were dropped.</summary>
    public static string Seen(CrashReportDto report) => report.SuppressedCount switch
    {
        <= 0 => "Seen once",
        1 => "Seen twice — this report and 1 identical repeat dropped inside five minutes",
        var n => $"Seen {n + 1} times — this report and {n} identical repeats dropped inside five minutes",
    };

    /// <summary>The seen count alone, for a narrow column.</summary>
    public static string SeenShort(CrashReportDto report) =>
        report.SuppressedCount > 0 ? $"{report.SeenCount}" : "1";

    public static string Area(CrashReportDto report) =>
        string.IsNullOrWhiteSpace(report.Area) ? "Not recorded" : report.Area;

    public static string Who(CrashReportDto report) =>
        string.IsNullOrWhiteSpace(report.UserName) ? "Not on file" : report.UserName;

    /// <remarks>
    /// When the reviewer's name is absent, the line says so rather than leaving it out.
    /// </remarks>
    public static string Review(CrashReportDto report)
    {
        if (!report.Reviewed) return "Not reviewed";
        // The date is optional; without one the line simply has no " on …" part.
        var when = report.ReviewedDate is { } d ? " on " + NzStamp.ToStamp(NzClock.ToNz(d), "d MMM yyyy") : string.Empty;
        return string.IsNullOrWhiteSpace(report.ReviewedByName)
            ? "Reviewed" + when + ". Who reviewed it is not recorded — a platform review cannot be attributed inside a provider's own records."
            : "Reviewed" + when + " by " + report.ReviewedByName;
    }

    /// <summary>The review for a narrow column: the reviewer's name alone, without the date.</summary>
    public static string ReviewShort(CrashReportDto report) => report switch
    {
        { Reviewed: false } => "—",
        { ReviewedByName: { Length: > 0 } name } => name,
        _ => "Reviewed",
    };

    /// <summary>Which providers the queue covers, and which it could not read in full.</summary>
    public static string Coverage(PlatformCrashQueue queue)
    {
        var lines = new List<string> { queue.TenantsQueried == 1 ? "Across 1 provider." : $"Across {queue.TenantsQueried} providers." };

        if (queue.Unreachable.Count > 0)
        {
            // One unreachable provider is named alone; several are joined with commas in the same
            // sentence.
            lines.Add(queue.Unreachable.Count == 1
                ? queue.Unreachable[0] + " could not be read, so nothing here speaks for them."
                : string.Join(", ", queue.Unreachable) + " could not be read, so nothing here speaks for them.");
        }

        if (queue.Truncated) lines.Add("At least one provider has more than is shown.");

        return string.Join(" ", lines);
    }

    /// <summary>Whether the queue is short of any provider or cut off.</summary>
    public static bool CoverageIsIncomplete(PlatformCrashQueue queue) =>
        queue.Unreachable.Count > 0 || queue.Truncated;

    public static string ProviderCoverage(int shown, bool truncated) => truncated
        ? $"This provider only. The newest {shown} are shown — there are more behind them."
        : shown == 1 ? "This provider only. One failure on file." : $"This provider only. All {shown} on file.";

    /// <summary>A read that filled its whole page is taken to have been cut off.</summary>
    public static bool ProviderReadIsTruncated(int shown, int pageSize) => shown >= pageSize;

    public static string Version(CrashReportDto report) =>
        !string.IsNullOrWhiteSpace(report.AppVersion) && report.AppVersion != "Unknown"
            ? report.AppVersion
            : "Not recorded";
}
