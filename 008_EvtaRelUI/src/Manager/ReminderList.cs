using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Client;

namespace EvtaRel.UI.Manager
{
    /// <summary>
    /// The current staff member's personal reminders, held once in the session scope.
    /// <para>
    /// Deliberately beside the notification feed, NOT inside the To do list: those rows are
    /// going to someone else to be done, these are remembered by the writer, for their own
    /// days. The page's drawer and summary mount the same instance.
    /// </para>
    /// <para>
    /// Every action here returns the failure words rather than raising.
    /// </para></summary>
    public sealed class ReminderList
    {
        /// The saved reminders. Null until first asked for. A successful add, change, or
        /// undo swaps in a NEW list rather than editing this one, so the drawer and the
        /// summary are told to recompute.
        public IReadOnlyList<PersonalReminderDto>? Items { get; private set; }

        /// <summary>What the snooze foot and the undo row read. Not persisted, this session
        /// only.</summary>
        public (string Text, PersonalReminderDto Row, bool Removed)? Last { get; private set; }

        /// The words for the panel's own foot, or null when there are none.
        public string? Failure { get; private set; }

        /// Fires whenever the page summary or the drawer needs to redraw.
        public event Action? Changed;

        /// <summary>Whether the panel is open. Shared, not per-board, so the summary's
        /// "Show them" and the header bell open the same panel rather than two copies of it.</summary>
        public bool PanelOpen { get; private set; }
        /// <summary>
        /// Setting the same state again raises no Changed, so redraws happen only on a real change.
        /// </summary>
        public void SetPanel(bool open)
        {
            if (PanelOpen == open) return;
            PanelOpen = open;
            Changed?.Invoke();
        }

        /// <summary>
        /// The add-or-change form, held here rather than in either component, so that every
        /// component reads one flag. Asking for the form also opens the panel.
        /// </summary>
        public int EditAsked { get; private set; }
        public PersonalReminderDto? AskedToEdit { get; private set; }
        public bool AskedSetDate { get; private set; }
        public void OpenNew() => Ask(null, false);
        public void OpenEdit(PersonalReminderDto reminder, bool setDate = false) => Ask(reminder, setDate);
        /// <summary>
        /// EditAsked only grows; a component can compare it to the last value it saw to tell a
        /// fresh request from a repeat of the same reminder.
        /// </summary>
        private void Ask(PersonalReminderDto? reminder, bool setDate)
        { AskedToEdit = reminder; AskedSetDate = setDate; EditAsked++; PanelOpen = true; Changed?.Invoke(); }

        /// <summary>Drop everything: the builder session ended.</summary>
        public void Clear()
        {
            PanelOpen = false;
            Items = null;
            Last = null;
            Failure = null;
            // Cleared reminders are forgotten too, so after Clear everything due fires again.
            _dismissed.Clear();
            Changed?.Invoke();
        }

        public async Task LoadAsync(IRaldalioApiClient api)
        {
            try
            {
                // On failure Items keeps its old value, which stays null if it was never loaded.
                Items = await api.GetMyRemindersAsync();
                Failure = null;
            }
            catch (Exception ex) { Failure = ex.ToUserMessage(); }
            Changed?.Invoke();
        }

        /// <summary>
        /// Due now and not cleared this session. A reminder already shown and cleared this
        /// session is not shown again, even though clearing is not deleting; it is listed by
        /// <see cref="Closed"/> instead.
        /// </summary>
        public IReadOnlyList<PersonalReminderDto> Firing(DateTime now) =>
            (Items ?? Array.Empty<PersonalReminderDto>())
                .Where(r => ReminderWords.IsDueNow(r, now) && !_dismissed.Contains(r.Id))
                .OrderBy(ReminderWords.DueAt).ToList();

        /// <summary>
        /// Closed by the user: due, then cleared this session. Driven by the same memory the
        /// list uses for Firing, not by the record itself.
        /// </summary>
        public IReadOnlyList<PersonalReminderDto> Closed(DateTime now) =>
            (Items ?? Array.Empty<PersonalReminderDto>())
                .Where(r => ReminderWords.IsDueNow(r, now) && _dismissed.Contains(r.Id))
                .OrderBy(ReminderWords.DueAt).ToList();

