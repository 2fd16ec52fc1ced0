/*
 * Builds the onboarding tab's review forms from the records on R: the one-month review, the My
 * Plan due preparation, the My Plan published record, and a single transition observation. Each
 * form bundles its fields, its starting values and a Save delegate. That delegate turns the filled
 * form into an update request and sends it through Api for ClientId. The tick fields and their
 * starting values come from the matching Lines helper, passed once to TickValues and once to
 * TickFields. ShowDone puts up a short-lived note on a timer, and Dispose cancels that timer.
 */
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Onboarding;

/// <summary>Onboarding, the provider lens.</summary>
public partial class ProfileOnboardingTab : ComponentBase, IDisposable
{
    /// <summary>The one-month review form: seven ticks and the comments.</summary>
    private OnboardingForm MonthForm()
    {
        // The record's status is not on this form, so Save reads R.ReviewOneMonth.Status when it
        // runs and sends it back as it is.
        var review = R.ReviewOneMonth;
        var values = new Dictionary<string, string?> { ["comments"] = review.Comments };
        // Adds each tick's stored value to the same dictionary as the comments, so the form opens
        // with the ticks already recorded.
        TickValues(values, MonthLines(review));
        return new OnboardingForm
        {
            Title = "One-month transition review",
            Kicker = "Reviews",
            Fields = [
                .. TickFields(MonthLines(review)),
                new OnboardingField("comments", "Review comments and actions", OnboardingFieldKind.Area),
            ],
            Values = values,
            Save = async f => await Api.SaveOnboardingReviewOneMonthAsync(ClientId,
                new UpdateOnboardingReviewOneMonthRequest
                {
                    Status = R.ReviewOneMonth.Status,
                    RoutinesAndSupportConfirmed = f.Tick("routines"),
                    CommunityActivitiesContinuing = f.Tick("community"),
                    SafeguardsReviewed = f.Tick("safeguards"),
                    StaffingCompatibilitySuitable = f.Tick("staffing"),
                    HealthFollowUpUnderstood = f.Tick("health"),
                    NewPreferencesAdded = f.Tick("new"),
                    MyPlanInfoIdentified = f.Tick("plan"),
                    Comments = f.Text("comments"),
                }),
        };
    }

    /// <summary>The My Plan due preparation: the due date, the status of the
    /// preparation, its ticks and comments. Once the document is saved, that status is kept
    /// and no longer asked for.</summary>
    private OnboardingForm PlanDueForm()
    {
        // The due date and the comments start from the record.
        var review = R.ReviewPlanDue;
        // Only two statuses can be chosen here, so any status other than InProgress starts as
        // NotStarted. For example, DocumentSaved becomes "NotStarted" in the values, although in
        // that case the status field is not shown.
        var values = new Dictionary<string, string?>
        {
            ["due"] = OnboardingForm.Iso(review.DueDate),
            ["status"] = (review.Status == OnboardingPlanDueStatus.InProgress ? review.Status : OnboardingPlanDueStatus.NotStarted).ToString(),
            ["comments"] = review.Comments,
        };
        TickValues(values, PlanDueLines(review));
        // This is worked out once, when the form is built, and Save captures it. A saved document
        // therefore sends DocumentSaved back whatever the form holds.
        var keepsState = review.Status == OnboardingPlanDueStatus.DocumentSaved;
        // Once the document is saved there is nothing to choose but the date: the status is
        // shown when it still has a decision in it, and is left to the office from then on.
        IReadOnlyList<OnboardingField> top = keepsState
            ? [new OnboardingField("due", "Due", OnboardingFieldKind.Date)]
            :
        [
            new OnboardingField("due", "Due", OnboardingFieldKind.Date),
            new OnboardingField("status", "Status", OnboardingFieldKind.Choice, [
                ("NotStarted", "Not started"), ("InProgress", "In progress"),
            ]),
        ];
        // If no status was chosen, f.Choice falls back to NotStarted.
        return new OnboardingForm
        {
            Title = "My Plan due",
            Kicker = "Reviews",
            Fields = [
                .. top,
                .. TickFields(PlanDueLines(review)),
                new OnboardingField("comments", "Preparation comments", OnboardingFieldKind.Area),
            ],
            Values = values,
            Save = async f => await Api.SaveOnboardingPlanDueAsync(ClientId,
                new UpdateOnboardingReviewPlanDueRequest
                {
                    DueDate = f.Date("due"),
                    Status = keepsState ? OnboardingPlanDueStatus.DocumentSaved
                        : f.Choice("status", OnboardingPlanDueStatus.NotStarted),
                    PersonInvolvedInPlan = f.Tick("involved"),
                    FamilyContributed = f.Tick("family"),
                    RoutinesPreferencesGoalsTransferred = f.Tick("transferred"),
                    HealthSafeguardsCurrent = f.Tick("current"),
                    TransitionObservationsConsidered = f.Tick("observations"),
                    OutstandingActionsResolved = f.Tick("outstanding"),
                    DraftReadyForReview = f.Tick("draft"),
                    Comments = f.Text("comments"),
                }),
        };
    }

