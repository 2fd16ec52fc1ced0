using Raldalio.Application.DTOs.AppointmentCentre;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Client.Appointments;

/// <summary>A person's zones as bands on ONE day, in painted order.<br/>
/// <br/>
/// The people grid paints a person's day as bands: day-off, lunch, leave, being somewhere else, each its own. So the zones are keyed to a person and clipped to a day, and laid back-to-front so what matters ends up on top.</summary>
public static class RosterZones
{
    /// <summary>Paint order: available and not-offered time furthest back, then holidays, leave, requested leave, everything else, and time away on top.</summary>
    private static int Order(ZoneKind k) => k switch
    {
        ZoneKind.Available or ZoneKind.NotOffered => -1,
        ZoneKind.Holiday or ZoneKind.HolidayMondayised => 0,
        ZoneKind.Leave => 1,
        ZoneKind.LeaveAsked => 2,
        ZoneKind.ClientAway => 4,
        _ => 3,
    };

    /// <summary>A zone covering at least this many minutes of a day counts as the whole day and is labelled without times.</summary>
    public const double PartDayUnderMinutes = 1080;

    /// <summary>
    /// Adds " holiday" only when the name doesn't already end in it, ignoring case. For example,
    /// "Easter" on a Monday reads "Easter holiday, moved to Monday".
    /// </summary>
    internal static string MovedHolidayWords(string name, DateTime day) => (name.EndsWith("holiday", StringComparison.OrdinalIgnoreCase) ? name : name + " holiday") + ", moved to " + day.ToString("dddd", RosterView.En);

    /// <summary>The unit the Schedule people grid paints: one person's one day, clipped at the ends and folded into bands, which are the unit the grid rows are drawn in.</summary>
    public sealed record Band(string Key, string Label, double Start, double End, bool WholeDay, LayoutZone Zone)
    {
        public double TopPx(double quarterPx) => RosterGeometry.TopPx(Start, quarterPx);
        public double HeightPx(double quarterPx) => RosterGeometry.HeightPx(End - Start, quarterPx);
        /// <summary>Percentages, not pixels: the same figure whatever width the column is.</summary>
        public double LeftPercent => Start / 1440 * 100;
        /// <summary>Leave that is not paid.</summary>
        public bool Unpaid => Zone.Kind == ZoneKind.Leave && !Zone.Paid;
        /// <summary>At least 15 minutes wide so the smallest band is still a mark rather than a hairline; it always anchors at its true <see cref="Start"/>.</summary>
        public double WidthPercent => Math.Max(15, End - Start) / 1440 * 100;
    }

    /// <summary>Whether a zone of this kind is drawn on the rail.</summary>
    public static bool OnRail(ZoneKind kind) => kind is ZoneKind.Unavailable or ZoneKind.Lunch or ZoneKind.ClientAway or ZoneKind.CouldCover or ZoneKind.NotOffered;

    /// <summary>Whether a zone of this kind is left undrawn.</summary>
    public static bool Undrawn(ZoneKind kind) => kind == ZoneKind.Available;

    /// <summary>One person's one day, zone by zone at true times, ready to paint.</summary>
    public static IReadOnlyList<Band> On(DateTime day, int personId, bool isClient, IEnumerable<LayoutZone> zones)
    {
        var d = day.Date;
        // Keeps only this person's zones that overlap the half-open day [midnight, next midnight).
        // A zone ending exactly at midnight belongs to the earlier day only.
        return RosterAllDay.Outer(LeaveJoin.Cut(zones.Where(z => z.PersonId == personId && z.IsClient == isClient && z.Start < d.AddDays(1) && z.End > d).ToList()))
            .Select(z =>
            {
                // Both ends are measured in minutes from this day's midnight.
                var s = RosterGeometry.MinutesInto(d, z.Start);
                var end = RosterGeometry.MinutesInto(d, z.End);
                // A zone is whole-day when it spans at least 1080 minutes (18 hours). So 0–1440 is
                // whole and 360–1080 (720 minutes) is not. The same test sets both the label and
                // the flag, so they always agree.
                return new Band(KeyOf(z.Kind), LabelOf(z, d, s, end, end - s >= PartDayUnderMinutes), s, end, end - s >= PartDayUnderMinutes, z);
            })
            .OrderBy(b => Order(b.Zone.Kind))
            .ThenBy(b => b.Start)
            .ToList();
    }

    /// <summary>The short key a band of this kind is styled by.</summary>
    public static string KeyOf(ZoneKind kind) => kind switch
    {
        ZoneKind.Holiday => "hol",
        ZoneKind.HolidayMondayised => "holq",
        ZoneKind.Leave => "leave",
        ZoneKind.LeaveAsked => "ask",
        ZoneKind.Lunch => "lunch",
        ZoneKind.Reserved => "hold",
        ZoneKind.ClientAway => "away",
        ZoneKind.Available => "can",
        ZoneKind.CouldCover => "cover",
        ZoneKind.NotOffered => "nooff",
        _ => "unav",
    };

