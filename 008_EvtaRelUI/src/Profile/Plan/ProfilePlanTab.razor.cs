/*
 * Renders a person's plan tab by hand with a RenderTreeBuilder and picks one of three bodies: an
 * empty state when ClientPlanRules reports no plan, the live plan when the plan has no assessment,
 * or the assessment chosen from Plan.History. Moving around inside the tab is page state only:
 * _screen picks the overview, a domain, a goal or About me, _menu tracks which dropdown is open,
 * and _review and _compare hold assessment ids that OnParametersSet and PickReview keep pointing
 * at real entries. Child read components call back into OpenDomain, OpenGoal, PickReview and the
 * routine callbacks, and Blazor re-renders the tab after each EventCallback. A routine edit or
 * delete first fetches the routine, then wraps it in a workflow shown in a drawer, and a save
 * hands the refetch to OnChanged. Drafts and reviews that are not finalised are not changed here;
 * their buttons navigate to the assessment wizard.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Agreements;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Plan
{
    /// <summary>
    /// My Plan — the person's plan, read through its assessments.
    /// </summary>
    public class ProfilePlanTab : ComponentBase
    {
        /// <summary>
        /// Used only for routines: OpenRoutineAsync fetches one through it, and the workflows are
        /// handed it so they can make their own calls.
        /// </summary>
        [Inject] private IRaldalioApiClient Api { get; set; } = null!;
        [Inject] private NavigationManager Nav { get; set; } = null!;

        /// <summary>
        /// Every part of the tab reads from this single document, including every history entry,
        /// domain, goal and draft, so switching assessments or screens never needs a fetch.
        /// </summary>
        [Parameter, EditorRequired] public ClientPlanReadDto Plan { get; set; } = null!;
        /// <summary>
        /// Switches the wording between second person ("Your eight life domains") and third person
        /// built from FirstName and Possessive.
        /// </summary>
        [Parameter]            public bool  IsOwn               { get; set; }
        /// <summary>
        /// Gates every action in the tab: draft and review buttons, the draft entry in the
        /// assessment menu, returned notes, and all routine callbacks, which become default
        /// callbacks without it.
        /// </summary>
        [Parameter]            public bool  CanChange           { get; set; }
        /// <summary>
        /// Only the "New assessment" buttons need this as well as CanChange; "Continue assessment"
        /// needs CanChange alone.
        /// </summary>
        [Parameter]            public bool  CanStart            { get; set; }
        /// <summary>
        /// Passed to the goal reader and the edit workflows, and also required, together with
        /// CanChange, before RoutineHistory gets a delegate.
        /// </summary>
        [Parameter]            public bool  ReadsRoutines        { get; set; }
        /// <summary>
        /// Read only in OnParametersSet, where a new value opens that domain's screen once.
        /// </summary>
        [Parameter]            public int?  ScopeDomainId       { get; set; }
        [Parameter]            public EventCallback<string> OnNote { get; set; }
        /// <summary>
        /// OnAgreement and ShowAgreement are not read here; they are passed unchanged to
        /// PlanOverview in both the live and the reviewed body.
        /// </summary>
        [Parameter]            public EventCallback<AgreementOpen> OnAgreement { get; set; }
        [Parameter]            public bool ShowAgreement { get; set; }

        /// <summary>
        /// The review in view is page state, not a fetch — the tab already holds every version.
        /// Raised whenever the view settles on one, so the record sheet can open on the same
        /// assessment the person read.
        /// </summary>
        [Parameter] public Action<int>? OnShown { get; set; }

        /// <summary>
        /// A routine has been deleted on the server, and the document refetched is the only
        /// truth worth showing afterwards — so this hands the refetch to whoever owns it.
        /// </summary>
        [Parameter] public EventCallback OnChanged { get; set; }

        /// <summary>
        /// Starts at -1 so the first ScopeDomainId compares as new; a ScopeDomainId that is itself
        /// -1 would match it and never scope the tab.
        /// </summary>
        int _scopedTo = -1;

        /// <summary>
        /// Builds a wrapper div holding the record link, any routine error and one body, then the
        /// routine drawer as a sibling after the wrapper.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are literals and are distinct across this method, the three Build
            // methods, the drawer fragment and ReturnedNote; Blazor diffs frames by them, so a new
            // frame needs a number that no other frame uses, and a frame inside a loop keeps the
            // same number on every pass.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ar");

            // The record link names the person the plan belongs to, not an assessment, so it stays
            // the same whichever body renders.
            builder.OpenComponent<RecordOpen>(2);
            builder.AddComponentParameter(3, "Kind", "Plan");
            builder.AddComponentParameter(4, "Id", Plan.ClientId);
            builder.AddComponentParameter(5, "Label", Plan.ClientName);
            builder.CloseComponent();

            // Set only by OpenRoutineAsync when the fetch throws; it renders above every body and
            // stays until the next routine is opened, because that call clears it before fetching.
            if (_routineFailure is { } failure)
            {
                builder.OpenComponent<DsStateInlineError>(6);
                builder.AddComponentParameter(7, "Title", "The routine did not open");
                builder.AddComponentParameter(8, "Message", failure);
                builder.CloseComponent();
            }

            // The order of the checks matters: HasNoPlan comes first, then HasNoAssessment, and
            // only then Selected, which is null when History is empty; if none of them holds, the
            // wrapper shows only the record link and any error.
            if (ClientPlanRules.HasNoPlan(Plan))
                BuildEmpty(builder);
            else if (Plan.HasNoAssessment)
                BuildLive(builder);
            else if (Selected is { } review)
                BuildReview(builder, review);

            builder.CloseElement();
            // Whitespace text between the wrapper and the drawer, matching the newline text frames
            // the Build methods place between sibling elements.
            builder.AddMarkupContent(444, "\n");

            // Rendered on every pass; while _routineFlow is null the drawer receives no workflow
            // and the content fragment below adds nothing.
            builder.OpenComponent<DsWorkflowDrawer>(445);
            builder.AddComponentParameter(446, "Workflow", _routineFlow);
            // The content is a fragment, so it reads _routineFlow when the drawer renders it, not
            // when this parameter is set.
            builder.AddComponentParameter(447, "ChildContent", (RenderFragment)(drawer =>
            {
                // Chosen by runtime type: OpenRoutineAsync and RoutineAdd build
                // PlanRoutineEditWorkflow for edit, history and add alike, and only delete builds
                // PlanRoutineDeleteWorkflow.
                if (_routineFlow is PlanRoutineEditWorkflow edit)
                {
                    drawer.OpenComponent<PlanRoutineEditBody>(448);
                    drawer.AddComponentParameter(449, "Flow", edit);
                    drawer.CloseComponent();
                }
                else if (_routineFlow is PlanRoutineDeleteWorkflow remove)
                {
                    drawer.OpenComponent<PlanRoutineDeleteBody>(450);
                    drawer.AddComponentParameter(451, "Flow", remove);
                    drawer.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>No assessment has ever been made — the empty state, with a way to start one.</summary>
        void BuildEmpty(RenderTreeBuilder builder)
        {
            // The empty state has two forms: a draft that exists but has never been finalised, or
            // no assessment at all.
            builder.OpenElement(9, "section");
            builder.AddAttribute(10, "class", "c pe-card");
            builder.AddAttribute(11, "data-tour", "plan-empty");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "ch");
            builder.AddMarkupContent(14, "<h2>Plan</h2>");
            // With a draft, the header shows the draft's own status with a warn tone and says
            // nothing is finalised yet; without one it shows a plain "No assessment" label.
            if (Plan.Draft is { } pending)
            {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "sw");
                builder.AddAttribute(17, "data-s", "warn");
                builder.AddContent(18, pending.StatusDisplay);
                builder.CloseElement();
                builder.AddMarkupContent(19, "\n");
                builder.AddMarkupContent(20, "<span class=\"cnt\">no finalised assessment</span>");
            }
            else
            {
                builder.AddMarkupContent(21, "<span class=\"sw\">No assessment</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(22, "\n");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "pe");
            // Pattern-matched a second time, into a new variable, because pending from the header
            // block is scoped to that block.
            if (Plan.Draft is { } draft)
            {
                builder.AddMarkupContent(25, "<span class=\"pe-k\">Assessment in progress</span>\n");
                builder.OpenElement(26, "h3");
                builder.AddContent(27, draft.TypeDisplay);
                builder.CloseElement();
                builder.AddMarkupContent(28, "\n");

                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "pe-meta");
                builder.AddMarkupContent(31, "\nStarted ");
                // Dates here go through NzStamp with the "d MMM yyyy" pattern, which gives a form
                // such as "4 Mar 2024".
                builder.AddContent(32, NzStamp.ToStamp(draft.StartedDate, "d MMM yyyy"));
                // The author is appended as " by name" only when a name is present, so a draft
                // with no author reads "Started 4 Mar 2024 · not finalised".
                builder.AddContent(33, string.IsNullOrEmpty(draft.AuthorName) ? string.Empty : " by " + draft.AuthorName);
                builder.AddMarkupContent(34, " · not finalised\n");
                builder.CloseElement();

                // A returned draft gets its return note only for someone who can act on it; a
                // reader without CanChange sees the draft as in progress.
                if (CanChange && draft.IsReturned)
                    builder.AddContent(35, ReturnedNote(draft));

                // Continue goes through OpenDraft, which also closes any open menu before it
                // navigates away.
                if (CanChange)
                {
                    builder.OpenComponent<DsButtonPrimary>(36);
                    builder.AddComponentParameter(37, "Label", "Continue assessment");
                    builder.AddComponentParameter(38, "Title", "A draft is edited in the assessment wizard");
                    builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create(this, OpenDraft));
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.AddMarkupContent(40, "<h3>No assessment yet</h3>\n");
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "pe-say");
                // Third-person text names the person by the first word of their name and uses the
                // fixed "their" for the possessive, so neither depends on gender.
                builder.AddContent(43, IsOwn
                    ? "Your eight life domains are rated at an assessment, with you present, and your goals and support needs are written there. None has been recorded."
                    : $"{FirstName}'s eight life domains are rated at an assessment, with {FirstName} present, and {Possessive} goals and support needs are written there. None has been recorded.");
                builder.CloseElement();

                // Starting an assessment needs both flags; a viewer who can change the plan but
                // not start assessments sees the text with no button.
                if (CanChange && CanStart)
                {
                    builder.OpenComponent<DsButtonPrimary>(44);
                    builder.AddComponentParameter(45, "Label", "New assessment");
                    builder.AddComponentParameter(46, "data-tour", "plan-new-assessment");
                    builder.AddComponentParameter(47, "Glyph", "plus");
                    // Navigates to the wizard with new=1 and the plan's ClientId; nothing in this
                    // component changes until that page returns.
                    builder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create(this,
                        () => Nav.NavigateTo($"/people/{Plan.ClientId}/assessment?new=1")));
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>A plan that exists but has never been reviewed — read as it stands.</summary>
        void BuildLive(RenderTreeBuilder builder)
        {
            // The live plan's header mirrors the reviewed one but has no assessment selector,
            // since there is no history to choose from.
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "ar-head");

            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "ar-status");
            builder.AddAttribute(53, "data-tour", "plan-status");
            // A null data-s value leaves the attribute off the element, so the status pill takes a
            // warn tone only while a draft exists.
            builder.AddAttribute(54, "data-s", Plan.Draft != null ? "warn" : null);
            builder.AddContent(55, Plan.Draft?.StatusDisplay ?? "No assessment");
            builder.CloseElement();
            builder.AddMarkupContent(56, "\n");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "ar-title");
            // The back button is shown on every screen except the overview; Back steps from a goal
            // to its domain and from a domain or About me to the overview.
            if (_screen != Screen.Overview)
            {
                builder.OpenElement(59, "button");
                builder.AddAttribute(60, "class", "ar-back");
                builder.AddAttribute(61, "type", "button");
                builder.AddAttribute(62, "title", LiveBackTitle);
                builder.AddAttribute(63, "aria-label", LiveBackTitle);
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
                builder.AddMarkupContent(65, "‹");
                builder.CloseElement();
            }
            builder.OpenElement(66, "h1");
            builder.AddAttribute(67, "class", "ar-h1");
            builder.AddContent(68, LiveTitle);
            builder.CloseElement();
            builder.CloseElement();

            // A goal screen shows the goal's record id, taken from its ObjectiveId, next to the
            // title.
            if (_screen == Screen.Goal && Goal is { } goal)
            {
                builder.OpenComponent<DsRecordId>(69);
                builder.AddComponentParameter(70, "Kind", "Goal");
                builder.AddComponentParameter(71, "Id", goal.ObjectiveId);
                builder.CloseComponent();
            }

            builder.OpenElement(72, "span");
            builder.AddAttribute(73, "class", "ar-meta");
            // LiveMetaLines gives at least one line; on the goal screen the domain name comes
            // first, and on the overview a draft adds a line at the end.
            foreach (string line in LiveMetaLines)
            {
                builder.OpenElement(74, "span");
                builder.AddContent(75, line);
                builder.CloseElement();
            }
            builder.CloseElement();

            // The explanatory note and the start or continue button appear only on the overview;
            // the domain, goal and About screens show the title and meta alone.
            if (_screen == Screen.Overview)
            {
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "ar-note");
                builder.OpenElement(78, "span");
                builder.AddAttribute(79, "class", "ico");
                builder.OpenComponent<DsStrokeIcon>(80);
                builder.AddComponentParameter(81, "Kind", "alert");
                builder.AddComponentParameter(82, "Size", "15px");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(83, "\n");

                builder.OpenElement(84, "div");
                builder.AddMarkupContent(85, "<b>Not reviewed at an assessment yet</b>\n");
                builder.OpenElement(86, "p");
                builder.AddContent(87, "The live plan holds ");
                // The wording between the two literal strings is supplied by
                // ClientPlanRules.LiveSummary, so the sentence depends on that method's phrasing.
                builder.AddContent(88, ClientPlanRules.LiveSummary(Plan));
                builder.AddContent(89, ". It has not been reviewed at an assessment yet, so there are no earlier ratings to compare. This is the plan as it stands.");
                builder.CloseElement();
                builder.CloseElement();

                // A draft takes precedence over starting a new assessment, so at most one of the
                // two buttons ever renders here.
                if (CanChange && Plan.Draft != null)
                {
                    builder.OpenComponent<DsButtonControl>(90);
                    builder.AddComponentParameter(91, "Label", "Continue assessment");
                    builder.AddComponentParameter(92, "Title", "A draft is edited in the assessment wizard");
                    builder.AddComponentParameter(93, "OnClick", EventCallback.Factory.Create(this, OpenDraft));
                    builder.CloseComponent();
                }
                else if (CanChange && CanStart)
                {
                    builder.OpenComponent<DsButtonControl>(94);
                    builder.AddComponentParameter(95, "Label", "New assessment");
                    builder.AddComponentParameter(96, "data-tour", "plan-new-assessment");
                    builder.AddComponentParameter(97, "OnClick", EventCallback.Factory.Create(this,
                        () => Nav.NavigateTo($"/people/{Plan.ClientId}/assessment?new=1")));
                    builder.CloseComponent();
                }
                // Closes the note div opened for the overview, which holds the icon, the text and
                // whichever button applied.
                builder.CloseElement();

                // The returned note comes after the plain note and only on the overview, so it is
                // not repeated on deeper screens.
                if (CanChange && Plan.Draft is { IsReturned: true } returned)
                    builder.AddContent(98, ReturnedNote(returned));
            }

            // Closes the header div; the screen's body follows as its sibling.
            builder.CloseElement();

            // Each branch needs both the screen and a successful lookup; if _domain or _goal no
            // longer matches anything in Plan, the chain falls through to the overview while the
            // title still shows its fallback text.
            if (_screen == Screen.Domain && Domain is { } domain)
            {
                // Review is null here because the live plan has no assessment, so the domain
                // reader works from Plan alone.
                builder.OpenComponent<PlanDomainRead>(99);
                builder.AddComponentParameter(100, "Plan", Plan);
                builder.AddComponentParameter(101, "Domain", domain);
                // A domain reader here gets no Compared and no OnPickReview, since with no history
                // there is nothing to compare or pick.
                builder.AddComponentParameter(102, "Review", null);
                builder.AddComponentParameter(103, "OnGoal", EventCallback.Factory.Create<int>(this, OpenGoal));
                builder.AddComponentParameter(104, "OnEditRoutine", RoutineEdit);
                builder.AddComponentParameter(105, "OnDeleteRoutine", RoutineDelete);
                builder.CloseComponent();
            }
            else if (_screen == Screen.Goal && Goal is { } shownGoal)
            {
                // Routine callbacks are passed without the OnLatest check that BuildReview
                // applies, because the live plan counts as latest whenever History is empty.
                builder.OpenComponent<PlanGoalRead>(106);
                builder.AddComponentParameter(107, "Plan", Plan);
                builder.AddComponentParameter(108, "Goal", shownGoal);
                builder.AddComponentParameter(109, "Review", null);
                builder.AddComponentParameter(110, "OnEditRoutine", RoutineEdit);
                builder.AddComponentParameter(111, "OnDeleteRoutine", RoutineDelete);
                builder.AddComponentParameter(112, "OnHistoryRoutine", RoutineHistory);
                builder.AddComponentParameter(113, "OnAddRoutine", RoutineAdd);
                builder.AddComponentParameter(114, "ReadsRoutines", ReadsRoutines);
                builder.CloseComponent();
            }
            else if (_screen == Screen.About)
            {
                // About me on the live plan reads the plan's own sections; the reviewed body reads
                // the review's sections instead.
                builder.OpenComponent<PlanAboutMe>(115);
                builder.AddComponentParameter(116, "Sections", Plan.AboutMe);
                builder.CloseComponent();
            }
            else
            {
                // OpenDomain and OpenAbout are wrapped as EventCallbacks so that a click in the
                // overview re-renders this component, not just the child.
                builder.OpenComponent<PlanOverview>(117);
                builder.AddComponentParameter(118, "Plan", Plan);
                builder.AddComponentParameter(119, "Review", null);
                builder.AddComponentParameter(120, "FirstName", FirstName);
                builder.AddComponentParameter(121, "IsOwn", IsOwn);
                builder.AddComponentParameter(122, "OnDomain", EventCallback.Factory.Create<int>(this, OpenDomain));
                builder.AddComponentParameter(123, "OnAbout", EventCallback.Factory.Create(this, OpenAbout));
                builder.AddComponentParameter(124, "OnAgreement", OnAgreement);
                builder.AddComponentParameter(125, "ShowAgreement", ShowAgreement);
                builder.CloseComponent();
            }
        }

        /// <summary>A reviewed assessment, with the choice of which one and what to compare it with.</summary>
        void BuildReview(RenderTreeBuilder builder, PlanReviewDto review)
        {
            // Header for a reviewed assessment: selector, status pill, title, record ids, meta
            // lines, then any notes that apply to this review.
            builder.OpenElement(126, "div");
            builder.AddAttribute(127, "class", "ar-head");

            // The selector is hidden on About me, so that screen cannot change which review it
            // shows; the user must go back first.
            if (_screen != Screen.About)
            {
                builder.OpenElement(128, "div");
                builder.AddAttribute(129, "class", "sel");
                builder.AddAttribute(130, "data-tour", "plan-which");

                builder.OpenElement(131, "span");
                builder.AddAttribute(132, "class", "dd");
                builder.AddAttribute(133, "data-fixed", "1");

                builder.OpenElement(134, "button");
                builder.AddAttribute(135, "class", "ddb");
                builder.AddAttribute(136, "type", "button");
                // data-open and aria-expanded both follow _menu, so only one of the two dropdowns,
                // review or compare, can be open at once.
                builder.AddAttribute(137, "data-open", _menu == Menu.Review ? "1" : "0");
                builder.AddAttribute(138, "aria-haspopup", "listbox");
                builder.AddAttribute(139, "aria-expanded", _menu == Menu.Review ? "true" : "false");
                // Toggle closes the menu if it is already open and otherwise switches to it, which
                // also closes the compare menu.
                builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(Menu.Review)));
                builder.OpenElement(141, "b");
                builder.AddContent(142, ProfileFormat.Day(review.Date));
                builder.CloseElement();
                builder.AddMarkupContent(143, "\n");
                builder.OpenElement(144, "i");
                builder.AddContent(145, TypeLine(review));
                builder.CloseElement();
                builder.AddMarkupContent(146, "\n");
                builder.OpenElement(147, "i");
                builder.AddContent(148, ProfileFormat.Text(review.AuthorName));
                builder.CloseElement();
                builder.AddMarkupContent(149, "\n");
                builder.OpenElement(150, "span");
                builder.AddAttribute(151, "class", "chev");
                builder.OpenComponent<DsStrokeIcon>(152);
                builder.AddComponentParameter(153, "Kind", "chev-down");
                builder.AddComponentParameter(154, "Size", "12px");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(155, "\n");

                builder.OpenElement(156, "span");
                builder.AddAttribute(157, "class", "step");
                builder.OpenElement(158, "button");
                builder.AddAttribute(159, "type", "button");
                builder.AddAttribute(160, "title", "Earlier assessment");
                builder.AddAttribute(161, "aria-label", "Earlier assessment");
                // A bool attribute of false is left off the element, so "disabled" appears only at
                // the ends; with three entries, index 0 disables Earlier and index 2 disables
                // Later.
                builder.AddAttribute(162, "disabled", SelectedIndex <= 0);
                builder.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Step(-1)));
                builder.AddMarkupContent(164, "‹");
                builder.CloseElement();
                builder.AddMarkupContent(165, "\n");
                builder.OpenElement(166, "button");
                builder.AddAttribute(167, "type", "button");
                builder.AddAttribute(168, "title", "Later assessment");
                builder.AddAttribute(169, "aria-label", "Later assessment");
                // History is treated as oldest first: the last entry is the latest, and Later
                // moves the index up by one.
                builder.AddAttribute(170, "disabled", SelectedIndex >= Plan.History.Count - 1);
                builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Step(1)));
                builder.AddMarkupContent(172, "›");
                builder.CloseElement();
                builder.CloseElement();

                // A full-cover scrim sits behind the open menu so that a click anywhere outside it
                // only closes the menu.
                if (_menu == Menu.Review)
                {
                    builder.OpenElement(173, "div");
                    builder.AddAttribute(174, "class", "scrim");
                    builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _menu = Menu.None));
                    builder.CloseElement();
                    builder.AddMarkupContent(176, "\n");

                    builder.OpenElement(177, "div");
                    builder.AddAttribute(178, "class", "menu");
                    builder.AddAttribute(179, "role", "listbox");
                    builder.AddAttribute(180, "aria-label", "Which assessment");
                    // Reversed so the newest assessment is listed first, while the stored History
                    // stays oldest first.
                    foreach (PlanReviewDto option in Plan.History.AsEnumerable().Reverse())
                    {
                        // Compared against _review rather than Selected, and OnParametersSet keeps
                        // _review pointing at an existing entry whenever History has any.
                        bool chosen = option.Id == _review;
                        builder.OpenElement(181, "button");
                        builder.AddAttribute(182, "class", "mi");
                        builder.AddAttribute(183, "type", "button");
                        builder.AddAttribute(184, "role", "option");
                        builder.AddAttribute(185, "data-in", chosen ? "1" : "0");
                        builder.AddAttribute(186, "aria-selected", chosen ? "true" : "false");
                        // Each button captures its own option, because the foreach variable is a
                        // fresh variable on each iteration.
                        builder.AddAttribute(187, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickReview(option.Id)));
                        builder.OpenElement(188, "b");
                        builder.AddContent(189, ProfileFormat.Day(option.Date));
                        builder.CloseElement();
                        builder.AddMarkupContent(190, "\n");
                        builder.OpenElement(191, "i");
                        builder.AddContent(192, TypeLine(option));
                        builder.CloseElement();
                        builder.AddMarkupContent(193, "\n");
                        builder.OpenElement(194, "i");
                        builder.AddContent(195, ProfileFormat.Text(option.AuthorName));
                        builder.CloseElement();
                        builder.AddMarkupContent(196, "\n");
                        builder.OpenElement(197, "span");
                        builder.AddAttribute(198, "class", "tick");
                        builder.AddContent(199, chosen ? "✓" : "");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    // The draft is listed as the last menu item but opens the wizard through
                    // OpenDraft rather than becoming the selected review.
                    if (CanChange && Plan.Draft is { } pending)
                    {
                        builder.OpenElement(200, "button");
                        builder.AddAttribute(201, "class", "mi");
                        builder.AddAttribute(202, "type", "button");
                        builder.AddAttribute(203, "data-draft", "1");
                        builder.AddAttribute(204, "title", "A draft opens in the wizard");
                        builder.AddAttribute(205, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDraft));
                        builder.OpenElement(206, "b");
                        builder.AddContent(207, ProfileFormat.Day(pending.StartedDate));
                        builder.CloseElement();
                        builder.AddMarkupContent(208, "\n");
                        builder.OpenElement(209, "i");
                        builder.AddContent(210, pending.TypeDisplay);
                        builder.CloseElement();
                        builder.AddMarkupContent(211, "\n");
                        builder.OpenElement(212, "i");
                        builder.AddContent(213, pending.StatusDisplay);
                        builder.AddMarkupContent(214, " · opens in the wizard");
                        builder.CloseElement();
                        builder.AddMarkupContent(215, "\n<span></span>");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(216, "span");
                builder.AddAttribute(217, "class", "dd");
                // The compare dropdown keeps the same dd wrapper as the selector, with a small
                // left margin to separate the two.
                builder.AddAttribute(218, "style", "margin-left:6px");
                // With a comparison active the button shows its date and type and a separate ✕
                // beside it; without one a ghost "Compare with…" button is shown instead.
                if (Compared is { } compared)
                {
                    builder.OpenElement(219, "button");
                    builder.AddAttribute(220, "class", "ddb");
                    builder.AddAttribute(221, "type", "button");
                    builder.AddAttribute(222, "data-cmp", "1");
                    builder.AddAttribute(223, "data-open", _menu == Menu.Compare ? "1" : "0");
                    builder.AddAttribute(224, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(Menu.Compare)));
                    builder.OpenComponent<DsStrokeIcon>(225);
                    builder.AddComponentParameter(226, "Kind", "layers");
                    builder.AddComponentParameter(227, "Size", "13px");
                    builder.CloseComponent();
                    builder.AddMarkupContent(228, "\n");
                    builder.AddMarkupContent(229, "<i>vs</i>");
                    builder.OpenElement(230, "b");
                    builder.AddContent(231, ProfileFormat.Day(compared.Date));
                    builder.CloseElement();
                    builder.OpenElement(232, "i");
                    builder.AddContent(233, compared.TypeDisplay);
                    builder.CloseElement();
                    builder.AddMarkupContent(234, "\n");
                    builder.OpenElement(235, "span");
                    builder.AddAttribute(236, "class", "chev");
                    builder.OpenComponent<DsStrokeIcon>(237);
                    builder.AddComponentParameter(238, "Kind", "chev-down");
                    builder.AddComponentParameter(239, "Size", "12px");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(240, "\n");

                    // ClearCompare is needed because PickCompare only clears when the same entry
                    // is picked again, and the menu lists earlier entries only.
                    builder.OpenElement(241, "button");
                    builder.AddAttribute(242, "class", "selx");
                    builder.AddAttribute(243, "type", "button");
                    builder.AddAttribute(244, "title", "Stop comparing");
                    builder.AddAttribute(245, "aria-label", "Stop comparing");
                    builder.AddAttribute(246, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearCompare));
                    builder.AddMarkupContent(247, "✕");
                    builder.CloseElement();
                }
                else
                {
                    // Disabled at index 0, since the oldest assessment has nothing earlier to
                    // compare against; SelectedIndex is -1 only when History is empty, and then
                    // this body is not rendered.
                    builder.OpenElement(248, "button");
                    builder.AddAttribute(249, "class", "ddb");
                    builder.AddAttribute(250, "type", "button");
                    builder.AddAttribute(251, "data-ghost", "1");
                    builder.AddAttribute(252, "data-open", _menu == Menu.Compare ? "1" : "0");
                    builder.AddAttribute(253, "disabled", SelectedIndex <= 0);
                    builder.AddAttribute(254, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(Menu.Compare)));
                    builder.OpenComponent<DsStrokeIcon>(255);
                    builder.AddComponentParameter(256, "Kind", "layers");
                    builder.AddComponentParameter(257, "Size", "13px");
                    builder.CloseComponent();
                    builder.AddMarkupContent(258, "<b>Compare with…</b>");
                    builder.CloseElement();
                }

                // The compare menu can open whether or not a comparison is active, so the user can
                // switch to another earlier assessment.
                if (_menu == Menu.Compare)
                {
                    builder.OpenElement(259, "div");
                    builder.AddAttribute(260, "class", "scrim");
                    builder.AddAttribute(261, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _menu = Menu.None));
                    builder.CloseElement();
                    builder.AddMarkupContent(262, "\n");

                    builder.OpenElement(263, "div");
                    builder.AddAttribute(264, "class", "menu");
                    builder.AddAttribute(265, "role", "listbox");
                    builder.AddAttribute(266, "aria-label", "Compare with which assessment");
                    // Only assessments earlier than the selected one are offered: with five
                    // entries and index 3 selected, Take(3) gives indices 0 to 2, listed as 2, 1,
                    // 0.
                    foreach (PlanReviewDto option in Plan.History.Take(SelectedIndex).Reverse())
                    {
                        // The tick marks the current comparison, and choosing that entry again
                        // clears it in PickCompare.
                        bool chosen = option.Id == _compare;
                        builder.OpenElement(267, "button");
                        builder.AddAttribute(268, "class", "mi");
                        builder.AddAttribute(269, "type", "button");
                        builder.AddAttribute(270, "role", "option");
                        builder.AddAttribute(271, "data-in", chosen ? "1" : "0");
                        builder.AddAttribute(272, "aria-selected", chosen ? "true" : "false");
                        // PickCompare closes the menu as well, so a single click both chooses and
                        // dismisses.
                        builder.AddAttribute(273, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickCompare(option.Id)));
                        builder.OpenElement(274, "b");
                        builder.AddContent(275, ProfileFormat.Day(option.Date));
                        builder.CloseElement();
                        builder.AddMarkupContent(276, "\n");
                        builder.OpenElement(277, "i");
                        builder.AddContent(278, TypeLine(option));
                        builder.CloseElement();
                        builder.AddMarkupContent(279, "\n");
                        builder.OpenElement(280, "i");
                        builder.AddContent(281, ProfileFormat.Text(option.AuthorName));
                        builder.CloseElement();
                        builder.AddMarkupContent(282, "\n");
                        builder.OpenElement(283, "span");
                        builder.AddAttribute(284, "class", "tick");
                        builder.AddContent(285, chosen ? "✓" : "");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                // Closes the compare dropdown's span; the next CloseElement closes the selector
                // div.
                builder.CloseElement();

                builder.CloseElement();
            }

            // StatusTone leaves data-s off for statuses other than finalised, approved or
            // returned, so the pill keeps its default look.
            builder.OpenElement(286, "span");
            builder.AddAttribute(287, "class", "ar-status");
            builder.AddAttribute(288, "data-tour", "plan-status");
            builder.AddAttribute(289, "data-s", StatusTone(review));
            builder.AddContent(290, review.StatusDisplay);
            builder.CloseElement();
            builder.AddMarkupContent(291, "\n");

            builder.OpenElement(292, "div");
            builder.AddAttribute(293, "class", "ar-title");
            // The back title here speaks of the assessment, while the live body's speaks of the
            // plan; both step from a goal to its domain.
            if (_screen != Screen.Overview)
            {
                builder.OpenElement(294, "button");
                builder.AddAttribute(295, "class", "ar-back");
                builder.AddAttribute(296, "type", "button");
                builder.AddAttribute(297, "title", BackTitle);
                builder.AddAttribute(298, "aria-label", BackTitle);
                builder.AddAttribute(299, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
                builder.AddMarkupContent(300, "‹");
                builder.CloseElement();
            }
            builder.OpenElement(301, "h1");
            builder.AddAttribute(302, "class", "ar-h1");
            builder.AddContent(303, Title(review));
            builder.CloseElement();
            builder.CloseElement();

            // On a goal screen the goal's id is shown with a link to open the assessment record;
            // every other screen shows the assessment's id with no link.
            if (_screen == Screen.Goal && Goal is { } goal)
            {
                builder.OpenComponent<DsRecordId>(304);
                builder.AddComponentParameter(305, "Kind", "Goal");
                builder.AddComponentParameter(306, "Id", goal.ObjectiveId);
                builder.CloseComponent();
                builder.AddMarkupContent(307, "\n");
                builder.OpenComponent<RecordOpen>(308);
                builder.AddComponentParameter(309, "Kind", "Assessment");
                builder.AddComponentParameter(310, "Id", review.Id);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DsRecordId>(311);
                builder.AddComponentParameter(312, "Kind", "Assessment");
                builder.AddComponentParameter(313, "Id", review.Id);
                builder.CloseComponent();
            }

            builder.OpenElement(314, "span");
            builder.AddAttribute(315, "class", "ar-meta");
            // MetaLines gives short lines on deeper screens and a full account of dates, people
            // and neighbouring reviews on the overview.
            foreach (string line in MetaLines(review))
            {
                builder.OpenElement(316, "span");
                builder.AddContent(317, line);
                builder.CloseElement();
            }
            builder.CloseElement();

            // The returned note is tied to Plan.Draft, not to the review in view, so it appears
            // over whichever assessment is selected.
            if (_screen == Screen.Overview && CanChange && Plan.Draft is { IsReturned: true } returned)
                builder.AddContent(318, ReturnedNote(returned));

            // These two notes exclude each other: a review that is reviewed but not livened gets
            // the first, and otherwise an approved one gets the second.
            if (review.ReviewedNotLivened)
            {
                builder.OpenElement(319, "div");
                builder.AddAttribute(320, "class", "ar-note");
                builder.AddAttribute(321, "data-t", "warn");
                builder.OpenElement(322, "span");
                builder.AddAttribute(323, "class", "ico");
                builder.OpenComponent<DsStrokeIcon>(324);
                builder.AddComponentParameter(325, "Kind", "alert");
                builder.AddComponentParameter(326, "Size", "15px");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(327, "\n");
                builder.OpenElement(328, "div");
                builder.AddMarkupContent(329, "<b>Reviewed, not yet livened</b>\n");
                builder.OpenElement(330, "p");
                // The sentence is built in parts so that the possessive follows IsOwn and the
                // author's name goes through ProfileFormat.Text.
                builder.AddContent(331, "Goals are in the plan. Ratings, risks, About me and ");
                builder.AddContent(332, IsOwn ? "your" : FirstName + "'s");
                builder.AddContent(333, " own words are not, until ");
                builder.AddContent(334, ProfileFormat.Text(review.AuthorName));
                builder.AddContent(335, " livens the changes.");
                builder.CloseElement();
                builder.CloseElement();
                // Both buttons in these notes go to OpenReview, which navigates to this review's
                // own page in the wizard rather than a new assessment.
                if (CanChange)
                {
                    builder.OpenComponent<DsButtonControl>(336);
                    builder.AddComponentParameter(337, "Label", "Open in the wizard");
                    builder.AddComponentParameter(338, "Title", "Making changes live is in the assessment wizard");
                    builder.AddComponentParameter(339, "OnClick", EventCallback.Factory.Create(this, () => OpenReview(review.Id)));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            else if (review.Status == MyPlanAssessmentStatus.Approved)
            {
                builder.OpenElement(340, "div");
                builder.AddAttribute(341, "class", "ar-note");
                builder.OpenElement(342, "span");
                builder.AddAttribute(343, "class", "ico");
                builder.OpenComponent<DsStrokeIcon>(344);
                builder.AddComponentParameter(345, "Kind", "check");
                builder.AddComponentParameter(346, "Size", "15px");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(347, "\n");
                builder.OpenElement(348, "div");
                builder.OpenElement(349, "b");
                builder.AddContent(350, "Approved");
                builder.AddContent(351, string.IsNullOrEmpty(review.ReviewerName) ? "" : " by " + review.ReviewerName);
                // Reviewed is used as the approval date here; when it is null the heading ends
                // after the name.
                builder.AddContent(352, review.Reviewed is { } approvedOn ? ", " + NzStamp.ToStamp(approvedOn, "d MMM yyyy") : "");
                builder.CloseElement();
                builder.AddMarkupContent(353, "\n");
                builder.AddMarkupContent(354, "<p>Live in the plan, not yet finalised.</p>");
                builder.CloseElement();
                if (CanChange)
                {
                    builder.OpenComponent<DsButtonControl>(355);
                    builder.AddComponentParameter(356, "Label", "Change or finalise");
                    builder.AddComponentParameter(357, "OnClick", EventCallback.Factory.Create(this, () => OpenReview(review.Id)));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }

            // The submitted note shows only on the latest entry; an earlier submitted review in
            // History is shown without it.
            if (review.Status == MyPlanAssessmentStatus.Submitted && SelectedIndex == Plan.History.Count - 1)
            {
                // Worked out once because both forms of the note below use it; it is empty when
                // there is no submitted date, so the text reads "Submitted by name".
                string submitted = review.Submitted is { } submittedOn ? " " + NzStamp.ToStamp(submittedOn, "d MMM yyyy") : "";

                builder.OpenElement(358, "div");
                builder.AddAttribute(359, "class", "ar-note");
                builder.OpenElement(360, "span");
                builder.AddAttribute(361, "class", "ico");
                builder.OpenComponent<DsStrokeIcon>(362);
                builder.AddComponentParameter(363, "Kind", "alert");
                builder.AddComponentParameter(364, "Size", "15px");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(365, "\n");
                builder.OpenElement(366, "div");
                // A non-empty InReviewByName means someone holds the review, and the note names
                // them; otherwise it simply awaits approval.
                if (review.InReviewByName is { Length: > 0 } holder)
                {
                    builder.OpenElement(367, "b");
                    builder.AddContent(368, "In review with ");
                    builder.AddContent(369, holder);
                    builder.CloseElement();
                    builder.AddMarkupContent(370, "\n");
                    builder.OpenElement(371, "p");
                    builder.AddContent(372, "Since ");
                    // The time of day is formatted by the interpolation string with the current
                    // culture, not by NzStamp; when the time is missing the sentence reads "Since
                    // they started it".
                    builder.AddContent(373, review.InReviewSince is { } since ? $"{since:d MMM, h:mm tt}" : "they started it");
                    builder.AddContent(374, ". Submitted");
                    builder.AddContent(375, submitted);
                    builder.AddContent(376, " by ");
                    builder.AddContent(377, ProfileFormat.Text(review.AuthorName));
                    builder.AddContent(378, ". Nothing in it is in the plan until it is approved.");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(379, "<b>Awaiting approval</b>\n");
                    builder.OpenElement(380, "p");
                    builder.AddContent(381, "Submitted");
                    builder.AddContent(382, submitted);
                    builder.AddContent(383, " by ");
                    builder.AddContent(384, ProfileFormat.Text(review.AuthorName));
                    builder.AddContent(385, ". Nothing in it is in the plan until it is approved.");
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (CanChange)
                {
                    builder.OpenComponent<DsButtonControl>(386);
                    builder.AddComponentParameter(387, "Label", "Open in the wizard");
                    builder.AddComponentParameter(388, "Title", "Approve or return it in the assessment wizard");
                    builder.AddComponentParameter(389, "OnClick", EventCallback.Factory.Create(this, () => OpenReview(review.Id)));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }

            // The trigger note appears only on the overview, and its detail and goal lines are
            // skipped when empty.
            if (review.Trigger is { } trigger && _screen == Screen.Overview)
            {
                builder.OpenElement(390, "div");
                builder.AddAttribute(391, "class", "ar-note");
                builder.AddAttribute(392, "data-t", "bad");
                builder.OpenElement(393, "span");
                builder.AddAttribute(394, "class", "ico");
                builder.OpenComponent<DsStrokeIcon>(395);
                builder.AddComponentParameter(396, "Kind", "alert");
                builder.AddComponentParameter(397, "Size", "15px");
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(398, "\n");
                builder.OpenElement(399, "div");
                builder.OpenElement(400, "b");
                builder.AddContent(401, "Opened by: ");
                builder.AddContent(402, trigger.TypeDisplay);
                builder.AddMarkupContent(403, " · ");
                builder.AddContent(404, trigger.PriorityDisplay);
                builder.AddContent(405, " priority");
                builder.CloseElement();
                if (trigger.Detail is { Length: > 0 } detail)
                {
                    builder.OpenElement(406, "p");
                    builder.AddContent(407, detail);
                    builder.CloseElement();
                }
                if (trigger.GoalStatement is { Length: > 0 } statement)
                {
                    builder.OpenElement(408, "p");
                    builder.AddAttribute(409, "style", "color:var(--text-primary)");
                    builder.AddMarkupContent(410, "Goal: “");
                    builder.AddContent(411, statement);
                    builder.AddMarkupContent(412, "”");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the header div opened at the start of the method.
            builder.CloseElement();

            // The domain and goal readers get the review and any comparison, so they can show
            // ratings as of that assessment.
            if (_screen == Screen.Domain && Domain is { } domain)
            {
                builder.OpenComponent<PlanDomainRead>(413);
                builder.AddComponentParameter(414, "Plan", Plan);
                builder.AddComponentParameter(415, "Domain", domain);
                builder.AddComponentParameter(416, "Review", review);
                builder.AddComponentParameter(417, "Compared", Compared);
                builder.AddComponentParameter(418, "OnGoal", EventCallback.Factory.Create<int>(this, OpenGoal));
                builder.AddComponentParameter(419, "OnPickReview", EventCallback.Factory.Create<int>(this, PickReview));
                // On an earlier review these are default callbacks with no delegate, so routines
                // can be changed only from the latest version, as OnLatest describes.
                builder.AddComponentParameter(420, "OnEditRoutine", OnLatest ? RoutineEdit : default);
                builder.AddComponentParameter(421, "OnDeleteRoutine", OnLatest ? RoutineDelete : default);
                builder.CloseComponent();
            }
            else if (_screen == Screen.Goal && Goal is { } shownGoal)
            {
                // Unlike the domain reader, no OnGoal or OnPickReview is passed here; a goal
                // screen leaves only through Back.
                builder.OpenComponent<PlanGoalRead>(422);
                builder.AddComponentParameter(423, "Plan", Plan);
                builder.AddComponentParameter(424, "Goal", shownGoal);
                builder.AddComponentParameter(425, "Review", review);
                builder.AddComponentParameter(426, "Compared", Compared);
                builder.AddComponentParameter(427, "OnEditRoutine", OnLatest ? RoutineEdit : default);
                builder.AddComponentParameter(428, "OnDeleteRoutine", OnLatest ? RoutineDelete : default);
                builder.AddComponentParameter(429, "OnHistoryRoutine", OnLatest ? RoutineHistory : default);
                builder.AddComponentParameter(430, "OnAddRoutine", OnLatest ? RoutineAdd : default);
                builder.AddComponentParameter(431, "ReadsRoutines", ReadsRoutines);
                builder.CloseComponent();
            }
            else if (_screen == Screen.About)
            {
                // Uses the review's About me sections, so an earlier assessment shows its sections
                // as they stood then.
                builder.OpenComponent<PlanAboutMe>(432);
                builder.AddComponentParameter(433, "Sections", review.AboutMe);
                builder.CloseComponent();
            }
            else
            {
                // The overview takes the same callbacks as the live one, plus the selected review
                // and the comparison.
                builder.OpenComponent<PlanOverview>(434);
                builder.AddComponentParameter(435, "Plan", Plan);
                builder.AddComponentParameter(436, "Review", review);
                builder.AddComponentParameter(437, "Compared", Compared);
                builder.AddComponentParameter(438, "FirstName", FirstName);
                builder.AddComponentParameter(439, "IsOwn", IsOwn);
                builder.AddComponentParameter(440, "OnDomain", EventCallback.Factory.Create<int>(this, OpenDomain));
                builder.AddComponentParameter(441, "OnAbout", EventCallback.Factory.Create(this, OpenAbout));
                builder.AddComponentParameter(442, "OnAgreement", OnAgreement);
                builder.AddComponentParameter(443, "ShowAgreement", ShowAgreement);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Returns a fragment rather than writing straight into a builder, so BuildEmpty, BuildLive
        /// and BuildReview can all add it as content; its sequence numbers, 452 to 467, are its
        /// own.
        /// </summary>
        RenderFragment ReturnedNote(PlanDraftDto draft) => builder =>
        {
            builder.OpenElement(452, "div");
            builder.AddAttribute(453, "class", "ar-note");
            builder.AddAttribute(454, "data-t", "warn");
            builder.OpenElement(455, "span");
            builder.AddAttribute(456, "class", "ico");
            builder.OpenComponent<DsStrokeIcon>(457);
            builder.AddComponentParameter(458, "Kind", "alert");
            builder.AddComponentParameter(459, "Size", "15px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(460, "\n");
            builder.OpenElement(461, "div");
            builder.OpenElement(462, "b");
            builder.AddContent(463, string.IsNullOrEmpty(draft.ReturnedByName) ? "Returned for changes" : "Returned by " + draft.ReturnedByName);
            // Written with the fully qualified NzStamp name, though the using at the top of the
            // file already brings it into scope.
            builder.AddContent(464, draft.ReturnedOn is { } rr ? ", " + Raldalio.Core.Time.NzStamp.ToStamp(rr, "d MMM yyyy") : "");
            builder.CloseElement();
            // The reviewer's note is shown only when present; the closing instruction is shown
            // either way.
            if (!string.IsNullOrEmpty(draft.ReturnNote))
            {
                builder.OpenElement(465, "p");
                builder.AddContent(466, draft.ReturnNote);
                builder.CloseElement();
            }
            builder.AddMarkupContent(467, "<p>Make the changes in the assessment wizard, then submit it again.</p>");
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// None means no dropdown is open; Review and Compare name the two dropdowns in the
        /// reviewed header.
        /// </summary>
        enum Menu { None, Review, Compare }

        /// <summary>
        /// Overview is the default value, so a new component starts on the overview until
        /// OnParametersSet scopes it to a domain.
        /// </summary>
        enum Screen { Overview, Domain, Goal, About }

        /// <summary>
        /// The routine workflow in view. Both flows are the same drawer component — the
        /// history one is one more shape of the plan entry.
        /// </summary>
        WfWorkflow _routineFlow;
        /// <summary>
        /// Holds a message from ToUserMessage, shown by BuildRenderTree as an inline error above
        /// the body.
        /// </summary>
        string     _routineFailure;

        Screen _screen;
        Menu   _menu;
        /// <summary>
        /// An assessment id, not an index; it starts at 0 and is replaced by the latest entry's id
        /// when it matches nothing in History.
        /// </summary>
        int    _review;
        /// <summary>
        /// Null means no comparison; PickReview clears it whenever it would not be earlier than the
        /// newly chosen review.
        /// </summary>
        int?   _compare;
        /// <summary>
        /// A LifeDomainId, set by OpenDomain or by the scope in OnParametersSet and read back
        /// through Domain.
        /// </summary>
        int    _domain;
        /// <summary>
        /// An ObjectiveId, set by OpenGoal and used to look up the goal in both Plan.Goals and a
        /// review's Goals.
        /// </summary>
        int    _goal;

        /// <summary>The possessive the warnings use.</summary>
        const string Possessive = "their";

        /// <summary>
        /// Whether the review in view is the latest one. Routines are only changed from there;
        /// an earlier version is read as it was.
        /// </summary>
        private bool OnLatest => Plan.History.Count == 0 || _review == Plan.History[^1].Id;

        /// <summary>One workflow is shaped per gesture, so each one hands over its own story.</summary>
        private EventCallback<PlanRoutineDto> RoutineEdit =>
            CanChange ? EventCallback.Factory.Create<PlanRoutineDto>(this, r => OpenRoutineAsync(r, delete: false)) : default;

        /// <summary>
        /// Builds a delete workflow for the routine; without CanChange it is a default callback
        /// with no delegate.
        /// </summary>
        private EventCallback<PlanRoutineDto> RoutineDelete =>
            CanChange ? EventCallback.Factory.Create<PlanRoutineDto>(this, r => OpenRoutineAsync(r, delete: true)) : default;

        /// <summary>
        /// Reuses the edit workflow with history set to true, and needs ReadsRoutines as well as
        /// CanChange.
        /// </summary>
        private EventCallback<PlanRoutineDto> RoutineHistory =>
            CanChange && ReadsRoutines ? EventCallback.Factory.Create<PlanRoutineDto>(this, r => OpenRoutineAsync(r, delete: false, history: true)) : default;

        /// <summary>
        /// Adding needs no fetch, because the new workflow is built from the goal's ObjectiveId and
        /// statement; Watch runs at once, and the re-render after the callback shows the drawer.
        /// </summary>
        private EventCallback<PlanGoalDto> RoutineAdd =>
            CanChange ? EventCallback.Factory.Create<PlanGoalDto>(this, g =>
                Watch(PlanRoutineEditWorkflow.New(Api, Plan.ClientName, Plan.ClientId, g.ObjectiveId, g.Statement, ReadsRoutines))) : default;

        /// <summary>
        /// Runs as an EventCallback handler, so Blazor re-renders after it completes, showing
        /// either the drawer or the error.
        /// </summary>
        private async Task OpenRoutineAsync(PlanRoutineDto routine, bool delete, bool history = false)
        {
            // Cleared before the fetch, so a failure left from an earlier routine disappears as
            // soon as a new one is tried.
            _routineFailure = null;

            PlanRoutineEditDto wrote;
            // Any exception ends the attempt: the message is stored, no workflow is built, and the
            // previous _routineFlow is left as it was.
            try { wrote = await Api.GetPlanRoutineAsync(Plan.ClientId, routine.Id); }
            catch (Exception ex) { _routineFailure = ex.ToUserMessage(); return; }

            // Both workflows are built from the routine as fetched, not from the copy in the plan
            // document, so the drawer starts from the server's current version.
            WfWorkflow flow = delete
                ? new PlanRoutineDeleteWorkflow(Api, Plan.ClientName, wrote)
                : new PlanRoutineEditWorkflow(Api, Plan.ClientName, wrote, history, ReadsRoutines);

            // Watch has to run before the handler returns so that the re-render after the callback
            // already sees the new _routineFlow.
            Watch(flow);
        }

        /// <summary>
        /// Subscribes to the workflow's events and then puts it in view; every flow shown in the
        /// drawer comes through here.
        /// </summary>
        private void Watch(WfWorkflow flow)
        {
            // The workflow announces its own state changes, and this component re-renders so the
            // drawer shows them.
            flow.Changed += StateHasChanged;
            // A save does not update Plan here; OnChanged asks the owner to refetch, and the new
            // document arrives as a parameter.
            flow.Saved   += _ => OnChanged.InvokeAsync();
            // Closing clears the drawer and re-renders at once; the handlers stay attached to the
            // closed flow object, which is no longer referenced here.
            flow.Closed  += () => { _routineFlow = null; StateHasChanged(); };
            // Assigned after subscribing, so the drawer never holds a flow whose events are not
            // yet handled.
            _routineFlow  = flow;
        }

        /// <summary>
        /// Falls back to the full name when FirstWord returns null, so a single-word name is used
        /// as it stands.
        /// </summary>
        private string FirstName => ProfileFormat.FirstWord(Plan.ClientName) ?? Plan.ClientName;

        /// <summary>
        /// Runs on every new parameter set, including after a refetch, so it must keep the
        /// selection valid without undoing the user's place.
        /// </summary>
        protected override void OnParametersSet()
        {
            // With history, a selected id that has vanished, or the initial 0, moves to the latest
            // entry; a still-valid choice is kept across refetches.
            if (Plan.History.Count > 0)
            {
                // Example: History holds ids 11, 14 and 19 and _review is 0, so no entry matches
                // and _review becomes 19; if _review were 14 it would stay.
                if (!Plan.History.Any(h => h.Id == _review))
                    _review = Plan.History[^1].Id;
                // Raised on each parameter set, not only when the id changes, so the listener
                // hears the review again after every refetch.
                OnShown?.Invoke(_review);
            }

            // An assessment that was never made is not a page to open — the empty state
            // says so.
            else if (Raldalio.Client.Profile.ClientPlanRules.HasNoPlan(Plan))
                return;

            // Arriving by a domain's link scopes the tab to that domain once, as the
            // two-page page did. Comparing the id keeps a navigation as the trigger, so
            // moving between screens afterwards is not undone by a re-render.
            if (ScopeDomainId is int scope && _scopedTo != scope)
            {
                // Recorded before the lookup, so an id that matches no domain is still spent and
                // is not tried again on later renders.
                _scopedTo = scope;
                // Only a domain present in this plan opens its screen; otherwise the tab stays
                // where it was.
                if (Plan.Domains.Any(d => d.LifeDomainId == scope))
                {
                    _domain = scope;
                    _screen = Screen.Domain;
                }
            }
        }

        /// <summary>
        /// Falls back to the latest entry when _review matches nothing, and is null only when
        /// History is empty.
        /// </summary>
        PlanReviewDto Selected    => Plan.History.FirstOrDefault(h => h.Id == _review) ?? Plan.History.LastOrDefault();
        /// <summary>
        /// FindIndex returns -1 when Selected is null; the step buttons, compare menu and meta
        /// lines all depend on this index.
        /// </summary>
        int SelectedIndex         => Plan.History.FindIndex(h => h.Id == Selected?.Id);
        /// <summary>
        /// Null when no comparison is set or when its id is no longer in History after a refetch.
        /// </summary>
        PlanReviewDto Compared    => _compare is int id ? Plan.History.FirstOrDefault(h => h.Id == id) : null;
        /// <summary>
        /// Null when _domain matches no domain; the titles then fall back to "Life domain" or "the
        /// domain".
        /// </summary>
        PlanDomainDto Domain      => Plan.Domains.FirstOrDefault(d => d.LifeDomainId == _domain);
        /// <summary>
        /// GetValueOrDefault returns null for an id not in Plan.Goals, which sends the goal
        /// branches to their fallbacks.
        /// </summary>
        PlanGoalDto Goal          => Plan.Goals.GetValueOrDefault(_goal);

        /// <summary>
        /// Example: with Review open, Toggle(Review) gives None and Toggle(Compare) gives Compare.
        /// </summary>
        void Toggle(Menu menu) => _menu = _menu == menu ? Menu.None : menu;

        /// <summary>
        /// Used by the selector menu, the step buttons and the domain reader, so all three keep the
        /// comparison rule below.
        /// </summary>
        void PickReview(int id)
        {
            // OnShown is raised straight away rather than waiting for the next OnParametersSet,
            // since picking a review does not change parameters.
            _review = id;
            OnShown?.Invoke(id);

            // Comparing an assessment against itself is nothing and against the one after it
            // is arithmetic — so choosing an earlier one puts the later back on screen.
            if (_compare is int compare &&
                Plan.History.FindIndex(h => h.Id == compare) >= Plan.History.FindIndex(h => h.Id == id))
                _compare = null;

            // Closing the menu here also covers the step buttons, which were clicked with no menu
            // open.
            _menu = Menu.None;
        }

        /// <summary>
        /// Example: with _compare at 14, picking 14 clears it and picking 11 replaces it.
        /// </summary>
        void PickCompare(int id)   { _compare = _compare == id ? null : id; _menu = Menu.None; }
        void ClearCompare()        { _compare = null; _menu = Menu.None; }

        /// <summary>
        /// Moves by one place in History, oldest first, and calls PickReview so the comparison rule
        /// still applies.
        /// </summary>
        void Step(int direction)
        {
            // The bounds check makes a step past either end do nothing, even though the buttons
            // are already disabled there.
            int next = SelectedIndex + direction;
            if (next >= 0 && next < Plan.History.Count)
                PickReview(Plan.History[next].Id);
        }

        /// <summary>
        /// Sets the domain first so the screen and its title find it on the next render.
        /// </summary>
        void OpenDomain(int domainId) { _domain = domainId; _screen = Screen.Domain; }
        /// <summary>
        /// _domain is left alone, so Back from this goal returns to the domain the goal was opened
        /// from.
        /// </summary>
        void OpenGoal(int objectiveId){ _goal = objectiveId; _screen = Screen.Goal; }
        void OpenAbout()              => _screen = Screen.About;

        /// <summary>
        /// Goal steps back to Domain; Domain, About and Overview all go to Overview.
        /// </summary>
        void Back()
        {
            _screen = _screen == Screen.Goal ? Screen.Domain : Screen.Overview;
        }

        /// <summary>
        /// Uses the current domain's name when found; for example "Back to Housing" from a goal
        /// opened in a domain named Housing.
        /// </summary>
        string BackTitle => _screen == Screen.Goal ? "Back to " + (Domain?.Name ?? "the domain") : "Back to the assessment";

        string LiveBackTitle => _screen == Screen.Goal ? "Back to " + (Domain?.Name ?? "the domain") : "Back to the plan";

        /// <summary>
        /// The live plan's heading: a domain or goal screen falls back to placeholder text when its
        /// lookup fails, and the overview names the person.
        /// </summary>
        string LiveTitle => _screen switch
        {
            Screen.Domain => Domain?.Name ?? "Life domain",
            Screen.Goal   => Goal?.Statement is { Length: > 0 } s ? s : "(Untitled goal)",
            Screen.About  => "About me",
            _             => "Plan for " + Plan.ClientName
        };

        /// <summary>
        /// The live plan is what is shown when no assessment has ever been reviewed. It has no
        /// assessor, no date and no status, so where it stands is in words.
        /// </summary>
        List<string> LiveMetaLines
        {
            get
            {
                // The base line is always present; the goal and overview additions are placed
                // around it.
                List<string> lines = ["The live plan, as it stands"];

                // Inserted at the front, so a goal screen reads with its domain name first.
                if (_screen == Screen.Goal && Domain is { } domain)
                    lines.Insert(0, domain.Name);

                // The draft line is built like the empty state's meta, for example "Review started
                // 4 Mar 2024 by name, not finalised" when the type display is "Review".
                if (_screen == Screen.Overview && Plan.Draft is { } draft)
                    lines.Add($"{draft.TypeDisplay} started {Raldalio.Core.Time.NzStamp.ToStamp(draft.StartedDate, "d MMM yyyy")}" +
                              (string.IsNullOrEmpty(draft.AuthorName) ? "" : " by " + draft.AuthorName) +
                              ", not finalised");

                return lines;
            }
        }

        /// <summary>
        /// On a goal screen the statement as written in the review is preferred, then the plan's
        /// current statement, then "(Untitled goal)"; the overview title joins the review type and
        /// the person's name.
        /// </summary>
        string Title(PlanReviewDto review) => _screen switch
        {
            Screen.Domain => Domain?.Name ?? "Life domain",
            Screen.Goal   => (Goal is { } g ? (review.Goals.GetValueOrDefault(g.ObjectiveId)?.Statement is { Length: > 0 } rs ? rs : g.Statement) : null) is { Length: > 0 } s
                ? s : "(Untitled goal)",
            Screen.About  => "About me",
            _             => review.TypeDisplay + " assessment for " + Plan.ClientName
        };

        /// <summary>
        /// Two shapes: deeper screens get type, date and author, and the overview gets the full
        /// account in a fixed order.
        /// </summary>
        List<string> MetaLines(PlanReviewDto review)
        {
            // Every screen other than the overview takes this short form, including About me.
            if (_screen != Screen.Overview)
            {
                // Starts with type and date; the author is appended only if present, and the
                // domain name is put first on goal screens.
                List<string> sub = [review.TypeDisplay, Raldalio.Core.Time.NzStamp.ToStamp(review.Date, "d MMM yyyy")];
                if (!string.IsNullOrEmpty(review.AuthorName)) sub.Add(review.AuthorName);
                if (_screen == Screen.Goal && Domain is { } dom) sub.Insert(0, dom.Name);
                return sub;
            }

            List<string> lines = [];
            // The first line depends on status: a submitted review shows its submitted date, or
            // its created date when that is missing; otherwise a completed date if any, else the
            // created date labelled Started.
            lines.Add(review.Status == MyPlanAssessmentStatus.Submitted
                ? "Submitted " + Raldalio.Core.Time.NzStamp.ToStamp(review.Submitted ?? review.Created, "d MMM yyyy")
                : review.Completed is { } completed
                    ? "Completed " + Raldalio.Core.Time.NzStamp.ToStamp(completed, "d MMM yyyy")
                    : "Started " + Raldalio.Core.Time.NzStamp.ToStamp(review.Created, "d MMM yyyy"));
            // Unlike the shorter form above, this line is always added, with the author's name
            // passed through ProfileFormat.Text.
            lines.Add("Conducted by " + ProfileFormat.Text(review.AuthorName));

            // The support type line is added only when the review has one.
            string support = review.SupportTypeDisplay;
            if (!string.IsNullOrEmpty(support)) lines.Add(support);

            // One date serves both outcomes: a returned review reads "Returned", every other
            // status reads "Reviewed", and the reviewer's name follows when present.
            if (review.Reviewed is { } reviewed)
                lines.Add((review.Status == MyPlanAssessmentStatus.Returned ? "Returned" : "Reviewed") +
                          " " + Raldalio.Core.Time.NzStamp.ToStamp(reviewed, "d MMM yyyy") +
                          (string.IsNullOrEmpty(review.ReviewerName) ? "" : " by " + review.ReviewerName));

            // Added only once the review has been made live, which is a separate date from being
            // reviewed.
            if (review.Livened is { } livened)
                lines.Add("Made live " + Raldalio.Core.Time.NzStamp.ToStamp(livened, "d MMM yyyy"));

            // Neighbouring assessments, so moving from one to the next is oriented.
            int index = SelectedIndex;
            // Example: with three entries and index 1 selected, this adds the date of index 0 and
            // the next block names index 2; index 0 gets only the second, and index 2 only the
            // first.
            if (index > 0)
                lines.Add("Previous review " + Raldalio.Core.Time.NzStamp.ToStamp(Plan.History[index - 1].Date, "d MMM yyyy"));

            // The index >= 0 check keeps the -1 from an empty History from reading entry 0.
            if (index >= 0 && index < Plan.History.Count - 1)
            {
                PlanReviewDto later = Plan.History[index + 1];
                // The later entry's type is lowercased to sit mid-sentence after its Short text.
                lines.Add("Superseded by the " + later.Short + " " + later.TypeDisplay.ToLowerInvariant());
            }

            return lines;
        }

        /// <summary>
        /// Example: type "Review" with support "Full" gives "Review · Full", and an empty support
        /// type gives just "Review".
        /// </summary>
        static string TypeLine(PlanReviewDto review) =>
            string.IsNullOrEmpty(review.SupportTypeDisplay) ? review.TypeDisplay : review.TypeDisplay + " · " + review.SupportTypeDisplay;

        /// <summary>
        /// Returns null for submitted and any other status, which leaves the data-s attribute off
        /// the pill.
        /// </summary>
        static string StatusTone(PlanReviewDto review) => review.Status switch
        {
            MyPlanAssessmentStatus.Finalised => "ok",
            MyPlanAssessmentStatus.Approved  => "ok",
            MyPlanAssessmentStatus.Returned  => "warn",
            _                                => null
        };

        /// <summary>
        /// Returns a completed Task so it fits both the EventCallback factory and the button
        /// OnClick parameters.
        /// </summary>
        private Task OpenDraft()
        {
            _menu = Menu.None;
            // Uses the same wizard address, with new=1, as the "New assessment" buttons.
            Nav.NavigateTo($"/people/{Plan.ClientId}/assessment?new=1");
            return Task.CompletedTask;
        }

        /// <summary>
        /// A review that is not finalised is not something this tab changes — the person can
        /// read it as written, which is the whole of the request. Its edits, and any changes
        /// to make live, belong to the workflow that owns the assessment.
        /// </summary>
        private Task OpenReview(int assessmentId)
        {
            // Closes the menu first, then navigates to the assessment's own page by its id.
            _menu = Menu.None;
            Nav.NavigateTo($"/people/{Plan.ClientId}/assessment/{assessmentId}");
            return Task.CompletedTask;
        }
    }
}
