using Raldalio.Application.DTOs.Medications;
using Raldalio.Core.Enums;
using Raldalio.Core.Medications;

namespace Raldalio.Client.Residential;

// The words the centre and the house sheets share: money, counts, times of day, days from today,
// and who recorded a dose.
public static partial class ResidentialCentreRules
{
    /// <summary>Dollars with their cents, as "$1,250.00"; a negative amount reads "-$20.00".</summary>
    public static string Money(decimal amount) =>
        (amount < 0 ? "-" : "") + "$" + Math.Abs(amount).ToString("#,##0.00", Raldalio.Core.NzCulture.Nz);

    /// <summary>The count with its noun, as "1 bed" or "3 beds".</summary>
    public static string Plural(int n, string one, string many) => $"{n} {(n == 1 ? one : many)}";

    /// <summary>A time of day as the medication board writes it, as "3:30pm".</summary>
    public static string Time(TimeSpan t) => MedicationRules.Clock(t);

    /// <summary>A day against today: "Today", "In 3 days" or "1 day ago".</summary>
    public static string RelativeDays(DateTime day, DateTime today)
    {
        var days = (int)(day.Date - today.Date).TotalDays;
        return days == 0 ? "Today"
            : days > 0 ? "In " + Plural(days, "day", "days")
            : Plural(-days, "day", "days") + " ago";
    }

    /// <summary>
    /// The dose on record for the line in the round, on the board's day; the latest where there are
    /// several. A line booked to no round takes its doses from any round.
    /// </summary>
    public static BoardDoseDto? DoseAt(PlaceBoardDto b, BoardLineDto l, MedicationRound round) =>
        l.Doses
            .Where(d => (d.Round == round || d.Round is null && l.Slots.All(s => s.Round is null))
                && (d.RoundOn is not { } on || on.Date == b.Day.Date))
            .OrderBy(d => d.GivenAt)
            .LastOrDefault();

    /// <summary>" by Anna" for the first name of who recorded it; nothing when nobody is named.</summary>
    public static string FirstName(string? by) =>
        string.IsNullOrWhiteSpace(by) ? "" : " by " + by.Trim().Split(' ', 2)[0];
}
