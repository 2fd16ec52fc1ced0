namespace EvtaRel.UI.Appointments;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Appointments.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

/// <summary>
/// The roster: an overview of people's shifts over a time frame.
/// </summary>
public partial class RosterPane
{
   /// <summary>
   /// The card for a visit on the day it starts, or null when it has no piece there.
   /// </summary>
   private Raldalio.Client.Appointments.RosterCardModel.Content ChartCard(Raldalio.Client.Appointments.LayoutVisit v)
   {
      return Raldalio.Client.Appointments.RosterGeometry.PieceOn(v.Start.Date, v) is Raldalio.Client.Appointments.RosterGeometry.Piece piece
         ? Raldalio.Client.Appointments.RosterCardModel.Visit(piece, _ctx)
         : null;
   }

   /// <summary>
   /// The right-click menu for what is right-clicked: a card gets its own heading,
   /// an empty spot gets the person.
   /// </summary>
   private Task ChartContextAsync(RosterMenuRequest r)
   {
      // A null key means no card was right-clicked; then a menu opens only when a spot was hit.
      string k = r.Key;
      if (k is not null)
      {
         LayoutVisit visit = PersonVisits.FirstOrDefault(v => v.Key == k);
         Raldalio.Client.Appointments.RosterCardModel.Content card = visit is null ? null : ChartCard(visit);
         // A card with no piece on its start day, or one marked NoMenu, gets no menu at all.
         if (card is null || card.NoMenu)
         {
            return System.Threading.Tasks.Task.CompletedTask;
         }
         (string head, string sub) = Raldalio.Client.Appointments.GridCards.MenuHead(card, _ctx);
         return ContextAsync(r with
         {
            PersonId = Person,
            Head = head,
            Sub = sub,
            SharedShift = card.Kind is RosterCardModel.CardKind.Visit && _ctx.Side is RosterSide.Left,
            OpenSeat = card.Members.Count == 1 && card.Members[0].IsOpen
         });
      }
      return r.At is null ? System.Threading.Tasks.Task.CompletedTask : ContextAsync(r with { PersonId = Person });
   }

   /// <summary>
   /// The grouping part of the menu, while a grouping is open.
   /// </summary>
   private EvtaRel.UI.Appointments.Grid.GridMenuItems.Grouping MenuGrouping =>
      !Grouping ? null
         : new EvtaRel.UI.Appointments.Grid.GridMenuItems.Grouping(
            Picked: _menu?.Key is string k && _picked.Any(c => c.Key == k),
            DoneWhy: EvtaRel.UI.Appointments.Grid.RosterPickBar.DoneWhy(_picked));

   /// <summary>The step the roster is taken in, in minutes.</summary>
   private int StepMinutes => Centre.Settings.DurationStepMinutes <= 0 ? 15 : Centre.Settings.DurationStepMinutes;

   /// <summary>The smallest time per client, in minutes.</summary>
   private int LeastMinutes =>
      Centre.Settings.GroupMinMinutesPerClient <= 0 ? StepMinutes : Centre.Settings.GroupMinMinutesPerClient;

   /// <summary>
   /// Note which shifts are open for change, so a drag does not have to ask first. Once per read.
   /// </summary>
   private void KeepMoveScope(Raldalio.Application.DTOs.AppointmentCentre.ApptRosterDto roster)
   {
      // Own shifts are judged by their own CanChange; other shifts by CanEditTimes. Keys compare
      // by ordinal, as MoveAsync looks them up.
      _moveScope = new RosterMoveScope(
         roster.Shifts
            .Where(s => s.Own is { } o ? o.CanChange : s.CanEditTimes)
            .Select(s => s.Key)
            .ToHashSet(System.StringComparer.Ordinal));
   }

   // Ending the grouping clears the picks and the note.
   private void StopGrouping()
   {
      _picked = new List<ApptShiftCardDto>();
      _grouping = false;
      _pickNote = null;
   }

