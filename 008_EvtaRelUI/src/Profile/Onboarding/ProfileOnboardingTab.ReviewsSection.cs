/*
 * Builds the Blazor markup for the onboarding tab's review cards, observations list and publish
 * checklist, and turns submitted review forms into update requests. Each card reads one part of
 * the OnboardingRecordDto, works out its state from the stored status, due date and today's date,
 * and shows a state tag, a due line, ticks and comments. One CanChange check per section decides
 * whether edit, add and mark buttons appear at all. Mark buttons hand a mark delegate to
 * MarkAsync, and row delete buttons call OnboardingApi with the injected client and ClientId. The
 * save methods read form values by key and send them through OnboardingApi, carrying status fields
 * over from the current record R rather than from the form.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile.Onboarding;

public partial class ProfileOnboardingTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Client passed to every OnboardingApi call in this part, both the saves and the observation
    /// delete.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    // ===== reviews (one week, one month, and My Plan) =======================================================

    private Microsoft.AspNetCore.Components.RenderFragment ReviewsSection(OnboardingRecordDto r)
    {
        // The fragment is rebuilt on each render, so canMark, today and every card state are
        // worked out again each time from the record passed in.
        return __builder =>
        {
            // The buttons are shown only to staff who may change the reviews.
            bool canMark = OnboardingRules.CanChange(r, "reviews", CanManage);
            // Today is read once per render, so the one-week, one-month and My Plan states are all
            // judged against the same date.
            var today = NzClock.Today;

            // Local helper closing over __builder; it uses seven sequence numbers, seq to seq+6,
            // so each caller leaves that range free. Week uses 8 to 14, month 28 to 34, plan 48 to
            // 54 and published 69 to 75, all clear of the next card's start at 20, 40, 60 and 80.
            void MarkButton(int seq, string label, Func<OnboardingRecordDto, Task> mark)
            {
                __builder.OpenElement(seq, "div");
                __builder.AddAttribute(seq + 1, "class", "onb-acts");
                __builder.OpenElement(seq + 2, "button");
                __builder.AddAttribute(seq + 3, "type", "button");
                __builder.AddAttribute(seq + 4, "class", "pctl");
                // The click hands the chosen mark delegate to MarkAsync rather than calling it
                // directly.
                __builder.AddAttribute(seq + 5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarkAsync(mark)));
                __builder.AddContent(seq + 6, label);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            var week = r.ReviewOneWeek;
            // The shown state comes from the stored status, the one-week due date and today, so it
            // can differ from week.Status alone.
            var weekState = OnboardingRules.ReviewState(week.Status, OnboardingRules.OneWeekDue(r), today);
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "pcard");
            // The edit form delegate is passed only when canMark is true; a null delegate goes to
            // Head otherwise.
            __builder.AddContent(2, Head("One-week transition review", null, canMark ? new Func<OnboardingForm>(WeekForm) : null, null, null,
                StateTag(OnboardingRules.ReviewWord(weekState), OnboardingRules.ReviewTone(weekState))));
            __builder.OpenElement(3, "p");
            __builder.AddAttribute(4, "class", "onb-due");
            __builder.AddContent(5, DueLine(OnboardingRules.OneWeekDue(r), "Due a week after the entry decision date"));
            __builder.CloseElement();
            __builder.AddContent(6, Ticks(WeekTicks(week)));
            __builder.AddContent(7, Field("Review comments and actions", week.Comments, null));
            // The mark button disappears once the derived state is Completed, so a completed
            // review cannot be marked again from here.
            if (canMark && weekState != OnboardingReviewStatus.Completed)
            {
                MarkButton(8, "Mark complete", MarkWeek);
            }
            __builder.CloseElement();

            var month = r.ReviewOneMonth;
            // Same derivation as the week card, but against the one-month due date.
            var monthState = OnboardingRules.ReviewState(month.Status, OnboardingRules.OneMonthDue(r), today);
            __builder.OpenElement(20, "section");
            __builder.AddAttribute(21, "class", "pcard");
            __builder.AddContent(22, Head("One-month transition review", null, canMark ? new Func<OnboardingForm>(MonthForm) : null, null, null,
                StateTag(OnboardingRules.ReviewWord(monthState), OnboardingRules.ReviewTone(monthState))));
            __builder.OpenElement(23, "p");
            __builder.AddAttribute(24, "class", "onb-due");
            __builder.AddContent(25, DueLine(OnboardingRules.OneMonthDue(r), "Due a month after the entry decision date"));
            __builder.CloseElement();
            __builder.AddContent(26, Ticks(MonthTicks(month)));
            __builder.AddContent(27, Field("Review comments and actions", month.Comments, null));
            if (canMark && monthState != OnboardingReviewStatus.Completed)
            {
                MarkButton(28, "Mark complete", MarkMonth);
            }
            __builder.CloseElement();

            var plan = r.ReviewPlanDue;
            // My Plan due state is derived from the whole review part and today, not from a stored
            // status plus a computed due date.
            var planState = OnboardingRules.PlanDueState(plan, today);
            __builder.OpenElement(40, "section");
            __builder.AddAttribute(41, "class", "pcard");
            __builder.AddContent(42, Head("My Plan due", null, canMark ? new Func<OnboardingForm>(PlanDueForm) : null, null, null,
                StateTag(OnboardingRules.PlanDueWord(planState), OnboardingRules.PlanDueTone(planState))));
            __builder.OpenElement(43, "p");
            __builder.AddAttribute(44, "class", "onb-due");
            // Unlike the two transition reviews, the due date is taken straight from the stored
            // plan, and the fallback text covers an unset date.
            __builder.AddContent(45, DueLine(plan.DueDate, "No due date set"));
            __builder.CloseElement();
            __builder.AddContent(46, Ticks(PlanDueTicks(plan)));
            __builder.AddContent(47, Field("Preparation comments", plan.Comments, null));
            // The ready button stays until the derived state reaches AdvisedAndSaved.
            if (canMark && planState != OnboardingPlanDueStatus.AdvisedAndSaved)
            {
                MarkButton(48, "Mark ready for review", MarkPlanReady);
            }
            __builder.CloseElement();

            var pub = r.ReviewPlanPublished;
            __builder.OpenElement(60, "section");
            __builder.AddAttribute(61, "class", "pcard");
            __builder.AddContent(62, Head("My Plan published", null, canMark ? new Func<OnboardingForm>(PlanPublishedForm) : null, null, null,
                StateTag(OnboardingRules.PlanPublishedWord(pub.Status),
                    pub.Status == OnboardingPlanPublishedStatus.Open ? null : "ok")));
            // The published line is written only when PublishedDate has a value; with no date the
            // card goes straight to the ticks.
            if (pub.PublishedDate is { } pd)
            {
                __builder.OpenElement(63, "p");
                __builder.AddAttribute(64, "class", "onb-due");
                __builder.AddContent(65, "Published ");
                __builder.AddContent(66, Day(pd));
                __builder.CloseElement();
            }
            __builder.AddContent(67, Ticks(PlanPublishedTicks(pub)));
            __builder.AddContent(68, Field("Publication and closure comments", pub.Comments, null));
            // Only an Open publication can be marked published; any other status hides the button.
            if (canMark && pub.Status == OnboardingPlanPublishedStatus.Open)
            {
                MarkButton(69, "Mark published", MarkPlanPublished);
            }
            __builder.CloseElement();

            __builder.OpenElement(80, "section");
            __builder.AddAttribute(81, "class", "pcard");
            // The count shows how many observations exist, and the add delegate opens
            // ObservationForm with null, which is what separates adding from editing a row.
            __builder.AddContent(82, Head("Transition observations", r.Observations.Count, null,
                canMark ? new Func<OnboardingForm>(() => ObservationForm(null)) : null, "Add an observation", null));
            if (r.Observations.Count == 0)
            {
                // Fixed markup written as raw HTML; it holds no record data, so nothing here needs
                // encoding.
                __builder.AddMarkupContent(83, "<span class=\"pempty pempty-c\">None recorded</span>");
            }
            else
            {
                __builder.OpenElement(84, "div");
                __builder.AddAttribute(85, "class", "stack");
                // Newest observations come first. Each row reuses sequence numbers 86 to 102, and
                // since no key is set, Blazor matches rows by position when the list changes.
                foreach (var o in r.Observations.OrderByDescending(x => x.ObservationDate))
                {
                    // The title ("<area> observation") is only passed to RowActs as its label; the
                    // visible name cell shows the area word alone.
                    var title = OnboardingRules.AreaWord(o.Area) + " observation";
                    __builder.OpenElement(86, "div");
                    __builder.AddAttribute(87, "class", "prow prow-top");
                    __builder.OpenElement(88, "span");
                    __builder.AddAttribute(89, "class", "prow-text");
                    __builder.OpenElement(90, "span");
                    __builder.AddAttribute(91, "class", "prow-name-row");
                    __builder.OpenElement(92, "span");
                    __builder.AddAttribute(93, "class", "prow-name");
                    __builder.AddContent(94, OnboardingRules.AreaWord(o.Area));
                    __builder.CloseElement();
                    __builder.OpenElement(95, "span");
                    __builder.AddAttribute(96, "class", "prow-meta");
                    __builder.AddContent(97, Day(o.ObservationDate));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.OpenElement(98, "dl");
                    __builder.AddAttribute(99, "class", "onb-dl");
                    __builder.AddContent(100, DlRow("What was learned", o.WhatWasLearned));
                    __builder.AddContent(101, DlRow("Action taken", o.ActionTaken));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    // Edit opens ObservationForm with this row's observation, and delete captures
                    // its Id, so each row's actions act on that row only.
                    __builder.AddContent(102, RowActs(canMark, title, () => ObservationForm(o), () => OnboardingApi.DeleteOnboardingObservationAsync(Api, ClientId, o.Id)));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        };
    }

    /// <summary>
    /// Small tag used by every card header and by the publish counter.
    /// </summary>
    private RenderFragment StateTag(string word, string? tone) => __builder =>
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "ptag");
        // A null attribute value makes Blazor leave the attribute out, so the tone "ok" and no
        // tone both render without data-tone.
        __builder.AddAttribute(2, "data-tone", tone == "ok" ? null : tone);
        __builder.AddContent(3, word);
        __builder.CloseElement();
    };

    /// <summary>
    /// Api and ClientId are copied into locals before the request is built and sent.
    /// </summary>
    private Task SaveAboutPersonFormAsync(OnboardingForm f)
    {
        IRaldalioApiClient api = Api;
        int clientId = ClientId;
        UpdateOnboardingAboutPersonRequest body = new UpdateOnboardingAboutPersonRequest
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
        };
        return OnboardingApi.SaveOnboardingAboutPersonAsync(api, clientId, body);
    }

    /// <summary>
    /// Only fills the fields of the request object q; SaveHealthAsync supplies q and does the
    /// sending.
    /// </summary>
    private Task SaveHealthFormAsync(OnboardingForm f) => SaveHealthAsync(q =>
    {
        q.GpPracticeDetails = f.Text("gp");
        q.PharmacyArrangements = f.Text("pharmacy");
        q.KnownDiagnoses = f.Text("diagnoses");
        q.DiagnosesSource = f.Text("diagnosesSource");
        q.DiagnosesSourceDate = f.Date("diagnosesOn");
        q.DiagnosesStatus = f.MaybeChoice<OnboardingHealthInfoStatus>("diagnosesStatus");
        q.PainIllnessSigns = f.Text("pain");
        q.EmergencyThresholds = f.Text("emergency");
    });

    /// <summary>
    /// Saves the one-week edit form. Status is copied from the current record R, so editing ticks
    /// and comments never changes the review's status; that only happens through the mark button.
    /// </summary>
    private Task SaveWeekFormAsync(OnboardingForm f)
    {
        IRaldalioApiClient api = Api;
        int clientId = ClientId;
        UpdateOnboardingReviewOneWeekRequest body = new UpdateOnboardingReviewOneWeekRequest
        {
            Status = R.ReviewOneWeek.Status,
            PersonSafeAndSettling = f.Tick("safe"),
            MedicationHealthInPlace = f.Tick("meds"),
            CriticalAlertsAccurate = f.Tick("alerts"),
            ImmediateRoutinesConfirmed = f.Tick("routines"),
            MissingInfoHasOwner = f.Tick("missing"),
            FeedbackSought = f.Tick("feedback"),
            Comments = f.Text("comments")
        };
        return OnboardingApi.SaveOnboardingReviewOneWeekAsync(api, clientId, body);
    }

    /// <summary>
    /// Same pattern as the week save: form ticks and comments, with the status carried over from
    /// R.ReviewOneMonth.
    /// </summary>
    private Task SaveMonthFormAsync(OnboardingForm f)
    {
        IRaldalioApiClient api = Api;
        int clientId = ClientId;
        UpdateOnboardingReviewOneMonthRequest body = new UpdateOnboardingReviewOneMonthRequest
        {
            Status = R.ReviewOneMonth.Status,
            RoutinesAndSupportConfirmed = f.Tick("routines"),
            CommunityActivitiesContinuing = f.Tick("community"),
            SafeguardsReviewed = f.Tick("safeguards"),
            StaffingCompatibilitySuitable = f.Tick("staffing"),
            HealthFollowUpUnderstood = f.Tick("health"),
            NewPreferencesAdded = f.Tick("new"),
            MyPlanInfoIdentified = f.Tick("plan"),
            Comments = f.Text("comments")
        };
        return OnboardingApi.SaveOnboardingReviewOneMonthAsync(api, clientId, body);
    }

    /// <summary>
    /// Both PublishedDate and Status are copied from R, so this form changes only the ticks and
    /// comments. Publishing itself goes through MarkPlanPublished.
    /// </summary>
    private Task SavePlanPublishedFormAsync(OnboardingForm f)
    {
        IRaldalioApiClient api = Api;
        int clientId = ClientId;
        UpdateOnboardingReviewPlanPublishedRequest body = new UpdateOnboardingReviewPlanPublishedRequest
        {
            PublishedDate = R.ReviewPlanPublished.PublishedDate,
            Status = R.ReviewPlanPublished.Status,
            PlanApprovedAndPublished = f.Tick("approved"),
            StaffHaveAccess = f.Tick("access"),
            AlertsTransferredCorrectly = f.Tick("alerts"),
            StaffAdvisedPrimaryRecord = f.Tick("primary"),
            EntryRecordMarkedSuperseded = f.Tick("superseded"),
            EntryRecordRetained = f.Tick("retained"),
            Comments = f.Text("comments")
        };
        return OnboardingApi.SaveOnboardingPlanPublishedAsync(api, clientId, body);
    }

    // ===== action area ======================================================================================

    private RenderFragment PublishSection(OnboardingRecordDto r) => __builder =>
    {
        // Gated by the "publish" section, separately from the reviews gate in ReviewsSection.
        bool canMark = OnboardingRules.CanChange(r, "publish", CanManage);
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "pcard");
        __builder.AddContent(2, Head("Publish check", null, null, null, null,
            StateTag($"{OnboardingRules.TickedCount(r)} of {OnboardingRules.PublishChecks.Count}", null)));
        __builder.AddMarkupContent(3, "<p class=\"onb-lede\">Each item is ticked once its section is complete. A ticked item fixes its section until it is unticked. The record is published once every item is ticked, and its entry fields are then fixed.</p>");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "onb-checks");
        foreach (var check in OnboardingRules.PublishChecks)
        {
            // Each toggle's state is read from the record by its check key when the fragment
            // renders.
            var on = OnboardingRules.Ticked(r, check.Key);
            __builder.OpenElement(6, "button");
            __builder.AddAttribute(7, "type", "button");
            __builder.AddAttribute(8, "class", "dtoggle");
            __builder.AddAttribute(9, "role", "switch");
            __builder.AddAttribute(10, "aria-checked", on ? "true" : "false");
            // Toggles are disabled while a save is running or when the user cannot change this
            // section; a false bool removes the disabled attribute entirely.
            __builder.AddAttribute(11, "disabled", !canMark || _saving);
            // The new value is the opposite of the state captured at render, so a click always
            // asks for the other state of that check.
            __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCheck(check, !on)));
            __builder.AddMarkupContent(13, "<b aria-hidden=\"true\">✓</b>");
            __builder.OpenElement(14, "span");
            __builder.AddAttribute(15, "class", "dtoggle-say");
            __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "class", "dtoggle-t");
            __builder.AddContent(18, check.Label);
            __builder.CloseElement();
            // Checks with no Section show only their label, with no note about fixing a section.
            if (check.Section != null)
            {
                __builder.OpenElement(19, "span");
                __builder.AddAttribute(20, "class", "dtoggle-d");
                // The note changes with the tick: a ticked item says its section is fixed, an
                // unticked one says what ticking it would fix.
                __builder.AddContent(21, on ? SectionLabel(check.Section) + " is fixed while this is ticked." : "Ticking it fixes " + SectionLabel(check.Section) + ".");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // Once published, only the date line shows and the publish button is gone; if it is not
        // published and the user cannot change it, neither is shown.
        if (OnboardingRules.IsPublished(r))
        {
            __builder.OpenElement(22, "p");
            __builder.AddAttribute(23, "class", "onb-due");
            __builder.AddContent(24, "Published ");
            __builder.AddContent(25, Day(r.PublishedDate));
            __builder.AddContent(26, ". Its entry fields are fixed; the reviews stay open.");
            __builder.CloseElement();
        }
        else if (canMark)
        {
            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "onb-acts");
            __builder.OpenElement(29, "button");
            __builder.AddAttribute(30, "type", "button");
            __builder.AddAttribute(31, "class", "pctl");
            // The button is drawn for anyone who may change this section but stays disabled until
            // CanPublish holds and no save is running.
            __builder.AddAttribute(32, "disabled", !OnboardingRules.CanPublish(r) || _saving);
            // The click calls AskPublish rather than publishing at once.
            __builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AskPublish));
            __builder.AddContent(34, "Publish record");
            __builder.CloseElement();
            // The hint appears on the same condition that disables the button, so a disabled
            // button always comes with its reason.
            if (!OnboardingRules.CanPublish(r))
            {
                __builder.AddMarkupContent(35, "<span class=\"pfield-hint\">Every item must be ticked first.</span>");
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    // ===== current section and open form ====================================================================

    private string _section = "documents";
    private string _formOpenedAs = "";

    private sealed partial record Ask(string Title, string Body, string Go, bool Danger, Func<Task> Then);
}
