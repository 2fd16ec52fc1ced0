/*
 * Builds the sections of the onboarding tab as OnboardingForm descriptions. Each method gives a
 * form its fields, its initial values (read from the loaded record R and keyed by field key), and
 * a Save delegate that reads the edited values back through f.Text, f.Date, f.Tick, f.Choice or
 * f.MaybeChoice, builds a request and calls OnboardingApi. The decision and consent sections share
 * the record endpoint, and the health and medication sections share the health endpoint, so each
 * of them saves its own fields on top of a copy of the rest. The outstanding-item and key-person
 * forms serve both add and edit, depending on whether an existing DTO is passed.
 */
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Onboarding;

/// <summary>The Onboarding tab: the admission-readiness record, edited inline on the profile.
/// Each section saves on its own through its endpoint.</summary>
public partial class ProfileOnboardingTab : ComponentBase, IDisposable
{
    /// <summary>
    /// The entry decision section. Initial values come from the o captured when the form is built,
    /// while Save reads R again when it runs. In Shows, "delay" appears only when the chosen status
    /// is Delayed and "controls" only when it is Conditional. Every other key is always shown. For
    /// example, picking Conditional shows "controls" and hides "delay". NotStarted is the fallback
    /// passed to Choice when no status can be read.
    /// </summary>
    private OnboardingForm DecisionForm() { var o = R; return new()
    {
        Title = "Entry readiness decision",
        Kicker = "Documents",
        Fields =
        [
            new("status", "Are all essential entry requirements met?", OnboardingFieldKind.Choice, Options: OnboardingForm.Options<OnboardingEntryDecisionStatus>(OnboardingRules.DecisionWord)),
            new("date", "Entry decision date", OnboardingFieldKind.Date, Hint: "The proposed move-in date. The one-week and one-month reviews count from it."),
            new("reason", "Reason for decision", OnboardingFieldKind.Area),
            new("delay", "If entry is delayed, what must be completed first?", OnboardingFieldKind.Area),
            new("controls", "If entry is conditional, what interim controls are approved?", OnboardingFieldKind.Area),
            new("noentry", "Confirmed: no entry until the person is ready", OnboardingFieldKind.Tick)
        ],
        Shows = (f, x) => x.Key switch
        {
            "delay" => f.Choice("status", OnboardingEntryDecisionStatus.NotStarted) == OnboardingEntryDecisionStatus.Delayed,
            "controls" => f.Choice("status", OnboardingEntryDecisionStatus.NotStarted) == OnboardingEntryDecisionStatus.Conditional,
            _ => true
        },
        Values = new()
        {
            ["status"] = o.EntryDecisionStatus.ToString(),
            ["date"] = OnboardingForm.Iso(o.EntryDecisionDate),
            ["reason"] = o.DecisionReason,
            ["delay"] = o.DelayRequirements,
            ["controls"] = o.ConditionalControls,
            ["noentry"] = OnboardingForm.Flag(o.ConfirmedNoEntryUntilReady)
        },
        Save = f =>
        {
            // The request starts from OnboardingRules.RecordRequest(R), and only the six decision
            // fields are replaced below. The consent fields that ConsentForm edits are sent
            // exactly as that call returned them.
            var r = OnboardingRules.RecordRequest(R);
            r.EntryDecisionStatus = f.Choice("status", OnboardingEntryDecisionStatus.NotStarted);
            r.EntryDecisionDate = f.Date("date");
            r.DecisionReason = f.Text("reason");
            r.DelayRequirements = f.Text("delay");
            r.ConditionalControls = f.Text("controls");
            r.ConfirmedNoEntryUntilReady = f.Tick("noentry");
            // The API task is returned directly rather than awaited, so a failed save surfaces to
            // whoever awaits the form's Save.
            return OnboardingApi.SaveOnboardingRecordAsync(Api, ClientId, r);
        }
    }; }

    /// <summary>
    /// The consent section posts to the same record endpoint as DecisionForm. It has no Shows rule,
    /// and its Save replaces only the four consent fields on the RecordRequest(R) copy.
    /// </summary>
    private OnboardingForm ConsentForm() { var o = R; return new()
    {
        Title = "Consent and decision-making",
        Kicker = "Consent",
        Fields =
        [
            new("support", "How the person is supported to understand and make decisions", OnboardingFieldKind.Area),
            new("authorised", "Decisions another authorised person can make", OnboardingFieldKind.Area),
            new("sharing", "Who information may be shared with", OnboardingFieldKind.Area),
            new("restrictions", "Contact or information restrictions", OnboardingFieldKind.Area)
        ],
        Values = new()
        {
            ["support"] = o.DecisionSupportDescription,
            ["authorised"] = o.AuthorisedDecisions,
            ["sharing"] = o.InfoSharingWith,
            ["restrictions"] = o.ContactRestrictions
        },
        Save = f =>
        {
            // R is read here when Save runs, so a decision saved earlier from the other section is
            // carried along rather than the state at build time.
            var r = OnboardingRules.RecordRequest(R);
            r.DecisionSupportDescription = f.Text("support");
            r.AuthorisedDecisions = f.Text("authorised");
            r.InfoSharingWith = f.Text("sharing");
            r.ContactRestrictions = f.Text("restrictions");
            return OnboardingApi.SaveOnboardingRecordAsync(Api, ClientId, r);
        }
    }; }

