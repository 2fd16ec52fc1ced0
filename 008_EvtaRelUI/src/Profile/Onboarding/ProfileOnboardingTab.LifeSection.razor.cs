/*
 * Renders the "life" part of an onboarding record as five card sections, A to E, by calling
 * RenderTreeBuilder directly instead of using Razor markup. A single flag from
 * OnboardingRules.CanChange controls every edit path: the header edit callbacks in all five
 * sections, the Add buttons in A and C, and the row actions in A, B and C. Free-text LifeProfile
 * values go through Field. Repeated rows (routine schedule, self-care areas, activities) go
 * through DlRow and RowActs. Each header gets an "Used in My Plan" tag from InPlan when the
 * matching section flag is set.
 */
using System;
using System.Linq;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Onboarding;

public partial class ProfileOnboardingTab
{
    /// <summary>
    /// The fragment closes over r and reads it only when Blazor runs the render. Sequence numbers
    /// are fixed literals in source order, and the diff depends on them, so any new frame needs its
    /// own unused number. Frames inside the loops reuse the same numbers on every pass and no key
    /// is set, so rows are matched to the previous render by position.
    /// </summary>
    private RenderFragment LifeSection(OnboardingRecordDto r) => __builder =>
    {
        // Computed once under the "life" key and reused by all five sections, so changing the
        // permission rule affects every edit path in one place.
        var changeable = OnboardingRules.CanChange(r, "life", CanManage);
        // LifeProfile is dereferenced without a null check here and in every section below, so the
        // record must always carry one.
        var life = r.LifeProfile;

        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "pcard");
        // When the record cannot be changed, null is passed in place of the edit callback. The
        // letter passed to LifeForm matches the section heading, and the same pattern repeats for
        // B to E.
        __builder.AddContent(2, Head("A. Typical day and weekly rhythm", null, changeable ? () => LifeForm("A") : null, null, null, InPlan(life.UseSectionAInMyPlan)));
        __builder.AddMarkupContent(3, "\n");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "onb-ff");
        __builder.AddContent(6, Field("Typical weekday", life.WeekdayRoutine));
        __builder.AddMarkupContent(7, "\n");
        __builder.AddContent(8, Field("Typical weekend", life.WeekendRoutine));
        __builder.AddMarkupContent(9, "\n");
        __builder.AddContent(10, Field("Important fixed routines", life.FixedRoutines));
        __builder.AddMarkupContent(11, "\n");
        __builder.AddContent(12, Field("How changes should be explained and supported", life.ChangeSupport));
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\n");
        __builder.OpenElement(14, "div");
        __builder.AddAttribute(15, "class", "onb-subhead");
        __builder.AddMarkupContent(16, "<h3 class=\"onb-sub\">Routine and support schedule</h3>\n<span class=\"pgap\"></span>");
        if (changeable)
        {
            __builder.OpenElement(17, "button");
            __builder.AddAttribute(18, "class", "padd");
            __builder.AddAttribute(19, "type", "button");
            __builder.AddAttribute(20, "aria-label", "Add a routine");
            // RoutineForm is called with no argument for a new entry; the row-level edit below
            // passes the existing row instead.
            __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(RoutineForm())));
            __builder.OpenComponent<DsStrokeIcon>(22);
            __builder.AddComponentParameter(23, "Kind", "plus");
            __builder.AddComponentParameter(24, "Size", "14px");
            __builder.CloseComponent();
            __builder.AddMarkupContent(25, "<span>Add</span>");
            __builder.CloseElement();
        }
        // Closes the subhead div before the list starts, so the list renders below the heading and
        // Add button instead of inside them.
        __builder.CloseElement();
        // An empty schedule shows a single placeholder in place of an empty stack container.
        if (r.RoutineSchedule.Count == 0)
        {
            __builder.AddMarkupContent(26, "<span class=\"pempty pempty-c\">None recorded</span>");
        }
        else
        {
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "stack");
            foreach (var row in r.RoutineSchedule)
            {
                // The ?? operator replaces only null, so an empty or whitespace TimeOfDay is shown
                // as it is and is not replaced by "Routine".
                var timeLabel = row.TimeOfDay ?? "Routine";
                __builder.OpenElement(29, "div");
                __builder.AddAttribute(30, "class", "prow prow-top");
                __builder.OpenElement(31, "span");
                __builder.AddAttribute(32, "class", "prow-text");
                __builder.OpenElement(33, "span");
                __builder.AddAttribute(34, "class", "prow-name-row");
                __builder.OpenElement(35, "span");
                __builder.AddAttribute(36, "class", "prow-name");
                __builder.AddContent(37, timeLabel);
                __builder.CloseElement();
                __builder.CloseElement();
                // The meta line is left out entirely when the text is null, empty or whitespace,
                // so no empty span is rendered.
                if (!string.IsNullOrWhiteSpace(row.WhatCurrentlyHappens))
                {
                    __builder.OpenElement(38, "span");
                    __builder.AddAttribute(39, "class", "prow-meta");
                    __builder.AddContent(40, row.WhatCurrentlyHappens);
                    __builder.CloseElement();
                }
                __builder.OpenElement(41, "dl");
                __builder.AddAttribute(42, "class", "onb-dl");
                __builder.AddContent(43, DlRow("What the person does", row.WhatPersonDoes));
                __builder.AddMarkupContent(44, "\n");
                __builder.AddContent(45, DlRow("Support required", row.SupportRequired));
                __builder.AddMarkupContent(46, "\n");
                __builder.AddContent(47, DlRow("Preferences and risks", row.PreferencesRisks));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(48, "\n");
                // The foreach variable is a fresh variable on each pass, so every edit and delete
                // lambda targets its own row's Id rather than the last row in the list. Routine
                // rows get both an edit form and a delete call through OnboardingApi.
                __builder.AddContent(49, RowActs(changeable, timeLabel, () => RoutineForm(row), async () => await OnboardingApi.DeleteOnboardingRoutineAsync(Api, ClientId, row.Id)));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(50, "section");
        __builder.AddAttribute(51, "class", "pcard");
        __builder.AddContent(52, Head("B. Looking after myself and my home", null, changeable ? () => LifeForm("B") : null, null, null, InPlan(life.UseSectionBInMyPlan)));
        __builder.AddMarkupContent(53, "\n");
        __builder.OpenElement(54, "div");
        __builder.AddAttribute(55, "class", "stack");
        // Sorting by the enum's integer value makes the display order follow the enum values
        // rather than the stored order. There is no empty-state branch, so an empty SelfCare list
        // renders an empty stack.
        foreach (var area in r.SelfCare.OrderBy(x => (int)x.Area))
        {
            var word = OnboardingRules.SelfCareWord(area.Area);
            __builder.OpenElement(56, "div");
            __builder.AddAttribute(57, "class", "prow prow-top");
            __builder.OpenElement(58, "span");
            __builder.AddAttribute(59, "class", "prow-text");
            __builder.OpenElement(60, "span");
            __builder.AddAttribute(61, "class", "prow-name");
            __builder.AddContent(62, word);
            __builder.CloseElement();
            // Shows "Not recorded" only when all four fields are null or whitespace. The
            // definition list below is rendered in both cases.
            if (new[] { area.CurrentAbility, area.SupportRequired, area.PreferencesConsent, area.RisksEquipment }.All(string.IsNullOrWhiteSpace))
            {
                __builder.AddMarkupContent(63, "<span class=\"prow-meta\">Not recorded</span>");
            }
            __builder.OpenElement(64, "dl");
            __builder.AddAttribute(65, "class", "onb-dl");
            __builder.AddContent(66, DlRow("Current ability and routine", area.CurrentAbility));
            __builder.AddMarkupContent(67, "\n");
            __builder.AddContent(68, DlRow("Support required", area.SupportRequired));
            __builder.AddMarkupContent(69, "\n");
            __builder.AddContent(70, DlRow("Preferences and consent", area.PreferencesConsent));
            __builder.AddMarkupContent(71, "\n");
            __builder.AddContent(72, DlRow("Risks and equipment", area.RisksEquipment));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(73, "\n");
            // Only an edit form is passed and no delete callback, unlike the routine and activity
            // rows.
            __builder.AddContent(74, RowActs(changeable, word, () => SelfCareForm(area)));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(75, "section");
        __builder.AddAttribute(76, "class", "pcard");
        __builder.AddContent(77, Head("C. Community activities, services and relationships", null, changeable ? () => LifeForm("C") : null, null, null, InPlan(life.UseSectionCInMyPlan)));
        __builder.AddMarkupContent(78, "\n");
        __builder.AddMarkupContent(79, "<p class=\"onb-lede\">Moving home should not disrupt existing relationships or activities. Record what the person wants to continue, change or stop.</p>\n");
        __builder.OpenElement(80, "div");
        __builder.AddAttribute(81, "class", "onb-subhead");
        __builder.AddMarkupContent(82, "<h3 class=\"onb-sub\">Activities and relationships</h3>");
        // The count badge appears only when there is at least one activity; zero shows no badge.
        if (r.Activities.Count > 0)
        {
            __builder.OpenElement(83, "span");
            __builder.AddAttribute(84, "class", "pcount");
            __builder.AddContent(85, r.Activities.Count);
            __builder.CloseElement();
        }
        __builder.AddMarkupContent(86, "<span class=\"pgap\"></span>");
        if (changeable)
        {
            __builder.OpenElement(87, "button");
            __builder.AddAttribute(88, "class", "padd");
            __builder.AddAttribute(89, "type", "button");
            __builder.AddAttribute(90, "aria-label", "Add an activity or relationship");
            __builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(ActivityForm())));
            __builder.OpenComponent<DsStrokeIcon>(92);
            __builder.AddComponentParameter(93, "Kind", "plus");
            __builder.AddComponentParameter(94, "Size", "14px");
            __builder.CloseComponent();
            __builder.AddMarkupContent(95, "<span>Add</span>");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (r.Activities.Count == 0)
        {
            __builder.AddMarkupContent(96, "<span class=\"pempty pempty-c\">None recorded</span>");
        }
        else
        {
            __builder.OpenElement(97, "div");
            __builder.AddAttribute(98, "class", "stack");
            foreach (var act in r.Activities)
            {
                // The same null-only fallback as the routine time label; an empty string stays
                // empty.
                var label = act.ActivityRelationship ?? "Activity";
                __builder.OpenElement(99, "div");
                __builder.AddAttribute(100, "class", "prow prow-top");
                __builder.OpenElement(101, "span");
                __builder.AddAttribute(102, "class", "prow-text");
                __builder.OpenElement(103, "span");
                __builder.AddAttribute(104, "class", "prow-name-row");
                __builder.OpenElement(105, "span");
                __builder.AddAttribute(106, "class", "prow-name");
                __builder.AddContent(107, label);
                __builder.CloseElement();
                __builder.OpenElement(108, "span");
                __builder.AddAttribute(109, "class", "ptag");
                // Passing null as an attribute value makes Blazor omit the attribute, so only
                // StopChange rows carry data-tone="warn".
                __builder.AddAttribute(110, "data-tone", act.Preference == OnboardingActivityPreference.StopChange ? "warn" : null);
                __builder.AddContent(111, OnboardingRules.PreferenceWord(act.Preference));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(112, "\n");
                __builder.OpenElement(113, "span");
                __builder.AddAttribute(114, "class", "prow-meta");
                // Frequency, location or contact, and transport are merged into one meta line,
                // with transport going through Pre before the join.
                __builder.AddContent(115, Join(act.Frequency, act.LocationContact, Pre("Transport", act.Transport)));
                __builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(act.SupportRequired))
                {
                    __builder.OpenElement(116, "span");
                    __builder.AddAttribute(117, "class", "prow-gloss");
                    // The prefix and the value are added as separate text content, so the value is
                    // HTML-encoded and cannot inject markup.
                    __builder.AddContent(118, "Support: ");
                    __builder.AddContent(119, act.SupportRequired);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(120, "\n");
                // As with routines, the captured act gives each row its own edit form and its own
                // delete by Id.
                __builder.AddContent(121, RowActs(changeable, label, () => ActivityForm(act), async () => await OnboardingApi.DeleteOnboardingActivityAsync(Api, ClientId, act.Id)));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // These two fields render after the activity list whether or not the list is empty.
        __builder.OpenElement(122, "div");
        __builder.AddAttribute(123, "class", "onb-ff");
        __builder.AddContent(124, Field("New activities the person would like to explore", life.NewActivitiesToExplore));
        __builder.AddMarkupContent(125, "\n");
        __builder.AddContent(126, Field("Community access, transport and safety considerations", life.CommunityAccessConsiderations));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(127, "section");
        __builder.AddAttribute(128, "class", "pcard");
        // Section D holds only free-text fields and no repeated rows, so it has no Add button or
        // row actions.
        __builder.AddContent(129, Head("D. Emotional wellbeing and support when things are difficult", null, changeable ? () => LifeForm("D") : null, null, null, InPlan(life.UseSectionDInMyPlan)));
        __builder.AddMarkupContent(130, "\n");
        __builder.OpenElement(131, "div");
        __builder.AddAttribute(132, "class", "onb-ff");
        __builder.AddContent(133, Field("What supports wellbeing", life.WellbeingSupports));
        __builder.AddMarkupContent(134, "\n");
        __builder.AddContent(135, Field("Triggers and early signs of distress", life.WellbeingTriggers));
        __builder.AddMarkupContent(136, "\n");
        __builder.AddContent(137, Field("What staff should do", life.StaffShouldDo));
        __builder.AddMarkupContent(138, "\n");
        __builder.AddContent(139, Field("What staff should avoid", life.StaffShouldAvoid));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(140, "section");
        __builder.AddAttribute(141, "class", "pcard");
        // Section E follows the same fields-only layout as D.
        __builder.AddContent(142, Head("E. Home environment, privacy and compatibility", null, changeable ? () => LifeForm("E") : null, null, null, InPlan(life.UseSectionEInMyPlan)));
        __builder.AddMarkupContent(143, "\n");
        __builder.OpenElement(144, "div");
        __builder.AddAttribute(145, "class", "onb-ff");
        __builder.AddContent(146, Field("Bedroom, privacy and sensory preferences", life.BedroomPrivacySensory));
        __builder.AddMarkupContent(147, "\n");
        __builder.AddContent(148, Field("Compatibility or incompatibility considerations", life.CompatibilityConsiderations));
        __builder.AddMarkupContent(149, "\n");
        __builder.AddContent(150, Field("Equipment or environmental changes required", life.EquipmentChanges));
        __builder.AddMarkupContent(151, "\n");
        __builder.AddContent(152, Field("Night support, checks and emergency evacuation support", life.NightSupport));
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// Blazor gives a fragment added with AddContent its own sequence region, so the sequence
    /// number 0 here cannot clash with the caller's numbers.
    /// </summary>
    private RenderFragment InPlan(bool on) => __builder =>
    {
        // Renders nothing when the section is not used in the plan, so the header shows no tag.
        if (!on) return;
        __builder.AddMarkupContent(0, "<span class=\"ptag\">Used in My Plan</span>");
    };
}
