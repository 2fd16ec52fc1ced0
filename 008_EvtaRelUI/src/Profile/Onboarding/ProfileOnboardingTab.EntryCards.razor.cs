/*
 * Builds the Blazor render trees for the onboarding tab's cards: document checklist and entry
 * readiness, people and consent, the person's profile, health and medication, and safety. Each
 * section method returns a RenderFragment closure over one OnboardingRecordDto and reads the
 * record at render time. Most sections compute editability once via OnboardingRules.CanChange with
 * a section key and CanManage, then reuse it for every card. When editable, card headers receive
 * form-opening delegates, row actions receive edit and delete delegates that call OnboardingApi
 * with Api and ClientId, and document statuses become selects that call SetDocumentAsync. When not
 * editable, the same data renders read-only.
 */
using System;
using System.Linq;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Onboarding;

public partial class ProfileOnboardingTab : IDisposable
{
    /// <summary>
    /// Renders three cards: the grouped document checklist, the outstanding-information list and
    /// the entry readiness decision. All three share one editability result computed under the
    /// "documents" key.
    /// </summary>
    RenderFragment DocumentsSection(OnboardingRecordDto r) => builder =>
    {
        // Computed once, before any markup, so the status selects, the add and row actions, and
        // the decision form all follow the same permission for this render.
        var editable = OnboardingRules.CanChange(r, "documents", CanManage);
        builder.OpenElement(255, "section");
        builder.AddAttribute(256, "class", "pcard");
        // The header count comes from OnboardingRules.OutstandingDocuments(r), not from the
        // checklist length, so it reflects only the documents the rules count as outstanding.
        builder.AddContent(257, Head("Required documents and entry readiness", OnboardingRules.OutstandingDocuments(r)));
        builder.AddMarkupContent(259, "<p class=\"onb-lede\">This checklist decides whether the person can safely and appropriately enter the service. Staff do not clinically assess or verify health treatment.</p>");
        // Groups appear in the order OnboardingRules.DocumentGroups lists them. A checklist entry
        // whose group is not in that list is never rendered, because only listed groups are
        // visited.
        foreach (var group in OnboardingRules.DocumentGroups)
        {
            // Each group rescans the whole checklist and sorts by the enum's numeric value. For
            // example, two documents with values 3 and 1 in the same group render 1 first,
            // whatever their order in DocumentChecklist.
            var docs = r.DocumentChecklist.Where(d => OnboardingRules.DocumentGroup(d.DocumentType) == group).OrderBy(d => (int)d.DocumentType).ToList();
            // An empty group emits neither its h3 heading nor its stack div, so no bare headings
            // appear.
            if (docs.Count == 0) { continue; }
            builder.OpenElement(260, "h3");
            builder.AddAttribute(261, "class", "onb-sub");
            builder.AddContent(262, group);
            builder.CloseElement();
            // Document rows carry no key, so Blazor's diff matches them by position within this
            // loop's repeated sequence numbers.
            builder.OpenElement(264, "div");
            builder.AddAttribute(265, "class", "stack");
            foreach (var doc in docs)
            {
                builder.OpenElement(266, "div");
                builder.AddAttribute(267, "class", "prow prow-top");
                // Blazor omits an attribute whose value is null, so only rows still in the
                // Required status get a data-edge attribute at all.
                builder.AddAttribute(268, "data-edge", doc.Status == OnboardingDocumentReceiptStatus.Required ? "error" : null);
                builder.OpenElement(269, "span");
                builder.AddAttribute(270, "class", "prow-text");
                builder.OpenElement(271, "span");
                builder.AddAttribute(272, "class", "prow-name");
                builder.AddContent(273, OnboardingRules.DocumentWord(doc.DocumentType));
                builder.CloseElement();
                if (OnboardingRules.DocumentHint(doc.DocumentType) is { } hint)
                {
                    builder.OpenElement(274, "span");
                    builder.AddAttribute(275, "class", "prow-gloss");
                    builder.AddContent(276, hint);
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (editable)
                {
                    builder.OpenElement(277, "select");
                    builder.AddAttribute(278, "class", "onb-pick");
                    builder.AddAttribute(279, "aria-label", OnboardingRules.DocumentWord(doc.DocumentType) + ": status");
                    // The select's value and each option's value both use the enum name from
                    // ToString, so the current status preselects its matching option.
                    builder.AddAttribute(280, "value", doc.Status.ToString());
                    // The lambda captures this iteration's doc, so each select updates its own
                    // document. e.Value arrives as the chosen option's string, which is an enum
                    // name, and is passed unparsed to SetDocumentAsync.
                    builder.AddAttribute(281, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetDocumentAsync(doc, e.Value)));
                    // Enum.GetValues returns every defined status in numeric order, so the select
                    // offers all statuses, including Required, with ReceiptWord supplying the
                    // visible label.
                    foreach (var option in Enum.GetValues<OnboardingDocumentReceiptStatus>())
                    {
                        builder.OpenElement(282, "option");
                        builder.AddAttribute(283, "value", option.ToString());
                        builder.AddContent(284, OnboardingRules.ReceiptWord(option));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    // In read-only mode the status becomes a tag. It is toned "warn" only for
                    // Required, matching the error edge set on the row above, and "muted" for
                    // every other status.
                    builder.OpenElement(285, "span");
                    builder.AddAttribute(286, "class", "ptag");
                    builder.AddAttribute(287, "data-tone", doc.Status == OnboardingDocumentReceiptStatus.Required ? "warn" : "muted");
                    builder.AddContent(288, OnboardingRules.ReceiptWord(doc.Status));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(289, "section");
        builder.AddAttribute(290, "class", "pcard");
        // Passing null as the form argument opens OutstandingForm for a new item, while each row
        // passes its own item for editing. When not editable, null replaces the add delegate.
        builder.AddContent(291, Head("Outstanding information and interim controls", r.OutstandingItems.Count, null, editable ? (() => OutstandingForm(null)) : null, "Add outstanding information"));
        // An empty list renders a fixed "None recorded" placeholder instead of an empty stack.
        if (r.OutstandingItems.Count == 0)
        {
            builder.AddMarkupContent(292, "<span class=\"pempty pempty-c\">None recorded</span>");
        }
        else
        {
            builder.OpenElement(293, "div");
            builder.AddAttribute(294, "class", "stack");
            foreach (var item in r.OutstandingItems)
            {
                builder.OpenElement(295, "div");
                builder.AddAttribute(296, "class", "prow prow-top");
                builder.OpenElement(297, "span");
                builder.AddAttribute(298, "class", "prow-text");
                builder.OpenElement(299, "span");
                builder.AddAttribute(300, "class", "prow-name-row");
                builder.OpenElement(301, "span");
                builder.AddAttribute(302, "class", "prow-name");
                builder.AddContent(303, item.Description);
                builder.CloseElement();
                // The warning tag is added only for items flagged WouldDelayEntry, inside the name
                // row so it sits beside the description.
                if (item.WouldDelayEntry) { builder.AddMarkupContent(304, "<span class=\"ptag\" data-tone=\"warn\">Would delay entry</span>"); }
                builder.CloseElement();
                builder.OpenElement(306, "span");
                builder.AddAttribute(307, "class", "prow-meta");
                // One meta line is built from three labelled parts: requested from, owner and the
                // due date formatted through Day.
                builder.AddContent(308, Join(Pre("Requested from", item.RequestedFrom), Pre("Owner", item.Owner), Pre("Due", Day(item.DueDate))));
                builder.CloseElement();
                // Blank or whitespace-only interim instructions are skipped, so no empty gloss
                // span is emitted.
                if (!string.IsNullOrWhiteSpace(item.InterimInstruction))
                {
                    builder.OpenElement(309, "span");
                    builder.AddAttribute(310, "class", "prow-gloss");
                    builder.AddContent(311, item.InterimInstruction);
                    builder.CloseElement();
                }
                builder.CloseElement();
                // RowActs gets the editability flag, the description as a label, an edit delegate
                // and a delete delegate. The delete calls the API with ClientId and this item's
                // Id, captured per iteration.
                builder.AddContent(313, RowActs(editable, item.Description, () => OutstandingForm(item), () => OnboardingApi.DeleteOnboardingOutstandingItemAsync(Api, ClientId, item.Id)));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(314, "section");
        builder.AddAttribute(315, "class", "pcard");
        // The decision card has no count. DecisionForm is passed as a method group only when
        // editable.
        builder.AddContent(316, Head("Entry readiness decision", null, editable ? DecisionForm : null));
        builder.OpenElement(318, "div");
        builder.AddAttribute(319, "class", "onb-ff");
        // NotStarted is passed as a null value rather than a decision word, so an unstarted
        // decision is treated like an unanswered field.
        builder.AddContent(320, Field("Are all essential entry requirements met?", r.EntryDecisionStatus == OnboardingEntryDecisionStatus.NotStarted ? null : OnboardingRules.DecisionWord(r.EntryDecisionStatus)));
        // The third argument is the explanatory text shown with the date.
        builder.AddContent(322, Field("Entry decision date", Day(r.EntryDecisionDate), "The proposed move-in date, and the reviews count from it."));
        builder.AddContent(324, Field("Reason for decision", r.DecisionReason));
        // The delay requirements field appears only for EntryDelayed, and the interim controls
        // field on the next line only for ConditionalEntry. At most one of them renders for any
        // status.
        if (r.EntryDecisionStatus == OnboardingEntryDecisionStatus.EntryDelayed) { builder.AddContent(325, Field("What must be completed first", r.DelayRequirements)); }
        if (r.EntryDecisionStatus == OnboardingEntryDecisionStatus.ConditionalEntry) { builder.AddContent(326, Field("Interim controls approved", r.ConditionalControls)); }
        builder.AddContent(327, Field("Decided by", r.DecisionMadeByName));
        // False maps to null, not to a "No" string, so an unconfirmed flag renders like an
        // unanswered field.
        builder.AddContent(329, Field("No entry until ready", r.ConfirmedNoEntryUntilReady ? "Confirmed" : null));
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Renders the people-and-services list and the consent card. Both share editability computed
    /// under the "consent" key.
    /// </summary>
    RenderFragment ConsentSection(OnboardingRecordDto r) => builder =>
    {
        var editable = OnboardingRules.CanChange(r, "consent", CanManage);
        builder.OpenElement(330, "section");
        builder.AddAttribute(331, "class", "pcard");
        // As with outstanding items, KeyPersonForm(null) is the add path and KeyPersonForm(person)
        // the edit path. The add delegate is dropped when not editable.
        builder.AddContent(332, Head("People and services involved", r.KeyPeople.Count, null, editable ? (() => KeyPersonForm(null)) : null, "Add a person or service"));
        if (r.KeyPeople.Count == 0)
        {
            builder.AddMarkupContent(333, "<span class=\"pempty pempty-c\">None recorded</span>");
        }
        else
        {
            // Split divides the people into two sequences laid out side by side in the bc2
            // container. Both columns always get a stack div, even if one of them is empty.
            var (left, right) = Split(r.KeyPeople);
            builder.OpenElement(334, "div");
            builder.AddAttribute(335, "class", "bc2");
            foreach (var column in new[] { left, right })
            {
                builder.OpenElement(336, "div");
                builder.AddAttribute(337, "class", "stack");
                foreach (var person in column)
                {
                    builder.OpenElement(338, "div");
                    builder.AddAttribute(339, "class", "prow prow-top");
                    builder.OpenElement(340, "span");
                    builder.AddAttribute(341, "class", "prow-text");
                    builder.OpenElement(342, "span");
                    builder.AddAttribute(343, "class", "prow-name-row");
                    builder.OpenElement(344, "span");
                    builder.AddAttribute(345, "class", "prow-name");
                    builder.AddContent(346, person.Name);
                    builder.CloseElement();
                    builder.OpenElement(347, "span");
                    builder.AddAttribute(348, "class", "pbadge");
                    builder.AddAttribute(349, "data-tone", "cat");
                    // RoleWord turns the role enum into the badge text, toned "cat", placed in the
                    // same name row as the person's name.
                    builder.AddContent(350, OnboardingRules.RoleWord(person.Role));
                    builder.CloseElement();
                    builder.CloseElement();
                    // Contact details, authority or consent, and when staff make contact are each
                    // emitted only when non-blank. The last two add a fixed label as separate
                    // content before the value.
                    if (!string.IsNullOrWhiteSpace(person.ContactDetails))
                    {
                        builder.OpenElement(351, "span");
                        builder.AddAttribute(352, "class", "prow-meta");
                        builder.AddContent(353, person.ContactDetails);
                        builder.CloseElement();
                    }
                    if (!string.IsNullOrWhiteSpace(person.AuthorityConsent))
                    {
                        builder.OpenElement(354, "span");
                        builder.AddAttribute(355, "class", "prow-gloss");
                        builder.AddContent(356, "Authority or consent: ");
                        builder.AddContent(357, person.AuthorityConsent);
                        builder.CloseElement();
                    }
                    if (!string.IsNullOrWhiteSpace(person.WhenStaffContact))
                    {
                        builder.OpenElement(358, "span");
                        builder.AddAttribute(359, "class", "prow-gloss");
                        builder.AddContent(360, "When staff contact them: ");
                        builder.AddContent(361, person.WhenStaffContact);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    // The delete delegate targets this person's Id under ClientId, and the
                    // person's name labels the row actions.
                    builder.AddContent(363, RowActs(editable, person.Name, () => KeyPersonForm(person), () => OnboardingApi.DeleteOnboardingKeyPersonAsync(Api, ClientId, person.Id)));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(364, "section");
        builder.AddAttribute(365, "class", "pcard");
        // The consent card shows four free-text fields from the record itself, not from a nested
        // object. ConsentForm is offered only when editable.
        builder.AddContent(366, Head("Consent and decision-making", null, editable ? ConsentForm : null));
        builder.OpenElement(368, "div");
        builder.AddAttribute(369, "class", "onb-ff");
        builder.AddContent(370, Field("How the person is supported to understand and make decisions", r.DecisionSupportDescription));
        builder.AddContent(372, Field("Decisions another authorised person can make", r.AuthorisedDecisions));
        builder.AddContent(374, Field("Who information may be shared with", r.InfoSharingWith));
        builder.AddContent(376, Field("Contact or information restrictions", r.ContactRestrictions));
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Renders the single "About the person" card. Editability is checked inline under the "person"
    /// key because only this one header needs it.
    /// </summary>
    RenderFragment PersonSection(OnboardingRecordDto r) => builder =>
    {
        // r.AboutPerson is dereferenced without a check, so the record must carry a non-null
        // AboutPerson or rendering throws.
        var person = r.AboutPerson;
        builder.OpenElement(377, "section");
        builder.AddAttribute(378, "class", "pcard");
        builder.AddContent(379, Head("About the person", null, OnboardingRules.CanChange(r, "person", CanManage) ? AboutForm : null));
        builder.OpenElement(381, "div");
        builder.AddAttribute(382, "class", "onb-ff");
        // Only the first two fields get a provenance line, built by SourceLine from the source,
        // the source date and the InfoWord text for that field's status.
        builder.AddContent(383, Field("What is important to the person", person.WhatIsImportant, SourceLine(person.WhatIsImportantSource, person.WhatIsImportantSourceDate, OnboardingRules.InfoWord(person.WhatIsImportantStatus))));
        builder.AddContent(385, Field("Strengths, skills and what the person does independently", person.Strengths, SourceLine(person.StrengthsSource, person.StrengthsSourceDate, OnboardingRules.InfoWord(person.StrengthsStatus))));
        builder.AddContent(387, Field("Likes, interests and favourite things", person.Likes));
        builder.AddContent(389, Field("Dislikes and things to avoid", person.Dislikes));
        builder.AddContent(391, Field("Culture, faith, identity and customs", person.CultureFaithIdentity));
        builder.AddContent(393, Field("How staff can build trust and rapport", person.BuildingTrustRapport));
        builder.AddContent(395, Field("How the person communicates, and the processing time they need", person.HowCommunicates));
        builder.AddContent(397, Field("How the person shows choice, refusal, pain or distress", person.HowExpressesChoice));
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Renders the health, medication support and health checks cards, all under the "health"
    /// editability key.
    /// </summary>
    RenderFragment HealthSection(OnboardingRecordDto r) => builder =>
    {
        var editable = OnboardingRules.CanChange(r, "health", CanManage);
        // r.Health is used without a null check, so the record must supply it.
        var health = r.Health;
        builder.OpenElement(398, "section");
        builder.AddAttribute(399, "class", "pcard");
        builder.AddContent(400, Head("Health and medication information", null, editable ? HealthForm : null));
        builder.AddMarkupContent(402, "<p class=\"onb-lede\">Staff record health information supplied by the person, their representatives, the GP, the pharmacy or other health professionals. Staff do not decide treatment or clinical thresholds unless an appropriate health professional has documented them. Allergies are on the Health tab.</p>");
        builder.OpenElement(403, "div");
        builder.AddAttribute(404, "class", "onb-ff");
        builder.AddContent(405, Field("GP and practice details", health.GpPracticeDetails));
        builder.AddContent(407, Field("Current pharmacy and medication supply arrangements", health.PharmacyArrangements));
        // Diagnoses use HealthInfoWord rather than the InfoWord used in the person section, so
        // their status wording comes from a separate mapping.
        builder.AddContent(409, Field("Known diagnoses and health conditions", health.KnownDiagnoses, SourceLine(health.DiagnosesSource, health.DiagnosesSourceDate, OnboardingRules.HealthInfoWord(health.DiagnosesStatus))));
        builder.AddContent(411, Field("How the person shows pain, illness or deterioration", health.PainIllnessSigns));
        builder.AddContent(413, Field("When staff seek health advice or emergency help", health.EmergencyThresholds));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(414, "section");
        builder.AddAttribute(415, "class", "pcard");
        builder.AddContent(416, Head("Medication support", null, editable ? MedicationForm : null));
        builder.OpenElement(418, "div");
        builder.AddAttribute(419, "class", "onb-ff");
        builder.AddContent(420, Field("Level of medication support", health.MedicationSupportLevel));
        builder.AddContent(422, Field("Medication storage and access arrangements", health.MedicationStorage));
        builder.AddContent(424, Field("Medication observations staff are instructed to record", health.MedicationObservations));
        builder.AddContent(426, Field("Who staff contact for medication queries", health.MedicationQueryContact));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(427, "section");
        builder.AddAttribute(428, "class", "pcard");
        // HealthCheckForm(null) adds a check, and HealthCheckForm(check) edits one. The count is
        // the number of recorded checks.
        builder.AddContent(429, Head("Health checks and monitoring", r.HealthChecks.Count, null, editable ? (() => HealthCheckForm(null)) : null, "Add a health check"));
        if (r.HealthChecks.Count == 0)
        {
            builder.AddMarkupContent(430, "<span class=\"pempty pempty-c\">None recorded</span>");
        }
        else
        {
            // The same two-column Split layout as key people, with each column rendering its own
            // stack.
            var (left, right) = Split(r.HealthChecks);
            builder.OpenElement(431, "div");
            builder.AddAttribute(432, "class", "bc2");
            foreach (var column in new[] { left, right })
            {
                builder.OpenElement(433, "div");
                builder.AddAttribute(434, "class", "stack");
                foreach (var check in column)
                {
                    // The display name is computed once and reused as the row heading and the
                    // RowActs label. OtherTypeName is handed to CheckTypeWord along with the check
                    // type.
                    var name = OnboardingRules.CheckTypeWord(check.CheckType, check.OtherTypeName);
                    builder.OpenElement(435, "div");
                    builder.AddAttribute(436, "class", "prow prow-top");
                    builder.OpenElement(437, "span");
                    builder.AddAttribute(438, "class", "prow-text");
                    builder.OpenElement(439, "span");
                    builder.AddAttribute(440, "class", "prow-name-row");
                    builder.OpenElement(441, "span");
                    builder.AddAttribute(442, "class", "prow-name");
                    builder.AddContent(443, name);
                    builder.CloseElement();
                    // The "Used in My Plan" tag is added only for checks flagged UseInMyPlan.
                    if (check.UseInMyPlan) { builder.AddMarkupContent(444, "<span class=\"ptag\">Used in My Plan</span>"); }
                    builder.CloseElement();
                    builder.OpenElement(446, "span");
                    builder.AddAttribute(447, "class", "prow-meta");
                    // The first meta line combines the contact name, phone and location.
                    builder.AddContent(448, Join(check.Name, check.Phone, check.Location));
                    builder.CloseElement();
                    builder.OpenElement(450, "span");
                    builder.AddAttribute(451, "class", "prow-meta");
                    // The second meta line combines frequency, last completed and next due, with
                    // the dates formatted by Day.
                    builder.AddContent(452, Join(Pre("Frequency", OnboardingRules.FrequencyWord(check.Frequency)), Pre("Last", Day(check.LastCompleted)), Pre("Next due", Day(check.NextDue))));
                    builder.CloseElement();
                    if (!string.IsNullOrWhiteSpace(check.StaffSupportRequired))
                    {
                        builder.OpenElement(453, "span");
                        builder.AddAttribute(454, "class", "prow-gloss");
                        builder.AddContent(455, "Staff support: ");
                        builder.AddContent(456, check.StaffSupportRequired);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    // Deletes by this check's Id under ClientId. The lambda captures the current
                    // check, not a shared variable.
                    builder.AddContent(458, RowActs(editable, name, () => HealthCheckForm(check), () => OnboardingApi.DeleteOnboardingHealthCheckAsync(Api, ClientId, check.Id)));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Renders three safety cards: distress support, fire and evacuation, and other restrictive
    /// practices. Each header gets its own form delegate when editable.
    /// </summary>
    RenderFragment SafetySection(OnboardingRecordDto r) => builder =>
    {
        // This call passes the OnboardingRules.Safety constant where the other sections pass
        // string literals. Whatever CanChange does with the key decides all three safety cards.
        var editable = OnboardingRules.CanChange(r, OnboardingRules.Safety, CanManage);
        // r.Safety is dereferenced directly, so it must be non-null.
        var safety = r.Safety;
        builder.OpenElement(459, "section");
        builder.AddAttribute(460, "class", "pcard");
        builder.AddContent(461, Head("Person-support through distress or crisis", null, editable ? PositiveForm : null));
        builder.OpenElement(462, "div");
        builder.AddAttribute(463, "class", "onb-ff");
        builder.AddContent(464, Field("How the person shows increasing distress", safety.DistressSigns));
        builder.AddContent(465, Field("Early responses that have helped in the past", safety.SupportsThatHelp));
        builder.AddContent(466, Field("Approaches that should be avoided", safety.SupportsToAvoid));
        builder.AddContent(467, Field("When staff should ask for extra support", safety.AskForSupportWhen));
        builder.AddContent(468, Field("When staff should call on-call or emergency support", safety.EmergencyContact));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(469, "section");
        builder.AddAttribute(470, "class", "pcard");
        builder.AddContent(471, Head("Fire, evacuation and emergency safety", null, editable ? FireForm : null));
        builder.OpenElement(472, "div");
        builder.AddAttribute(473, "class", "onb-ff");
        // Yes/no values go through DlRow, which renders nothing when YesNo returns blank text.
        builder.AddContent(474, DlRow("Takes part in fire drills", OnboardingRules.YesNo(safety.TakesPartInFireDrills)));
        // Only Yes shows drill involvement and only No shows the confidence field, so an Unknown
        // answer shows neither follow-up.
        if (safety.TakesPartInFireDrills == YesNoUnknown.Yes) { builder.AddContent(475, Field("What the person does during a drill", safety.FireDrillInvolvement)); }
        if (safety.TakesPartInFireDrills == YesNoUnknown.No) { builder.AddContent(476, Field("What provides staff confidence", safety.FireConfidenceProvision)); }
        // The third argument is a status word from HealthInfoWord for FireEmergencyStatus,
        // rendered alongside the decision-making text.
        builder.AddContent(477, Field("The person's decision-making in a fire or emergency", safety.FireEmergencyDecisionMaking, OnboardingRules.HealthInfoWord(safety.FireEmergencyStatus)));
        builder.AddContent(478, Field("Practice staff use during a drill", safety.DrillPracticeNotes));
        builder.AddContent(479, Field("Response needed during a real evacuation", safety.RealEvacuationResponse));
        builder.AddContent(480, Field("More time, guided movement or other support needed", safety.EvacuationSupport));
        builder.AddContent(481, Field("Key safety response staff must follow", safety.StaffSafetyResponse));
        builder.AddContent(482, Field("Approaches to withhold during a drill", safety.DrillWithholdApproaches));
        builder.AddContent(483, Field("Instruction for moving away from an incident", safety.MoveAwayInstruction));
        // The label is null unless at least one of the five mobility flags is set. For example,
        // with only WheelchairUser set, the label appears and SafetyMeasures.Join supplies the
        // value from that flag.
        builder.AddContent(484, Field(SafetyMeasures.Any(safety.WheelchairUser, safety.BedBound, safety.NoStairs, safety.NoLift, safety.SpecialEvacuationEquipment) ? "Mobility and evacuation assistance needed" : null,
            SafetyMeasures.Join(safety.WheelchairUser, safety.BedBound, safety.NoStairs, safety.NoLift, safety.SpecialEvacuationEquipment)));
        builder.AddContent(485, Field("Equipment or support needed for evacuation", safety.EvacuationEquipmentSupport));
        builder.AddContent(486, Field("If the alarm sounds", safety.HearingLossEvacuationInstruction));
        builder.AddContent(487, DlRow("Deafened when the alarm goes off", OnboardingRules.YesNo(safety.DeafWhenAlarmGoesOff)));
        builder.AddContent(488, Field("Sleeping arrangements for night evacuation", safety.NightEvacuationArrangements));
        builder.AddContent(489, Field("More time needed to wake before evacuation", safety.ExtraTimeToWakeRequired));
        builder.AddContent(490, Field("Dressing support needed during evacuation", safety.DressingAssistanceRequired));
        builder.AddContent(491, Field("Extra time needed to evacuate", safety.ExtraEvacuationTimeRequired));
        // The PEEP flag, its location, the equipment location and the staff-training flag render
        // as separate rows, each shown or hidden on its own value.
        builder.AddContent(492, DlRow("PEEP active", OnboardingRules.YesNo(safety.PeepActive)));
        builder.AddContent(493, Field("PEEP location", safety.PeepLocation));
        builder.AddContent(494, Field("Evacuation chair or equipment location", safety.EvacuationChairLocation));
        builder.AddContent(495, DlRow("Staff trained in its use", OnboardingRules.YesNo(safety.StaffTrainedInEquipmentUse)));
        builder.AddContent(496, DlRow("Manual handling note reviewed", OnboardingRules.YesNo(safety.ManualHandlingNoteReviewed)));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(497, "section");
        builder.AddAttribute(498, "class", "pcard");
        builder.AddContent(499, Head("Other restrictive practices", null, editable ? OtherPracticesForm : null));
        builder.OpenElement(500, "div");
        builder.AddAttribute(501, "class", "onb-ff");
        builder.AddContent(502, Field("Other restrictive practices", safety.OtherRestrictivePractices));
        // The rights review flag and its completion date are independent. A date can render even
        // when the flag row is hidden, and the flag can render without a date.
        builder.AddContent(503, DlRow("Rights review", OnboardingRules.YesNo(safety.RestrictiveRightsReviewRequired)));
        builder.AddContent(504, Field("Rights review completed on", Day(safety.RestrictiveRightsReviewCompletedDate)));
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Emits one dt/dd pair for a label and value. Its sequence numbers only need to be unique
    /// within this fragment, because AddContent with a RenderFragment opens its own region.
    /// </summary>
    RenderFragment DlRow(string label, string? value) => builder =>
    {
        // A null, empty or whitespace value returns before opening any element, so the row
        // vanishes entirely rather than showing an empty dd.
        if (string.IsNullOrWhiteSpace(value)) { return; }
        builder.OpenElement(494, "div");
        builder.OpenElement(495, "dt");
        builder.AddContent(496, label);
        builder.CloseElement();
        builder.OpenElement(497, "dd");
        builder.AddContent(498, value);
        builder.CloseElement();
        builder.CloseElement();
    };
}
