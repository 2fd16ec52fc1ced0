/*
 * Visitor office shapes. The save request carries the office's settings, and the office view
 * returns them with kiosks, host and on-site counts, and the reception name. The view reports
 * HasKioskPassword instead of the password itself. Text that the request allows to be null comes
 * back in the view as empty strings by default.
 */
using Raldalio.Core.Entities.Tenant.Visitors;

namespace Raldalio.Application.DTOs.Visitors;

public sealed class SaveVisitorOfficeRequest
{
    public VisitorMobileAsk AskMobile { get; set; }
    public string? FireSafety { get; set; }
    public string? HealthSafety { get; set; }
    public List<int> HostBands { get; set; } = new();
    public List<int> HostRoleIds { get; set; } = new();
    public bool IsActive { get; set; }
    /// <summary>Null leaves the kiosk password as it is.</summary>
    public string? KioskPassword { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so an office can be saved with no reception user. The view pairs this with a
    /// ReceptionName that is empty by default.
    /// </summary>
    public int? ReceptionUserId { get; set; }
    /// <summary>The daily reminder as "HH:mm", or null for none.</summary>
    public string? ReminderAt { get; set; }
    public string? WelcomeLine { get; set; }
}

public sealed class VisitorOfficeDto
{
    public VisitorMobileAsk AskMobile { get; set; }
    public string FireSafety { get; set; } = string.Empty;
    public bool HasKioskPassword { get; set; }
    public string HealthSafety { get; set; } = string.Empty;
    public List<int> HostBands { get; set; } = new();
    public List<int> HostRoleIds { get; set; } = new();
    public int Id { get; set; }
    public bool IsActive { get; set; }
    public List<VisitorKioskDto> Kiosks { get; set; } = new();
    public string Name { get; set; } = string.Empty;
    public string ReceptionName { get; set; } = string.Empty;
    public int? ReceptionUserId { get; set; }
    public string? ReminderAt { get; set; }
    public string WelcomeLine { get; set; } = string.Empty;
    /// <summary>
    /// HostCount and OnSiteCount exist only on the view and have no matching field in the save
    /// request.
    /// </summary>
    public int HostCount { get; set; }
    public int OnSiteCount { get; set; }
}
