namespace Raldalio.Core.Roster;

/// <summary>
/// A recurring rule's shape, in a five-kind collapse: the old set held both patterns under one
/// type and refused 2C's old data — the migration splits the mn/mp rows
/// (ROSTER_RULESERIES). The display
/// name reads "Date pattern" / "Days pattern" where the spec uses the stale
/// "cyclic" words.
/// </summary>
public enum SeriesRuleType : byte
{
    /// <summary>
    /// Values 1-5 run in order of period length.
    /// </summary>
    Daily = 1,
    Weekly = 2,
    /// <summary>By date — the same week number each cycle.</summary>
    MonthlyByDate = 3,
    /// <summary>By day — the same place in the week each cycle.</summary>
    MonthlyByWeekday = 4,
    Yearly = 5,
    WeeklyOnDays = Weekly,
}