   /// <summary>
   /// Escape finishes the grouping, and the focus goes back to the last picked card.
   /// </summary>
   /// <remarks><see href="https://learn.microsoft.com/en-us/aspnet/core/blazor/javascript-interoperability/call-dotnet-from-javascript">See Microsoft Documentation</see></remarks>
   [Microsoft.JSInterop.JSInvokable]
   public Task GroupingEscaped() => InvokeAsync(async () =>
   {
      if (!Grouping)
      {
         return;
      }
      // The last pick is taken before StopGrouping clears the list; with no picks the key is null.
      string keep = _picked.Count > 0 ? _picked[^1].Key : null;
      StopGrouping();
      StateHasChanged();
      await FocusRosterAsync(keep);
   });

   /// <summary>
   /// Ask the roster script to call the pane when Escape is pressed, and keep the handle so it can be
   /// disposed with the pane.
   /// </summary>
   private async Task WatchEscapeAsync()
   {
      // The handler is registered only once, and only when the pane has a reference to itself for
      // the script to call back.
      if (_escapeAsked || _self is null)
      {
         return;
      }
      // Noted before the first await, so a render that comes while this awaits leaves it alone.
      _escapeAsked = true;
      try
      {
         // The module is imported on first use and shared by the focus, Escape and restore calls;
         // DisposeMovesAsync releases it.
         _rosterJs ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster.js");
         _escape = await _rosterJs.InvokeAsync<IJSObjectReference>("watchGroupingEscape", _root, _self);
      }
      catch (Microsoft.JSInterop.JSDisconnectedException) { }
      catch (Microsoft.JSInterop.JSException) { }
   }

   private async Task FocusRosterAsync(string key)
   {
      try
      {
         _rosterJs ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster.js");
         await _rosterJs.InvokeVoidAsync("focusRoster", _root, key);
      }
      catch (Microsoft.JSInterop.JSDisconnectedException) { }
      catch (Microsoft.JSInterop.JSException) { }
   }

   /// <summary>
   /// One shift dragged to a new place in the roster. The card moves at once and a note shows
   /// the save; if the save fails the card goes back and the reason is said. Stamped, so a slow
   /// answer for a shift moved again does nothing.
   /// </summary>
   private async Task MoveAsync(RosterMoveRequest m)
   {
      // Only shifts noted by KeepMoveScope on the last read may be dragged; anything else is
      // ignored without a call to the server.
      if (MoveScope is null || !_moveScope.Keys.Contains(m.Key))
      {
         return;
      }
      LayoutVisit visit = _visits.FirstOrDefault(v => v.Key == m.Key);
      if (visit is null)
      {
         return;
      }
      // Each move, sick-leave removal and approval takes the next stamp; an answer whose stamp is
      // no longer the latest is dropped, so only the most recent action may change the note or the
      // cards.
      int seq = ++_moveSeq;
      string title = Raldalio.Client.Appointments.RosterCardModel.OtherParty(visit, _ctx);
      // The undo request holds the times the visit had before this drag, so taking it replays a
      // move back to them through the same path.
      RosterMoveRequest undo = new(m.Key, visit.Start, visit.End);
      _menu = null;
      // The card is moved here before any save, so a failed or refused save must call PutBack to
      // rebuild the cards from the last read roster.
      _visits = _visits.Select(v => v.Key == m.Key ? v with { Start = m.Start, End = m.End } : v).ToList();
      _moveNote = new RosterMoveBar.MoveNote("Moving " + title + "…", Busy: true, Failed: false, null);
      StateHasChanged();
      // Own shifts take their own path with a check before the save; every other key goes through
      // RosterMoveSave.
      if (Raldalio.Core.Roster.OwnRosterRules.OwnShiftId(m.Key) is int shiftId)
      {
         await MoveOwnAsync(m, shiftId, title, undo, seq);
         return;
      }
      try
      {
         // The last argument lets the save give up when a newer stamp has been taken; a null
         // result means it did so, and nothing is changed here.
         RosterMoveSave.Done done = await RosterMoveSave.RunAsync(Api, m, StepMinutes, LeastMinutes, () => seq == _moveSeq);
         if (done is null)
         {
            return;
         }
         if (done.Saved)
         {
            // The undo keeps the key the save returned, which can differ from the dragged key, so
            // a later undo still finds the shift.
            _moveNote = new RosterMoveBar.MoveNote(
               Raldalio.Client.Appointments.RosterMoves.Saved(title, m.Start, m.End) + done.Warned,
               false, false, undo with { Key = done.Key });
            await KeepFocusAsync(done.Key);
            await ReadAfterMoveAsync();
         }
         else
         {
            // Not saved as it is: put the card back and open booking with the new times.
            PutBack();
            _moveNote = null;
            await SlideAsync(new BookSlide(new BookSeed
            {
               Key = m.Key,
               Start = m.Start,
               End = m.End,
               Moved = true
            }));
         }
      }
      catch (ApiException api) when (api.StatusCode == System.Net.HttpStatusCode.NotFound)
      {
         // A stale answer returns before PutBack, so it cannot undo the cards of a newer move.
         if (seq != _moveSeq)
         {
            return;
         }
         PutBack();
         _moveNote = new RosterMoveBar.MoveNote(NotYoursToMove, false, true, null);
      }
      catch (System.Exception e)
      {
         if (seq != _moveSeq)
         {
            return;
         }
         PutBack();
         _moveNote = new RosterMoveBar.MoveNote("Not moved: " + e.ToUserMessage(), false, true, null);
      }
   }

