namespace Raldalio.Application.DTOs.Visitors;

public sealed class SaveVisitorOfficeRequest
{
    public string AskMobile { get; set; } = string.Empty;
    public string FireSafety { get; set; } = string.Empty;
    public string HealthSafety { get; set; } = string.Empty;
    public List<string> HostBands { get; set; } = new();
    public List<int> HostRoleIds { get; set; } = new();
    public bool IsActive { get; set; }
    public string Name { get; set; } = string.Empty;
    public int ReceptionUserId { get; set; }
    public DateTime ReminderAt { get; set; }
    public string WelcomeLine { get; set; } = string.Empty;
}

public sealed class VisitorOfficeDto
{
    public string AskMobile { get; set; } = string.Empty;
    public string FireSafety { get; set; } = string.Empty;
    public bool HasKioskPassword { get; set; }
    public string HealthSafety { get; set; } = string.Empty;
    public string HostBands { get; set; } = string.Empty;
    public List<int> HostRoleIds { get; set; } = new();
    public int Id { get; set; }
    public bool IsActive { get; set; }
    public List<string> Kiosks { get; set; } = new();
    public string Name { get; set; } = string.Empty;
    public string ReceptionName { get; set; } = string.Empty;
    public int ReceptionUserId { get; set; }
    public DateTime? ReminderAt { get; set; }
    public string WelcomeLine { get; set; } = string.Empty;
    public int HostCount { get; set; }
    public int OnSiteCount { get; set; }
}
