using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Property;

namespace Raldalio.Client.Property;

/// <summary>A car's standing for working a date — and why it cannot be booked.</summary>
public sealed record PropertyCarStanding(string? Word, string Tone, bool Blocked);

/// <summary>
/// The shared world a booking is made in — which cars a driver can see, the hours a car
/// can be out for, the calendar a sheet is built on. One place, so there is exactly one
/// booking flow however many drivers book at once.
/// </summary>
public static class PropertyBookingRules
{
    /// <summary>Times run in 30-minute steps, as the key reads.</summary>
    public const int StepMinutes = 30;

    /// <summary>The business day a car can be out for.</summary>
    public static readonly TimeSpan FirstStart = TimeSpan.FromHours(6);

    /// <summary>The latest a booking ends — 22:00.</summary>
    public static readonly TimeSpan LastEnd = TimeSpan.FromHours(22);

    /// <summary>The latest a booking starts — 21:30, half an hour before the day ends.</summary>
    public static readonly TimeSpan LastStart = TimeSpan.FromHours(21.5);

    /// <summary>The last day a car can be booked from today — 28 days ahead.</summary>
    public static DateTime LastDay(DateTime today) => today.Date.AddDays(27);

    /// <summary>A start snapped to the key, kept inside the business day.</summary>
    public static DateTime SnapStart(DateTime at)
    {
        // A time is floored to the half hour, so 9:47 becomes 9:30. It is then held between 6:00
        // and 21:30, so a booking always has room for at least one step before 22:00.
        var minutes = Math.Floor(at.TimeOfDay.TotalMinutes / StepMinutes) * StepMinutes;
        var time = TimeSpan.FromMinutes(minutes);
        if (time < FirstStart) time = FirstStart;
        if (time > LastStart) time = LastStart;
        return at.Date + time;
    }

    /// <summary>
    /// The range an end can be chosen from, for a start on its date. An end on another date
    /// runs the whole business day; one on the same date picks up after the start,
    /// never going back before it.
    /// </summary>
    public static (DateTime From, DateTime To) EndRange(DateTime start, DateTime endDay)
    {
        if (endDay.Date > start.Date)
            return (endDay.Date + FirstStart, endDay.Date + LastEnd);

        // On the same day the earliest end is one step after the start, which keeps a booking from
        // having zero length.
        var from = start.AddMinutes(StepMinutes);
        return (from, start.Date + LastEnd);
    }

    /// <summary>True when the end is after the start and inside the business day.</summary>
    public static bool InHours(DateTime start, DateTime end) =>
        end > start
        && end.TimeOfDay <= LastEnd
        && (end.Date == start.Date || end.TimeOfDay >= FirstStart);

    /// <summary>
    /// Keeps the end behind the start when the start moves — nudged an hour on, then walked
    /// back into the fixed times, whose last is 22:00 the day the start lands on.
    /// </summary>
    public static DateTime KeepEndAfter(DateTime start, DateTime end)
    {
        // An end left on an earlier date keeps its time and moves to the start's date before it is
        // compared.
        if (end.Date < start.Date) end = start.Date + end.TimeOfDay;
        if (end > start) return end;
        var onward = start.AddHours(1);
        var latest = start.Date + LastEnd;
        // A start at 21:30 gives an onward end of 22:30, which is pulled back to 22:00; a start at
        // 10:00 gives 11:00.
        return onward <= latest ? onward : latest;
    }

    /// <summary>
    /// The cars of an office a booking can be given — every pool car, not blocked on the
    /// start or end day, with no booking already out against it besides the one
    /// being reviewed (a car serves one booking at a time). Ordered by call sign.
    /// </summary>
    public static List<PropertyItemRowDto> FreeCars(
        PropertyIndex index, IEnumerable<PropertyBookingDto> bookings,
        int officeId, DateTime start, DateTime end, int? ignoreBookingId = null)
    {
        // Only booked and picked-up bookings hold a car; returned and cancelled ones free it. The
        // booking under review is left out so it does not clash with itself.
        var live = bookings
            .Where(b => b.State is PropertyBookingState.Booked or PropertyBookingState.Out && b.Id != ignoreBookingId)
            .ToList();

        return index.Live
            .Where(i => index.IsPoolCar(i) && i.OfficeId == officeId)
            .Where(i => !Standing(i, end.Date).Blocked && !Standing(i, start.Date).Blocked)
            .Where(i => !live.Any(b => b.CarItemId == i.Id && PropertyRules.Overlaps(b.Start, b.End, start, end)))
            .OrderBy(i => i.Ident)
            .ToList();
    }

