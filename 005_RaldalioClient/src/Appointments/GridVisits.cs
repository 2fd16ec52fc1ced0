using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Enums;
using Raldalio.Core.Outlook;
using Raldalio.Core.Roster;
using System.Globalization;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Where the Appointments Centre's grid gets its visits and zones: shift cards, held hours
/// and Outlook events as rows, absences and public holidays as zones.
/// </summary>
public static partial class GridVisits
{
    /// <summary>A held hour's row key — one that can't collide with a shift's GUID.</summary>
    public static string PlannedKey(int id) => "k" + id;

    /// <summary>The held hour a row is a row of, or nothing if it belongs to a shift.</summary>
    public static int? PlannedIdOf(string key) =>
        key?.Length > 1 && key[0] == 'k'
            && int.TryParse(key.AsSpan(1), NumberStyles.None, CultureInfo.InvariantCulture, out var id)
                ? id : null;

    /// <summary>Held hours — personal time, training, meetings — as grid rows: one per worker
    /// they hold, like any visit, but off anyone's payroll and for no client.</summary>
    public static IReadOnlyList<LayoutVisit> FromPlanned(IEnumerable<ApptPlannedTimeDto> planned) =>
        planned.Select(p => new LayoutVisit
        {
            Key = PlannedKey(p.Id),
            Start = p.Start,
            End = p.End,
            WorkerId = p.WorkerId,
            Title = p.Name,
            KindName = "Blocked-out time",
            KindColour = "grey",
            Paid = false,
            Phase = VisitPhase.Planned,
            PlannedId = p.Id,
            Note = p.Notes,
        }).ToList();

    /// <summary>Outlook events not already carrying a held hour — those are drawn from the
    /// hour.</summary>
    public static IReadOnlyList<LayoutVisit> FromOutlook(IEnumerable<ApptOutlookEventDto> events) =>
        events.Where(e => e.PlannedId is null).Select(e => new LayoutVisit
        {
            Key = OutlookCalendarRules.EventKey(e.Id),
            Start = e.AllDay ? e.Start.Date.AddHours(9) : e.Start,
            End = e.AllDay ? e.Start.Date.AddHours(17) : e.End,
            WorkerId = e.WorkerId,
            Title = e.Subject,
            KindName = "Outlook",
            KindColour = "grey",
            Paid = false,
            Phase = VisitPhase.Planned,
            OutlookId = e.Id,
            // Only the worker's own events show their location.
            Note = e.Mine ? e.Location : null,
        }).ToList();

    /// <summary>Grid rows from shift cards, with public holidays carried by each worker's shift.</summary>
    public static IReadOnlyList<LayoutVisit> FromCards(
        IEnumerable<ApptShiftCardDto> shifts, IReadOnlyDictionary<int, ApptKindDto> kinds,
        IReadOnlyList<ApptAbsenceDto>? absences = null,
        IEnumerable<ApptHolidayDto>? holidays = null)
    {
        // Holiday days are worked out once and shared by every card instead of being rebuilt per
        // card.
        var days = HolidayDays(holidays);
        return shifts.Select(s => FromCard(s, kinds, absences, days)).ToList();
    }

