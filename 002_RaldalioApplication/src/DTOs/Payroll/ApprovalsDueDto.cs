/*
 * Holds the approvals-due reading for one pay period: start, end, pay day, the due time and
 * whether it has passed, plus the shifts still waiting, each with its own overdue flag.
 */
namespace Raldalio.Application.DTOs.Payroll;

public sealed class ApprovalsDueDto
{
    public bool Reviews { get; set; }

    public DateTime? PayStart { get; set; }
    public DateTime? PayEnd { get; set; }
    public DateTime? PayDay { get; set; }
    public DateTime? DueAt { get; set; }

    public bool Overdue { get; set; }

    public List<ApprovalsDueItemDto> Items { get; set; } = [];
}

public sealed class ApprovalsDueItemDto
{
    public string Key { get; set; } = "";
    public int? ShiftId { get; set; }
    public int StaffId { get; set; }

    public string StaffName { get; set; } = "";

    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    public bool Overdue { get; set; }
}
