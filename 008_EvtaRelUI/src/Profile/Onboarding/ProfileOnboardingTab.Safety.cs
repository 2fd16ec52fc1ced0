/*
 * Draws the onboarding tab's safety section and builds the forms behind it. RisksSection renders
 * one row per risk in R's record, and each row's actions open RiskForm or delete that risk.
 * PositiveForm, FireForm and OtherPracticesForm each read R.Safety into form values keyed by short
 * strings, and on save write those keys back through SaveSafetyAsync. Within one form, every key
 * in Fields, Values and Save must be spelled the same, because the form looks values up only by
 * key. SaveSafetyAsync sends a copy of the safety section with the form's changes applied, and
 * leaves R itself untouched.
 */
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile.Onboarding;

/// <summary>The safety section: the risk cards (drawn here, the one piece that draws them) and the three
/// safety forms, each of which saves the whole safety section with the record.</summary>
public partial class ProfileOnboardingTab
{
    /// <summary>
    /// Sequence numbers are fixed per call site, as Blazor's diffing expects, so the loop below
    /// reuses 6 to 26 for every risk.
    /// </summary>
    private RenderFragment RisksSection(OnboardingRecordDto r) => __b =>
    {
        // Decides for the whole section whether the add, edit and delete actions appear. When it
        // is false, Head gets no add action and RowActs is told not to write.
        var write = OnboardingRules.CanChange(r, "safety", CanManage);
        __b.OpenElement(0, "section");
        __b.AddAttribute(1, "class", "pcard");
        // The count covers only named risks: with three risks, one of whose names is only spaces,
        // the header shows 2.
        __b.AddContent(2, Head("Critical alerts, safeguards and risks", r.Risks.Count(k => !string.IsNullOrWhiteSpace(k.RiskOrVulnerability)), null, write ? () => RiskForm(null) : null, "Add a risk", null));
        __b.AddMarkupContent(3, "<p class=\"onb-lede\">Each risk says what staff are required to do. An entry that only names a diagnosis or a risk is not enough.</p>");
        __b.OpenElement(4, "div");
        __b.AddAttribute(5, "class", "stack");
        foreach (var risk in r.Risks)
        {
            // The fallback applies only to a null name. A name of only spaces is shown as it
            // stands, though the row is still flagged just below.
            var nm = risk.RiskOrVulnerability ?? "Risk not named yet";
            __b.OpenElement(6, "div");
            __b.AddAttribute(7, "class", "prow prow-top");
            // A null attribute value makes Blazor leave the attribute off, so only risks with a
            // blank name carry data-edge="error".
            __b.AddAttribute(8, "data-edge", string.IsNullOrWhiteSpace(risk.RiskOrVulnerability) ? "error" : null);
            __b.OpenElement(9, "span");
            __b.AddAttribute(10, "class", "prow-text");
            __b.OpenElement(11, "span");
            __b.AddAttribute(12, "class", "prow-name-row");
            __b.OpenElement(13, "span");
            __b.AddAttribute(14, "class", "prow-name");
            // Unlike data-edge, this marks only a null name, not a blank one, so a whitespace name
            // gets the error edge without data-recorded.
            __b.AddAttribute(15, "data-recorded", risk.RiskOrVulnerability == null ? "0" : null);
            __b.AddContent(16, nm);
            __b.CloseElement();
            // The tag appears only on risks marked for use in My Plan.
            if (risk.UseInMyPlan) { __b.AddMarkupContent(17, "<span class=\"ptag\">Used in My Plan</span>"); }
            __b.CloseElement();
            __b.OpenElement(18, "dl");
            __b.AddAttribute(19, "class", "onb-dl");
            // Each detail goes through DlRow; the review date is formatted by Day first.
            __b.AddContent(20, DlRow("Triggers and early signs", risk.TriggersEarlySigns));
            __b.AddContent(21, DlRow("Prevention and safeguards", risk.PreventionSafeguards));
            __b.AddContent(22, DlRow("Required staff response", risk.RequiredStaffResponse));
            __b.AddContent(23, DlRow("Escalation", risk.Escalation));
            __b.AddContent(24, DlRow("Source", risk.Source));
            __b.AddContent(25, DlRow("Review", Day(risk.ReviewDate)));
            __b.CloseElement();
            __b.CloseElement();
            // Delete is offered only while more than one risk exists, so the last risk cannot be
            // removed from here. Each foreach iteration has its own risk variable, so every row's
            // lambdas edit or delete their own risk.
            __b.AddContent(26, RowActs(write, nm, () => RiskForm(risk), r.Risks.Count > 1 ? () => OnboardingApi.DeleteOnboardingRiskAsync(Api, ClientId, risk.Id) : null));
            __b.CloseElement();
        }
        __b.CloseElement();
        __b.CloseElement();
    };