    /// <summary>
    /// A null item means adding a new entry. Every initial value is read through ?., so a new entry
    /// opens with no values, and the delay tick becomes Flag(false) through the ?? false. Title and
    /// SaveLabel change with the same null test.
    /// </summary>
    private OnboardingForm OutstandingForm(OnboardingOutstandingItemDto? item) => new()
    {
        Title = item is null ? "Add outstanding information" : "Outstanding information",
        Kicker = "Documents",
        Fields =
        [
            new("what", "What is outstanding", OnboardingFieldKind.Text),
            new("from", "Requested from", OnboardingFieldKind.Text),
            new("owner", "Owner", OnboardingFieldKind.Text),
            new("due", "Due", OnboardingFieldKind.Date),
            new("interim", "Interim instruction", OnboardingFieldKind.Area, Hint: "What staff do until it arrives."),
            new("delay", "Would delay entry", OnboardingFieldKind.Tick)
        ],
        Values = new()
        {
            ["what"] = item?.Description,
            ["from"] = item?.RequestedFrom,
            ["owner"] = item?.Owner,
            ["due"] = OnboardingForm.Iso(item?.DueDate),
            ["interim"] = item?.InterimInstruction,
            ["delay"] = OnboardingForm.Flag(item?.WouldDelayEntry ?? false)
        },
        SaveLabel = item is null ? "Add" : "Save",
        Save = async f =>
        {
            // Description is the only required field. When f.Text gives null, the throw happens
            // while the request is still being built, so no API call is made. Every other field
            // may be left empty.
            var r = new AddOnboardingOutstandingItemRequest
            {
                Description = f.Text("what") ?? throw new InvalidOperationException("Say what is outstanding."),
                RequestedFrom = f.Text("from"),
                Owner = f.Text("owner"),
                DueDate = f.Date("due"),
                InterimInstruction = f.Text("interim"),
                WouldDelayEntry = f.Tick("delay")
            };
            // Add and edit send the same request type. The existing item's Id is what routes an
            // edit to the save endpoint instead of creating a second item.
            if (item is null)
                await OnboardingApi.AddOnboardingOutstandingItemAsync(Api, ClientId, r);
            else
                await OnboardingApi.SaveOnboardingOutstandingItemAsync(Api, ClientId, item.Id, r);
        }
    };

    /// <summary>
    /// A person or service involved with the client. For an existing entry the title is that
    /// entry's Name. The role choice lists OnboardingKeyPersonRole values labelled through
    /// OnboardingRules.RoleWord.
    /// </summary>
    private OnboardingForm KeyPersonForm(OnboardingKeyPersonDto? p) => new()
    {
        Title = p is null ? "Add a person or service" : p.Name,
        Kicker = "People and services involved",
        Fields =
        [
            new("name", "Name", OnboardingFieldKind.Text),
            new("role", "Role", OnboardingFieldKind.Choice, Options: OnboardingForm.Options<OnboardingKeyPersonRole>(OnboardingRules.RoleWord)),
            new("contact", "Contact details", OnboardingFieldKind.Text),
            new("authority", "Authority or consent", OnboardingFieldKind.Area),
            new("when", "When staff contact them", OnboardingFieldKind.Area)
        ],
        Values = new()
        {
            ["name"] = p?.Name,
            ["role"] = p?.Role.ToString(),
            ["contact"] = p?.ContactDetails,
            ["authority"] = p?.AuthorityConsent,
            ["when"] = p?.WhenStaffContact
        },
        SaveLabel = p is null ? "Add" : "Save",
        Save = async f =>
        {
            // Name and role are both required. MaybeChoice returns a nullable role, and ?? throw
            // rejects an empty choice rather than falling back to a default as DecisionForm does
            // with NotStarted.
            var r = new AddOnboardingKeyPersonRequest
            {
                Name = f.Text("name") ?? throw new InvalidOperationException("Give the person's or service's name."),
                Role = f.MaybeChoice<OnboardingKeyPersonRole>("role") ?? throw new InvalidOperationException("Choose their role."),
                ContactDetails = f.Text("contact"),
                AuthorityConsent = f.Text("authority"),
                WhenStaffContact = f.Text("when")
            };
            // As with outstanding items, a null p means add, and an existing p's Id selects the
            // update call.
            if (p is null)
                await OnboardingApi.AddOnboardingKeyPersonAsync(Api, ClientId, r);
            else
                await OnboardingApi.SaveOnboardingKeyPersonAsync(Api, ClientId, p.Id, r);
        }
    };

