namespace Raldalio.Core.Time;

/// <summary>The cycle figures are counted over: the calendar month, in New Zealand.</summary>
public static class Cycle
{
    /// <summary>The first day of the current cycle.</summary>
    public static DateTime CurrentStart => new(NzClock.Today.Year, NzClock.Today.Month, 1);
}