    /// <summary>
    /// Built once and shared by every yes/no choice in these forms. The label falls back to "Not
    /// known" when OnboardingRules.YesNo returns null.
    /// </summary>
    private static readonly IReadOnlyList<(string Value, string Label)> YesNoOptions =
        OnboardingForm.Options<YesNoUnknown>(v => OnboardingRules.YesNo(v) ?? "Not known");

    /// <summary>
    /// o is read from R.Safety when the form is built, so Values holds the section as it stood at
    /// that moment.
    /// </summary>
    private OnboardingForm PositiveForm() { var o = R.Safety; return new()
    {
        Title = "Person-support through distress or crisis",
        Kicker = "Safety",
        Fields =
        [
            new("distress", "How the person shows increasing distress", OnboardingFieldKind.Area),
            new("helps", "Early responses that have helped in the past", OnboardingFieldKind.Area),
            new("avoid", "Approaches that should be avoided", OnboardingFieldKind.Area),
            new("ask", "When staff should ask for extra support", OnboardingFieldKind.Area),
            new("emergency", "When staff should call on-call or emergency support", OnboardingFieldKind.Area)
        ],
        Values = new()
        {
            ["distress"] = o.DistressSigns,
            ["helps"] = o.SupportsThatHelp,
            ["avoid"] = o.SupportsToAvoid,
            ["ask"] = o.AskForSupportWhen,
            ["emergency"] = o.EmergencyContact
        },
        Save = f => SaveSafetyAsync(s =>
        {
            // Each key written back is one of the keys in Fields and Values above.
            s.DistressSigns = f.Text("distress");
            s.SupportsThatHelp = f.Text("helps");
            s.SupportsToAvoid = f.Text("avoid");
            s.AskForSupportWhen = f.Text("ask");
            s.EmergencyContact = f.Text("emergency");
        })
    }; }

