/*
 * Marks a leave-covered shift, or its repeat, as worked through the API, showing a busy note in
 * the move bar first and the outcome after.
 */
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Application.DTOs.AppointmentCentre;
using EvtaRel.UI.Appointments.Grid;

namespace EvtaRel.UI.Appointments;

public partial class RosterPane
{
    /// <summary>
    /// Gives the shift, or its whole repeat, back from the leave. The roster is then read again. A
    /// shift no longer on the roster is left alone.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2200:Rethrow to preserve stack details",
        Justification = "A failed give-back reads its own message; the exception is not rethrown to anything that shows its trace.")]
    private async Task GiveBackAsync(string key, bool series)
    {
        var shift = _roster?.Shifts.FirstOrDefault(s => s.Key == key);
        if (shift is null) return;
        var visit = _visits.FirstOrDefault(v => v.Key == key);
        var name = visit is null ? "the shift" : RosterCardModel.OtherParty(visit, _ctx);
        // Each give-back takes a new sequence number. If another move starts before the reply
        // comes back, the checks against it drop this reply, so an older result never overwrites a
        // newer note.
        var mine = ++_moveSeq;
        _moveNote = new RosterMoveBar.MoveNote(series
            ? $"Giving every shift of {name}'s repeat back from the leave…"
            : $"Giving {name} back from the leave…", Busy: true);
        // Redraws now so the busy note shows while the request is still awaited.
        StateHasChanged();
        try
        {
            var done = await Api.WorkShiftDuringLeaveAsync(new ApptWorkDuringLeaveRequest { Key = key, Version = shift.Version, Series = series });
            if (mine != _moveSeq) return;
            // A null Problem means success. The server's Note is used only for a repeat; a single
            // shift gets the fixed message.
            _moveNote = done.Problem is null
                ? new RosterMoveBar.MoveNote(series && done.Note is { } note
                    ? $"Worked during the leave, {name}: {note}"
                    : $"Worked during the leave: {name} is a normal shift again, and the rest of the leave stays")
                : new RosterMoveBar.MoveNote($"Not changed: {done.Problem}", Failed: true);
            // The roster is read again whether the server accepted or refused the request.
            await ReadAfterMoveAsync();
        }
        catch (Exception ex)
        {
            if (mine != _moveSeq) return;
            // A thrown error only sets the failure note; the roster is not read again.
            _moveNote = new RosterMoveBar.MoveNote($"Not changed: {ex.ToUserMessage()}", Failed: true);
        }
    }
}