    /// <summary>
    /// The about-the-person section. Every field of UpdateOnboardingAboutPersonRequest is built
    /// straight from this form, so, unlike the health section, nothing from the stored record has
    /// to be replayed into the request.
    /// </summary>
    private OnboardingForm AboutForm()
    {
        // o is read once when the form is built and is used only for the initial values.
        var o = R.AboutPerson;
        // One option list is built here and shared by the two "Confirmed with the person" choices,
        // so both show the same labels from OnboardingRules.InfoWord.
        var band = OnboardingForm.Options<OnboardingInfoConfirmedStatus>(s => OnboardingRules.InfoWord(s));
        return new OnboardingForm
        {
            Title = "About the person",
            Kicker = "Person",
            Fields =
            [
                new("important", "What is important to the person", OnboardingFieldKind.Area),
                new("importantSource", "Where that came from", OnboardingFieldKind.Text),
                new("importantOn", "On", OnboardingFieldKind.Date),
                new("importantStatus", "Confirmed with the person", OnboardingFieldKind.Choice, Options: band),
                new("strengths", "Strengths, skills and what the person does independently", OnboardingFieldKind.Area),
                new("strengthsSource", "Where that came from", OnboardingFieldKind.Text),
                new("strengthsOn", "On", OnboardingFieldKind.Date),
                new("strengthsStatus", "Confirmed with the person", OnboardingFieldKind.Choice, Options: band),
                new("likes", "Likes, interests and favourite things", OnboardingFieldKind.Area),
                new("dislikes", "Dislikes and things to avoid", OnboardingFieldKind.Area),
                new("culture", "Culture, faith, identity and customs", OnboardingFieldKind.Area),
                new("trust", "How staff can build trust and rapport", OnboardingFieldKind.Area),
                new("communicates", "How the person communicates, and the processing time they need", OnboardingFieldKind.Area),
                new("choice", "How the person shows choice, refusal, pain or distress", OnboardingFieldKind.Area)
            ],
            Values = new()
            {
                ["important"] = o.WhatIsImportant,
                ["importantSource"] = o.WhatIsImportantSource,
                ["importantOn"] = OnboardingForm.Iso(o.WhatIsImportantSourceDate),
                ["importantStatus"] = o.WhatIsImportantStatus?.ToString(),
                ["strengths"] = o.Strengths,
                ["strengthsSource"] = o.StrengthsSource,
                ["strengthsOn"] = OnboardingForm.Iso(o.StrengthsSourceDate),
                ["strengthsStatus"] = o.StrengthsStatus?.ToString(),
                ["likes"] = o.Likes,
                ["dislikes"] = o.Dislikes,
                ["culture"] = o.CultureFaithIdentity,
                ["trust"] = o.BuildingTrustRapport,
                ["communicates"] = o.HowCommunicates,
                ["choice"] = o.HowExpressesChoice
            },
            Save = f => OnboardingApi.SaveOnboardingAboutPersonAsync(Api, ClientId, new UpdateOnboardingAboutPersonRequest
            {
                WhatIsImportant = f.Text("important"),
                WhatIsImportantSource = f.Text("importantSource"),
                WhatIsImportantSourceDate = f.Date("importantOn"),
                WhatIsImportantStatus = f.MaybeChoice<OnboardingInfoConfirmedStatus>("importantStatus"),
                Strengths = f.Text("strengths"),
                StrengthsSource = f.Text("strengthsSource"),
                StrengthsSourceDate = f.Date("strengthsOn"),
                StrengthsStatus = f.MaybeChoice<OnboardingInfoConfirmedStatus>("strengthsStatus"),
                Likes = f.Text("likes"),
                Dislikes = f.Text("dislikes"),
                CultureFaithIdentity = f.Text("culture"),
                BuildingTrustRapport = f.Text("trust"),
                HowCommunicates = f.Text("communicates"),
                HowExpressesChoice = f.Text("choice")
            })
        };
    }