        /// <summary>
        /// Clear, not delete: the row leaves the open groups. Local state only: this is a
        /// session event.
        /// </summary>
        public void Dismiss(int id) { _dismissed.Add(id); Changed?.Invoke(); }

        /// <summary>
        /// Set the given reminders aside to the same time tomorrow, what the "N late"
        /// summary line's own button runs. Each stays its own reminder with its own
        /// words. Stops at the first failure and returns it.
        /// </summary>
        public async Task<string?> SnoozeAllAsync(IRaldalioApiClient api,
            IEnumerable<PersonalReminderDto> rows, DateTime today)
        {
            string? failure = null;
            // The rows are copied first because each snooze swaps Items, which the caller may be
            // enumerating.
            foreach (var r in rows.ToList())
            {
                var (date, time) = ReminderWords.SameTimeTomorrow(r, today);
                // Once one snooze fails, ??= keeps that first failure, but the remaining rows are
                // still sent.
                failure ??= await SnoozeAsync(api, r, date, time);
            }
            // Each SnoozeAsync set its own undo entry; wiping it here stops Undo from reverting
            // only the last row of the batch.
            Last = null;    // one undo entry does not carry many of these
            Changed?.Invoke();
            return failure;
        }

        // -------------------------------------------------------------------- actions.

        /// <summary><paramref name="id"/> null is a NEW reminder.</summary>
        public Task<string?> SaveAsync(IRaldalioApiClient api, int? id, AddPersonalReminderRequest request) =>
            ActAsync(async () =>
            {
                var saved = id is { } existing
                    ? await api.UpdateMyReminderAsync(existing, request)
                    : await api.AddMyReminderAsync(request);
                // A new reminder has a null id, so Replace appends it.
                Replace(id, saved);
                _dismissed.Remove(saved.Id);    // a changed reminder is live again
                Last = null;                    // Undo covers the last action, not every one
            });

        /// <summary>
        /// Ticked off, with an Undo. Clearing does NOT snooze: for a repeating reminder the
        /// next occurrence comes back from the server and replaces this one; a one-off is
        /// removed from the list.
        /// </summary>
        public Task<string?> DoneAsync(IRaldalioApiClient api, PersonalReminderDto r) =>
            ActAsync(api, r, async () =>
            {
                var outcome = await api.DoneMyReminderAsync(r.Id);
                if (outcome.Next is { } next)
                {
                    Replace(r.Id, next);
                    // The foot reads the next due date, which assumes a repeat always comes back
                    // dated.
                    Last = (ReminderWords.RolledFoot(next.DueDate!.Value), r, Removed: false);
                }
                else
                {
                    Items = (Items ?? Array.Empty<PersonalReminderDto>()).Where(x => x.Id != r.Id).ToList();
                    Last = (ReminderWords.ClearedFoot(r.Text), r, Removed: true);
                }
                // A repeating reminder's next occurrence must be free to fire even if this one was
                // cleared.
                _dismissed.Remove(r.Id);
            });

        public Task<string?> SnoozeAsync(IRaldalioApiClient api, PersonalReminderDto r, DateTime date, TimeSpan time) =>
            ActAsync(api, r, async () =>
            {
                var request = ReminderWords.AsRequest(r);
                request.DueDate = date.Date;
                // A snooze is forced to an exact time even when the reminder was set "by" a time.
                request.DueBy = false;              // A SET time, never a by-time
                // Formats as two-digit hours and minutes, so 9:05 is sent as "09:05".
                request.DueTime = time.ToString(@"hh\:mm");
                request.Snoozed = true;
                var saved = await api.UpdateMyReminderAsync(r.Id, request);
                Replace(r.Id, saved);
                _dismissed.Remove(r.Id);
                // The foot is worded against the New Zealand day, not the caller's today.
                Last = (ReminderWords.SnoozedFoot(date, time, Raldalio.Core.Time.NzClock.Today), r, Removed: false);
            });