    /// <summary>One card becomes one grid row, with its series changes, zone words, group,
    /// holiday state and per-client funding, routines and away passes.</summary>
    public static LayoutVisit FromCard(
        ApptShiftCardDto s, IReadOnlyDictionary<int, ApptKindDto> kinds,
        IReadOnlyList<ApptAbsenceDto>? absences = null,
        IReadOnlySet<DateTime>? holidays = null)
    {
        // The base row is built first and then overlaid; fields left out of the `with` keep the
        // base row's values.
        var row = LayoutVisits.FromCard(s, kinds, absences);
        // `with { }` copies, so the carried columns outside FromCard's own assignments survive it.
        var layout = row with
        {
            ReassignedFromName = s.ChangedFromSeries
                                 && (s.ChangedWhat?.Contains("another staff member", StringComparison.Ordinal) == true
                                     || s.ChangedWhat?.Contains("another worker", StringComparison.Ordinal) == true)
                                 && !string.IsNullOrWhiteSpace(s.SeriesWorkerName) ? s.SeriesWorkerName : null,
            MovedFromSeries = s.ChangedFromSeries && (s.ChangedWhat?.Contains("moved", StringComparison.Ordinal) == true),
            Phase = s.Fenced && row.Phase is VisitPhase.Confirmed or VisitPhase.Finished
                ? VisitPhase.PayPeriodClosed : row.Phase,
            Missed = s.Missed,
            PendingUntil = s.PendingUntil,
            CantCome = s.CannotCome,
            ArrivingAt = s.ArrivingAt,
            OfferedTo = s.OfferedTo,
            Interested = s.InterestCount,
            Cleared = s.Cleared,
            OpenSince = s.OpenSince,
            ZoneAgreed = s.ZoneAgreed,
            ZoneWord = absences is null ? row.ZoneWord : ZoneWord(s, absences),
            WorkerZoneWord = absences is null ? row.WorkerZoneWord : WorkerZoneWord(s, absences),
            SeriesSince = s.SeriesSince,
            Group = s.Group is { } g ? GroupOf(g) : null,
            HolidayUndecided = HolidayUndecided(s, row, kinds.GetValueOrDefault(s.KindId), holidays),
            Clients = row.Clients.Select((c, i) => i >= s.Clients.Count ? c : c with
            {
                // The funding plan line: how much of the funding this client has used and what is left.
                Funding = s.Clients[i].Over is { } over
                    ? new LayoutFunding(over.Service, over.UsedHours, over.AuthorisedHours,
                        over.PeriodStart, over.PeriodEnd)
                        {
                            LeftToCover = over.LeftToCover,
                        }
                    : null,
                Routines = s.Clients[i].Routines is { } r ? RoutinesOf(r) : null,
                Away = ClientAway(s, s.Clients[i].ClientId, absences),
            }).ToList(),
            Leave = s.Leave,
            LeaveOf = s.LeaveOf,
            CannotComeOf = s.CannotComeOf,
            LeaveUnpaidFrom = s.LeaveUnpaidFrom,
            LeaveUnpaidName = s.LeaveUnpaidName,
        };
        // Client entries beyond the card's own client list are kept as the base row built them,
        // without funding, routines or away state.
        return layout;
    }

    /// <summary>A worker's paid shift on a public holiday, still going ahead, whose worked-or-taken
    /// decision is not made yet.</summary>
    static bool HolidayUndecided(ApptShiftCardDto s, LayoutVisit row, ApptKindDto? kind, IReadOnlySet<DateTime>? holidays) =>
        holidays is not null && holidays.Contains(s.Start.Date) && s.Holiday is null
        && s.WorkerId is not null && !row.IsLeave && !row.AllCancelled && (kind?.Paid ?? true);

    /// <summary>The calendar days on which public holidays fall; Mondayised observed days
    /// are left out.</summary>
    public static IReadOnlySet<DateTime> HolidayDays(IEnumerable<ApptHolidayDto>? holidays)
        => holidays?.Where(h => !h.Mondayised).Select(h => h.Date.Date).ToHashSet()
           ?? new HashSet<DateTime>();

    /// <summary>A card's group as the grid's group, with its member visits; index and count
    /// are at least one.</summary>
    public static LayoutGroup GroupOf(ApptCardGroupDto g) => new()
    {
        Id = "g" + g.Id.ToString(CultureInfo.InvariantCulture),
        Kind = g.Kind,
        Name = g.Name ?? "",
        Index = Math.Max(1, g.Index),
        Count = Math.Max(1, g.Count),
        Members = [.. g.Members.Select(m => new LayoutGroupMember(m.Key, m.Start, m.End, m.KindName, m.KindColour))],
    };

    /// <summary>A client's routines on the card: the counts, and the names with the must-open
    /// ones badged.</summary>
    public static LayoutRoutines RoutinesOf(ApptCardRoutinesDto r) =>
        new(r.Total, r.DueCount, r.MustOpen, [.. r.Items.Select(
            i => i.Priority == MyPlanRoutinePriority.MustOpen
                ? i.Name + " (" + MyPlanDisplay.Badge(i.Priority) + ")" : i.Name)]);

    /// <summary>The worker's own absence word for the shift; failing that, "Client away" when
    /// a booked shift's client has an away pass over it.</summary>
    public static string? ZoneWord(ApptShiftCardDto s, IReadOnlyList<ApptAbsenceDto> absences)
    {
        var worker = WorkerZoneWord(s, absences);
        // The worker's own word comes first; "Client away" only shows when the worker has none.
        if (worker is not null) return worker;
        // Any one client with an away pass is enough to mark the whole shift.
        return (Booked(s) && s.Clients.Any(c => ClientAway(s, c.ClientId, absences))) ? "Client away" : null;
    }

