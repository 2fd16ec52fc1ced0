/*
 * Builds the onboarding forms for a client's current life: health checks, risks, the five
 * life-profile sections, routines, self-care areas, activities and the one-week review. Each
 * builder returns an OnboardingForm holding its fields, the starting values keyed by field key,
 * and a Save delegate. Save reads the edited form back into a request and sends it through Api for
 * ClientId. Item forms take an existing DTO to edit, or null to add, and pick the add or save call
 * from that. The life profile and the week review are single records, so their forms start from
 * R.LifeProfile and R.ReviewOneWeek.
 */
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Onboarding;

public partial class ProfileOnboardingTab
{
    /// <summary>
    /// Passing null gives an empty "Add" form, and passing an item fills it for editing. The Shows
    /// predicate hides the "other" field unless the chosen type is Other, so the free-text name
    /// appears only when it applies. Dates go in through OnboardingForm.Iso and the tick through
    /// OnboardingForm.Flag, so every entry in Values is a string.
    /// </summary>
    private OnboardingForm HealthCheckForm(OnboardingHealthCheckItemDto? c) => new()
    {
        Title = c is null ? "Add a health check" : OnboardingRules.CheckTypeWord(c.CheckType, c.OtherTypeName),
        Kicker = "Health checks and monitoring",
        Fields = [
            new("type", "Check", OnboardingFieldKind.Choice,
                OnboardingForm.Options<HealthProfessionalCategory>(t => OnboardingRules.CheckTypeWord(t, null))),
            new("other", "What check", OnboardingFieldKind.Text),
            new("name", "Health professional", OnboardingFieldKind.Text),
            new("phone", "Phone", OnboardingFieldKind.Text),
            new("location", "Where", OnboardingFieldKind.Text),
            new("frequency", "How often", OnboardingFieldKind.Choice,
                OnboardingForm.Options<HealthProfessionalFrequency>(x => OnboardingRules.FrequencyWord(x))),
            new("last", "Last completed", OnboardingFieldKind.Date),
            new("next", "Next due", OnboardingFieldKind.Date),
            new("support", "Staff support required", OnboardingFieldKind.Area),
            new("plan", "Use in My Plan", OnboardingFieldKind.Tick),
        ],
        Shows = (f, x) => x.Key != "other" || f.MaybeChoice<HealthProfessionalCategory>("type") == HealthProfessionalCategory.Other,
        Values = new()
        {
            ["type"] = c?.CheckType.ToString(), ["other"] = c?.OtherTypeName, ["name"] = c?.Name, ["phone"] = c?.Phone,
            ["location"] = c?.Location, ["frequency"] = c?.Frequency?.ToString(),
            ["last"] = OnboardingForm.Iso(c?.LastCompleted), ["next"] = OnboardingForm.Iso(c?.NextDue),
            ["support"] = c?.StaffSupportRequired, ["plan"] = OnboardingForm.Flag(c?.UseInMyPlan ?? false),
        },
        SaveLabel = c is null ? "Add" : "Save",
        Save = async f =>
        {
            // The check type is the only required field. If none is chosen, the throw stops the
            // save before any request is built or sent.
            var check = f.MaybeChoice<HealthProfessionalCategory>("type")
                ?? throw new InvalidOperationException("Choose the check.");
            // OtherTypeName is sent only when the type is Other. Text left in the hidden "other"
            // field after switching to, say, Dentist is dropped rather than saved.
            var request = new AddOnboardingHealthCheckItemRequest
            {
                CheckType = check,
                OtherTypeName = check == HealthProfessionalCategory.Other ? f.Text("other") : null,
                Name = f.Text("name"), Phone = f.Text("phone"), Location = f.Text("location"),
                Frequency = f.MaybeChoice<HealthProfessionalFrequency>("frequency"),
                LastCompleted = f.Date("last"), NextDue = f.Date("next"),
                StaffSupportRequired = f.Text("support"), UseInMyPlan = f.Tick("plan"),
            };
            // The null test on the original item chooses the call. A new check is added, and an
            // existing one is saved under its own Id.
            if (c is null) await Api.AddOnboardingHealthCheckAsync(ClientId, request);
            else await Api.SaveOnboardingHealthCheckAsync(ClientId, c.Id, request);
        },
    };

