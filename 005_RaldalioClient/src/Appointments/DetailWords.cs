namespace Raldalio.Client.Appointments;

using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Enums;
using Raldalio.Core.Roster;

/// <summary>
/// Small conventions the detail body shares: how a duration reads, what a distance
/// looks like, how a person is named, where a shift is, and what its category and
/// basis are called. One place each, so Work For Me says these things the way the
/// roster does.
/// </summary>
public static class DetailWords
{
    public const string ShiftNotOpen =
        "You cannot open this shift. It has been removed, or it is not one you can see. If it was yours and someone else has it now, point at your card on the roster to see who covers it.";

    /// <summary>
    /// One fixed culture, so figures and day names read the same whatever the device's language is.
    /// </summary>
    private static readonly CultureInfo En = RosterView.En;

    /// <summary>A duration in hours: one decimal on the half-hour, two otherwise.</summary>
    public static string Dur(double hours)
    {
        // Rounding to two places first means 1.499999 counts as 1.50 and reads "1.5 h", not "1.50
        // h".
        var v = Math.Round(hours, 2);
        // A whole number of half-hours takes one decimal: 2.5 gives "2.5 h", 2.25 gives "2.25 h",
        // 0.75 gives "0.75 h".
        var whole = Math.Abs(v * 2 - Math.Round(v * 2)) < 1e-6;
        return v.ToString(whole ? "0.0" : "0.00", En) + " h";
    }

    /// <summary>
    /// An end before the start gives a negative duration, such as "-1.0 h".
    /// </summary>
    public static string Dur(DateTime start, DateTime end) => Dur((end - start).TotalHours);

    /// <summary>A gap between two moments: "2 h", "12 min", "1 h 10 min".</summary>
    public static string Hm(TimeSpan t)
    {
        // The sign is dropped, so a gap reads the same either way round: minus 70 minutes reads "1
        // h 10 min". Zero reads "0 min".
        var m = Math.Abs((int)Math.Round(t.TotalMinutes));
        // Hours are never split into days: 1500 minutes reads "25 h".
        var h = m / 60;
        var rest = m % 60;
        return h == 0 ? rest + " min"
            : rest == 0 ? h + " h"
            : h + " h " + rest + " min";
    }

    /// <summary>"Mon 16 Jun".</summary>
    public static string Day(DateTime d) => d.ToString("ddd d MMM", En);

    /// <summary>"16 Jun" — for a date inside a sentence that already says which day.</summary>
    public static string ShortDay(DateTime d) => d.ToString("d MMM", En);

    /// <summary>
    /// A distance as a wage sees it: kilometres, one decimal, and nothing below a tenth.
    /// Distances under a kilometre are still shown — a worker who was paid for 0.4 km
    /// wants to see 0.4 km, not "less than a km".
    /// </summary>
    public static string Km(decimal km) => Figure(km) + " km";

    /// <summary>An offered method's km, as its tile shows them.</summary>
    public static string Compose(decimal km) => Km(km);

    /// <summary>Where a method's km stand among the others.</summary>
    public static string Compose(DetailRanked r) => r.Rank == 1 ? "Shortest" : $"{r.Rank} of {r.Of}";

    /// <summary>When something was last seen, as "on Mon 3 Mar"; null when it never was.</summary>
    public static string? Recent(DateTime? seen) => seen is { } at ? "on " + Day(at) : null;

    /// <summary>The bare figure, for a line that already spells the distance out — an
    /// allowance's rate, or a count of kilometres driven — where <see cref="Km"/>'s
    /// trailing unit would say it twice.</summary>
    public static string Figure(decimal km) => km.ToString("0.0", En);

    /// <summary>Metres as a map distance: "850 m", then "1.2 km".</summary>
    public static string Metres(int m) => m < 1000
        ? m.ToString(En) + " m"
        : (m / 1000d).ToString("0.0", En) + " km";

    /// <summary>Money as a wage sees it: two decimals, no grouping — a pay line, not an invoice.</summary>
    public static string Money(decimal amount) => "$" + amount.ToString("0.00", En);

    /// <summary>The first name of a person — the card names only their first.</summary>
    public static string First(string? name)
    {
        // Repeated or leading spaces are skipped, so "  Ana  Lee" gives "Ana"; a null or blank
        // name gives an empty string.
        var first = name?.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        return first ?? "";
    }