    /// <summary>
    /// Choices are stored in Values as the enum's ToString text, and read back through f.Choice.
    /// </summary>
    private OnboardingForm FireForm() { var o = R.Safety; return new()
    {
        Title = "Fire, evacuation and emergency safety",
        Kicker = "Safety",
        Fields =
        [
            new("drills", "Takes part in fire drills", OnboardingFieldKind.Choice, Options: YesNoOptions),
            new("involvement", "What the person does during a drill", OnboardingFieldKind.Area),
            new("confidence", "What provides staff confidence", OnboardingFieldKind.Area),
            new("decisions", "The person's decision-making in a fire or emergency", OnboardingFieldKind.Area),
            new("decisionsStatus", "Status", OnboardingFieldKind.Choice, Options: OnboardingForm.Options<OnboardingHealthInfoStatus>(s => OnboardingRules.HealthInfoWord(s))),
            new("practice", "Practice staff use during a drill", OnboardingFieldKind.Area),
            new("real", "Response needed during a real evacuation", OnboardingFieldKind.Area),
            new("support", "More time, guided movement or other support needed", OnboardingFieldKind.Area),
            new("response", "Key safety response staff must follow", OnboardingFieldKind.Area),
            new("withhold", "Approaches to withhold during a drill", OnboardingFieldKind.Area),
            new("moveAway", "Instruction for moving away from an incident", OnboardingFieldKind.Area),
            new("wheelchair", "Wheelchair user", OnboardingFieldKind.Tick),
            new("bedBound", "Bed-bound", OnboardingFieldKind.Tick),
            new("noStairs", "Cannot use stairs", OnboardingFieldKind.Tick),
            new("noLift", "Cannot use a lift", OnboardingFieldKind.Tick),
            new("special", "Special evacuation equipment", OnboardingFieldKind.Tick),
            new("equipment", "Equipment or support needed for evacuation", OnboardingFieldKind.Area),
            new("alarm", "If the alarm sounds", OnboardingFieldKind.Area),
            new("deaf", "Deafened when the alarm goes off", OnboardingFieldKind.Choice, Options: YesNoOptions),
            new("night", "Sleeping arrangements for night evacuation", OnboardingFieldKind.Area),
            new("wake", "More time needed to wake before evacuation", OnboardingFieldKind.Text),
            new("dressing", "Dressing support needed during evacuation", OnboardingFieldKind.Text),
            new("extraTime", "Extra time needed to evacuate", OnboardingFieldKind.Text),
            new("peep", "PEEP active", OnboardingFieldKind.Choice, Options: YesNoOptions),
            new("peepLocation", "PEEP location", OnboardingFieldKind.Text),
            new("chair", "Evacuation chair or equipment location", OnboardingFieldKind.Text),
            new("trained", "Staff trained in its use", OnboardingFieldKind.Choice, Options: YesNoOptions),
            new("manual", "Manual handling note reviewed", OnboardingFieldKind.Choice, Options: YesNoOptions)
        ],
        // As the section shows them: the drill's involvement only for Yes, the staff confidence only for No.
        Shows = (f, x) => x.Key switch
        {
            "involvement" => f.Choice("drills", YesNoUnknown.Unknown) == YesNoUnknown.Yes,
            "confidence" => f.Choice("drills", YesNoUnknown.Unknown) == YesNoUnknown.No,
            _ => true
        },
        Values = new()
        {
            ["drills"] = o.TakesPartInFireDrills.ToString(),
            ["involvement"] = o.FireDrillInvolvement,
            ["confidence"] = o.FireConfidenceProvision,
            ["decisions"] = o.FireEmergencyDecisionMaking,
            ["decisionsStatus"] = o.FireEmergencyStatus?.ToString(),
            ["practice"] = o.DrillPracticeNotes,
            ["real"] = o.RealEvacuationResponse,
            ["support"] = o.EvacuationSupport,
            ["response"] = o.StaffSafetyResponse,
            ["withhold"] = o.DrillWithholdApproaches,
            ["moveAway"] = o.MoveAwayInstruction,
            ["wheelchair"] = OnboardingForm.Flag(o.WheelchairUser),
            ["bedBound"] = OnboardingForm.Flag(o.BedBound),
            ["noStairs"] = OnboardingForm.Flag(o.NoStairs),
            ["noLift"] = OnboardingForm.Flag(o.NoLift),
            ["special"] = OnboardingForm.Flag(o.SpecialEvacuationEquipment),
            ["equipment"] = o.EvacuationEquipmentSupport,
            ["alarm"] = o.HearingLossEvacuationInstruction,
            ["deaf"] = o.DeafWhenAlarmGoesOff.ToString(),
            ["night"] = o.NightEvacuationArrangements,
            ["wake"] = o.ExtraTimeToWakeRequired,
            ["dressing"] = o.DressingAssistanceRequired,
            ["extraTime"] = o.ExtraEvacuationTimeRequired,
            ["peep"] = o.PeepActive.ToString(),
            ["peepLocation"] = o.PeepLocation,
            ["chair"] = o.EvacuationChairLocation,
            ["trained"] = o.StaffTrainedInEquipmentUse.ToString(),
            ["manual"] = o.ManualHandlingNoteReviewed.ToString()
        },
        Save = f => SaveSafetyAsync(s =>
        {
            // Falls back to Unknown when the drills choice is not set.
            s.TakesPartInFireDrills = f.Choice("drills", YesNoUnknown.Unknown);
            // Save does not consult Shows, so involvement and confidence are written whatever the
            // drills choice is.
            s.FireDrillInvolvement = f.Text("involvement");
            s.FireConfidenceProvision = f.Text("confidence");
            s.FireEmergencyDecisionMaking = f.Text("decisions");
            // The status is nullable: a null status gives a null form value, and MaybeChoice reads
            // it back into the nullable property.
            s.FireEmergencyStatus = f.MaybeChoice<OnboardingHealthInfoStatus>("decisionsStatus");
            s.DrillPracticeNotes = f.Text("practice");
            s.RealEvacuationResponse = f.Text("real");
            s.EvacuationSupport = f.Text("support");
            s.StaffSafetyResponse = f.Text("response");
            s.DrillWithholdApproaches = f.Text("withhold");
            s.MoveAwayInstruction = f.Text("moveAway");
            // Ticks go out through OnboardingForm.Flag and come back through f.Tick.
            s.WheelchairUser = f.Tick("wheelchair");
            s.BedBound = f.Tick("bedBound");
            s.NoStairs = f.Tick("noStairs");
            s.NoLift = f.Tick("noLift");
            s.SpecialEvacuationEquipment = f.Tick("special");
            s.EvacuationEquipmentSupport = f.Text("equipment");
            s.HearingLossEvacuationInstruction = f.Text("alarm");
            s.DeafWhenAlarmGoesOff = f.Choice("deaf", YesNoUnknown.Unknown);
            s.NightEvacuationArrangements = f.Text("night");
            s.ExtraTimeToWakeRequired = f.Text("wake");
            s.DressingAssistanceRequired = f.Text("dressing");
            s.ExtraEvacuationTimeRequired = f.Text("extraTime");
            s.PeepActive = f.Choice("peep", YesNoUnknown.Unknown);
            s.PeepLocation = f.Text("peepLocation");
            s.EvacuationChairLocation = f.Text("chair");
            s.StaffTrainedInEquipmentUse = f.Choice("trained", YesNoUnknown.Unknown);
            s.ManualHandlingNoteReviewed = f.Choice("manual", YesNoUnknown.Unknown);
        })
    }; }