    /// <summary>
    /// Works the same way as the health-check form: null adds, an item edits. When an item has no
    /// RiskOrVulnerability, the title falls back to "Risk". No field here is conditional, so there
    /// is no Shows predicate.
    /// </summary>
    private OnboardingForm RiskForm(OnboardingRiskCardDto? k) => new()
    {
        Title = k is null ? "Add a risk" : k.RiskOrVulnerability ?? "Risk",
        Kicker = "Critical alerts, safeguards and risks",
        Fields = [
            new("risk", "Risk or vulnerability", OnboardingFieldKind.Text),
            new("triggers", "Triggers and early signs", OnboardingFieldKind.Area),
            new("prevention", "Prevention and safeguards", OnboardingFieldKind.Area),
            new("response", "Required staff response", OnboardingFieldKind.Area, null, "What staff must do."),
            new("escalation", "Escalation", OnboardingFieldKind.Area),
            new("source", "Source", OnboardingFieldKind.Text),
            new("review", "Review date", OnboardingFieldKind.Date),
            new("plan", "Use in My Plan", OnboardingFieldKind.Tick),
        ],
        Values = new()
        {
            ["risk"] = k?.RiskOrVulnerability, ["triggers"] = k?.TriggersEarlySigns, ["prevention"] = k?.PreventionSafeguards,
            ["response"] = k?.RequiredStaffResponse, ["escalation"] = k?.Escalation, ["source"] = k?.Source,
            ["review"] = OnboardingForm.Iso(k?.ReviewDate), ["plan"] = OnboardingForm.Flag(k?.UseInMyPlan ?? false),
        },
        SaveLabel = k is null ? "Add" : "Save",
        Save = async f =>
        {
            // Only the risk name is required. If f.Text gives null for it, the throw ends the
            // save, and all other fields may stay empty.
            var request = new AddOnboardingRiskCardRequest
            {
                RiskOrVulnerability = f.Text("risk") ?? throw new InvalidOperationException("Name the risk or vulnerability."),
                TriggersEarlySigns = f.Text("triggers"), PreventionSafeguards = f.Text("prevention"),
                RequiredStaffResponse = f.Text("response"), Escalation = f.Text("escalation"),
                Source = f.Text("source"), ReviewDate = f.Date("review"), UseInMyPlan = f.Tick("plan"),
            };
            // New risks are added; existing ones are saved by k.Id.
            if (k is null) await Api.AddOnboardingRiskAsync(ClientId, request);
            else await Api.SaveOnboardingRiskAsync(ClientId, k.Id, request);
        },
    };