    /// <summary>Whether the client has an away pass covering the shift — any of theirs.</summary>
    public static bool ClientAway(ApptShiftCardDto s, int clientId, IReadOnlyList<ApptAbsenceDto> absences) =>
        absences?.Any(a => a.IsClient && a.PersonId == clientId && Over(s, a)) == true;

    /// <summary>Leave with no leave type, labelled "Away" — shown as plain away rather than
    /// as leave.</summary>
    public static bool Masked(ApptAbsenceDto a) =>
        a.Kind == AbsenceKind.Leave && a.LeaveTypeId is null
            && string.Equals(a.Label.Trim(), "Away", StringComparison.Ordinal);

    /// <summary>A booked shift's state word from its worker's own absences over it: leave
    /// first, then requested leave, then the other zones in order of weight.</summary>
    public static string? WorkerZoneWord(ApptShiftCardDto s, IReadOnlyList<ApptAbsenceDto> absences)
    {
        // Unassigned, cancelled or not-going shifts get no word, so an absence over a shift nobody
        // attends is not flagged.
        if (!Booked(s)) return null;
        // Only the shift's own worker's absences count; client absences are read separately
        // through ClientAway.
        var over = absences.Where(a => !a.IsClient && a.PersonId == s.WorkerId && Over(s, a)).ToList();
        // Approved leave is checked before requested leave, so a shift under both shows "On
        // leave".
        var passed = over.FirstOrDefault(a => ZoneOf(a) == AbsenceZone.Leave);
        if (passed != null) return Masked(passed) ? "Away" : "On leave";
        var asked = over.FirstOrDefault(a => ZoneOf(a) == AbsenceZone.LeaveAsked);
        if (asked != null) return Masked(asked) ? "Away · requested" : "Leave requested";
        var zones = over.Select(ZoneOf).ToList();
        // The order sets the weight when several zones overlap the shift: reserved outranks lunch,
        // lunch outranks other, and NotOffered only shows when nothing heavier is there. Other and
        // NotOffered give the same word.
        return zones.Contains(AbsenceZone.Reserved) ? "Reserved"
            : zones.Contains(AbsenceZone.Lunch) ? "Over lunch"
            : zones.Contains(AbsenceZone.Other) ? "Outside availability"
            : zones.Contains(AbsenceZone.CouldCover) ? "Could cover"
            : zones.Contains(AbsenceZone.NotOffered) ? "Outside availability"
            : null;
    }

    /// <summary>
    /// A shift counts as booked only with a worker, a state other than Cancelled, and someone still
    /// going.
    /// </summary>
    static bool Booked(ApptShiftCardDto s) =>
        s.WorkerId is not null && s.State != ShiftState.Cancelled && !NotGoing(s);

    /// <summary>Absences as grid zones, joined with the shifts' leave.</summary>
    public static IReadOnlyList<LayoutZone> FromAbsences(IEnumerable<ApptAbsenceDto> absences, IReadOnlyList<ApptShiftCardDto>? shifts = null) =>
        LeaveJoin.Joined(absences.Select(FromAbsence).ToList(), shifts);

    /// <summary>Absences and holidays together as one set of zones.</summary>
    public static IReadOnlyList<LayoutZone> Zones(
        IEnumerable<ApptAbsenceDto> absences, IEnumerable<ApptHolidayDto> holidays,
        IEnumerable<ApptPersonDto> people, IReadOnlyList<ApptShiftCardDto>? shifts = null)
    {
        var zones = FromAbsences(absences, shifts);
        var bank = FromHolidays(holidays, people);
        // Absence zones come before holiday zones in the result; the array is sized exactly, so
        // both counts must be read before filling.
        var all = new LayoutZone[zones.Count + bank.Count];
        var n = 0;
        foreach (var z in zones) all[n++] = z;
        foreach (var z in bank) all[n++] = z;
        return all;
    }