    /// <summary>Where a shift is — the place's name, else the start of its address.</summary>
    public static string? Place(ApptShiftCardDto c)
    {
        // A named place wins over its address; an empty name counts as none.
        if (c.PlaceName is { Length: > 0 } n) return n;
        // Only the part before the first comma: "12 High St, Springfield" gives "12 High St".
        if (c.PlaceAddress is { Length: > 0 } a) return a.Split(',')[0].Trim();
        return null;
    }

    /// <summary>How urgent a routine is, as its badge reads.</summary>
    public static string Priority(MyPlanRoutinePriority p) => MyPlanDisplay.Badge(p);

    /// <summary>The pay category as a person says it.</summary>
    public static string? Category(WorkCategory c) => c switch
    {
        WorkCategory.Support       => "Support",
        WorkCategory.Sleepover     => "Sleepover",
        WorkCategory.Coordination  => "Coordination",
        WorkCategory.Review        => "Review",
        WorkCategory.StaffTime     => "Staff time",
        WorkCategory.Supervision   => "Supervision",
        WorkCategory.Meeting       => "Meeting",
        _ => null,
    };

    /// <summary>Where a confirmation came from — shown under check-in and check-out.</summary>
    public static string Basis(AttendanceBasis b) => b switch
    {
        AttendanceBasis.WorkerPhoned    => "Staff member phoned",
        AttendanceBasis.ClientConfirmed   => "Client confirmed",
        AttendanceBasis.ManagerObserved  => "Manager observed",
        AttendanceBasis.DeviceFault      => "Device fault",
        _                        => "Not confirmed",
    };

    /// <summary>How urgent a cover request is.</summary>
    public static string Priority(CoverPriority? p) => p switch
    {
        CoverPriority.Critical => "Critical",
        CoverPriority.High     => "High",
        CoverPriority.Low      => "Low",
        _                      => "Standard",
    };

    /// <summary>
    /// The outcome the whole shift has, once every client has been set to the same
    /// thing — or, for a support worker's own visit, the outcome of the whole visit —
    /// which is what the card shows, without filing the same answer once per client. Null while two disagree.
    /// </summary>
    public static VisitOutcome? WholeOutcome(ApptShiftCardDto c)
        => c.Outcome
            ?? (c.Clients.Count > 0 && c.Clients.All(v => v.Outcome == c.Clients[0].Outcome)
                ? c.Clients[0].Outcome : null);

    /// <summary>The outcome that says nobody needed the shift at all.</summary>
    public static bool NobodyNeeded(VisitOutcome? o)
        => o is VisitOutcome.No or VisitOutcome.NotNeeded or VisitOutcome.CancelledByDiscipline
        or VisitOutcome.ReplacedExtra or VisitOutcome.ReplacedReserve;

    /// <summary>No client needs the shift at all — the shift as a whole is shown to have been
    /// set as not needed, or every client it belongs to was.</summary>
    public static bool NotGoing(ApptShiftCardDto c)
        => NobodyNeeded(c.Outcome)
            || c.Clients.Count > 0 && c.Clients.All(v => NobodyNeeded(v.Outcome))
            || OutcomeRules.RefusedAhead(c.Outcome, c.Clients.Count);

    /// <summary>True when more than one client is on the shift.</summary>
    public static bool SharedShift(ApptShiftDetailDto d)
        => !d.AsClient && !d.Card.ClientSide && ClientCount(d.Card) >= 2;

    /// <summary>The clients a shift belongs to, whether they are shown by name or only counted.</summary>
    public static int ClientCount(ApptShiftCardDto c) => c.Clients.Count + c.OtherClients;

    /// <summary>The person seen from the client's side is a client, and their id identifies them.</summary>
    public static int? ClientSide(ApptShiftDetailDto d)
        => d.AsClient ? d.Card.Clients.FirstOrDefault()?.ClientId : null;

    /// <summary>True when a visit is on now. A cancelled visit is in progress no more than an ended one.</summary>
    public static bool OnNow(ApptShiftCardDto c, DateTime now)
        => c.Start <= now && now < c.End && c.CancelledWhy is null;

    /// <summary>
    /// True when two cards describe one visit: the shift itself, or one occurrence of a repeating shift.
    /// Matched by the data, so cards the manager already had open agree with ones a carer shaped.
    /// </summary>
    public static bool SameVisit(ApptShiftCardDto a, ApptShiftCardDto b)
        => a.Key == b.Key
            || a.SeriesId is { } sa && sa == b.SeriesId && a.OccurrenceDate is { } oa && oa.Date == b.OccurrenceDate?.Date && (a.ShiftId is null || b.ShiftId is null);
}