    /// <summary>A life-profile form. Its whole-record update (OnboardingApi.SaveOnboardingLifeProfileAsync)
    /// takes the record WITH the edit, so every field not in this card travels back unchanged.</summary>
    private OnboardingForm LifeForm(string panel)
    {
        // This snapshot of the profile only seeds the form's starting values. Save reads
        // R.LifeProfile again rather than using l.
        var l = R.LifeProfile;
        // The panel key picks a section title and its fields. Any value other than "A" to "D"
        // falls to section E, so "Z" also gives the home-environment form. Panel B holds only its
        // tick, because its areas are edited per row in SelfCareForm.
        var (title, fields) = panel switch
        {
            "A" => ("A. Typical day and weekly rhythm", new[]
            {
                new OnboardingField("WeekdayRoutine", "Typical weekday", OnboardingFieldKind.Area),
                new OnboardingField("WeekendRoutine", "Typical weekend", OnboardingFieldKind.Area),
                new OnboardingField("FixedRoutines", "Important fixed routines", OnboardingFieldKind.Area),
                new OnboardingField("ChangeSupport", "How changes should be explained and supported", OnboardingFieldKind.Area),
                new OnboardingField("UseSectionAInMyPlan", "Use in My Plan", OnboardingFieldKind.Tick),
            }),
            "B" => ("B. Looking after myself and my home", new[]
            {
                new OnboardingField("UseSectionBInMyPlan", "Use in My Plan", OnboardingFieldKind.Tick, null,
                    "Each area is changed on its own row."),
            }),
            "C" => ("C. Community activities, services and relationships", new[]
            {
                new OnboardingField("NewActivitiesToExplore", "New activities the person would like to explore", OnboardingFieldKind.Area),
                new OnboardingField("CommunityAccessConsiderations", "Community access, transport and safety considerations", OnboardingFieldKind.Area),
                new OnboardingField("UseSectionCInMyPlan", "Use in My Plan", OnboardingFieldKind.Tick, null,
                    "Activities and relationships are added on the card."),
            }),
            "D" => ("D. Emotional wellbeing", new[]
            {
                new OnboardingField("WellbeingSupports", "What supports wellbeing", OnboardingFieldKind.Area),
                new OnboardingField("WellbeingTriggers", "Triggers and early signs of distress", OnboardingFieldKind.Area),
                new OnboardingField("StaffShouldDo", "What staff should do", OnboardingFieldKind.Area),
                new OnboardingField("StaffShouldAvoid", "What staff should avoid", OnboardingFieldKind.Area),
                new OnboardingField("UseSectionDInMyPlan", "Use in My Plan", OnboardingFieldKind.Tick),
            }),
            _ => ("E. Home environment, privacy and compatibility", new[]
            {
                new OnboardingField("BedroomPrivacySensory", "Bedroom, privacy and sensory preferences", OnboardingFieldKind.Area),
                new OnboardingField("CompatibilityConsiderations", "Compatibility or incompatibility considerations", OnboardingFieldKind.Area),
                new OnboardingField("EquipmentChanges", "Equipment or environmental changes required", OnboardingFieldKind.Area),
                new OnboardingField("NightSupport", "Night support, checks and emergency evacuation support", OnboardingFieldKind.Area),
                new OnboardingField("UseSectionEInMyPlan", "Use in My Plan", OnboardingFieldKind.Tick),
            }),
        };
        // LifeValues supplies every profile key. The ToDictionary lookup keeps only this panel's
        // keys and throws KeyNotFoundException if a field key has no entry there.
        var values = LifeValues(l);
        return new OnboardingForm
        {
            Title = title, Kicker = "Current life", Fields = fields,
            Values = fields.ToDictionary(x => x.Key, x => values[x.Key]),
            Save = f =>
            {
                // The full record is rebuilt from the current profile at save time, so the
                // sections this panel does not show go back with their present values.
                var changed = LifeValues(R.LifeProfile);
                // Only this panel's keys are overwritten with the edited values. A key the form
                // did not return becomes null through GetValueOrDefault.
                foreach (var field in fields) changed[field.Key] = f.Values.GetValueOrDefault(field.Key);
                // LifeRequest turns the merged dictionary back into the whole-record update. The
                // Task is returned directly, so this Save delegate needs no async.
                return Api.SaveOnboardingLifeProfileAsync(ClientId, LifeRequest(changed)!);
            },
        };
    }

    /// <summary>
    /// Flattens the profile into one string-keyed map. Text fields are copied as they are, and the
    /// five section ticks are turned into strings through OnboardingForm.Flag. These key strings
    /// must match the field keys in LifeForm and the keys read in LifeRequest, or values are lost
    /// or the lookup throws.
    /// </summary>
    private static Dictionary<string, string?> LifeValues(OnboardingLifeProfileDto l) => new()
    {
        ["WeekdayRoutine"] = l.WeekdayRoutine, ["WeekendRoutine"] = l.WeekendRoutine,
        ["FixedRoutines"] = l.FixedRoutines, ["ChangeSupport"] = l.ChangeSupport,
        ["UseSectionAInMyPlan"] = OnboardingForm.Flag(l.UseSectionAInMyPlan),
        ["UseSectionBInMyPlan"] = OnboardingForm.Flag(l.UseSectionBInMyPlan),
        ["NewActivitiesToExplore"] = l.NewActivitiesToExplore, ["CommunityAccessConsiderations"] = l.CommunityAccessConsiderations,
        ["UseSectionCInMyPlan"] = OnboardingForm.Flag(l.UseSectionCInMyPlan),
        ["WellbeingSupports"] = l.WellbeingSupports, ["WellbeingTriggers"] = l.WellbeingTriggers,
        ["StaffShouldDo"] = l.StaffShouldDo, ["StaffShouldAvoid"] = l.StaffShouldAvoid,
        ["UseSectionDInMyPlan"] = OnboardingForm.Flag(l.UseSectionDInMyPlan),
        ["BedroomPrivacySensory"] = l.BedroomPrivacySensory, ["CompatibilityConsiderations"] = l.CompatibilityConsiderations,
        ["EquipmentChanges"] = l.EquipmentChanges, ["NightSupport"] = l.NightSupport,
        ["UseSectionEInMyPlan"] = OnboardingForm.Flag(l.UseSectionEInMyPlan),
    };

