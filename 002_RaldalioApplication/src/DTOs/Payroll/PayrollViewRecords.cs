/*
 * Carries the keys of leave recalculations to apply.
 */
namespace Raldalio.Application.DTOs.Payroll;

public sealed class LeaveRecalcApplyRequest
{
    public List<string> Keys { get; set; } = new();
}
