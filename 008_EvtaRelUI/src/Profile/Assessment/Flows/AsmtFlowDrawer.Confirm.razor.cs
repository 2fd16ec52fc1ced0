using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Assessment.Flows;

public partial class AsmtFlowDrawer : IAsyncDisposable
{
    /* Carry out whatever the drawer was opened for. A refused or busy drawer does nothing,
       and any failure goes on the drawer rather than escaping. */
    private async Task ConfirmAsync()
    {
        // This guard stops a second click from starting the same flow twice while the first is
        // still running.
        if (Refused || _busy) return;

        _busy = true;
        _failure = null;

        try
        {
            switch (Request.Flow)
            {
                /* A decided yes or no. */
                case "decide":
                    Decide();
                    await OnDone.InvokeAsync("saved");
                    break;

                /* Save the draft to this assessment. */
                case "draft":
                case "draft-about":
                case "draft-domain":
                case "draft-risk":
                case "draft-routine":
                case "draft-routines":
                    // Outside stage 1 the draft is applied locally and reported as saved; only at
                    // stage 1 does DraftAsync run, and it reports completion itself.
                    if (_stage != 1) { UseDraft(); await OnDone.InvokeAsync("saved"); }
                    else await DraftAsync();
                    break;

                /* Save the person to the plan. */
                case "helper":
                case "participant":
                    SavePerson();
                    await OnDone.InvokeAsync("saved");
                    break;

                /* Send the whole assessment in. The record is saved first, so what goes in
                   is exactly what was on screen. */
                case "submit":
                {
                    // Saving comes before the API call, so a failed save ends the flow with
                    // nothing sent; the stored save failure is preferred over the generic text.
                    if (!await Session.SaveAsync())
                    {
                        _failure = Session.SaveFailure ?? "The latest changes could not be saved, so nothing was submitted.";
                        return;
                    }

                    var result = await Api.SubmitPlanAssessmentAsync(A.Id);

                    // A null assessment means the submit was blocked, and the blocks say why; with
                    // one block its title is shown, with several only the count, e.g. "3 things
                    // are still outstanding".
                    if (result.Assessment is not { } submitted)
                    {
                        _failure = result.Blocks.Count == 1
                            ? "1 thing is still outstanding: " + result.Blocks[0].Title
                            : $"{result.Blocks.Count} things are still outstanding. Each is listed on Review and submit.";
                        return;
                    }

                    /* The whole assessment comes back, not just these statements. */
                    Session.Replace(submitted);
                    await OnDone.InvokeAsync("submitted");
                    break;
                }

                /* Go live. */
                case "finalise-direct":
                    if (!await Session.SaveAsync())
                    {
                        _failure = Session.SaveFailure ?? "The latest changes could not be saved, so the plan did not go live.";
                        return;
                    }

                    /* Same shape as Submit: carry the whole assessment in. */
                    Session.Replace(await Api.FinalizePlanAssessmentAsync(A.Id));
                    await OnDone.InvokeAsync("finalized");
                    break;

                /* Return for amendment, or approve. */
                case "return":
                case "approve":
                {
                    if (!await Session.SaveAsync())
                    {
                        _failure = Session.SaveFailure ?? "Your edits could not be saved, so nothing was sent.";
                        return;
                    }

                    // Only a return carries the comment; an approval always sends a null comment.
                    var approve = Request.Flow == "approve";

                    Session.Replace(await Api.ReviewPlanAssessmentAsync(A.Id,
                        new ReviewPlanAssessmentRequest { Approved = approve, Comment = approve ? null : _comment }));
                    await OnDone.InvokeAsync(approve ? "approved" : "returned");
                    break;
                }

                /* Take charge of a review. The statements stay exactly as they are, so
                   nothing is replaced. */
                case "take-review":
                    // Taking a review sends no edits, so no save is needed first.
                    await Api.HoldPlanAssessmentAsync(A.Id, PlanReviewHoldAct.Take);
                    await OnDone.InvokeAsync("taken");
                    break;

                /* Finalise or liven, depending on whether the assessment is ready to
                   finalise, and report back which was done. */
                case "liven":
                {
                    if (!await Session.SaveAsync())
                    {
                        _failure = Session.SaveFailure ?? "The latest edits could not be saved.";
                        return;
                    }

                    // Read after the save, so readiness reflects the record just saved; this flag
                    // also picks the outcome reported to OnDone.
                    var finalised = A.ReadyToFinalise;

                    Session.Replace(finalised ? await Api.FinalizePlanAssessmentAsync(A.Id) : await Api.LivenPlanAssessmentAsync(A.Id));
                    await OnDone.InvokeAsync(finalised ? "finalized" : "livened");
                    break;
                }

                /* A meeting is added or amended here. */
                case "meeting":
                {
                    // A missing index, or one at or past the end of the list, adds a new meeting
                    // instead of editing one; the new meeting's SortOrder is the count before it
                    // is added, so with three meetings it gets 3.
                    var meeting = MeetingIndex is { } index && index < A.Meetings.Count ? A.Meetings[index] : null;

                    if (meeting is null)
                    {
                        meeting = new PlanAssessmentMeetingDto { SortOrder = A.Meetings.Count };
                        A.Meetings.Add(meeting);
                    }

                    meeting.MeetingType = _meetingType;
                    // With no date chosen, the meeting takes today's date.
                    meeting.MeetingDate = _meetingDate ?? DateTime.Today;
                    // Blank or whitespace-only notes are stored as null rather than as an empty
                    // string.
                    meeting.Notes = string.IsNullOrWhiteSpace(_meetingNotes) ? null : _meetingNotes.Trim();

                    Session.MarkChanged();
                    await OnDone.InvokeAsync("saved");
                    break;
                }

                /* An objective or a risk says what its area is on its own record, so a move
                   is that change. The reason goes onto the item's extras. */
                case "move":
                    // The null-forgiving operator assumes a target area was picked before
                    // confirming; an objective takes precedence when both are set.
                    if (ItemObjective is { } objective) objective.LifeDomainId = _moveTo!.Value;
                    else if (ItemRisk is { } risk) risk.LifeDomainId = _moveTo!.Value;

                    // The move reason is written through ObjectiveExtras under the item key
                    // whenever a key is present, even when the moved item is a risk.
                    if (Request.ItemKey is { } key)
                        Session.ObjectiveExtras(key).MoveReason = _reason.Trim();

                    // Meeting, move and remove only change the in-memory assessment and mark it
                    // changed; nothing is sent to the API here.
                    Session.MarkChanged();

                    /* Follow the item to its new area rather than leaving the drawer pointing at a
                       section that no longer holds it. */
                    Session.GoTo(Session.Place with { DomainId = _moveTo });
                    await OnDone.InvokeAsync("saved");
                    break;

                /* Remove an item from the assessment altogether, along with its extras. */
                case "remove":
                    if (ItemObjective is { } removed)
                    {
                        A.Objectives.Remove(removed);
                        // The objective's extras are keyed by its key, so they are dropped along
                        // with it; a risk has no extras to remove.
                        A.Extras.ObjectiveExtras.Remove(removed.Key);
                    }
                    else if (ItemRisk is { } removedRisk)
                    {
                        A.Risks.Remove(removedRisk);
                    }

                    Session.MarkChanged();

                    /* The item is gone, so the drawer has to stop pointing at it: back to the rail. */
                    Session.GoTo(Session.Place.RailPlace);
                    await OnDone.InvokeAsync("saved");
                    break;
            }
        }

        /* A refusal is shown as it was given; any other API failure by its message for the user. */
        catch (ApiException ex) { _failure = ex.IsRefusal ? ex.Message : ex.UserMessage; }
        catch (Exception ex) { _failure = ex.Message; }
        finally { _busy = false; }
    }
}
