namespace Raldalio.Application.DTOs.Payroll;

public sealed class PayrollHolidayDecideRequest
{
    public string Decision { get; set; } = string.Empty;
    public string Keys { get; set; } = string.Empty;
    public string Versions { get; set; } = string.Empty;
}

public sealed class PayrollHolidayDecideResultDto
{
    public bool Approved { get; set; }
    public string ByRule { get; set; } = string.Empty;
    public bool CanDecide { get; set; }
    public string Clients { get; set; } = string.Empty;
    public List<string> Decided { get; set; } = new();
    public string End { get; set; } = string.Empty;
    public bool HolidayDate { get; set; }
    public string HolidayName { get; set; } = string.Empty;
    public List<string> Key { get; set; } = new();
    public string KindName { get; set; } = string.Empty;
    public string LeaderName { get; set; } = string.Empty;
    public bool Mondayised { get; set; }
    public bool OrdinaryDay { get; set; }
    public string OtherDay { get; set; } = string.Empty;
    public string Pattern { get; set; } = string.Empty;
    public string PatternWorkingDay { get; set; } = string.Empty;
    public string PayRun { get; set; } = string.Empty;
    public string PayWords { get; set; } = string.Empty;
    public string Pays { get; set; } = string.Empty;
    public List<string> Refused { get; set; } = new();
    public string StaffName { get; set; } = string.Empty;
    public bool Start { get; set; }
    public string Unchanged { get; set; } = string.Empty;
    public bool WorksOtherDay { get; set; }
}

public sealed class PayrollLockingFortnightDto
{
}