        /// <summary>
        /// "Still current": the reminder is written again with its own words and due date,
        /// and <c>AddedAt</c> is left out so the server stamps it afresh.
        /// </summary>
        public Task<string?> KeepAsync(IRaldalioApiClient api, PersonalReminderDto r, int staleDays) =>
            ActAsync(api, r, async () =>
            {
                var request = ReminderWords.AsRequest(r);
                // Null must be dropped, not sent: the server writes the time itself.
                request.AddedAt = null;
                var saved = await api.UpdateMyReminderAsync(r.Id, request);
                Replace(r.Id, saved);
                Last = (ReminderWords.KeptFoot(r.Text, staleDays), r, Removed: false);
            });

        public Task<string?> DeleteAsync(IRaldalioApiClient api, PersonalReminderDto r) =>
            ActAsync(api, r, async () =>
            {
                await api.ClearMyReminderAsync(r.Id);
                Items = (Items ?? Array.Empty<PersonalReminderDto>()).Where(x => x.Id != r.Id).ToList();
                Last = (ReminderWords.DeletedFoot(r.Text), r, Removed: true);
            });

        /// <summary>
        /// Puts the LAST action back. A removed one is added again with its own words; any
        /// other is written back over with the words it had before.
        /// </summary>
        public Task<string?> UndoAsync(IRaldalioApiClient api) =>
            ActAsync(async () =>
            {
                // With nothing to undo this returns quietly and still raises Changed.
                if (Last is not var (_, old, Removed)) return;

                var request = ReminderWords.AsRequest(old);
                if (Removed)
                {
                    // A restored reminder gets a new id from the server, so it is appended rather
                    // than put back in place, and any clear from before is not carried to it.
                    var restored = await api.AddMyReminderAsync(request);
                    Items = (Items ?? Array.Empty<PersonalReminderDto>()).Concat(new[] { restored }).ToArray();
                }
                else
                {
                    // The old id is kept so the saved copy lands where the reminder stood.
                    int? shown = old.Id;
                    var saved = await api.UpdateMyReminderAsync(old.Id, request);
                    Replace(shown, saved);
                }
                Last = null;
            });

        /// <summary>
        /// In place, so the panel does not reshuffle under the cursor. A reminder that is not
        /// in the list, or has no id yet, is appended.
        /// </summary>
        private void Replace(int? id, PersonalReminderDto saved)
        {
            var list = (Items ?? Array.Empty<PersonalReminderDto>()).ToList();
            // A null id never matches, so it always appends.
            var at = id is { } existing ? list.FindIndex(x => x.Id == existing) : -1;
            if (at >= 0) list[at] = saved; else list.Add(saved);
            Items = list;
        }

        /// <summary>
        /// One failure turned into the foot's words. A 404 on a given reminder drops it from
        /// the list and refetches; the refetch error is swallowed.
        /// </summary>
        private Task<string?> ActAsync(Func<Task> act) => ActAsync(null, null, act);

        /// <summary>
        /// Only actions on a given reminder, with an api, get the 404 handling; Save and Undo turn
        /// a 404 into failure words like any other error.
        /// </summary>
        private async Task<string?> ActAsync(
            IRaldalioApiClient? api, PersonalReminderDto? on, Func<Task> act)
        {
            string? failure = null;
            try { await act(); }
            catch (ApiException ex) when (on is not null && api is not null
                && ex.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // A 404 means the reminder is gone on the server, so it is dropped at once in case
                // the refetch fails, and no failure is reported.
                Items = (Items ?? Array.Empty<PersonalReminderDto>()).Where(x => x.Id != on.Id).ToList();
                _dismissed.Remove(on.Id);
                Last = null;
                try { Items = await api.GetMyRemindersAsync(); }
                catch (Exception) { /* the action already happened; do not shadow it */ }
            }
            catch (Exception ex) { failure = ex.ToUserMessage(); }
            // Changed is raised on success and failure alike, so the foot always redraws.
            Changed?.Invoke();
            return failure;
        }

        // -------------------------------------------------------- the session's memory.
        // In memory only.

        private readonly HashSet<int> _dismissed = new();
    }

    /// <summary>One heading and what is under it, for the panel.</summary>
    public sealed record ReminderGroup(string Label, bool Late, IReadOnlyList<PersonalReminderDto> Items);
}
