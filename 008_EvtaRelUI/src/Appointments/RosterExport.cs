/*
 * Sorts roster cards into a fixed order and describes every column of the roster sheet export,
 * each column reading one value from a card or its shift. Columns takes the current time because
 * the State column treats a card whose end is before it as past. Enum values become text through
 * Words, which hands them to XlsxSheet.Words, and flags become "Yes" or "No".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Appointments;

/// <summary>The week's shifts in order, and every column of the roster sheet export.</summary>
public static class RosterExport
{
    /// <summary>
    /// Cards sort by start, then by worker name with a null name treated as an empty string, then
    /// by key with ordinal comparison. Two cards with the same start and worker therefore still
    /// land in a repeatable order. ToList builds the result at once, so later changes to the source
    /// do not affect it.
    /// </summary>
    public static IReadOnlyList<RosterView.Card> InOrder(IEnumerable<RosterView.Card> cards)
        => cards.OrderBy(c => c.Start).ThenBy(c => c.Shift.WorkerName ?? "").ThenBy(c => c.Key, System.StringComparer.Ordinal).ToList();

    /// <summary>
    /// Open shift is "Yes" only when there is no worker, the shift is not cancelled and it has not
    /// lapsed. Why open prefers the free-text OpenWhy and falls back to the OpenReason enum. Travel
    /// shows fixed wording when there is no override. Client joins the client names, while Clients
    /// gives their count.
    /// </summary>
    public static IReadOnlyList<GridExportPart<RosterView.Card>> Columns(DateTime now) => [
        XlsxSheet.Column<RosterView.Card>("Date", c => c.Start.ToString("ddd d MMM yyyy", RosterView.En)),
        XlsxSheet.Column<RosterView.Card>("Start", c => RosterView.Clock(c.Start)),
        XlsxSheet.Column<RosterView.Card>("End", c => RosterView.Clock(c.End)),
        XlsxSheet.Figure<RosterView.Card>("Hours", c => Hours(c.Start, c.End), true),
        XlsxSheet.Column<RosterView.Card>("Staff", c => c.Staff),
        XlsxSheet.Column<RosterView.Card>("Position", c => c.Shift.Role is { } r ? Words(r) : null),
        XlsxSheet.Column<RosterView.Card>("Client", c => string.Join(", ", c.Shift.Clients.Select(v => v.ClientName))),
        XlsxSheet.Column<RosterView.Card>("Clients", c => c.Shift.Clients.Count),
        XlsxSheet.Column<RosterView.Card>("Service type", c => c.Service),
        XlsxSheet.Column<RosterView.Card>("Kind", c => c.Type ?? c.Title),
        XlsxSheet.Column<RosterView.Card>("Group", c => c.Shift.GroupName),
        XlsxSheet.Column<RosterView.Card>("Place", c => c.Shift.PlaceName),
        XlsxSheet.Column<RosterView.Card>("Address", c => c.Shift.PlaceAddress),
        XlsxSheet.Column<RosterView.Card>("State", c => RosterView.StateWords(c.Shift, c.End < now)),
        XlsxSheet.Column<RosterView.Card>("What happened", c => RosterView.OutcomeWords(c.Shift)),
        XlsxSheet.Column<RosterView.Card>("Paid", c => YesNo(c.Paid)),
        XlsxSheet.Column<RosterView.Card>("Awaiting review", c => YesNo(c.Shift.AwaitsReview)),
        XlsxSheet.Column<RosterView.Card>("Reopened", c => YesNo(c.Shift.Reopened)),
        XlsxSheet.Column<RosterView.Card>("Repeats", c => c.Shift.Repeats),
        XlsxSheet.Column<RosterView.Card>("Open shift", c => YesNo(c.Shift.WorkerId == null && c.Shift.State != ShiftState.Cancelled && !c.Shift.OpenLapsed)),
        XlsxSheet.Column<RosterView.Card>("Why open", c => c.Shift.OpenWhy ?? (c.Shift.OpenReason is { } r ? Words(r) : null)),
        XlsxSheet.Column<RosterView.Card>("Vacated by", c => c.Shift.VacatedWorkerName),
        XlsxSheet.Column<RosterView.Card>("Cover priority", c => c.Shift.CoverPriority is { } r ? Words(r) : null),
        XlsxSheet.Column<RosterView.Card>("Public holiday", c => c.Shift.Holiday is { } r ? Words(r) : null),
        XlsxSheet.Column<RosterView.Card>("Travel", c => c.Shift.TravelOverride is { } r ? Words(r) : "As the client and kind say"),
        XlsxSheet.Column<RosterView.Card>("Travel approved", c => YesNo(c.Shift.TravelApproved)),
        XlsxSheet.Column<RosterView.Card>("Clash", c => YesNo(c.Shift.Clash)),
        XlsxSheet.Column<RosterView.Card>("Handover from", c => c.Shift.HandoverFrom),
        XlsxSheet.Column<RosterView.Card>("During support", c => YesNo(c.Shift.DuringSupport)),
        XlsxSheet.Column<RosterView.Card>("Linked as", c => c.Shift.LinkKind),
        XlsxSheet.Column<RosterView.Card>("Linked with", c => string.Join(", ", c.Shift.LinkedWith)),
        XlsxSheet.Column<RosterView.Card>("Flag", c => c.Tag),
        XlsxSheet.Column<RosterView.Card>("Notes", c => c.Shift.Notes),
        XlsxSheet.Column<RosterView.Card>("Shift id", c => c.Shift.ShiftId),
        XlsxSheet.Column<RosterView.Card>("Series id", c => c.Shift.SeriesId)];

    /// <summary>
    /// The double TotalHours is cast to decimal and rounded to two places. For example, 9:00 to
    /// 16:20 gives 7.333…, which becomes 7.33. An end earlier than the start gives a negative
    /// figure.
    /// </summary>
    private static decimal Hours(DateTime start, DateTime end) => decimal.Round((decimal)(end - start).TotalHours, 2);
    private static string YesNo(bool value) => value ? "Yes" : "No";
    /// <summary>
    /// This is public so callers outside the export can turn an enum into the same wording the
    /// sheet uses.
    /// </summary>
    public static string Words(System.Enum value) => XlsxSheet.Words(value);
}