    /// <summary>
    /// Reverses LifeValues. Text keys are read with OnboardingForm.Ask and the section ticks with
    /// OnboardingForm.Tick. All nineteen properties are set on every call, which is why LifeForm
    /// passes in a full map rather than just one panel's keys.
    /// </summary>
    private static UpdateOnboardingLifeProfileRequest LifeRequest(Dictionary<string, string?> v) => new()
    {
        WeekdayRoutine = OnboardingForm.Ask(v, "WeekdayRoutine"), WeekendRoutine = OnboardingForm.Ask(v, "WeekendRoutine"),
        FixedRoutines = OnboardingForm.Ask(v, "FixedRoutines"), ChangeSupport = OnboardingForm.Ask(v, "ChangeSupport"),
        UseSectionAInMyPlan = OnboardingForm.Tick(v, "UseSectionAInMyPlan"), UseSectionBInMyPlan = OnboardingForm.Tick(v, "UseSectionBInMyPlan"),
        NewActivitiesToExplore = OnboardingForm.Ask(v, "NewActivitiesToExplore"), CommunityAccessConsiderations = OnboardingForm.Ask(v, "CommunityAccessConsiderations"),
        UseSectionCInMyPlan = OnboardingForm.Tick(v, "UseSectionCInMyPlan"), WellbeingSupports = OnboardingForm.Ask(v, "WellbeingSupports"),
        WellbeingTriggers = OnboardingForm.Ask(v, "WellbeingTriggers"), StaffShouldDo = OnboardingForm.Ask(v, "StaffShouldDo"),
        StaffShouldAvoid = OnboardingForm.Ask(v, "StaffShouldAvoid"), UseSectionDInMyPlan = OnboardingForm.Tick(v, "UseSectionDInMyPlan"),
        BedroomPrivacySensory = OnboardingForm.Ask(v, "BedroomPrivacySensory"), CompatibilityConsiderations = OnboardingForm.Ask(v, "CompatibilityConsiderations"),
        EquipmentChanges = OnboardingForm.Ask(v, "EquipmentChanges"), NightSupport = OnboardingForm.Ask(v, "NightSupport"),
        UseSectionEInMyPlan = OnboardingForm.Tick(v, "UseSectionEInMyPlan"),
    };

    /// <summary>
    /// The parameter defaults to null, so calling this with no argument opens an add form. An
    /// existing routine with no TimeOfDay is titled "Routine".
    /// </summary>
    private OnboardingForm RoutineForm(OnboardingRoutineScheduleItemDto? s = null) => new()
    {
        Title = s is null ? "Add a routine" : s.TimeOfDay ?? "Routine", Kicker = "Routine and support schedule",
        Fields = [
            new("time", "Time of day", OnboardingFieldKind.Text, null, "For example Morning, or 7 to 8 am."),
            new("happens", "What currently happens", OnboardingFieldKind.Area),
            new("does", "What the person does", OnboardingFieldKind.Area),
            new("support", "Support required", OnboardingFieldKind.Area),
            new("prefs", "Preferences and risks", OnboardingFieldKind.Area),
        ],
        Values = new()
        {
            ["time"] = s?.TimeOfDay, ["happens"] = s?.WhatCurrentlyHappens, ["does"] = s?.WhatPersonDoes,
            ["support"] = s?.SupportRequired, ["prefs"] = s?.PreferencesRisks,
        },
        SaveLabel = s is null ? "Add" : "Save",
        Save = async f =>
        {
            // Time of day is required and the other four texts are optional. A missing time throws
            // before anything is sent.
            var request = new AddOnboardingRoutineScheduleItemRequest
            {
                TimeOfDay = f.Text("time") ?? throw new InvalidOperationException("Give the time of day."),
                WhatCurrentlyHappens = f.Text("happens"), WhatPersonDoes = f.Text("does"),
                SupportRequired = f.Text("support"), PreferencesRisks = f.Text("prefs"),
            };
            // Null means a new routine; otherwise the item is saved under s.Id.
            if (s is null) await Api.AddOnboardingRoutineAsync(ClientId, request);
            else await Api.SaveOnboardingRoutineAsync(ClientId, s.Id, request);
        },
    };

    /// <summary>
    /// Takes an item that is never null, so this form only edits an existing self-care area and
    /// never adds one. It sets no SaveLabel. All four fields are optional, and Save sends them
    /// straight to the update call by a.Id.
    /// </summary>
    private OnboardingForm SelfCareForm(OnboardingSelfCareItemDto a) => new()
    {
        Title = OnboardingRules.SelfCareWord(a.Area), Kicker = "Looking after myself and my home",
        Fields = [
            new("ability", "Current ability and routine", OnboardingFieldKind.Area),
            new("support", "Support required", OnboardingFieldKind.Area),
            new("prefs", "Preferences and consent", OnboardingFieldKind.Area),
            new("risks", "Risks and equipment", OnboardingFieldKind.Area),
        ],
        Values = new() { ["ability"] = a.CurrentAbility, ["support"] = a.SupportRequired, ["prefs"] = a.PreferencesConsent, ["risks"] = a.RisksEquipment },
        Save = f => Api.SaveOnboardingSelfCareAsync(ClientId, a.Id, new UpdateOnboardingSelfCareItemRequest
        {
            CurrentAbility = f.Text("ability"), SupportRequired = f.Text("support"),
            PreferencesConsent = f.Text("prefs"), RisksEquipment = f.Text("risks"),
        }),
    };