    /// <summary>
    /// The completion date goes out as OnboardingForm.Iso text and comes back through f.Date.
    /// </summary>
    private OnboardingForm OtherPracticesForm() { var o = R.Safety; return new()
    {
        Title = "Other restrictive practices",
        Kicker = "Safety",
        Fields =
        [
            new("practices", "Other restrictive practices", OnboardingFieldKind.Area),
            new("review", "Rights review", OnboardingFieldKind.Choice, Options: YesNoOptions),
            new("reviewOn", "Rights review completed on", OnboardingFieldKind.Date)
        ],
        Values = new()
        {
            ["practices"] = o.OtherRestrictivePractices,
            ["review"] = o.RestrictiveRightsReviewRequired.ToString(),
            ["reviewOn"] = OnboardingForm.Iso(o.RestrictiveRightsReviewCompletedDate)
        },
        Save = f => SaveSafetyAsync(s =>
        {
            s.OtherRestrictivePractices = f.Text("practices");
            s.RestrictiveRightsReviewRequired = f.Choice("review", YesNoUnknown.Unknown);
            // Stored through f.Date whatever the review choice, since Save does not check the
            // review field.
            s.RestrictiveRightsReviewCompletedDate = f.Date("reviewOn");
        })
    }; }

    /// <summary>
    /// Saves the record with its safety section changed: the section is copied from R first, so
    /// the card shows the old values until the saved record comes back, and the other two cards'
    /// fields go back unchanged.
    /// </summary>
    private Task SaveSafetyAsync(Action<OnboardingSafetyDto> change)
    {
        // RecordRequest builds the request from R. The safety section is then replaced by a JSON
        // round-trip copy, so change edits a new object and not R.Safety. R.Safety must be
        // non-null: null would deserialize to null and change would be handed null.
        var r = OnboardingRules.RecordRequest(R);
        r.Safety = System.Text.Json.JsonSerializer.Deserialize<OnboardingSafetyDto>(
            System.Text.Json.JsonSerializer.Serialize(R.Safety))!;
        // The form's edits land only on the copy in the request.
        change(r.Safety);
        // The save task is returned unawaited; the form's Save caller awaits it.
        return OnboardingApi.SaveOnboardingRecordAsync(Api, ClientId, r);
    }
}