   /// <summary>
   /// My own shift, dragged to a new place. It is checked first; where the check or the save
   /// refuses it, booking opens on the new times instead.
   /// </summary>
   private async Task MoveOwnAsync(RosterMoveRequest m, int shiftId, string title, RosterMoveRequest undo, int seq)
   {
      // Without an own roster there is no client to open booking for, so the card just goes back
      // with no note.
      Raldalio.Application.DTOs.AppointmentCentre.ApptOwnRosterDto own = _roster?.OwnRoster;
      if (own is null)
      {
         PutBack();
         _moveNote = null;
         return;
      }
      try
      {
         Raldalio.Application.DTOs.AppointmentCentre.OwnShiftDetailDto shift = await Api.GetOwnShiftAsync(shiftId);
         // The stamp is checked after every awaited call, because a newer drag may have started
         // while this one waited.
         if (seq != _moveSeq)
         {
            return;
         }
         if (shift is null)
         {
            PutBack();
            _moveNote = new RosterMoveBar.MoveNote(NotYoursToMove, false, true, null);
            return;
         }
         // Every field but the times is copied from the shift as just read, version included, so
         // the save is made against that version.
         Raldalio.Application.DTOs.AppointmentCentre.OwnShiftSaveRequest ask = new()
         {
            ClientId = shift.ClientId, ShiftId = shift.Id, Version = shift.Version, ContractorId = shift.ContractorId,
            ClientShiftTypeId = shift.ClientShiftTypeId, ServiceLineId = shift.ServiceLineId, Start = m.Start, End = m.End,
            PlaceId = shift.PlaceId, EndPlaceId = shift.EndPlaceId, Notes = shift.Notes
         };
         Raldalio.Application.DTOs.AppointmentCentre.OwnBookCheckDto check = await Api.CheckOwnShiftAsync(ask);
         if (seq != _moveSeq)
         {
            return;
         }
         // A null check is taken as no objection and the save goes ahead; only a check that says
         // not free opens booking.
         if (check is not null && !check.Free)
         {
            PutBack();
            _moveNote = null;
            await SlideAsync(new EvtaRel.UI.Appointments.Own.OwnBookSlide(own.ClientId, shiftId, m.Start, m.End));
            return;
         }
         await Api.SaveOwnShiftAsync(ask);
         if (seq != _moveSeq)
         {
            return;
         }
         string warn = EvtaRel.UI.Appointments.Own.OwnRosterWords.MoveWarned(check);
         _moveNote = new RosterMoveBar.MoveNote(
            Raldalio.Client.Appointments.RosterMoves.Saved(title, m.Start, m.End) + warn, false, false, undo);
         await KeepFocusAsync(m.Key);
         await ReadAfterMoveAsync();
      }
      catch (ApiException bad) when (bad.StatusCode == System.Net.HttpStatusCode.BadRequest)
      {
         // Refused by the server: open booking with the new times ready.
         if (seq != _moveSeq)
         {
            return;
         }
         PutBack();
         _moveNote = null;
         await SlideAsync(new EvtaRel.UI.Appointments.Own.OwnBookSlide(own.ClientId, shiftId, m.Start, m.End));
      }
      catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
      {
         if (seq != _moveSeq)
         {
            return;
         }
         PutBack();
         _moveNote = new RosterMoveBar.MoveNote(NotYoursToMove, false, true, null);
      }
      catch (System.Exception e)
      {
         if (seq != _moveSeq)
         {
            return;
         }
         PutBack();
         _moveNote = new RosterMoveBar.MoveNote("Not moved: " + e.ToUserMessage(), false, true, null);
      }
   }

