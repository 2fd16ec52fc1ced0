/*
 * Shapes the payroll locking screen: the lock date, the current pay start, the approvals-due time
 * and its setting, the leaders to remind, and shifts grouped by fortnight and week, plus the list
 * still waiting. Each week's counts are built by passing every shift's Standing to
 * PayrollLockingCountsDto.Add, so Waiting is derived from those tallies and never stored.
 * PayrollLockingRowDto combines its three Can flags to decide whether a row may be approved
 * together with others.
 */
using static Raldalio.Core.Payroll.LockingRules;

namespace Raldalio.Application.DTOs.Payroll;

public sealed class PayrollLockingDto
{
    public bool ReadsAppointmentCentre => true;

    public DateTime Today { get; set; }
    public DateTime? PayrollLockDate { get; set; }
    public DateTime? CurrentPayStart { get; set; }
    public DateTime? ApprovalsDueAt { get; set; }

    /// <summary>The nudges threshold, so the screen shows the one that applies.</summary>
    public int ApprovalsDueDays { get; set; } = 1;
    /// <summary>
    /// Minutes after midnight, so the default of 17 * 60 = 1020 means 17:00.
    /// </summary>
    public int ApprovalsDueMinutes { get; set; } = 17 * 60;

    /// <summary>Who to remind: leaders with something still to decide.</summary>
    public List<PayrollLockingLeaderDto> Leaders { get; set; } = [];

    public List<PayrollLockingFortnightDto> Fortnights { get; set; } = [];
    public List<PayrollLockingWeekDto> Weeks { get; set; } = [];
    public List<PayrollLockingRowDto> Waiting { get; set; } = [];
}

public sealed class PayrollLockingCountsDto
{
    public int Approved { get; set; }
    public int ApprovedByRule { get; set; }
    public int Suggested { get; set; }
    public int ForALook { get; set; }
    public int StillToHappen { get; set; }

    /// <summary>Suggested and ForALook — someone may still decide.</summary>
    public int Waiting => Suggested + ForALook;

    /// <summary>
    /// Counts one shift's standing in exactly one bucket; any Standing value other than the four
    /// named cases falls into StillToHappen, so a new Standing value lands there unless it gets its
    /// own case.
    /// </summary>
    public void Add(Standing s)
    {
        switch (s)
        {
            case Standing.Approved: Approved++; break;
            case Standing.ApprovedByRule: ApprovedByRule++; break;
            case Standing.Suggested: Suggested++; break;
            case Standing.ForALook: ForALook++; break;
            default: StillToHappen++; break;
        }
    }
}

public sealed class PayrollLockingWeekDto
{
    public DateTime First { get; set; }
    public DateTime Last { get; set; }
    public DateTime FortnightStart { get; set; }
    public PayrollLockingCountsDto Counts { get; set; } = new();
}

public sealed class PayrollLockingRowDto
{
    public string Key { get; set; } = "";
    public int? ShiftId { get; set; }
    public int Version { get; set; }

    public string StaffName { get; set; } = "";

    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    public DateTime Week { get; set; }
    public DateTime FortnightStart { get; set; }

    public double PaidHours { get; set; }

    public int StaffId { get; set; }

    public int OtherClients { get; set; }

    public List<string> Clients { get; set; } = [];

    public string Kind { get; set; } = "";

    public int? LeaderId { get; set; }
    public string? LeaderName { get; set; }

    public string? Suggestion { get; set; }
    public double? SuggestedHours { get; set; }

    /// <summary>The names of the checks that would stop it, saying why.</summary>
    public string Why { get; set; } = "";

    public bool CanApprove { get; set; }
    public bool CanPayAsRostered { get; set; }
    public bool CanPayToCheckOut { get; set; }

    public bool AcceptedInPc3 { get; set; }

    /// <summary>Rostered but not checked in yet.</summary>
    public bool NoCheckInNow { get; set; }

    /// <summary>
    /// True only when the row cannot be approved outright but can be paid as rostered, and either
    /// AcceptedInPc3 or NoCheckInNow holds; e.g. CanApprove false, CanPayAsRostered true and
    /// NoCheckInNow true gives true.
    /// </summary>
    public bool RosteredTogether => !CanApprove && CanPayAsRostered && (AcceptedInPc3 || NoCheckInNow);

    /// <summary>
    /// A row can join a group approval either through plain approval or through the rostered route
    /// above.
    /// </summary>
    public bool CanApproveTogether => CanApprove || RosteredTogether;
}

public sealed class PayFortnightDto
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public int Half { get; set; }
    public DateTime PayDay { get; set; }
    public string Label { get; set; } = "";
}
