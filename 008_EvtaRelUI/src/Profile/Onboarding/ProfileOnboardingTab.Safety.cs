using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Onboarding;

/// <summary>The safety section's three forms. Each saves the whole safety section with the record.</summary>
public partial class ProfileOnboardingTab
{
    private static readonly IReadOnlyList<(string Value, string Label)> YesNoOptions =
        OnboardingForm.Options<YesNoUnknown>(v => OnboardingRules.YesNo(v) ?? "Not known");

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
            s.DistressSigns = f.Text("distress");
            s.SupportsThatHelp = f.Text("helps");
            s.SupportsToAvoid = f.Text("avoid");
            s.AskForSupportWhen = f.Text("ask");
            s.EmergencyContact = f.Text("emergency");
        })
    }; }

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
            s.TakesPartInFireDrills = f.Choice("drills", YesNoUnknown.Unknown);
            s.FireDrillInvolvement = f.Text("involvement");
            s.FireConfidenceProvision = f.Text("confidence");
            s.FireEmergencyDecisionMaking = f.Text("decisions");
            s.FireEmergencyStatus = f.MaybeChoice<OnboardingHealthInfoStatus>("decisionsStatus");
            s.DrillPracticeNotes = f.Text("practice");
            s.RealEvacuationResponse = f.Text("real");
            s.EvacuationSupport = f.Text("support");
            s.StaffSafetyResponse = f.Text("response");
            s.DrillWithholdApproaches = f.Text("withhold");
            s.MoveAwayInstruction = f.Text("moveAway");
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
        var r = OnboardingRules.RecordRequest(R);
        r.Safety = System.Text.Json.JsonSerializer.Deserialize<OnboardingSafetyDto>(
            System.Text.Json.JsonSerializer.Serialize(R.Safety))!;
        change(r.Safety);
        return OnboardingApi.SaveOnboardingRecordAsync(Api, ClientId, r);
    }
}
