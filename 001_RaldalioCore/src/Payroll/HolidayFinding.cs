namespace Raldalio.Core.Payroll;

/// <summary>
/// A holiday box's state, and the holiday pay finding's band when a <i>member</i>
/// shows: dbo.U_Holiday has no AUTONUMBER and SQL 2000 has no inserted table, so
/// the caller reads the member's own row afterwards by its persisted pattern —
/// (1001,1000), the one DEFAULTed pattern that is not an AUTONUMBER; an odd value
/// is the holiday's id (AppSalaryHelper.vb:576-595). Whether the slot means a
/// working day is a separate choice — <c>HolidaysByDate.MemberUsually</c>
/// follows this finding, but the caller may choose otherwise (AppHolidaysByDate.vb:
/// 168-175).
/// </summary>
public enum HolidayFinding
{
    /// <summary>A member whose date is in XU_Holiday_X — owed, no explanation (CodeHolidayY).</summary>
    Owed,

    /// <summary>A member whose date is not there — not owed (CodeHolidayN): a manager kept them accidentally.</summary>
    NotOwed,

    /// <summary>Another member's slot (an odd pattern), which the member's rosters say usually works this date (code 5).</summary>
    PatternYes,

    /// <summary>Another member's slot (an odd pattern), which the member's rosters say usually does not (code 6).</summary>
    PatternNo,
}
