namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One person who has filed or joined into a report.
///
/// <para>
/// Kept as its own table rather than a single column or JSON list on the report itself, so a
/// report can have more than one reporter.
/// </para>
/// </summary>
public class CommunityReportReporter
{
    /// <summary>
    /// Store key; there is one row per reporter, so a report can have several.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The report this reporter filed or joined.
    /// </summary>
    public int ReportId { get; set; }

    /// <summary>The participant who reported.</summary>
    public int ReporterParticipantId { get; set; }

    /// <summary>The free text this reporter filed or joined with.</summary>
    public string? Details { get; set; }

    /// <summary>
    /// When this reporter filed or joined the report.
    /// </summary>
    public DateTime ReportedUtc { get; set; }
}
