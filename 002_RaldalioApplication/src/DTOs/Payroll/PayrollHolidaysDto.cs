using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.Payroll;

public class PayrollHolidaysDto
{
    /// <summary>
    /// Always true, so every reading of this shape says it comes from the appointment centre.
    /// </summary>
    public bool ReadsAppointmentCentre => true;
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public DateTime Today { get; set; }
    public List<PayrollHolidayDto> Holidays { get; set; } = [];
    public List<PayrollHolidayVisitDto> Visits { get; set; } = [];
}

public class PayrollHolidayDto
{
    /// <summary>The date it was actually kept.</summary>
    public DateTime Date { get; set; }
    public string Name { get; set; } = "";
    public int Visits { get; set; }
    public int Undecided { get; set; }
}

public class PayrollHolidayVisitDto
{
    public string Key { get; set; } = "";

    /// <summary>The reading the write belongs to — the screen sends it back.</summary>
    public int Version { get; set; }
    public int WorkerId { get; set; }
    public string StaffName { get; set; } = "";
    public string? LeaderName { get; set; }
    public string Clients { get; set; } = "";
    public bool Sleepover { get; set; }

    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    public string KindName { get; set; } = "";
    public string HolidayName { get; set; } = "";

    public DateTime HolidayDate { get; set; }

    /// <summary>
    /// True when the holiday was kept on a day other than its calendar date, so HolidayDate may
    /// differ from the date named.
    /// </summary>
    public bool Mondayised { get; set; }

    public DateTime? OtherDay { get; set; }

    public bool WorksOtherDay { get; set; }

    /// <summary>
    /// Null until a decision is recorded, and Pays can be set while this is still null.
    /// </summary>
    public HolidayDecision? Decision { get; set; }

    /// <summary>The decision the rule chose, whether or not anyone has recorded it.</summary>
    public HolidayDecision? Pays { get; set; }

    /// <summary>The rule chose it.</summary>
    public bool ByRule { get; set; }

    /// <summary>The leader has signed this decision off.</summary>
    public bool Approved { get; set; }

    public string? Pattern { get; set; }

    public bool? PatternWorkingDay { get; set; }

    /// <summary>It works on its own day — nothing is decided, so nothing may be recorded.</summary>
    public bool OrdinaryDay { get; set; }

    /// <summary>
    /// False on an OrdinaryDay, since nothing there may be recorded.
    /// </summary>
    public bool CanDecide { get; set; }

    public string PayWords { get; set; } = "";

    public string PayRun { get; set; } = "";
}