   /// <summary>
   /// Put the shifts back as the roster has them.
   /// </summary>
   private void PutBack()
   {
      ApptRosterDto r = _roster;
      if (r is not null)
      {
         _visits = Raldalio.Client.Appointments.GridVisits.FromCards(r.Shifts, _kinds, r.Absences, r.Holidays);
      }
   }

   /// <summary>
   /// Undo taken from the note after a drag (<paramref name="undo"/>): moves the shift back the way it was.
   /// </summary>
   private Task UndoMoveAsync(RosterMoveRequest undo)
   {
      // The note is cleared first so the undo link cannot be taken twice while the move back is
      // running.
      _moveNote = null;
      return MoveAsync(undo);
   }

   /// <summary>
   /// Read the roster again after a change.
   /// </summary>
   private async Task ReadAfterMoveAsync()
   {
      // A parent that handles changes reads the roster itself; without one the pane reloads
      // everything.
      if (OnChanged.HasDelegate)
      {
         await OnChanged.InvokeAsync();
      }
      else
      {
         await LoadAllAsync();
      }
   }

   /// <summary>
   /// Put the focus back on the shift (<paramref name="key"/>).
   /// </summary>
   private async Task KeepFocusAsync(string key)
   {
      try
      {
         _rosterJs ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster.js");
         await _rosterJs.InvokeVoidAsync("restoreFocus", _root, key, true);
      }
      catch (Microsoft.JSInterop.JSDisconnectedException) { }
      catch (Microsoft.JSInterop.JSException) { }
   }

   /// <summary>
   /// Let go the roster's Escape handler and the roster module.
   /// </summary>
   private async Task DisposeMovesAsync()
   {
      try
      {
         if (_escape is not null)
         {
            // The script's own dispose runs first so its listener goes before the reference does.
            await _escape.InvokeVoidAsync("dispose");
            await _escape.DisposeAsync();
         }
         if (_rosterJs is not null)
         {
            await _rosterJs.DisposeAsync();
         }
      }
      catch (Microsoft.JSInterop.JSDisconnectedException) { }
      catch (Microsoft.JSInterop.JSException) { }
   }

   /// <summary>
   /// The sick line's Remove from the card; the roster is read again afterwards.
   /// </summary>
   private async Task RemoveSickAsync(int formId)
   {
      // Removing sick leave shares the move stamp, so a drag made meanwhile makes this answer
      // stale.
      int seq = ++_moveSeq;
      _moveNote = new RosterMoveBar.MoveNote("Removing the sick leave…", Busy: true, Failed: false, null);
      StateHasChanged();
      try
      {
         var result = await Api.RemoveOffSickAsync(new Raldalio.Application.DTOs.AppointmentCentre.ApptRemoveOffSickRequest { FormId = formId });
         if (seq != _moveSeq)
         {
            return;
         }
         // A problem in the result is shown as a warning and the roster is not read again; only a
         // clean removal gets here without one.
         _moveNote = result.Problem is { } p
            ? new RosterMoveBar.MoveNote("Not removed: " + p, false, true, null)
            : new RosterMoveBar.MoveNote((result.Own ? "Your sick leave is removed: " : result.Name + "'s sick leave is removed: ")
                  + result.Days + ". Any shifts it took are back as they were", false, false, null);
         // Re-read so the sick range drops off the roster.
         await ReadAfterMoveAsync();
      }
      catch (System.Exception e)
      {
         if (seq != _moveSeq)
         {
            return;
         }
         _moveNote = new RosterMoveBar.MoveNote("Not removed: " + e.ToUserMessage(), false, true, null);
      }
   }