    /// <summary>A car's standing for a day — why it cannot be booked, and its alert word. Reads
    /// the due dates by day, the granularity the calendar and a sheet's day both work at.</summary>
    public static PropertyCarStanding Standing(PropertyItemRowDto car, DateTime day)
    {
        var why = PropertyRules.CarBlock(
            car.Status == PropertyStatus.InMaintenance, car.Status == PropertyStatus.Scrapped,
            car.WofDue, car.RegoDue, day);
        // Repairs read as a warning and any other block as an error; both stop the booking.
        if (why is not null)
            return new(why + " · cannot be booked", why == "Repairing" ? "warn" : "error", true);

        // WoF is checked before registration, so when both fall due within 14 days only the WoF
        // warning shows.
        foreach (var (word, due) in new (string Word, DateTime? Due)[]
        {
            ("WoF", car.WofDue), ("Registration", car.RegoDue),
        })
            if (due is { } d && PropertyRules.DaysFrom(day, d) <= 14)
                return new($"{word} due {PropertyRules.Day(d)}", "warn", false);

        return new(null, "", false);
    }

    /// <summary>The tone a booking keeps in every view.</summary>
    public static string Tone(PropertyBookingDto b) =>
        b.NotBroughtBack ? "error" : b.NeedsAnotherCar ? "warn" : b.State == PropertyBookingState.Returned ? "done" : "";

    /// <summary>What a booking's state is, as it reads.</summary>
    public static string StateWord(PropertyBookingDto b) =>
        b.NotBroughtBack ? "Not brought back"
        : b.NeedsAnotherCar ? "Needs another car"
        : b.State switch
        {
            PropertyBookingState.Out => "Picked up",
            PropertyBookingState.Returned => "Returned",
            PropertyBookingState.Cancelled => "Cancelled",
            _ => "Booked",
        };

    /// <summary>A booking's band on a day, as left and width percentages of the 7am to 7pm
    /// span — the one place a booking becomes a bar.</summary>
    public static (double Left, double Width) Bar(PropertyBookingDto b, DateTime day)
    {
        var openAt = day.Date.AddHours(7);
        var closeAt = day.Date.AddHours(19);
        // A booking that runs across days is cut to this day's 7am to 7pm, so each day draws only
        // its own part.
        var start = b.Start < openAt ? openAt : b.Start;
        var end = b.End > closeAt ? closeAt : b.End;
        // The span is 720 minutes, so a booking from 9am to 10am reads as left 16.667 and width
        // 8.333.
        var span = (closeAt - openAt).TotalMinutes;
        var left = Math.Clamp((start - openAt).TotalMinutes / span * 100, 0, 100);
        // Width is at least 1.5% so a short booking still shows as a bar, but never more than what
        // is left after the left edge; a booking near 7pm shrinks rather than overflowing the
        // span.
        var width = Math.Clamp((end - start).TotalMinutes / span * 100, Math.Min(1.5, 100 - left), 100 - left);
        return (Math.Round(left, 3), Math.Round(width, 3));
    }

    /// <summary>A booking shows on a day until it is cancelled.</summary>
    public static bool OnDay(PropertyBookingDto b, DateTime day) =>
        b.State != PropertyBookingState.Cancelled
        && PropertyRules.Overlaps(b.Start, b.End, day.Date, day.Date.AddDays(1));

    /// <summary>A booking's span as a label — the times, the dates too when it crosses days.</summary>
    public static string Span(PropertyBookingDto b) =>
        b.Start.Date == b.End.Date
            ? $"{Short(b.Start)}–{Short(b.End)}"
            : $"{Short(b.Start)} {PropertyRules.DayShort(b.Start)} – {Short(b.End)} {PropertyRules.DayShort(b.End)}";

    /// <summary>
    /// Twelve-hour labels show 0:00 as 12am and 12:00 as 12pm, and drop ":00" on the hour, so 13:30
    /// reads "1:30pm" and 9:00 reads "9am".
    /// </summary>
    private static string Short(DateTime t) =>
        $"{(t.Hour % 12 == 0 ? 12 : t.Hour % 12)}{(t.Minute == 0 ? "" : ":" + t.Minute.ToString("00"))}{(t.Hour < 12 ? "am" : "pm")}";

    /// <summary>A booking's span as the sheet states it, the dates spelled out across days.</summary>
    public static string When(PropertyBookingDto b) =>
        b.Start.Date == b.End.Date
            ? $"{PropertyRules.DayShort(b.Start)}, {PropertyRules.Time(b.Start)} to {PropertyRules.Time(b.End)}"
            : $"{PropertyRules.DayShort(b.Start)} {PropertyRules.Time(b.Start)} to {PropertyRules.DayShort(b.End)} {PropertyRules.Time(b.End)}";
}
