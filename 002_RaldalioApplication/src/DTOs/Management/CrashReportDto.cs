namespace Raldalio.Application.DTOs.Management;

public static class CrashReportCapture
{
    public static readonly TimeSpan Deadline = TimeSpan.FromMinutes(2);
}

/// <summary>
/// Source and Severity start as "Unknown" and "Error", so a report that never sets them is still
/// filed and counted under those names.
/// </summary>
public class CrashReportDto
{
    /// <summary>
    /// What the crash is filed under.
    /// </summary>
    public string Source { get; set; } = "Unknown";

    /// <summary>
    /// How bad it is.
    /// </summary>
    public string Severity { get; set; } = "Error";

    /// <summary>
    /// Id, UserId and SuppressedCount default to zero, so SeenCount is at least one for any row.
    /// </summary>
    public int Id { get; set; }
    public int UserId { get; set; }
    public string? UserName { get; set; }
    public string? ExceptionType { get; set; }
    public string? ExceptionMessage { get; set; }
    public string? Context { get; set; }
    public string? AppVersion { get; set; }

    /// <summary>The eight characters a person reads back. See <see cref="CrashReference"/>.</summary>
    public string? Reference { get; set; }

    /// <summary>Where the crash happened.</summary>
    public string? Area { get; set; }

    /// <summary>Crashes folded into this row after it was filed.</summary>
    public int SuppressedCount { get; set; }

    /// <summary>How many times we have heard this.</summary>
    public int SeenCount => 1 + SuppressedCount;

    /// <summary>What the operator wrote.</summary>
    public string? PersonNote { get; set; }

    public string? TenantName { get; set; }
    /// <summary>
    /// A report may carry no tenant; both the name and the id can be null.
    /// </summary>
    public Guid? TenantId { get; set; }
    public DateTime Date { get; set; }
    public string? LogContent { get; set; }
    /// <summary>
    /// Reviewed, ReviewedDate and ReviewedByName are set independently; nothing here keeps them in
    /// step.
    /// </summary>
    public bool Reviewed { get; set; }
    public DateTime? ReviewedDate { get; set; }
    public string? ReviewedByName { get; set; }
}

/// <summary>
/// One bucket of the crash inbox with nothing inside it: which sources are filing reports,
/// how many, and how many have not been read yet.
/// </summary>
public sealed record CrashSourceCount(string Source, int Total, int Unreviewed, DateTime? Newest);
