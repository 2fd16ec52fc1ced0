using Raldalio.Application.DTOs.Management;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Takes the products' fault reports into the database for the management pages.
/// </summary>
public interface ICrashReportService
{
    /// <summary>
    /// Writes one caught fault as its own row.
    /// </summary>
    Task CaptureAsync(Exception ex, string context, string source = "WPF-API", CrashSeverity severity = CrashSeverity.Problem, int? userId = null, string? reference = null);

    /// <summary>
    /// Writes a report a client product assembled itself.
    /// </summary>
    Task CaptureClientReportAsync(SubmitCrashReportRequest request, string source = "WPF", int? userId = null);

    /// <summary>
    /// Recent reports, one page, optionally unreviewed only and filtered by source.
    /// </summary>
    Task<List<CrashReportDto>> GetRecentAsync(bool unreviewedOnly, int page, int pageSize, IReadOnlyList<string>? sources = null);

    /// <summary>Report counts per source.</summary>
    Task<List<CrashSourceCount>> GetSourceCountsAsync();

    /// <summary>Reports grouped into issues, one per distinct cause.</summary>
    Task<FaultIssueQueue> GetIssuesAsync(int days, IReadOnlyList<string>? sources = null, int limit = 100);

    /// <summary>Faults received after a given id.</summary>
    Task<FaultWatch> WatchAsync(int? afterId, int limit = 200);

    /// <summary>Marks an issue's reports up to an id reviewed. The count reviewed.</summary>
    Task<int> ReviewIssueAsync(string signature, int upToId, IReadOnlyList<string> sources, int reviewerUserId);

    /// <summary>Marks all reports up to an id reviewed. The count reviewed.</summary>
    Task<int> ReviewAllAsync(int upToId, IReadOnlyList<string> sources, int reviewerUserId);

    /// <summary>Deletes reviewed reports. The count deleted.</summary>
    Task<int> DeleteReviewedAsync(IReadOnlyList<string> sources);

    /// <summary>Marks the version that fixed an issue. True where the issue is known.</summary>
    Task<bool> SetIssueFixAsync(string signature, string version, int? markedById, string? markedByName);

    /// <summary>One report, whole.</summary>
    Task<CrashReportDto?> GetByIdAsync(int id);

    /// <summary>The report with a given reference.</summary>
    Task<CrashReportDto?> FindByReferenceAsync(string reference);

    /// <summary>Marks one report reviewed.</summary>
    Task MarkReviewedAsync(int id, int reviewerUserId);

    /// <summary>Records how many reports were suppressed. True where the report is known.</summary>
    Task<bool> RecordSuppressedCountAsync(string reference, int suppressedCount);

    /// <summary>Adds the person's note to a report. True where the report is known.</summary>
    Task<bool> AddPersonNoteAsync(string reference, string note);
}
