namespace Raldalio.Application.DTOs.Payroll;

/// <summary>The pay files made, each with its hours (GetPayFileRunsAsync).</summary>
public sealed class PayFileRunsDto
{
    public List<PayFileRunDto> Runs { get; set; } = new();
}

/// <summary>One pay file made, and its hours by column.</summary>
public sealed class PayFileRunDto
{
    public DateTime Date { get; set; }

    /// <summary>True when the file's figures are not to be trusted, so they are left out of trends.</summary>
    public bool LooksBad { get; set; }

    /// <summary>The file's hours, one figure a column.</summary>
    public List<double> Hours { get; set; } = new();

    /// <summary>The hours of column <paramref name="ratio"/> against those of column <paramref name="worked"/>;
    /// null when either column is missing or nothing was worked.</summary>
    public double? HoursRatio(int worked, int ratio) =>
        worked < Hours.Count && ratio < Hours.Count && Hours[worked] > 0 ? Hours[ratio] / Hours[worked] : null;
}

/// <summary>A claim entered late, since the last run, whose rate changed (GetPayChangesAsync).</summary>
public sealed class PayChangeClaimDto
{
    public string Employee { get; set; } = "";
    public string Payroll { get; set; } = "";
    public string Mode { get; set; } = "";
    public string ShiftDateRange { get; set; } = "";

    /// <summary>The account whose rate changed.</summary>
    public string Account { get; set; } = "";

    /// <summary>What changed, as indexes into PayChanges.Flags.</summary>
    public List<int> Kinds { get; set; } = new();
}

/// <summary>A holiday in the run that one of the people's holiday tables knows and the rest do not (GetHolidayConflictsAsync).</summary>
public sealed class HolidayConflictDto
{
    public string Name { get; set; } = "";
    public DateTime Date { get; set; }

    /// <summary>Who has it as a holiday.</summary>
    public string On { get; set; } = "";

    /// <summary>Who does not.</summary>
    public string Off { get; set; } = "";
}

/// <summary>An approved expense waiting to be paid (GetPayExpensesAsync).</summary>
public sealed class PayExpenseDto
{
    public string StaffName { get; set; } = "";
    public string WeekLabel { get; set; } = "";
    public decimal Amount { get; set; }
    public string Currency { get; set; } = "NZD";
    public string? PayCode { get; set; }
    public DateTime Date { get; set; }
}
