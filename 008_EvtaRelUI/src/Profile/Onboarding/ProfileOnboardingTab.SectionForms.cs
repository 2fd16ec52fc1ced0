/*
 * Builds the add-or-edit forms for five onboarding sections of a resident profile: key contacts,
 * health checks, risks, parts of the daily routine and activities. Each factory takes the existing
 * record or null. Null gives empty rows with "Add" wording, and a record prefills the rows and
 * switches the title and save button to edit wording. Every Save callback reads the entered values
 * back by key, builds that section's add request and sends it through OnboardingApi with the
 * component's Api and ClientId. Required values are enforced inside Save by throwing
 * InvalidOperationException with a plain-language message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Core.Enums;
using Raldalio.Client.Residential;

namespace EvtaRel.UI.Profile.Onboarding;

public partial class ProfileOnboardingTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Holds the wording of a prompt (Title, Body and a Go label), a Danger flag, and the async
    /// work to run in Then.
    /// </summary>
    private sealed record Ask(string Title, string Body, string Go, bool Danger, Func<Task> Then);

    /// <summary>
    /// Rows are prefilled through null-conditional access on p, so every row starts empty when p is
    /// null. Both Choice rows offer every value of their enum, taken from Enum.GetValues, so a
    /// member added to either enum appears in the list with no change here. persistKey sets the key
    /// that Save reads the value back by, as with "role".
    /// </summary>
    private OnboardingForm PersonForm(OnboardingKeyPersonDto? p) => new()
    {
        Panel = "Key contact", Title = p == null ? "Add this person or service" : "Edit this person or service",
        SourceLine = ResidentQuoteDisclosure, SaveLabel = p == null ? "Save contact" : "Save changes", Primary = true,
        Rows = new() { OnboardingFieldKinds.Text(p?.Name), OnboardingFieldKinds.Choice("Role", p?.Role, (OnboardingKeyPersonRole[])Enum.GetValues(typeof(OnboardingKeyPersonRole)), persistKey: "role"), OnboardingFieldKinds.Text(p?.Relationship, "Relationship"), OnboardingFieldKinds.Text(p?.WhySupportive, "Why supportive"), OnboardingFieldKinds.Text(p?.WhenStaffContact, "When staff contact them"), OnboardingFieldKinds.Choice("Authority to be contacted", p?.AuthorityOfPersonToBeContacted, (OnboardingAuthorityToBeContacted[])Enum.GetValues(typeof(OnboardingAuthorityToBeContacted)), persistKey: "authority"), OnboardingFieldKinds.Text(p?.ContactDetails, "Contact details", multi: true), OnboardingFieldKinds.Text(p?.EmergencyAvailability, "Emergency contact availability") },
        Save = async f =>
        {
            // The null-coalescing throws make a name and a role mandatory. If either is missing,
            // the save stops before any API call, and the exception carries the message.
            var request = new AddOnboardingKeyPersonRequest { Name = f.Text("name") ?? throw new InvalidOperationException("Give the person's or service's name."), Role = f.MaybeChoice<OnboardingKeyPersonRole>("role") ?? throw new InvalidOperationException("Choose their role."), ContactDetails = f.Text("contact"), AuthorityConsent = f.Text("authority"), WhenStaffContact = f.Text("when") };
            // A null p means a new contact, so the add endpoint is called. Otherwise the same
            // request is sent to the save endpoint under p.Id.
            if (p == null) await OnboardingApi.AddOnboardingKeyPersonAsync(Api, ClientId, request);
            else await OnboardingApi.SaveOnboardingKeyPersonAsync(Api, ClientId, p.Id, request);
        },
    };

    /// <summary>
    /// Visible receives the form and a row. Every row except the one keyed "other" is shown. That
    /// row appears only while the Type choice is HealthProfessionalCategory.Other, so the free-text
    /// type name is asked for just when the enum has no fitting value.
    /// </summary>
    private OnboardingForm HealthForm(OnboardingHealthCheckItemDto? c) => new()
    {
        Panel = "Health and other professional check", Title = c == null ? "Add this check" : "Edit this check",
        SourceLine = ResidentQuoteDisclosure, SaveLabel = c == null ? "Save check" : "Save changes", Primary = true,
        Rows = new()
        {
            OnboardingFieldKinds.Choice("Type", c?.CheckType, (HealthProfessionalCategory[])Enum.GetValues(typeof(HealthProfessionalCategory)), persistKey: "type"), OnboardingFieldKinds.Choice("How often seen", c?.Frequency, (HealthProfessionalFrequency[])Enum.GetValues(typeof(HealthProfessionalFrequency)), persistKey: "frequency"), OnboardingFieldKinds.Text(c?.Name, "Professional or team who supports this person"),
            OnboardingFieldKinds.Text(c?.OtherTypeName, "Other check type"), OnboardingFieldKinds.Text(c?.Phone, "Phone"), OnboardingFieldKinds.Text(c?.Location, "Location"), OnboardingFieldKinds.Yes("Can staff communicate with this professional by email?", c?.CommunicationByEmail), OnboardingFieldKinds.Text(c?.StaffSupportRequired, "Staff support required"), OnboardingFieldKinds.Yes("Medication list available", c?.MedicationListAvailable), OnboardingFieldKinds.Text(c?.OptOutReason, "Opted out of a regular check? Give the reason"), OnboardingFieldKinds.Text(c?.ReasonOverdueUnknown, "Overdue, or a frequency not yet confirmed? Why"), OnboardingFieldKinds.Text(c?.RawNote, "Raw Note", multi: true), OnboardingFieldKinds.Date(c?.LastCompleted, "Last completed"), OnboardingFieldKinds.Date(c?.NextDue, "Next due"), OnboardingFieldKinds.Tick("Use this in My Plan", (bool?)c?.UseInMyPlan),
        },
        Visible = (f, x) => x.Key != "other" || f.MaybeChoice<HealthProfessionalCategory>("type") == HealthProfessionalCategory.Other,
        Save = async f =>
        {
            // The check type is the only required value. With no type chosen, the save throws
            // before anything is sent.
            var type = f.MaybeChoice<HealthProfessionalCategory>("type") ?? throw new InvalidOperationException("Choose the check.");
            // OtherTypeName is read from the "other" row only when the type is Other. Text left in
            // that row after switching to a different type is dropped rather than sent. Frequency
            // uses MaybeChoice, so it may stay null.
            var request = new AddOnboardingHealthCheckItemRequest { CheckType = type, OtherTypeName = type == HealthProfessionalCategory.Other ? f.Text("other") : null, Name = f.Text("name"), Phone = f.Text("phone"), Location = f.Text("location"), Frequency = f.MaybeChoice<HealthProfessionalFrequency>("frequency"), LastCompleted = f.Date("last"), NextDue = f.Date("next"), StaffSupportRequired = f.Text("support"), UseInMyPlan = f.Tick("plan") };
            // This uses the same split as the other forms: add when c is null, otherwise save
            // under c.Id.
            if (c == null) await OnboardingApi.AddOnboardingHealthCheckAsync(Api, ClientId, request);
            else await OnboardingApi.SaveOnboardingHealthCheckAsync(Api, ClientId, c.Id, request);
        },
    };

    /// <summary>
    /// All rows are free text except the review date and the My Plan tick. A new risk starts with
    /// all of them empty.
    /// </summary>
    private OnboardingForm RiskForm(OnboardingRiskCardDto? risk) => new()
    {
        Panel = "Risk and required staff response", Title = risk == null ? "Add this risk" : "Edit this risk",
        SourceLine = ResidentQuoteDisclosure, SaveLabel = risk == null ? "Save risk" : "Save changes", Primary = true,
        Rows = new() { OnboardingFieldKinds.Text(risk?.RiskOrVulnerability, "Risk or vulnerability"), OnboardingFieldKinds.Text(risk?.TriggersEarlySigns, "Triggers and early signs"), OnboardingFieldKinds.Text(risk?.PreventionSafeguards, "Prevention and safeguards"), OnboardingFieldKinds.Text(risk?.RequiredStaffResponse, "Required staff response"), OnboardingFieldKinds.Text(risk?.Escalation, "Who must be told, and when"), OnboardingFieldKinds.Text(risk?.Source, "Where this recommendation comes from"), OnboardingFieldKinds.Date(risk?.ReviewDate, "Review"), OnboardingFieldKinds.Tick("Use this in My Plan", (bool?)risk?.UseInMyPlan) },
        Save = async f =>
        {
            // Only the risk or vulnerability text is required. The triggers, safeguards, response,
            // escalation, source, review date and tick may all be empty and are sent as read.
            var request = new AddOnboardingRiskCardRequest { RiskOrVulnerability = f.Text("risk") ?? throw new InvalidOperationException("Name the risk or vulnerability."), TriggersEarlySigns = f.Text("triggers"), PreventionSafeguards = f.Text("prevention"), RequiredStaffResponse = f.Text("response"), Escalation = f.Text("escalation"), Source = f.Text("source"), ReviewDate = f.Date("review"), UseInMyPlan = f.Tick("plan") };
            // A null risk adds a new card, and an existing one is saved under risk.Id.
            if (risk == null) await OnboardingApi.AddOnboardingRiskAsync(Api, ClientId, request);
            else await OnboardingApi.SaveOnboardingRiskAsync(Api, ClientId, risk.Id, request);
        },
    };

    /// <summary>
    /// Every routine row is text. Only the preferences and risks row is multi-line.
    /// </summary>
    private OnboardingForm RoutineForm(OnboardingRoutineScheduleItemDto? s) => new()
    {
        Panel = "Part of the daily routine", Title = s == null ? "Add this part of the day" : "Edit this part of the day",
        SourceLine = ResidentQuoteDisclosure, SaveLabel = s == null ? "Save part of day" : "Save changes", Primary = true,
        Rows = new() { OnboardingFieldKinds.Text(s?.TimeOfDay, "When"), OnboardingFieldKinds.Text(s?.WhatCurrentlyHappens, "What currently happens"), OnboardingFieldKinds.Text(s?.WhatPersonDoes, "What the person does"), OnboardingFieldKinds.Text(s?.SupportRequired, "Support required"), OnboardingFieldKinds.Text(s?.PreferencesRisks, "Preferences and risks", multi: true) },
        Save = async f =>
        {
            // The time of day is required, so a part of the day cannot be saved without saying
            // when it happens. The other four texts are optional.
            var request = new AddOnboardingRoutineScheduleItemRequest { TimeOfDay = f.Text("time") ?? throw new InvalidOperationException("Give the time of day."), WhatCurrentlyHappens = f.Text("happens"), WhatPersonDoes = f.Text("does"), SupportRequired = f.Text("support"), PreferencesRisks = f.Text("prefs") };
            // A null s adds the item, and otherwise it is saved under s.Id.
            if (s == null) await OnboardingApi.AddOnboardingRoutineAsync(Api, ClientId, request);
            else await OnboardingApi.SaveOnboardingRoutineAsync(Api, ClientId, s.Id, request);
        },
    };

    /// <summary>
    /// The survey tick and the earliest review date are the only non-text rows. The priority
    /// comment takes multiple lines.
    /// </summary>
    private OnboardingForm ActivityForm(OnboardingActivityDto? a) => new()
    {
        Panel = "Activity and next review", Title = a == null ? "Add this activity" : "Edit this activity",
        SourceLine = ResidentQuoteDisclosure, SaveLabel = a == null ? "Save activity" : "Save changes", Primary = true,
        Rows = new() { OnboardingFieldKinds.Text(a?.Activity, "Activity"), OnboardingFieldKinds.Text(a?.CurrentStatus, "Current status"), OnboardingFieldKinds.Text(a?.MeasuredProgress, "Measured progress"), OnboardingFieldKinds.Text(a?.PriorityComment, "Priority comment", multi: true), OnboardingFieldKinds.Tick("Capture in a measured progress survey", (bool?)a?.CaptureInSurvey), OnboardingFieldKinds.Date(a?.EarliestReviewDate, "Earliest review date") },
        Save = async f =>
        {
            // No value is checked here, so even an entirely empty activity form builds a request
            // and is sent.
            var request = new AddOnboardingActivityRequest { Activity = f.Text("activity"), CurrentStatus = f.Text("status"), MeasuredProgress = f.Text("progress"), PriorityComment = f.Text("priority"), CaptureInSurvey = f.Tick("survey"), EarliestReviewDate = f.Date("review") };
            // A null a adds the activity, and otherwise it is saved under a.Id.
            if (a == null) await OnboardingApi.AddOnboardingActivityAsync(Api, ClientId, request);
            else await OnboardingApi.SaveOnboardingActivityAsync(Api, ClientId, a.Id, request);
        },
    };
}