   /// <summary>
   /// Approve one suggested visit (<paramref name="r"/>). A changed visit opens instead; an approved
   /// one reads the roster again.
   /// </summary>
   private async Task ApproveAsync(RosterApproveRequest r)
   {
      (string key, string title) = (r.Key, r.Title);
      int seq = ++_moveSeq;
      _moveNote = new RosterMoveBar.MoveNote("Approving " + title + "…", Busy: true, Failed: false, null);
      StateHasChanged();
      try
      {
         ApptApproveSuggestedResultDto result = await Api.ApproveSuggestedAsync(
            Raldalio.Client.Appointments.ApproveOne.Request(key, r.Version));
         if (seq != _moveSeq)
         {
            return;
         }
         (Raldalio.Client.Appointments.ApproveOne.Next next, string line) = Raldalio.Client.Appointments.ApproveOne.Of(result, title);
         // Only a visit that is gone counts as warned; a changed one opens the visit and an
         // approved one reads the roster again.
         _moveNote = new RosterMoveBar.MoveNote(line, Busy: false, Failed: next is Raldalio.Client.Appointments.ApproveOne.Next.Refused, null);
         if (next is Raldalio.Client.Appointments.ApproveOne.Next.Decide)
         {
            await SlideAsync(RosterSlides.Visit(key, r.AsClientId, VisitStart.None));
         }
         else if (next is Raldalio.Client.Appointments.ApproveOne.Next.Done)
         {
            await ReadAfterMoveAsync();
         }
      }
      catch (System.Exception e)
      {
         if (seq != _moveSeq)
         {
            return;
         }
         _moveNote = new RosterMoveBar.MoveNote("Not approved: " + e.ToUserMessage(), false, true, null);
      }
   }

   /// <summary>Whether there is anyone to put on the roster at all.</summary>
   private bool HasSubject => Whose is not Raldalio.Client.Appointments.ShellWhose.None;

   /// <summary>
   /// Whether the subject of the roster may be picked.
   /// </summary>
   private bool CanPickSubject => !Locked && (Review || Whose is Raldalio.Client.Appointments.ShellWhose.Card);

   /// <summary>
   /// What the subject row says: the picked title for a group roster, otherwise the person.
   /// </summary>
   private string SubjectName =>
      Whose is Raldalio.Client.Appointments.ShellWhose.Card ? _title : PersonName;

   /// <summary>
   /// What goes under the subject name: nothing while reviewing, the people on view for a group
   /// roster, the client roster label, or the person's position.
   /// </summary>
   private string SubjectSub =>
      (Whose, Review) switch
      {
         (_, true) => "",
         (Raldalio.Client.Appointments.ShellWhose.Card, _) => Raldalio.Client.Appointments.ShellPeople.Label(OnView),
         (Raldalio.Client.Appointments.ShellWhose.Client, _) => Centre.Viewer.IsClient ? "" : "Client roster",
         _ => PersonRow?.Position ?? ""
      };

   /// <summary>
   /// Go to the team's roster, one person's roster, or a client's own roster.
   /// </summary>
   private async Task ToTeamAsync()
   {
      _pop = Pop.None;
      await OnTeam.InvokeAsync();
   }

   private async Task ToPersonAsync(int id)
   {
      _pop = Pop.None;
      // A client roster always switches; on a person's roster, picking the same person does
      // nothing.
      if (IsClientRoster || id != Person)
      {
         await OnPerson.InvokeAsync(id);
      }
   }

   private async Task ToClientAsync(int id)
   {
      _pop = Pop.None;
      if (ClientId != id)
      {
         await OnClient.InvokeAsync(id);
      }
   }

