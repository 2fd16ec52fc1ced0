using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Residential;

/// <summary>
/// <para>
/// The resident's-time card, turned out of <c>Residential.cs</c>: the people on duty and
/// the kind their time is booked to. Kept a class of its own apart from
/// <c>CarePlanRules</c> because neither is a part of the care plan —
/// <see cref="OnDuty"/> is the pure rule the card applies to the roster the server computed,
/// pinned with its nine earlier cases by <c>HousePartRulesTests</c>, which now gets
/// its own fixture to build; <see cref="TypeFor"/> is the house's rule for
/// booking the time, the one place an Appointment-Centre setting becomes a default
/// anywhere in Raldalio.
/// </para>
/// <para>
/// Same discipline as <c>FolderRules</c>: no UI, no HTTP, nothing of
/// <c>HouseSession</c> — every input a named argument of an immutable type, so the
/// cases read as signatures.
/// </para>
/// </summary>
public static class HousePartRules
{
    /// <summary>
    /// The staff on duty with no time of their own in the window: their plain, undisputed
    /// shifts, booked to the house or on one of the site's own (place-less) spaces.
    /// </summary>
    /// <remarks>
    /// <para>The rule is four tests, in order:</para>
    /// <list type="number">
    /// <item><description>
    /// A valid row an AC user may act on, with someone booked, whose kind works at a
    /// <b>house</b>, and which covers the window outright — worked slots carry one
    /// row per completion, so coverage is per row;
    /// </description></item>
    /// <item><description>
    /// a shift at one of the house's rooms is home; a place-less shift is home only
    /// if the site <i>is</i> a house — a residential site's own spaces — so at a
    /// centre place-less shifts mean the centre, not the person's home, and an
    /// unknown id fails closed;
    /// </description></item>
    /// <item><description>
    /// a duplicate of an identity already admitted is one shift wearing two stints
    /// — counted once — and a disputed shift is never claimed. Cancelled-and-
    /// rebooked names surface as the two shifts they are (the status filter is the
    /// cancelled handling), while a both-days series is the one place a genuinely
    /// overlapping shift can slip the per-row test — stacking is non-blocking by
    /// design, so that downside belongs to the roster columns and the
    /// centre, not to this card;
    /// </description></item>
    /// <item><description>
    /// the <c>'date'</c> rule: every <i>other</i> resident of the house with time in the
    /// window — any company, any handover state, residual rows included (a series day's
    /// non-occurrence snapshot is leave, and leave is time) — must be free for the
    /// <i>whole</i> length of this shift's intersection with the window: disjoint rows
    /// pass, but a row overlapping the window's edge crosses its arrival or departure
    /// and keeps that person's name off the card.
    /// </description></item>
    /// </list>
    /// </remarks>
    public static IReadOnlyList<ApptShiftCardDto> OnDuty(
        ApptHouseRosterDto roster, ApptResidentTimeDto time,
        IReadOnlyDictionary<int, ApptKindDto> kinds)
    {
        // A resident who is not on the roster gets a null home. Only site-wide places can then
        // match, so at a centre the result is empty.
        var home = roster.Residents.FirstOrDefault(r => r.ClientId == time.ClientId)?.PlaceId;
        // Place-less shifts are the centre on a centre site and home on a house site —
        // the list's home tab reads them back the same way, so the card must too.
        var sitePlaces = roster.Places.Where(p => p.HouseId is null && !roster.IsSite)
            .Select(p => p.PlaceId).ToHashSet();
        // Site and house rosters can list the same shift, so rows are deduplicated by Key before
        // filtering, and the first copy seen is the one kept.
        return roster.Shifts.Concat(roster.SiteShifts)
            .DistinctBy(c => c.Key)
            .Where(c => c is { WorkerId: not null, CanManage: true } and { State: not ShiftState.Disputed }
                && kinds.TryGetValue(c.KindId, out var k) && k.AtHouse
                && c.Start <= time.Start && c.End >= time.End
                && c.PlaceId is { } place && (place == home || sitePlaces.Contains(place))
                && c.Clients.All(v =>
                    v.ClientId == time.ClientId || v.End <= time.Start || v.Start >= time.End))
            .OrderBy(c => c.Start).ThenBy(c => c.WorkerName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>The <c>'clientShiftType'</c> rule for a new shift at this house: the block
    /// beginning the instant the time does names its kind. Touching, never overlapping —
    /// a 09:00 start is sleep-over, 17:00 is active, a gap belongs to nobody — and where the
    /// settings left two blocks with that start, the later page wins, so the house's page
    /// order setting decides.</summary>
    /// <remarks><b>Settings dependency:</b> this is the one place an Appointment-Centre
    /// setting becomes a client default anywhere in Raldalio. The list's
    /// "first at-house kind" suggestion is the right display fallback (the person agreed
    /// to it) but the wrong default — booking the kind the person's hours actually are
    /// is this rule, and its callers must never fall back to it when blocks exist.</remarks>
    public static int? TypeFor(ApptResidentTimeDto time) => time.ClientShiftTypeId;

    /// <summary>"Part of {staff}'s shift, now · 14:00–22:00" — the card's reason and
    /// button caption. <c>Span</c> is the shared minute label, so a shift of eight hours reads
    /// "22:00" where the retired chart convention read "06:00".</summary>
    public static string OnDutyLine(ApptShiftCardDto shift) =>
        $"Part of {shift.WorkerName ?? "the staff member"}'s shift, {SeriesRules.Span(shift.Start, shift.End)}";
}
