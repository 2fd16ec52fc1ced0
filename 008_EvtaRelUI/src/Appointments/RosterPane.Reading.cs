/*
 * Holiday decisions, pending-booking sends and deletes, and roster window reads for the roster
 * pane. Each is guarded by a sequence counter, so a result that arrives after a newer click or
 * read is dropped. Shift actions show a busy note, call the API with the shift's held version,
 * replace the note with the outcome, then re-read through ReadAfterMoveAsync. A window read may
 * first show prefetched data for the same range. On the team view it seeds the people once, from
 * the given teams, the last picks or the viewer's home teams. Later reads keep those people and
 * fetch only the dates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging.Abstractions;
using EvtaRel.UI.Appointments.Grid;

namespace EvtaRel.UI.Appointments;

public partial class RosterPane : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Marks a holiday shift as worked or taken, then re-reads the roster.
    /// </summary>
    public async Task MarkHolidayAsync(string key, HolidayDecision decision)
    {
        // A key that is missing from the held roster, or no roster at all, ends the call quietly
        // with no note.
        if (_roster?.Shifts.FirstOrDefault(s => s.Key == key) is not { } shift)
        {
            return;
        }

        // The note names the other party of the matching visit when there is one, and otherwise
        // uses a generic phrase.
        var who = _visits.FirstOrDefault(v => v.Key == key) is { } visit
            ? RosterCardModel.OtherParty(visit, _ctx)
            : "the shift";
        var s = decision == HolidayDecision.Worked ? "worked" : "taken";
        // Each click bumps _moveSeq and keeps its own copy. For example, click A takes 3 and click
        // B takes 4, so when A's reply arrives _moveSeq is 4, not 3, and A's note is discarded.
        _moveSeq++;
        var seq = _moveSeq;
        _moveNote = new(
            $"Marking {who} {s}…",
            Busy: true,
            false,
            null);
        // This renders the busy note before the API await.
        StateHasChanged();
        try
        {
            var r = await Api.SetHolidayDecisionAsync(new ApptHolidayDecideRequest
            {
                Key = key,
                Version = shift.Version,
                Decision = decision
            });
            if (seq != _moveSeq)
            {
                return; // superseded by a later move click
            }

            // A Problem in the reply gives an error note, with the third argument set to true.
            // Otherwise the note names the outcome of the chosen decision.
            _moveNote = r.Problem is { } bad
                ? new($"Not marked: {bad}", false, true, null)
                : new($"Marked {who} {s}: {(decision == HolidayDecision.Worked ? "paid time and a half, and claimed" : "the staff member's holiday, not claimed")}", false, false, null);
            // The re-read runs whether or not the server reported a Problem. It does not run when
            // the call throws.
            await ReadAfterMoveAsync();
        }
        catch (Exception ex)
        {
            if (seq != _moveSeq)
            {
                return;
            }

            _moveNote = new($"Not marked: {ex.ToUserMessage()}", false, true, null);
        }
    }

    /// <summary>
    /// Reads the shown stretch of the roster. The first read seeds the people on
    /// it; later reads keep them and read the window again.
    /// </summary>
    protected async Task OnViewChangedAsync()
    {
        // Reads use their own counter, _loadSeq, in the same way as _moveSeq, so a slow read
        // cannot overwrite a newer one.
        _loadSeq++;
        var seq = _loadSeq;
        _failure = null;
        var (rf, rt) = ShellWindow.Read(Range, _anchor, _scrollPx, ByWidth);
        var moved = false;
        // A fresh window read is needed when nothing is held or the held From–To range does not
        // cover Shown.
        _windowReading = _roster is not { } held || !ShellWindow.Holds(held.From, held.To, Shown);
        if (!_windowReading)
        {
            // When the held roster already covers the view, the prefetched windows are dropped.
            _ahead.Clear();
        }
        else if (AheadFor(rf, rt) is { } waiting)
        {
            // Prefetched data for exactly rf–rt is shown at once without waiting. The read below
            // still runs inside a BehindTheScreen scope, and WarmActsAsync is not awaited.
            Show(waiting);
            _windowReading = false;
            moved = true;
            _ = WarmActsAsync(waiting);
        }

        using BehindTheScreen.Scope? scope = moved ? BehindTheScreen.Begin() : null;

        try
        {
            IReadOnlyList<ApptPersonDto>? sheets = null;
            // The three seeding attempts run in order, and each is skipped once an earlier one has
            // set _seeded.
            if (Whose == ShellWhose.Team && !_seeded && SeedTeams is { Count: > 0 } seedIds)
            {
                await SeedFromTeamsAsync(seedIds, rf, rt);
            }

            if (Whose == ShellWhose.Team && !_seeded)
            {
                await SeedFromLastAsync();
            }

            if (Whose == ShellWhose.Team && !_seeded && Centre.Viewer.HomeTeamIds is { Count: > 1 } homeIds)
            {
                // An own-site user who is on several teams: all of their teams,
                // not just the first one up the list.
                await SeedFromTeamsAsync(homeIds, rf, rt, MyTeamTitle);
            }

            // A newer read may have started during the seeding awaits.
            if (seq != _loadSeq)
            {
                return;
            }

            ApptRosterDto data;
            if (Whose == ShellWhose.Team && !_seeded)
            {
                // With no home team, an empty roster for the window stands in, so the team view
                // seeds with no people.
                data = HomeTeamId is { } homeId
                    ? await Api.GetRosterAsync(rf, rt, ApptRosterScope.Team, homeId, null, null, true)
                    : new ApptRosterDto { From = rf, To = rt };
                sheets = data.People;
            }
            else
            {
                // The sheets stay exactly as the user picked them; the week
                // under them is read on its own, by the people on screen.
                data = await ReadWindowAsync(rf, rt, TeamRead(_wanted ?? _people.Select(p => p.Id)));
            }

            if (seq != _loadSeq)
            {
                return;
            }

            // sheets is set only on the unseeded team path, so seeding happens once and later
            // reads take the else branch.
            if (sheets != null && !_seeded)
            {
                _seeded = true;
                _people = ShellPeople.Starting(sheets).ToList();
                _title = Centre.Teams.FirstOrDefault(t => t.Id == HomeTeamId)?.Name ?? "Team roster";
            }
            else if (Whose == ShellWhose.Team)
            {
                var rows = data.People.ToDictionary(p => p.Id);
                // Pending picks in _wanted set the order and drop inert people. Without picks, the
                // current order is kept and anyone not returned is removed.
                _people = _wanted is { } wanted
                    ? ShellPeople.Ordered(wanted.Where(rows.ContainsKey).Select(id => rows[id])
                        .Where(p => !p.Inert)).ToList()
                    : _people.Where(p => rows.ContainsKey(p.Id)).Select(p => rows[p.Id]).ToList();
                // The picks are used by one read only.
                _wanted = null;
                if (_people.Count == 0 && _fromLast)
                {
                    // The stored picks are gone with the people in them: start over.
                    _seeded = false;
                    _fromLast = false;
                    // This reloads from the start rather than showing an empty team.
                    await LoadAsync();
                    return;
                }

                _fromLast = false;
            }

            _windowReading = false;
            Show(data);
            // The result is kept as prefetched data for this range, so later moves can show it
            // straight away.
            KeepAhead(rf, rt, data);
            _freshnessSource?.Loaded();
            await OnMeta.InvokeAsync(MetaLine());
            // This is not awaited, so the read completes without waiting for it.
            BehindTheDrawAsync(data);
        }
        catch (Exception ex)
        {
            // Only the latest read may clear _windowReading or set the failure message.
            if (seq == _loadSeq)
            {
                _windowReading = false;
                _failure = ex.ToUserMessage();
            }
        }
    }

    /// <summary>delete removes; otherwise sends the pending booking now.</summary>
    public async Task Act(string key, bool delete)
    {
        if (_roster?.Shifts.FirstOrDefault(s => s.Key == key) is not { } shift)
        {
            return;
        }

        var who = _visits.FirstOrDefault(v => v.Key == key) is { } visit
            ? RosterCardModel.OtherParty(visit, _ctx)
            : "the booking";
        _moveSeq++;
        var seq = _moveSeq;
        _moveNote = new($"{(delete ? "Deleting " : "Sending ")}{who}…", Busy: true, false, null);
        StateHasChanged();
        try
        {
            var req = new ApptPendingRequest { Key = key, Version = shift.Version };
            // Both calls take the same request: the key and the shift's held version.
            var r = delete ? await Api.DeletePendingAsync(req) : await Api.SendPendingNowAsync(req);
            if (seq != _moveSeq)
            {
                return;
            }

            // Success and failure notes both use the delete flag to pick their wording.
            _moveNote = r.Problem is { } bad
                ? new($"Not {(delete ? "deleted" : "sent")}: {bad}", false, true, null)
                : new(delete ? $"Deleted {who}" : $"Sent {who}: the support worker and the client can see it now", false, false, null);
            await ReadAfterMoveAsync();
        }
        catch (Exception ex)
        {
            if (seq != _moveSeq)
            {
                return; // a later click already answered this one
            }

            _moveNote = new($"Not {(delete ? "deleted" : "sent")}: {ex.ToUserMessage()}", false, true, null);
        }
    }
}