    /// <summary>Each distinct person's bank holidays as whole-day zones on the days they fall.</summary>
    public static IReadOnlyList<LayoutZone> FromHolidays(
        IEnumerable<ApptHolidayDto> holidays, IEnumerable<ApptPersonDto> people)
    {
        var days = holidays.ToList();
        // No holidays means no zones, however many people there are.
        if (days.Count == 0) return [];
        // A worker and a client can share an id, so people are deduplicated on id and side
        // together; each holiday then gives one whole-day zone per person, e.g. 3 people and 2
        // holidays give 6 zones.
        return people.DistinctBy(p => (p.Id, p.IsClient))
            .SelectMany(p => days.Select(h => new LayoutZone
            {
                Kind = h.Mondayised ? ZoneKind.BankMonday : ZoneKind.BankHoliday,
                PersonId = p.Id,
                IsClient = p.IsClient,
                Start = h.Date.Date,
                End = h.Date.Date.AddDays(1),
                Label = h.Name,
            }))
            .ToList();
    }

    /// <summary>An absence becomes a zone, its kind taken from the absence's zone
    /// (<see cref="ZoneOf"/>).</summary>
    public static LayoutZone FromAbsence(ApptAbsenceDto a) => LayoutVisits.FromAbsence(a) with
    {
        Kind = ZoneOf(a) switch
        {
            AbsenceZone.Leave => ZoneKind.Leave,
            AbsenceZone.LeaveAsked => ZoneKind.LeaveAsked,
            AbsenceZone.Lunch => ZoneKind.Lunch,
            AbsenceZone.Reserved => ZoneKind.Reserved,
            AbsenceZone.ClientAway => ZoneKind.ClientAway,
            AbsenceZone.Available => ZoneKind.Available,
            AbsenceZone.CouldCover => ZoneKind.CouldCover,
            AbsenceZone.NotOffered => ZoneKind.NotOffered,
            _ => ZoneKind.Unavailable,
        },
        CancelAsked = a.CancelAsked,
    };

    /// <summary>
    /// Client absences always fall back to ClientAway, and leave splits on whether it is still
    /// requested; anything else without a known enforcement or a "Lunch" label is Other.
    /// </summary>
    public static AbsenceZone ZoneOf(ApptAbsenceDto a)
    {
        // A zone sent by the server wins; the fallbacks below only run when the value is not a
        // defined member of the enum.
        if (Enum.IsDefined(a.Zone)) return a.Zone;
        if (a.IsClient) return AbsenceZone.ClientAway;
        if (a.Kind == AbsenceKind.Leave)
            return a.State == AbsenceState.Requested ? AbsenceZone.LeaveAsked : AbsenceZone.Leave;
        // Hard slots and break barriers count as reserved before the label is read, so a reserved
        // block labelled "Lunch" still shows as reserved.
        return a.Enforcement is BlockEnforcement.HardSlot or BlockEnforcement.BreakBarrier ? AbsenceZone.Reserved
            : string.Equals(a.Label.Trim(), "Lunch", StringComparison.OrdinalIgnoreCase) ? AbsenceZone.Lunch
            : AbsenceZone.Other;
    }

    /// <summary>The visits one roster shows: a client's own, a worker's own, or all of them
    /// for a place.</summary>
    public static IReadOnlyList<LayoutVisit> Of(IReadOnlyList<LayoutVisit> visits, int personId, RosterContext ctx) =>
        ctx.Side != RosterSide.Place
            ? ctx.Side == RosterSide.Client
                ? visits.Where(v => v.Clients.Any(c => c.Id == (ctx.ClientId ?? personId))).ToList()
                : visits.Where(v => v.WorkerId == personId).ToList()
            : visits;

    /// <summary>A shift no one is going to: cancelled, marked away, or every client's line
    /// cancelled.</summary>
    static bool NotGoing(ApptShiftCardDto s)
    {
        if (LayoutVisit.IsCancellation(s.Outcome)) return true;
        if (s.Outcome is VisitOutcome.AppAway or VisitOutcome.StaffAway) return true;
        // With clients, the shift is off only when every client line is a cancellation; one live
        // client keeps it going. With no clients and no cancelling outcome it stays on.
        if (s.Clients.Count > 0) return s.Clients.All(c => LayoutVisit.IsCancellation(c.Outcome));
        return false;
    }

    /// <summary>
    /// Half-open overlap: an absence ending exactly at the shift's start, or starting at its end,
    /// does not touch it.
    /// </summary>
    static bool Over(ApptShiftCardDto s, ApptAbsenceDto a) => a.Start < s.End && a.End > s.Start;
}