    /// <summary>The My Plan published record: the published date and status are
    /// kept as the record holds them; the form saves the ticks and the comments.</summary>
    private OnboardingForm PlanPublishedForm()
    {
        // The published date and status are not fields here. Save reads them from
        // R.ReviewPlanPublished when it runs and sends them back unchanged, alongside the ticks
        // and the comments.
        var review = R.ReviewPlanPublished;
        var values = new Dictionary<string, string?> { ["comments"] = review.Comments };
        TickValues(values, PlanPublishedLines(review));
        return new OnboardingForm
        {
            Title = "My Plan published",
            Kicker = "Reviews",
            Fields = [
                .. TickFields(PlanPublishedLines(review)),
                new OnboardingField("comments", "Publication and closure comments", OnboardingFieldKind.Area),
            ],
            Values = values,
            Save = async f => await Api.SaveOnboardingPlanPublishedAsync(ClientId,
                new UpdateOnboardingReviewPlanPublishedRequest
                {
                    PublishedDate = R.ReviewPlanPublished.PublishedDate,
                    Status = R.ReviewPlanPublished.Status,
                    PlanApprovedAndPublished = f.Tick("approved"),
                    StaffHaveAccess = f.Tick("access"),
                    AlertsTransferredCorrectly = f.Tick("alerts"),
                    StaffAdvisedPrimaryRecord = f.Tick("primary"),
                    EntryRecordMarkedSuperseded = f.Tick("superseded"),
                    EntryRecordRetained = f.Tick("retained"),
                    Comments = f.Text("comments"),
                }),
        };
    }

    /// <summary>One observation: its date, area, what was learned and the
    /// action taken. A new one is added, an existing one is saved over. The date defaults
    /// to today.</summary>
    private OnboardingForm ObservationForm(OnboardingTransitionObservationDto? o) => new()
    {
        Title = o is null ? "Add an observation" : $"{OnboardingRules.AreaWord(o.Area)} observation",
        Kicker = "Transition observations",
        Fields =
        [
            new OnboardingField("on", "Date", OnboardingFieldKind.Date),
            new OnboardingField("area", "Area", OnboardingFieldKind.Choice,
                OnboardingForm.Options<OnboardingObservationArea>(OnboardingRules.AreaWord)),
            new OnboardingField("learned", "What was learned", OnboardingFieldKind.Area),
            new OnboardingField("action", "Action taken", OnboardingFieldKind.Area),
        ],
        Values = new Dictionary<string, string?>
        {
            ["on"] = OnboardingForm.Iso(o?.ObservationDate ?? NzClock.Today),
            ["area"] = o?.Area.ToString(),
            ["learned"] = o?.WhatWasLearned,
            ["action"] = o?.ActionTaken,
        },
        SaveLabel = o is null ? "Add" : "Save",
        Save = async f =>
        {
            // The area and what was learned are required, and a missing one throws
            // InvalidOperationException with the message to show. The action taken may be left
            // empty.
            var body = new AddOnboardingObservationRequest
            {
                ObservationDate = f.Date("on"),
                Area = f.MaybeChoice<OnboardingObservationArea>("area") ?? throw new InvalidOperationException("Choose the area."),
                WhatWasLearned = f.Text("learned") ?? throw new InvalidOperationException("Say what was learned."),
                ActionTaken = f.Text("action"),
            };
            // A null observation means the form was opened to add one. Otherwise the body is saved
            // over the existing observation by its Id.
            if (o is null)
            {
                await Api.AddOnboardingObservationAsync(ClientId, body);
            }
            else
            {
                await Api.SaveOnboardingObservationAsync(ClientId, o.Id, body);
            }
        },
    };

    /// <summary>Show the note for a while, then let it pass; a new note replaces the old one
    /// at once and cancels its timer.</summary>
    private void ShowDone(string words)
    {
        // Sets the note at once; the 4000 ms delay below clears it after four seconds.
        _done = words;
        // Cancelling the earlier token makes the earlier delay's continuation return early.
        // Without this, it could clear this newer note before its own four seconds are up.
        _doneCts?.Cancel();
        _doneCts = new CancellationTokenSource();
        var token = _doneCts.Token;
        // The continuation runs on the default scheduler, outside the component's render context.
        _ = Task.Delay(4000, token).ContinueWith(t =>
        {
            // A cancelled delay means a newer note or Dispose took over, so the note is left
            // alone.
            if (t.IsCanceled)
            {
                return;
            }
            _done = null;
            // Because the continuation runs off the render context, the re-render has to go
            // through InvokeAsync.
            _ = InvokeAsync(StateHasChanged);
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Releases the timer and _freshnessSource when the component is torn down.
    /// </summary>
    public void Dispose()
    {
        // Cancelling the pending delay stops its continuation from clearing the note or asking for
        // a render after disposal.
        _doneCts?.Cancel();
        _freshnessSource?.Dispose();
    }
}
