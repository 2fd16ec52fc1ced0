namespace Raldalio.Core.Demo;

/// <summary>
/// The dates the demo is written at, all of them measured from one anchor. Every date the seed
/// writes is a day count from <see cref="Anchor"/>.
/// </summary>
public readonly record struct DemoDates(DateTime Anchor)
{
    /// <summary>The anchor's date.</summary>
    public DateTime Today =>
        Anchor.Date;

    /// <summary>
    /// A day a number of days either side of the anchor.
    /// </summary>
    public DateTime Day(int days) =>
        Anchor.Date.AddDays(days);

    /// <summary>
    /// How many whole steps of <see cref="StepDays"/> days today is past the anchor; 0 when
    /// today is not after it.
    /// </summary>
    public static int RollDays(DateTime anchor, DateTime today) =>
        (today.Date - anchor.Date).Days is var lapsed and > 0 ? lapsed / StepDays : 0;

    /// <summary>A time that many days either side of the anchor.</summary>
    public DateTime At(int days, int hour, int minute = 0) =>
        Anchor.Date.AddDays(days).AddHours(hour).AddMinutes(minute);

    /// <summary>
    /// The Monday the anchor's week began on.
    /// </summary>
    public DateTime WeekStart => Anchor.Date.AddDays(-(((int)Anchor.DayOfWeek + 6) % 7));

    /// <summary>
    /// The length of one roll step, in days.
    /// </summary>
    public const int StepDays = 1;
}
