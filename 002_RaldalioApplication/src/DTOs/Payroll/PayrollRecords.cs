namespace Raldalio.Application.DTOs.Payroll;

public sealed class PayrollHolidayDecideRequest
{
    public string Decision { get; set; } = string.Empty;
    public List<string> Keys { get; set; } = new();
    public string Versions { get; set; } = string.Empty;
}

public sealed class PayrollHolidayDecideResultDto
{
    public List<string> Decided { get; set; } = new();
    public List<string> Refused { get; set; } = new();
    public int Unchanged { get; set; }
}

public sealed class PayrollLockingFortnightDto
{
}
