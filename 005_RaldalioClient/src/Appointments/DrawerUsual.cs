using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The person's last shift, reshaped into a one-tap start for the next time you book them.
///
/// You almost always walk into the same place, with the same person, around the same time, doing the
/// same kind of visit.  The next time that is the open screen again: nothing to fill in.  It is a
/// starting position, and opening it never saves anything.
/// </summary>
public static class DrawerUsual
{
    /// <summary>How far back to look for the last visit with this person.</summary>
    public const int WeeksBack = 8;

    /// <summary>And how far ahead.</summary>
    public const int WeeksOn = 2;

    /// <summary>How close in time of day counts as the same time.</summary>
    public static readonly TimeSpan SameTime = TimeSpan.FromHours(2);

    /// <summary>
    /// The last visit to this person, or nothing.  A visit that <b>went ahead</b>, with a type, and not
    /// a supervision.
    ///
    /// Preferably one <b>at the same time of day</b>, within <see cref="SameTime"/>; failing that, the
    /// last one whose type is not a placeholder.  A visit without a positive length gives nothing.
    /// </summary>
    public static Usual Of(IEnumerable<ApptShiftCardDto> visits, int clientId, DateTime before,
        IReadOnlyList<ApptKindDto> kinds)
    {
        // Supervisions are filtered on the kind list, so a visit whose kind is no longer listed is
        // kept here.
        var past = visits
            .Where(s => GoesAhead(s) && s.KindId > 0
                && s.Clients.Any(c => c.ClientId == clientId)
                && !DrawerSupervision.Is(kinds.FirstOrDefault(k => k.Id == s.KindId)))
            .ToList();

        // The same-time pass wins even over a later visit at another hour; only when none matches
        // does any non-placeholder visit count, so a placeholder can still be chosen if it is at
        // the same time.
        var last = Last(past.Where(s => AtSameTime(s.Start, before)), before)
            ?? Last(past.Where(s => kinds.FirstOrDefault(k => k.Id == s.KindId) is not { Category: WorkCategory.Placeholder }), before);
        if (last == null) return null;

        // Rounded to whole minutes; a zero or backwards span gives no usual at all rather than a
        // visit of no length.
        var minutes = (int)Math.Round((last.End - last.Start).TotalMinutes);
        if (minutes <= 0) return null;

        return new Usual(last.KindId, last.PlaceId, last.Start.TimeOfDay, minutes, last.WorkerId,
            last.WorkerName, last.Start.Date);
    }

    /// <summary>"Like last time: type · time span · with first name", leaving out what is missing.</summary>
    public static string Words(Usual u, IReadOnlyList<ApptKindDto> kinds)
    {
        var kind = kinds.FirstOrDefault(k => k.Id == u.KindId)?.Name;
        var at = u.Day + u.Start;
        var parts = new List<string?>
        {
            kind,
            Raldalio.Core.Roster.SeriesRules.Span(at, at.AddMinutes(u.Minutes)),
            u.WorkerName is { Length: > 0 } ? "with " + DrawerSearch.First(u.WorkerName) : null,
        };
        // Missing or blank parts are dropped, so a usual with no known kind or worker still reads
        // as one line.
        return "Like last time: " + string.Join(" · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
    }

    /// <summary>Under the type, when it was lifted from their usual rather than from this client's.</summary>
    public static string TypeNote(string? clientName) =>
        "As " + (string.IsNullOrWhiteSpace(clientName) ? "their" : DrawerSearch.First(clientName) + "'s") + " last shift. Change it if this one is different.";

    /// <summary>
    /// The type a booking opens with: its last shift's, when the booking has nothing of its own.
    /// Nothing where there is no usual, or the type is no longer offered: the drawer opens without a
    /// type rather than with one nobody can save.
    /// </summary>
    public static int? TypeFor(ApptBookRequest b, Usual? u, IReadOnlyList<ApptKindDto> offered)
    {
        // Any key or chosen kind means the booking already has a type of its own, so the usual
        // never overrides it.
        if (b.Key != null || b.KindId != 0 || u == null || !offered.Any(k => k.Id == u.KindId))
            return null;
        return u.KindId;
    }

    /// <summary>
    /// Starting to book the person is most often starting again as the person did last time, so the
    /// drawer takes their usual: where, the day it is asked of, and when that visit started, running to
    /// how long it was.  The worker is taken only when nobody is on the booking yet and they can be
    /// rostered.
    ///
    /// The type is the usual's, when that type is still on offer.
    /// </summary>
    public static void Apply(ApptBookRequest b, Usual u, IReadOnlyList<ApptKindDto> offered, Func<int, bool> canRoster)
    {
        // A type no longer offered is left unset instead of copied, matching TypeFor.
        if (offered.Any(k => k.Id == u.KindId)) b.KindId = u.KindId;
        if (u.PlaceId is int place) b.PlaceId = place;
        // The booking keeps its own day and takes only the usual's start time, so the end follows
        // from the start just set.
        b.Start = b.Start.Date + u.Start;
        b.End = b.Start.AddMinutes(u.Minutes);

        // A worker is filled only when every staff slot is empty, so a worker someone already
        // chose is never replaced.
        if (u.WorkerId is int worker && b.Staff.All(s => s.WorkerId == null) && canRoster(worker))
        {
            if (b.Staff.Count == 0)
                b.Staff.Add(new ApptBookStaffDto { WorkerId = worker, Role = BookingRole.Carry, Billable = true });
            else
                b.Staff[0].WorkerId = worker;
            // Roles are normalised after the worker change, whether a row was added or the first
            // one reused.
            DrawerBooking.NormaliseRoles(b.Staff);
        }
    }

    /// <summary>The latest before the given time, and only failing that the earliest of the rest.</summary>
    private static ApptShiftCardDto? Last(IEnumerable<ApptShiftCardDto> visits, DateTime before) =>
        visits.Where(s => s.Start < before).OrderByDescending(s => s.Start).FirstOrDefault()
        ?? visits.OrderBy(s => s.Start).FirstOrDefault();

    /// <summary>Same time of day, ignoring the date.  Across midnight is counted the near way round.</summary>
    private static bool AtSameTime(DateTime a, DateTime b)
    {
        // Time of day only, so 23:30 and 00:30 are 1380 minutes apart on the clock but 60 the near
        // way round, and count as the same time.
        var apart = Math.Abs((a.TimeOfDay - b.TimeOfDay).TotalMinutes);
        return Math.Min(apart, 1440 - apart) <= SameTime.TotalMinutes;
    }

    /// <summary>Went ahead, or is still going to.  A missed one did not; a cancelled one did not.</summary>
    private static bool GoesAhead(ApptShiftCardDto s) =>
        s.State != ShiftState.Cancelled
        && (s.Outcome == null || !OutcomeRules.BeforeTheVisit(s.Outcome.Value));

    /// <summary>
    /// One visit, in the drawer's terms: the kind, place, the start as a time of day, how long, the
    /// worker with it if it had one, and the day it was on.  What <see cref="DrawerUsual.Of"/> returns.
    /// </summary>
    public sealed record Usual(int KindId, int? PlaceId, TimeSpan Start, int Minutes, int? WorkerId, string? WorkerName, DateTime Day);
}
