/*
 * Holds one system announcement. Severity defaults to "Info" and TargetAllTenants to true.
 * TargetTenantIds starts empty, and ScheduledFor and SentAt stay null until they are set.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public class SystemAnnouncementDto
{
    public Guid Id { get; set; }

    public string Title { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;

    public string Severity { get; set; } = "Info";

    public bool TargetAllTenants { get; set; } = true;

    public List<Guid> TargetTenantIds { get; set; } = new();

    public DateTime? ScheduledFor { get; set; }

    public DateTime? SentAt { get; set; }

    public DateTime CreatedAt { get; set; }

    public Guid CreatedBy { get; set; }
}
