namespace Raldalio.Core.Roster;

/// <summary>
/// The worker's answer to a public holiday (2C's check-only record, which stamped 0:00 times
/// the list takes over and recorded the broken-taken shape this forbids and repairs).
/// Where the roster shows it is the display layer's business.
/// </summary>
public enum HolidayDecision : byte
{
    /// <summary>Worked the holiday day.</summary>
    Worked = 1,
    /// <summary>Had the day off — hours locked at zero, the accrued day recorded as taken.</summary>
    Taken = 2,
    /// <summary>Worked despite it not being a working day in the roster's view (same genuine fact as <see cref="Worked"/>, flags the pay-claim mismatch).</summary>
    WorkedNotWorkingDay = 3,
    Paid = Taken,
    NotTheirDay = WorkedNotWorkingDay,
    /// <summary>The shift is absorbed by the holiday taken.</summary>
    Absorbed = Taken,
}
