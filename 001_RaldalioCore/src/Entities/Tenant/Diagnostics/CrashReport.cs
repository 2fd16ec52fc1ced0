using System;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

/// <summary>An uncaught exception the server was sent, stored in the clinic's database for a person in the developer role to review.</summary>
public class CrashReport
{
    public int Id { get; set; }

    public int UserId { get; set; }

    public CrashSeverity Severity { get; set; }

    /// <summary>
    /// These four fields are declared non-null but have no default, so each must be set before
    /// saving.
    /// </summary>
    public string ExceptionType { get; set; } = null!;

    public string ExceptionMessage { get; set; } = null!;

    public string Context { get; set; } = null!;

    public string AppVersion { get; set; } = null!;

    /// <summary>
    /// Defaults to "Unknown" when the sender gives no source.
    /// </summary>
    public string Source { get; set; } = "Unknown";

    public DateTime Date { get; set; }

    public string? LogContent { get; set; }

    public string? Reference { get; set; }

    public string? Area { get; set; }

    public string? Signature { get; set; }

    /// <summary>
    /// Counts the repeats that were suppressed in place of storing extra rows.
    /// </summary>
    public int SuppressedCount { get; set; }

    public string? PersonNote { get; set; }

    /// <summary>
    /// ReviewedById and ReviewedDate go with Reviewed and stay null until the report is reviewed.
    /// </summary>
    public bool Reviewed { get; set; }

    public int? ReviewedById { get; set; }

    public DateTime? ReviewedDate { get; set; }
}