   /// <summary>
   /// Remember the person the screen is about, so the next read brings them forward.
   /// </summary>
   private void FocusPerson(int id) => _focus = id;

   /// <summary>
   /// The people panel closing: take whoever was picked as the roster, and keep them for next time.
   /// </summary>
   private async Task ApplyPeopleAsync((IReadOnlyList<ApptPersonDto> People, IReadOnlyList<string> WaitingTeams) picked)
   {
      _picking = false;
      _people = picked.People.ToList();
      _title = Raldalio.Client.Appointments.ShellPeople.Title(picked.WaitingTeams);
      _focus = null;
      _picked = new List<ApptShiftCardDto>();
      // New people: measure again and open at the start.
      _openPending = _measurePending = true;
      _fromLast = false;
      await LoadAsync();
      // The pick is stored after the load so the new people and title become the last pick.
      await KeepLastAsync();
   }

   /// <summary>Seed the roster with the teams' people, once, before the first read.</summary>
   private async Task SeedFromTeamsAsync(IReadOnlyList<int> teams, System.DateTime from, System.DateTime to, string title = null)
   {
      // All the teams are read together; a person in two of them is taken once.
      List<ApptPersonDto>[] perTeam = await Task.WhenAll(teams.Select(async team =>
      {
         try
         {
            // A team that fails to read adds no one, so the other teams still seed the roster.
            return (await Api.GetRosterAsync(from, to, ApptRosterScope.Team, team, null, null, true)).People;
         }
         catch (ApiException)
         {
            return new List<ApptPersonDto>();
         }
      }));
      IEnumerable<ApptPersonDto> seed = Raldalio.Client.Appointments.ShellPeople.Starting(
         perTeam.SelectMany(p => p).ToList().DistinctBy(p => p.Id).ToList());
      List<ApptPersonDto> peopleList = seed.ToList();
      // With nobody found nothing is seeded, so a later SeedFromLastAsync can still open the last
      // pick.
      if (peopleList.Count == 0)
      {
         return;
      }
      System.Collections.Generic.List<int> ids = peopleList.Select(p => p.Id).ToList();
      _seeded = true;
      _fromLast = false;
      _wanted = ids;
      List<string> names = teams
         .Select(t => Centre.Teams.FirstOrDefault(x => x.Id == t)?.Name)
         .OfType<string>()
         .ToList();
      // The title names the teams, in the order asked; more than two give a count.
      _title = title ?? (names.Count switch
      {
         0 => "Team roster",
         1 => names[0],
         2 => names[0] + " and " + names[1],
         _ => $"{names[0]} and {names.Count - 1} more teams"
      });
   }

   /// <summary>
   /// Without teams asked for, the roster opens on the last pick made, once.
   /// </summary>
   private async Task SeedFromLastAsync()
   {
      // The saved picks are read only once; later calls await the same task.
      await (_picksRead ??= ReadPicksAsync());
      // Only the first call may seed from the last pick, and never after teams have seeded.
      if (_lastTried || _seeded)
      {
         return;
      }
      _lastTried = true;
      RosterPickDto last = _picks.Last;
      if (last?.People is not { Count: > 0 })
      {
         return;
      }
      List<int> people = last.People.ToList();
      _seeded = true;
      _fromLast = true;
      _wanted = people;
      _title = string.IsNullOrEmpty(last.Name) ? "Team roster" : last.Name;
   }

   /// <summary>
   /// Read the saved roster picks; when they cannot be read, none are kept.
   /// </summary>
   private async Task ReadPicksAsync()
   {
      try
      {
         // On any failure the picks stay as they were and the roster opens without a last pick.
         _picks = await Api.GetRosterPicksAsync();
      }
      catch
      {
      }
   }

   /// <summary>
   /// Store what is on this screen as the last pick, with its title.
   /// </summary>
   private async Task KeepLastAsync()
   {
      await (_picksRead ??= ReadPicksAsync());
      RosterPicksDto next = Raldalio.Client.Appointments.RosterPicks.WithLast(
         _picks, _title, _people.Count > 0 ? _people.Select(p => p.Id) : _wanted ?? []);
      await StoreAsync(next);
   }
}
