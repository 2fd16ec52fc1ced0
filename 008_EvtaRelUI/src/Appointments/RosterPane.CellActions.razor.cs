using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.Appointments
{
    /// <summary>
    /// The appointment centre's roster pane: the cell actions chosen from a shift's menu -- opening a
    /// person's roster, pending requests, approval, off sick / remove sick, working during leave, the
    /// holiday worked / in-lieu decision, picks and grouping, and moving the shown range or date.
    /// </summary>
    public partial class RosterPane : ComponentBase, IAsyncDisposable
    {
        /// <summary>A slide's header words: the label, the previous/next nouns, the caption and the
        /// away flag.</summary>
        private sealed record HeaderWords(string Label, string Prev, string Next, string Caption, bool Away);

        /// <summary>Carry out the action chosen from a roster cell's menu -- ONE action per request;
        /// anything not handled directly goes to the slide rules, which answer with a pick, a group
        /// end, a slide, a date picker, or a new range / date for the view.</summary>
        private async Task ActAsync(RosterActRequest r)
        {
            // The cell menu closes first so it is gone whichever branch returns.
            _menu = null;
            if (r.Act is RosterAct.GoToRoster or RosterAct.PopOutRoster)
            {
                // An open-roster request without a person is dropped rather than passed to the
                // slide rules.
                if (r.PersonId is { } personId) OpenRoster(r, personId);
                return;
            }
            if ((r.Act is RosterAct.SendNow or RosterAct.DeletePending) && r.Key is { } pendingKey)
            {
                await Act(pendingKey, r.Act == RosterAct.DeletePending);
                return;
            }
            if (r.Act == RosterAct.Approve && r.Key is { } approveKey)
            {
                var shift = _roster?.Shifts.FirstOrDefault(s => s.Key == approveKey);
                var visit = _visits.FirstOrDefault(v => v.Key == approveKey);
                // The party name is only for display; with no matching visit the generic wording
                // is used.
                var party = visit is not null ? RosterCardModel.OtherParty(visit, _ctx) : "the shift";
                await ApproveAsync(new RosterApproveRequest(approveKey, shift?.Version, r.AsClientId, party));
                return;
            }
            if (r.Act == RosterAct.OffSick)
            {
                // the shift's own worker, else the named person when they are not a client
                var card = r.Key is not null ? _roster?.Shifts.FirstOrDefault(s => s.Key == r.Key) : null;
                // A shift's own worker wins over the named person; with no shift, a client is
                // never marked off sick.
                int? workerId = card is not null ? card.WorkerId
                    : r.PersonId is { } pid && !IsClientPerson(pid) ? pid : null;
                // The sick date is the shift start when there is a shift, else the request's time;
                // without either nothing happens.
                if (workerId is { } wid && (card is not null ? card.Start : r.At) is { } at)
                    await SlideAsync(new OffSickSlide(wid, at, card?.Key));
                return;
            }
            if (r.Act == RosterAct.RemoveSick && r.FormId is { } formId)
            {
                await RemoveSickAsync(formId);
                return;
            }
            if ((r.Act is RosterAct.WorkDuringLeave or RosterAct.WorkSeriesDuringLeave) && r.Key is { } leaveKey)
            {
                await GiveBackAsync(leaveKey, r.Act == RosterAct.WorkSeriesDuringLeave);
                return;
            }
            if ((r.Act is RosterAct.HolidayWorked or RosterAct.HolidayTaken) && r.Key is { } holidayKey)
            {
                await MarkHolidayAsync(holidayKey, r.Act == RosterAct.HolidayWorked ? HolidayDecision.Worked : HolidayDecision.Taken);
                return;
            }

            var outcome = RosterSlides.Act(r, Today, DayOf, LanePeople, IsClientPerson);
            if (outcome.Pick is { } pick)
            {
                // A toggling pick needs no grouping check; otherwise grouping only starts where
                // picks are allowed, and a non-null note blocks the pick.
                if (outcome.PickToggles) await PickAsync(pick);
                else if (CanPickHere)
                {
                    _grouping = true;
                    _pickNote = PickWhy(pick, r.AsClientId);
                    if (_pickNote == null) Pick(pick, true);
                }
                return;
            }
            if (outcome.EndGroup is { } end)
            {
                if (end == RosterSlides.GroupEnd.Done) await GroupAsync();
                else StopGrouping();
                return;
            }
            if (outcome.Slide is { } slide)
            {
                await SlideAsync(slide);
                return;
            }
            if (outcome.PickDate)
            {
                SetPop(Pop.Date, true);
                return;
            }

            var moved = false;
            // A team week shown by team switches to the per-person view even when the range itself
            // is unchanged, so this step counts as a move on its own.
            if (TeamWeek && outcome.Range == RosterView.Range.Week)
            {
                _teamView = TeamView.ByPerson;
                _openPending = _measurePending = true;
                moved = true;
            }
            // Range and date are checked separately, so one outcome can change both and still
            // reloads only once below.
            if (outcome.Range is { } range && range != _range)
            {
                _range = range;
                // A new range needs the view reopened and remeasured; a date change alone keeps
                // the current layout.
                _openPending = _measurePending = true;
                moved = true;
            }
            // The anchor keeps only the date part; a new time on the same day is not a move.
            if (outcome.Date is { } date && date.Date != _anchor)
            {
                _anchor = date.Date;
                moved = true;
            }
            if (moved) await AnchorMovedAsync();
        }
    }
}