    /// <summary>Replays the whole Health section with one area changed. The endpoint overwrites
    /// every field, so nothing already typed may be lost to an edit of one.</summary>
    private Task SaveHealthAsync(Action<UpdateOnboardingHealthRequest> change)
    {
        // R.Health is read when the save runs. Then all twelve request fields are copied from it
        // before change edits any of them. For example, saving the medication form sends the GP
        // details exactly as they stand in R.Health. A field added to
        // UpdateOnboardingHealthRequest must also be copied here, or every save from either form
        // sends it unset.
        var h = R.Health;
        var r = new UpdateOnboardingHealthRequest
        {
            GpPracticeDetails = h.GpPracticeDetails,
            PharmacyArrangements = h.PharmacyArrangements,
            KnownDiagnoses = h.KnownDiagnoses,
            DiagnosesSource = h.DiagnosesSource,
            DiagnosesSourceDate = h.DiagnosesSourceDate,
            DiagnosesStatus = h.DiagnosesStatus,
            PainIllnessSigns = h.PainIllnessSigns,
            EmergencyThresholds = h.EmergencyThresholds,
            MedicationSupportLevel = h.MedicationSupportLevel,
            MedicationStorage = h.MedicationStorage,
            MedicationObservations = h.MedicationObservations,
            MedicationQueryContact = h.MedicationQueryContact
        };
        // change runs after the copy, so its assignments replace the copied values only for the
        // fields that the calling form owns.
        change(r);
        return OnboardingApi.SaveOnboardingHealthAsync(Api, ClientId, r);
    }

    /// <summary>
    /// The health section edits eight of the twelve fields in the health request. The four
    /// medication fields belong to MedicationForm and pass through SaveHealthAsync unchanged.
    /// </summary>
    private OnboardingForm HealthForm() { var o = R.Health; return new()
    {
        Title = "Health and medication information",
        Kicker = "Health",
        Fields =
        [
            new("gp", "GP and practice details", OnboardingFieldKind.Area),
            new("pharmacy", "Current pharmacy and medication supply arrangements", OnboardingFieldKind.Area),
            new("diagnoses", "Known diagnoses and health conditions", OnboardingFieldKind.Area),
            new("diagnosesSource", "Where that came from", OnboardingFieldKind.Text),
            new("diagnosesOn", "On", OnboardingFieldKind.Date),
            new("diagnosesStatus", "Status", OnboardingFieldKind.Choice, Options: OnboardingForm.Options<OnboardingHealthInfoStatus>(s => OnboardingRules.HealthInfoWord(s))),
            new("pain", "How the person shows pain, illness or deterioration", OnboardingFieldKind.Area),
            new("emergency", "When staff seek health advice or emergency help", OnboardingFieldKind.Area)
        ],
        Values = new()
        {
            ["gp"] = o.GpPracticeDetails,
            ["pharmacy"] = o.PharmacyArrangements,
            ["diagnoses"] = o.KnownDiagnoses,
            ["diagnosesSource"] = o.DiagnosesSource,
            ["diagnosesOn"] = OnboardingForm.Iso(o.DiagnosesSourceDate),
            ["diagnosesStatus"] = o.DiagnosesStatus?.ToString(),
            ["pain"] = o.PainIllnessSigns,
            ["emergency"] = o.EmergencyThresholds
        },
        Save = f => SaveHealthAsync(h =>
        {
            // These assignments run inside SaveHealthAsync's change step, on a request that
            // already holds every stored health value.
            h.GpPracticeDetails = f.Text("gp");
            h.PharmacyArrangements = f.Text("pharmacy");
            h.KnownDiagnoses = f.Text("diagnoses");
            h.DiagnosesSource = f.Text("diagnosesSource");
            h.DiagnosesSourceDate = f.Date("diagnosesOn");
            // MaybeChoice leaves the status null when none is picked, which matches the nullable
            // DiagnosesStatus that the initial value reads through ?.ToString().
            h.DiagnosesStatus = f.MaybeChoice<OnboardingHealthInfoStatus>("diagnosesStatus");
            h.PainIllnessSigns = f.Text("pain");
            h.EmergencyThresholds = f.Text("emergency");
        })
    }; }

    /// <summary>
    /// The medication section edits only the four medication fields of the health request. It
    /// relies on SaveHealthAsync to send the other eight health fields as they stand in R.Health.
    /// </summary>
    private OnboardingForm MedicationForm() { var o = R.Health; return new()
    {
        Title = "Medication support",
        Kicker = "Health",
        Fields =
        [
            new("level", "Level of medication support", OnboardingFieldKind.Area),
            new("storage", "Medication storage and access arrangements", OnboardingFieldKind.Area),
            new("observations", "Medication observations staff are instructed to record", OnboardingFieldKind.Area),
            new("contact", "Who staff contact for medication queries", OnboardingFieldKind.Area)
        ],
        Values = new()
        {
            ["level"] = o.MedicationSupportLevel,
            ["storage"] = o.MedicationStorage,
            ["observations"] = o.MedicationObservations,
            ["contact"] = o.MedicationQueryContact
        },
        Save = f => SaveHealthAsync(h =>
        {
            // Only these four assignments differ from the stored health data. Everything
            // HealthForm owns is taken from the copy made in SaveHealthAsync.
            h.MedicationSupportLevel = f.Text("level");
            h.MedicationStorage = f.Text("storage");
            h.MedicationObservations = f.Text("observations");
            h.MedicationQueryContact = f.Text("contact");
        })
    }; }
}
