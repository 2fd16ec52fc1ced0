/*
 * Builds the profile editor's journal forms: a composer for a new entry against one of the
 * person's goals, and a form for rewriting an entry that review sent back. BuildJournal picks the
 * form from its key, fills Items and sets _commit to that form's save step. In the composer,
 * changing the goal or the type rebuilds the whole layout, re-wires the fields and raises Changed,
 * so the tie field and the live notes always follow the current choices. The save step checks the
 * fields, builds a CreateJournalRequest tagged with the composer's key, and turns a failure into a
 * message to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// Writes a journal entry against one of the person's goals, tied to a progress
/// marker or a milestone of the goal's step where it has one, and reviews an
/// entry that came back.
/// </summary>
public sealed partial class ProfileEditor
{
    /// <summary>
    /// Opens "new" (the composer over the goals SetJournalComposer gave) or "return:{id}" (the entry
    /// SetJournalReturn gave, rewritten and sent again); false when what it needs was not given.
    /// </summary>
    private bool BuildJournal(UserDetailDto user, string what)
    {
        // Both forms share this field, so it is made before the branch; for a returned entry,
        // JournalReview preselects it.
        var type = new SelectField("Type", JournalTypes.Select(t => t.Label).ToList(), required: true);
        if (what == "new")
        {
            // Without a composer that has at least one goal, "new" cannot open and false goes back
            // to the caller.
            if (_journalComposer is not { Goals.Count: > 0 } composer) return false;
            Eyebrow = "Journal";
            SaveLabel = "Add entry";
            SetHead("Add journal entry");
            // A new key for each opened composer; every request this composer's save step builds
            // carries it.
            _journalKey = Guid.NewGuid();
            var goal = new SelectField("Goal", composer.Goals.Select(g => g.Text).ToList(), required: true);
            var entry = new AreaField("Entry", null, null, true) { Verbatim = true };
            var photos = new JournalPhotosItem(() => Changed?.Invoke());
            var save = JournalComposer(user, composer.Goals, null, goal, type, entry, photos);
            _commit = () => save();
            return true;
        }
        // Only "return:{id}" opens, and only when the id parses and matches the returned entry;
        // "return:42" opens only if that entry's JournalId is 42.
        if (!what.StartsWith("return:", StringComparison.Ordinal) || _journalReturn is not { } returned
            || !int.TryParse(what["return:".Length..], out var id) || returned.JournalId != id) return false;
        Eyebrow = "Journal";
        SaveLabel = "Send again";
        SetHead("Rewrite journal entry", returned.Goal);
        var scope = new JournalResubmitScope
        {
            editor = this,
            user = user,
            entry = returned,
            type = type,
            text = new AreaField("Entry", returned.Text, null, true) { Verbatim = true },
            note = new AreaField("Note to the reviewer", null, "Optional."),
        };
        // The thread is shown only when the entry has messages, and it comes before the return
        // line and type that JournalReview adds.
        if (returned.Thread.Count > 0) Items.Add(new JournalThreadItem(returned));
        JournalReview(returned, type, ReturnLine(returned));
        Items.Add(new FieldRow(scope.text, null));
        Items.Add(new FieldRow(scope.note, null));
        WireFields();
        _commit = scope.SaveAsync;
        return true;
    }

    /// <summary>
    /// Lays out the composer and returns its save step, which answers with an
    /// error to show or null once the entry is written.
    /// </summary>
    private Func<Task<string>> JournalComposer(UserDetailDto user, List<JournalComposerGoalDto> goals, int? startGoal,
        SelectField goal, SelectField type, AreaField entry, JournalPhotosItem photos)
    {
        SelectField tie = null;
        // FindIndex yields -1 when no goal's ObjectiveId equals startGoal, which leaves the goal
        // unselected.
        goal.SelectedIndex = goals.FindIndex(g => g.ObjectiveId == startGoal);

        JournalComposerGoalDto SelectedGoal() => goal.SelectedIndex < 0 ? null : goals[goal.SelectedIndex];

        MyPlanJournalEntryType? SelectedType() =>
            type.SelectedIndex < 0 ? null : JournalTypes[type.SelectedIndex].Item1;

        void Layout()
        {
            // Layout makes a new tie field each time, so the old choice is read first and restored
            // if the new step still offers that text.
            var kept = tie?.Selected;
            var step = SelectedGoal()?.Step;
            // A markers step is always tied, but a milestone step only for a Celebration, since &&
            // binds tighter than ||.
            var tied = step != null &&
                (step.Kind == "markers" || step.Kind == "milestone" && SelectedType() == MyPlanJournalEntryType.Celebration);
            tie = tied
                ? new SelectField(step.Kind == "markers" ? "Progress marker" : "Milestone",
                    step.Items.Select(i => i.Text).ToList(),
                    step.Items.Any(i => i.Text == kept) ? kept : step.Items.Count == 1 ? step.Items[0].Text : null,
                    true, null, step.Kind == "markers" ? Ladder(step) : null, false)
                : null;

            Items.Clear();
            Items.Add(new FieldRow(goal, null));
            Items.Add(new LiveNote(() => SelectedGoal() is { Held: { Count: > 0 } } selected
                ? "Awaiting review: " + string.Join("; ", selected.Held) + ". Each is held for you until it is reviewed, so you can carry on with the next step."
                : null, null));
            Items.Add(new FieldRow(type, null));
            Items.Add(new LiveNote(() => SelectedType() is { } t
                ? JournalTypes.First(x => x.Item1 == t).Item3
                : null, null));
            if (tie != null)
            {
                Items.Add(new FieldRow(tie, null));
            }
            // The milestone note shows only while a milestone tie has an item chosen.
            Items.Add(new LiveNote(() =>
                tie == null || SelectedGoal()?.Step?.Kind != "milestone" || tie.Selected == null
                    ? null
                    : JournalMilestoneNote(_journalComposer?.ApprovedOnSending ?? false), null));
            Items.Add(new LiveNote(() => SelectedGoal() is { Step: null }
                ? "This goal has no step to tie the entry to; it is written against the goal."
                : null, null));
            Items.Add(new FieldRow(entry, null));
            // The type's writing hint shows only while Blank is null, the same test the save step
            // treats as no text written.
            Items.Add(new LiveNote(() => SelectedType() is { } t && entry.Blank == null
                ? JournalTypes.First(x => x.Item1 == t).Item4
                : null, null));
            Items.Add(photos);
        }

        void Wire()
        {
            foreach (var field in new[] { goal, type })
            {
                // The handler already on the field, including one WireFields set, is kept and run
                // before the relayout.
                var wired = field.Edited;
                field.Edited = () =>
                {
                    wired?.Invoke();
                    Layout();
                    // WireFields runs again after Layout builds new items, and Wire then wraps the
                    // handlers it attached.
                    WireFields();
                    Wire();
                    Changed?.Invoke();
                };
            }
        }

        async Task<string> Save()
        {
            // When photos holds a request to send again, that request goes out as it is and the
            // field checks are skipped.
            var request = photos.Again;
            if (request == null)
            {
                var chosen = SelectedGoal();
                if (chosen == null)
                {
                    return "Choose the goal.";
                }
                if (SelectedType() is not { } kind)
                {
                    return "Choose the type of entry.";
                }
                if (entry.Blank == null)
                {
                    return "Write what happened.";
                }

                var step = chosen.Step;
                int? markerId = null;
                int? milestoneId = null;
                if (tie != null)
                {
                    // A tie with nothing chosen, or a goal whose step is missing, stops the save;
                    // the message names a marker only for a markers step.
                    if (tie.SelectedIndex < 0 || step == null)
                    {
                        return step?.Kind == "markers" ? "Choose the progress marker." : "Choose the milestone.";
                    }

                    // The tie's options are the step's items in order, so its index picks the item
                    // directly.
                    var item = step.Items[tie.SelectedIndex];
                    if (step.Kind == "markers")
                    {
                        markerId = item.Id;
                    }
                    else
                    {
                        milestoneId = item.Id;
                    }
                }

                // At most one of markerId and milestoneId is set, by the kind of step.
                request = new CreateJournalRequest(_journalKey, chosen.ObjectiveId, (int)kind, entry.Value,
                    markerId, milestoneId, NzClock.Now, null, JournalPhotoSend.Uploads(photos.Picked));
            }

            // photos hears of the send before the call and of its landing only after the call
            // succeeds.
            photos.Sending(request);
            try
            {
                await _api.CreateJournalAsync(user.Id, request);
                photos.Landed();
                return null;
            }
            catch (Exception ex) when (JournalPhotoSend.Of(ex) == JournalPhotoSend.Failure.Photos)
            {
                // When only the photos failed, they are marked owed, the draft is released, and a
                // fixed message is returned.
                photos.Owe();
                ReleaseDraft();
                return JournalPhotosOwed;
            }
            catch (Exception ex)
            {
                // Any other failure becomes the message Said makes of it.
                return Said(ex);
            }
        }

        // Layout comes first so WireFields sees the new items, and Wire goes last to wrap the
        // handlers WireFields set.
        Layout();
        WireFields();
        Wire();
        return Save;
    }

    /// <summary>
    /// The type of an entry that came back for review, with the line it was
    /// returned with and a warning when the chosen type lets its milestone go.
    /// </summary>
    private void JournalReview(JournalReviewDetailDto entry, SelectField type, string returnedLine)
    {
        // The entry's type text is matched, ignoring case, against each JournalTypes tuple's
        // second item; no match leaves the type unselected.
        type.SelectedIndex = JournalTypes.ToList()
            .FindIndex(t => string.Equals(t.Item2, entry.Type, StringComparison.OrdinalIgnoreCase));

        MyPlanJournalEntryType? SelectedType() =>
            type.SelectedIndex < 0 ? null : JournalTypes[type.SelectedIndex].Item1;

        Items.Add(new LiveNote(() => returnedLine, null));
        Items.Add(new FieldRow(type, null));
        // The warning is worked out each time the note is read, from the entry's TicksMilestone
        // and the type now chosen, so it follows changes to the type.
        Items.Add(new LiveNote(() => JournalWriteRules.LetsMilestoneGo(entry.TicksMilestone, SelectedType())
            ? "Only a Celebration holds a milestone for review. As another type, the entry no longer ticks it when it is approved."
            : null, null));
    }
}