    /// <summary>
    /// A null or missing preference starts the choice at None. This keeps the "pref" value a valid
    /// enum name even for a new entry.
    /// </summary>
    private OnboardingForm ActivityForm(OnboardingActivityDto? x = null) => new()
    {
        Title = x is null ? "Add an activity or relationship" : x.ActivityRelationship ?? "Activity",
        Kicker = "Activities and relationships",
        Fields = [
            new("what", "Activity or relationship", OnboardingFieldKind.Text),
            new("pref", "The person wants to", OnboardingFieldKind.Choice,
                OnboardingForm.Options<OnboardingActivityPreference>(OnboardingRules.PreferenceWord)),
            new("frequency", "How often", OnboardingFieldKind.Text),
            new("where", "Where, or the contact", OnboardingFieldKind.Text),
            new("transport", "Transport", OnboardingFieldKind.Text),
            new("support", "Support required", OnboardingFieldKind.Area),
        ],
        Values = new()
        {
            ["what"] = x?.ActivityRelationship, ["pref"] = (x?.Preference ?? OnboardingActivityPreference.None).ToString(),
            ["frequency"] = x?.Frequency, ["where"] = x?.LocationContact, ["transport"] = x?.Transport, ["support"] = x?.SupportRequired,
        },
        SaveLabel = x is null ? "Add" : "Save",
        Save = async f =>
        {
            // The name is required. The preference falls back to None when nothing usable is
            // chosen, through f.Choice's default.
            var request = new AddOnboardingActivityRequest
            {
                ActivityRelationship = f.Text("what") ?? throw new InvalidOperationException("Name the activity or relationship."),
                Preference = f.Choice("pref", OnboardingActivityPreference.None),
                Frequency = f.Text("frequency"), LocationContact = f.Text("where"),
                Transport = f.Text("transport"), SupportRequired = f.Text("support"),
            };
            // New entries are added; existing ones are saved by x.Id.
            if (x is null) await Api.AddOnboardingActivityAsync(ClientId, request);
            else await Api.SaveOnboardingActivityAsync(ClientId, x.Id, request);
        },
    };

    /// <summary>
    /// Edits the single one-week review record. There is no add path, and the Save delegate calls
    /// the update directly.
    /// </summary>
    private OnboardingForm WeekForm()
    {
        // The snapshot supplies the starting comment and tick values. Save reads R.ReviewOneWeek
        // again for Status.
        var w = R.ReviewOneWeek;
        // Comments is seeded first, and TickValues then adds the tick entries from the same
        // WeekLines list that builds the tick fields. This keeps each field's key matched to a
        // starting value.
        var values = new Dictionary<string, string?> { ["comments"] = w.Comments };
        TickValues(values, WeekLines(w));
        // The tick fields come first, with the comments area last. Save reads the six ticks by
        // fixed keys, "safe" through "feedback", so those keys have to match the ones WeekLines
        // yields. Status is copied from the current record rather than edited here, so a save
        // leaves it unchanged.
        return new OnboardingForm
        {
            Title = "One-week transition review", Kicker = "Reviews",
            Fields = [.. TickFields(WeekLines(w)), new OnboardingField("comments", "Review comments and actions", OnboardingFieldKind.Area)],
            Values = values,
            Save = f => Api.SaveOnboardingReviewOneWeekAsync(ClientId, new UpdateOnboardingReviewOneWeekRequest
            {
                Status = R.ReviewOneWeek.Status,
                PersonSafeAndSettling = f.Tick("safe"), MedicationHealthInPlace = f.Tick("meds"), CriticalAlertsAccurate = f.Tick("alerts"),
                ImmediateRoutinesConfirmed = f.Tick("routines"), MissingInfoHasOwner = f.Tick("missing"), FeedbackSought = f.Tick("feedback"),
                Comments = f.Text("comments"),
            }),
        };
    }
}