    /// <summary>The zones without leave, requested leave and public holidays.</summary>
    public static IReadOnlyList<LayoutZone> WithoutLeave(IReadOnlyList<LayoutZone> zones)
        => zones.Where(z => z.Kind is not (ZoneKind.Leave or ZoneKind.LeaveAsked or ZoneKind.Holiday or ZoneKind.HolidayMondayised)).ToList();

    /// <summary>What the grid writes over a zone: its name, its times unless it fills the day, and what else is known about it.</summary>
    private static string LabelOf(LayoutZone z, DateTime day, double s, double e, bool whole)
    {
        var taken = LeaveJoin.TakenWords(z, day);
        // Taken-leave wording always wins over clock times, even on a whole day. Otherwise a whole
        // day gets no times at all.
        var times = taken != null ? " " + taken : whole ? "" : " " + RosterView.Span(RosterGeometry.At(day, s), RosterGeometry.At(day, e));
        var name = string.IsNullOrWhiteSpace(z.Label) ? DefaultName(z.Kind) : z.Label.Trim();
        // Who took this leave on this day, each name once.
        var taking = z.Took.Where(t => t.Date.Date == day).Select(t => t.Name).Distinct().ToList();
        // Holiday labels carry no times, because holidays are read as whole days.
        return z.Kind switch
        {
            ZoneKind.Holiday => name + " · public holiday",
            ZoneKind.HolidayMondayised => MovedHolidayWords(name, day),
            ZoneKind.Leave => name + times + (z.UnpaidFrom is { } unpaidFrom ? LeaveWords.UnpaidSuffix(z.Start, z.End, unpaidFrom) : "") + (z.CancelAsked ? " · cancellation requested" : "") + (taking.Count > 0 ? " · took " + string.Join(", ", taking) : ""),
            ZoneKind.LeaveAsked => name + times + " · requested",
            ZoneKind.Reserved => name + times + " · blocks",
            ZoneKind.ClientAway => whole
                ? (name == "Away" ? "Away" : "Away · " + name.ToLower(RosterView.En))
                : name + times + (z.Note is { Length: > 0 } n ? " · " + n.ReplaceLineEndings(" ").Trim() : ""),
            ZoneKind.Unavailable => name + times + (z.FromPhone ? " · from their phone" : ""),
            ZoneKind.Available => "Can work" + times,
            ZoneKind.NotOffered => "May be asked" + times,
            _ => name + times,
        };
    }

    /// <summary>
    /// The fallback for a blank or whitespace label. It keys only on kind, so a custom label always
    /// replaces it.
    /// </summary>
    private static string DefaultName(ZoneKind k) => k switch
    {
        ZoneKind.Available => "Can work",
        ZoneKind.CouldCover => "Could cover",
        ZoneKind.NotOffered => "May be asked",
        ZoneKind.Holiday or ZoneKind.HolidayMondayised => "Public holiday",
        ZoneKind.Leave or ZoneKind.LeaveAsked => "Leave",
        ZoneKind.Lunch => "Lunch",
        ZoneKind.Reserved => "Reserved",
        ZoneKind.ClientAway => "Away",
        _ => "Unavailable",
    };

    /// <summary>The busy spans of a day: every visit not wholly cancelled, and every band other than public holidays and time marked as available.</summary>
    public static IEnumerable<(double Start, double End)> BusyOn(DateTime day, IEnumerable<LayoutVisit> visits, IEnumerable<Band> bands)
        => RosterGeometry.PiecesOn(day, visits).Where(p => !p.Visit.AllCancelled).Select(p => (p.Start, p.End))
            .Concat(bands.Where(b => b.Zone.Kind is not (ZoneKind.Holiday or ZoneKind.HolidayMondayised or ZoneKind.Available)).Select(b => (b.Start, b.End)));

    /// <summary>The times of day when nobody is doing anything: the gaps between what everyone is already doing, from 7am to 9pm. An empty list means no hole is a whole hour, and says so.</summary>
    public static IReadOnlyList<(double Start, double End)> EveryoneFree(IEnumerable<(double Start, double End)> busy)
    {
        // The window runs 420 to 1260 minutes, which is 7am to 9pm. Only gaps of at least 60
        // minutes are kept.
        var free = new List<(double Start, double End)>();
        double from = 420;
        const double dayEnd = 1260, need = 60;
        // Sorting by start lets one forward sweep find gaps. Busy spans may overlap.
        foreach (var b in busy.OrderBy(b => b.Start))
        {
            // Busy spans starting after 9pm are clamped, so a gap never runs past the window's
            // end.
            if (Math.Min(b.Start, dayEnd) - from >= need) free.Add((from, Math.Min(b.Start, dayEnd)));
            // Max stops the cursor moving backwards when a span lies inside an earlier, longer
            // one. For example, with busy (480,600) and (630,700), the free result is (420,480)
            // and (700,1260). The 30-minute gap from 600 to 630 is dropped.
            from = Math.Max(from, b.End);
        }
        // This adds the tail after the last busy span, or the whole 7am–9pm window when there is
        // nothing busy.
        if (dayEnd - from >= need) free.Add((from, dayEnd));
        return free;
    }
}
