/*
 * Saves three onboarding forms for a client: an activity or relationship, the review plan due, and
 * a transition observation. Each method returns a completed task when its form is null; otherwise
 * it passes that form to Save with a delegate that reads fields by key through f, builds a request
 * and calls OnboardingApi with Api and ClientId. The activity and observation saves add a new
 * record or update an existing one, depending on whether one is given.
 */
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Onboarding;

public partial class ProfileOnboardingTab
{
    private Task SaveActivity()
    {
        if (adding is null) return Task.CompletedTask;
        // Copied into a local so the delegate uses the value closing held when this method ran.
        var activity = closing;
        return Save(new[] { adding }, async f =>
        {
            // Only the activity name is required and throws when missing; the preference falls
            // back to NoPreference, and the other text fields go through as read.
            var request = new AddOnboardingActivityRequest
            {
                ActivityRelationship = f.Text("what")
                    ?? throw new InvalidOperationException("Name the activity or relationship."),
                Preference = f.Choice<OnboardingActivityPreference>(
                    "pref", OnboardingActivityPreference.NoPreference),
                Frequency = f.Text("frequency"),
                LocationContact = f.Text("where"),
                Transport = f.Text("transport"),
                SupportRequired = f.Text("support")
            };
            // With no activity captured a new one is added; otherwise the existing one is saved by
            // its Id.
            if (activity is null)
                await OnboardingApi.AddOnboardingActivityAsync(Api, ClientId, request);
            else
                await OnboardingApi.SaveOnboardingActivityAsync(Api, ClientId, activity.Id, request);
        });
    }

    private Task SavePlanDue()
    {
        if (planDue is null) return Task.CompletedTask;
        // Once the review is done, the form's status choice is ignored and ReviewDone is kept;
        // otherwise the choice is used, falling back to Needed.
        var keepsState = planDue.Status is OnboardingPlanDueStatus.ReviewDone;
        return Save(new[] { planDue }, f => OnboardingApi.SaveOnboardingPlanDueAsync(Api, ClientId, new UpdateOnboardingReviewPlanDueRequest
        {
            DueDate = f.Date("due"),
            Status = keepsState
                ? OnboardingPlanDueStatus.ReviewDone
                : f.Choice("status", OnboardingPlanDueStatus.Needed),
            PersonInvolvedInPlan = f.Tick("involved"),
            FamilyContributed = f.Tick("family"),
            RoutinesPreferencesGoalsTransferred = f.Tick("transferred"),
            HealthSafeguardsCurrent = f.Tick("current"),
            TransitionObservationsConsidered = f.Tick("observations"),
            OutstandingActionsResolved = f.Tick("outstanding"),
            DraftReadyForReview = f.Tick("draft"),
            Comments = f.Text("comments")
        }));
    }

    private Task SaveObservation(OnboardingTransitionObservationDto? observation)
    {
        if (adding is null) return Task.CompletedTask;
        return Save(new[] { adding }, async f =>
        {
            // The area and what was learned are required and throw with the message shown; the
            // date and action taken go through as read.
            var request = new AddOnboardingObservationRequest
            {
                ObservationDate = f.Date("on"),
                Area = f.MaybeChoice<OnboardingObservationArea>("area")
                    ?? throw new InvalidOperationException("Choose the area."),
                WhatWasLearned = f.Text("learned")
                    ?? throw new InvalidOperationException("Say what was learned."),
                ActionTaken = f.Text("action")
            };
            if (observation is null)
                await OnboardingApi.AddOnboardingObservationAsync(Api, ClientId, request);
            else
                await OnboardingApi.SaveOnboardingObservationAsync(Api, ClientId, observation.Id, request);
        });
    }
}
