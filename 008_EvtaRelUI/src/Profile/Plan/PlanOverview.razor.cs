/*
 * Renders a client's plan overview as a hand-built Blazor render tree. It shows either the live
 * plan (Review null) or one review from Plan.History, and can set that review beside a second
 * review passed in Compared. BuildRenderTree lays out an optional agreement bar, a changes bar and
 * a two-column grid, and calls one Render* helper per section. The domain cards take their numbers
 * and wording from Card or LiveCard, which read Review, Compared and the review's position in the
 * history. The component holds no fields beyond its parameters: clicks on domains, risks and About
 * me sections go back to the parent through OnDomain and OnAbout.
 */
using System.Diagnostics.CodeAnalysis;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Plan;

public class PlanOverview : ComponentBase
{
    /// <summary>
    /// Card uses this as the Movement text when the latest review left an assigned domain unrated
    /// but the live plan has a rating for it; the card then shows the live numbers.
    /// </summary>
    public const string NotChangedAtThisReview = "Not changed at this review";

    /// <summary>
    /// Marked EditorRequired, so the parent must always supply it; the null! initialiser only
    /// satisfies the compiler until the parameter is set.
    /// </summary>
    [Parameter][EditorRequired] public ClientPlanReadDto Plan { get; set; } = null!;

    /// <summary>Null means the current plan.</summary>
    [Parameter] public PlanReviewDto? Review { get; set; }
    /// <summary>
    /// The attribute tells the compiler that Review is non-null whenever IsLive is false, so the
    /// !IsLive block in BuildRenderTree can pass Review on without a null check.
    /// </summary>
    [MemberNotNullWhen(false, nameof(Review))] private bool IsLive => Review is null;
    /// <summary>
    /// With a review shown, its own About me snapshot is used, so sections written after that
    /// review do not leak into it.
    /// </summary>
    private IReadOnlyList<PlanAboutMeDto> AboutMe => Review?.AboutMe ?? Plan.AboutMe;

    /// <summary>Compare the selected review with this one.</summary>
    [Parameter] public PlanReviewDto? Compared { get; set; }
    /// <summary>
    /// IsOwn switches the headings between "you" wording and wording built from FirstName.
    /// </summary>
    [Parameter] public bool IsOwn { get; set; }
    [Parameter][EditorRequired] public string FirstName { get; set; } = string.Empty;
    /// <summary>
    /// OnDomain receives the LifeDomainId of the clicked domain card or risk row (see Open).
    /// </summary>
    [Parameter] public EventCallback<int> OnDomain { get; set; }
    [Parameter] public EventCallback OnAbout { get; set; }

    /// <summary>
    /// Passed on to AgreementBar, which BuildRenderTree renders only when ShowAgreement is set and
    /// IsOlder is false.
    /// </summary>
    [Parameter] public EventCallback<Agreements.AgreementOpen> OnAgreement { get; set; }
    [Parameter] public bool ShowAgreement { get; set; }

    /// <summary>
    /// Position of the shown review in Plan.History, matched by Id. It is -1 for the live plan and
    /// also for a review whose Id is not in the history.
    /// </summary>
    private int Index => Review is null ? -1 : Plan.History.FindIndex(h => h.Id == Review.Id);
    /// <summary>
    /// The history entry just before the shown one. It is null for the first entry, for the live
    /// plan and for a review missing from the history, so no changes bar is drawn in those cases.
    /// </summary>
    private PlanReviewDto? Previous => Index > 0 ? Plan.History[Index - 1] : null;
    /// <summary>
    /// True for any review found in the history other than its last entry. Card then shows today's
    /// live rating large and the review's rating small, and the domain header adds a hint
    /// explaining this.
    /// </summary>
    private bool IsOlder => Index >= 0 && Index < Plan.History.Count - 1;
    /// <summary>
    /// Questions depend on the shown review's Type; the live plan has none.
    /// </summary>
    private IReadOnlyList<VoiceQuestion> Questions => Review is { } r ? ClientPlanRules.VoiceQuestions(r.Type) : Array.Empty<VoiceQuestion>();
    private int RatableCount => Plan.Domains.Count(d => !d.IsUnassigned);
    /// <summary>
    /// A domain missing from the review's Domains yields a null rating, and the lifted comparison
    /// null &gt; 0 is false, so that domain counts as unrated.
    /// </summary>
    private int RatedCount => Plan.Domains.Count(d => !d.IsUnassigned && (Review is null ? d.Rating : Review.Domains.GetValueOrDefault(d.LifeDomainId)?.Rating) > 0);
    /// <summary>
    /// Flattens each domain's RiskIds into (risk, domain) pairs and drops ids with no entry in
    /// Plan.Risks. A risk listed under two domains gives two rows, each opening its own domain.
    /// </summary>
    private List<(PlanRiskDto Risk, PlanDomainDto Domain)> RiskRows => Plan.Domains
        .SelectMany(d => d.RiskIds.Select(id => (risk: Plan.Risks.GetValueOrDefault(id), domain: d)))
        .Where(x => x.risk is not null)
        .Select(x => (x.risk!, x.domain))
        .ToList();

    /// <summary>
    /// Each call site uses a fixed literal sequence number so Blazor's diff can match frames
    /// between renders. Loop iterations reuse the same numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ov");
        // Both the live plan and the latest review get the agreement bar; older reviews never do.
        if (!IsOlder && ShowAgreement)
        {
            builder.OpenComponent<Agreements.AgreementBar>(2);
            builder.AddComponentParameter(3, "ClientId", Plan.ClientId);
            builder.AddComponentParameter(4, "OnOpen", EventCallback.Factory.Create<Agreements.AgreementOpen>(this, OnAgreement));
            builder.CloseComponent();
        }
        // The changes bar needs both the shown review and the one before it, because its "since"
        // label comes from the previous review.
        if (Review is { } current && Previous is { } previous)
            RenderChanges(builder, current, previous);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "cols");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "col");
        // The legend appears only in compare mode: the shown review first, then the compared one,
        // in the same order as the two text columns inside each domain card.
        if (Compared is { } compared && Review is { } shown)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "legend");
            RenderLegend(builder, shown);
            builder.AddMarkupContent(11, "\n");
            RenderLegend(builder, compared);
            builder.CloseElement();
        }
        RenderDomains(builder);
        // The About, voice and summary sections exist only for a review; the live plan shows
        // domains alone in this column.
        if (!IsLive)
        {
            RenderAbout(builder, Review);
            // The voice section is kept when either review has voice text, so a compared review's
            // answers are not hidden just because the shown review has none.
            if (HasVoice(Review) || Compared is { } other && HasVoice(other))
                RenderVoice(builder, Review);
            RenderSummary(builder, Review);
        }
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n\n");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "col");
        RenderAboutMe(builder);
        builder.AddMarkupContent(15, "\n\n");
        RenderRisks(builder);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes one bold count and label per entry of review.Counts, in a fixed order, followed by
    /// the short name of the review it is measured against.
    /// </summary>
    private static void RenderChanges(RenderTreeBuilder builder, PlanReviewDto review, PlanReviewDto previous)
    {
        var counts = review.Counts;
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "bar");
        builder.AddAttribute(22, "data-tour", "plan-changes");
        // The tuple element is typed as object so one loop can hand each count to AddContent.
        foreach (var (count, label) in new (object, string)[]
        {
            (counts.NewGoals, "new goals"),
            (counts.Revised, "revised"),
            (counts.Ended, "ended"),
            (counts.Carried, "carried forward"),
            (counts.DomainsRated, "domains rated"),
            (counts.Risks, "risks"),
        })
        {
            builder.OpenElement(23, "span");
            builder.OpenElement(24, "b");
            builder.AddContent(25, count);
            builder.CloseElement();
            builder.OpenElement(26, "i");
            builder.AddContent(27, label);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n");
        }
        builder.OpenElement(29, "span");
        builder.AddAttribute(30, "class", "since");
        builder.AddContent(31, "since ");
        builder.AddContent(32, previous.Short);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes one legend line: the review date through NzStamp with a "d MMM yyyy" pattern, then
    /// the type and the author name.
    /// </summary>
    private static void RenderLegend(RenderTreeBuilder builder, PlanReviewDto review)
    {
        builder.OpenElement(40, "div");
        builder.OpenElement(41, "b");
        builder.AddContent(42, NzStamp.ToStamp(review.Date, "d MMM yyyy"));
        builder.CloseElement();
        builder.OpenElement(43, "i");
        builder.AddContent(44, review.TypeDisplay);
        builder.AddMarkupContent(45, " · ");
        builder.AddContent(46, ProfileFormat.Text(review.AuthorName));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the "Life domains" section: a rated count, an optional large/small hint, and one
    /// button card per entry in Plan.Domains in list order, each built from Card.
    /// </summary>
    private void RenderDomains(RenderTreeBuilder builder)
    {
        builder.OpenElement(50, "section");
        builder.AddAttribute(51, "class", "c");
        builder.AddAttribute(52, "data-tour", "plan-domains");
        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "ch");
        builder.AddMarkupContent(55, "<h2>Life domains</h2>\n");
        builder.OpenElement(56, "span");
        builder.AddAttribute(57, "class", "cnt");
        // For example, five domains with one unassigned and three rated give "3 of 4 rated";
        // unassigned domains count in neither figure.
        builder.AddContent(58, $"{RatedCount} of {RatableCount} rated");
        builder.CloseElement();
        // The hint matches Card, which puts the live rating in Big and the review's rating in
        // Small only for an older review outside compare mode.
        if (IsOlder && Compared is null)
            builder.AddMarkupContent(59, "<span class=\"cnt\" style=\"margin-left:auto\">Large: today · small: at this review</span>");
        builder.CloseElement();
        builder.AddMarkupContent(60, "\n");
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "dg");
        // data-cmp tells the stylesheet whether the cards hold the two-column compare text.
        builder.AddAttribute(63, "data-cmp", Compared is null ? "0" : "1");
        foreach (var domain in Plan.Domains)
        {
            var card = Card(domain);
            builder.OpenElement(64, "button");
            builder.AddAttribute(65, "class", "dc");
            builder.AddAttribute(66, "type", "button");
            builder.AddAttribute(67, "data-off", card.IsOff ? "1" : "0");
            builder.AddAttribute(68, "data-r", card.Rating);
            // The foreach variable is a fresh variable on each iteration, so each button's lambda
            // opens its own domain.
            builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(domain)));
            builder.OpenElement(70, "b");
            builder.AddContent(71, domain.Name);
            builder.CloseElement();
            builder.AddMarkupContent(72, "\n");
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "rt");
            builder.OpenElement(75, "span");
            builder.AddAttribute(76, "class", "n");
            builder.AddContent(77, card.Big);
            builder.CloseElement();
            // Small is null unless a second, differing rating exists, so most cards show a single
            // number.
            if (card.Small is { Length: > 0 } small)
            {
                builder.OpenElement(78, "span");
                builder.AddAttribute(79, "class", "then");
                builder.AddAttribute(80, "title", card.SmallTitle);
                builder.AddContent(81, small);
                builder.CloseElement();
            }
            builder.OpenElement(82, "span");
            builder.AddAttribute(83, "class", "w");
            builder.OpenElement(84, "span");
            builder.AddAttribute(85, "class", "st");
            builder.AddContent(86, card.Stage);
            builder.CloseElement();
            builder.AddMarkupContent(87, "\n");
            builder.OpenElement(88, "span");
            builder.AddAttribute(89, "class", "mv");
            builder.AddContent(90, card.Movement);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(91, "\n");
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "dl");
            foreach (var line in card.Lines)
            {
                builder.OpenElement(94, "span");
                builder.AddContent(95, line);
                builder.CloseElement();
            }
            builder.CloseElement();
            // Side-by-side text is added only in compare mode and only for assigned domains.
            // Either review may lack the domain, hence the null-conditional reads.
            if (Compared is { } compared && Review is { } current && !domain.IsUnassigned)
            {
                var mine = current.Domains.GetValueOrDefault(domain.LifeDomainId);
                var theirs = compared.Domains.GetValueOrDefault(domain.LifeDomainId);
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "dtxt");
                builder.OpenElement(98, "div");
                builder.AddContent(99, Prose("How I can get there", mine?.WorkingWell));
                builder.AddMarkupContent(100, "\n");
                builder.AddContent(101, Prose("What I am working towards", mine?.GetThere));
                builder.CloseElement();
                builder.AddMarkupContent(102, "\n");
                builder.OpenElement(103, "div");
                // The compared column gets its own placeholder so a domain absent from that review
                // reads differently from one recorded without text.
                builder.AddContent(104, Prose("How I can get there", theirs?.WorkingWell, "Not in that review"));
                builder.AddMarkupContent(105, "\n");
                builder.AddContent(106, Prose("What I am working towards", theirs?.GetThere, "Not in that review"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes the "About this plan" section: participation and contact, then participants and
    /// meetings when there are any, then information sources.
    /// </summary>
    private void RenderAbout(RenderTreeBuilder builder, PlanReviewDto review)
    {
        builder.OpenElement(110, "section");
        builder.AddAttribute(111, "class", "c");
        builder.AddMarkupContent(112, "<div class=\"ch\"><h2>About this plan</h2></div>\n");
        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "cb");
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "lead");
        builder.OpenElement(117, "div");
        builder.OpenElement(118, "span");
        // For example, with IsOwn false and FirstName set, the label reads "How <FirstName> was
        // involved".
        builder.AddContent(119, IsOwn ? "How you were involved" : "How " + FirstName + " was involved");
        builder.CloseElement();
        builder.AddMarkupContent(120, "\n");
        builder.OpenElement(121, "b");
        builder.AddContent(122, review.ParticipationDisplay);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(123, "\n<i></i>\n");
        builder.OpenElement(124, "div");
        builder.AddMarkupContent(125, "<span>Contact</span>\n");
        builder.OpenElement(126, "b");
        builder.AddContent(127, ProfileFormat.Text(review.ContactMethodDisplay));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The participants block is skipped entirely when the list is empty, not drawn with an
        // empty label.
        if (review.Participants.Count > 0)
        {
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "fld");
            builder.AddAttribute(130, "data-flat", "1");
            builder.AddMarkupContent(131, "<span>Who took part</span>\n");
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "pp");
            foreach (var participant in review.Participants)
            {
                builder.OpenElement(134, "div");
                builder.OpenElement(135, "span");
                builder.AddAttribute(136, "class", "av");
                // data-self flags the client's own avatar so it can be styled apart from the
                // others.
                builder.AddAttribute(137, "data-self", participant.IsClient ? "1" : "0");
                builder.AddContent(138, Initials(participant.Name));
                builder.CloseElement();
                builder.AddMarkupContent(139, "\n");
                builder.OpenElement(140, "span");
                builder.AddAttribute(141, "class", "nm");
                builder.OpenElement(142, "b");
                builder.AddContent(143, participant.Name);
                builder.CloseElement();
                builder.AddMarkupContent(144, "\n");
                builder.OpenElement(145, "span");
                builder.AddContent(146, ProfileFormat.Text(participant.Role));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        if (review.Meetings.Count > 0)
        {
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "fld");
            builder.AddAttribute(149, "data-flat", "1");
            builder.AddMarkupContent(150, "<span>Meetings</span>\n");
            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "mt");
            foreach (var meeting in review.Meetings)
            {
                builder.OpenElement(153, "div");
                builder.OpenElement(154, "i");
                // Meeting dates are formatted directly with ToString, unlike the legend date,
                // which goes through NzStamp.
                builder.AddContent(155, meeting.Date.ToString("d MMM yyyy"));
                builder.CloseElement();
                builder.AddMarkupContent(156, "\n");
                builder.OpenElement(157, "div");
                builder.OpenElement(158, "b");
                builder.AddContent(159, meeting.TypeDisplay);
                builder.CloseElement();
                // The notes paragraph is written only when there is text, so meetings without
                // notes show only the type.
                if (meeting.Notes is { Length: > 0 } notes)
                {
                    builder.OpenElement(160, "p");
                    builder.AddContent(161, notes);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Prose returns a RenderFragment, so AddContent renders the label and text as a nested
        // block here.
        builder.AddContent(162, Prose("Information used to develop this plan", review.InformationSources));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Lists every question asked for the shown review's type, with its recorded answer or "Not
    /// recorded". In compare mode each answer is paired with the compared review's answer to the
    /// same field.
    /// </summary>
    private void RenderVoice(RenderTreeBuilder builder, PlanReviewDto review)
    {
        var questions = Questions;
        builder.OpenElement(170, "section");
        builder.AddAttribute(171, "class", "c");
        builder.OpenElement(172, "div");
        builder.AddAttribute(173, "class", "ch");
        builder.OpenElement(174, "h2");
        builder.AddContent(175, IsOwn ? "In your words" : "In " + FirstName + "'s words");
        builder.CloseElement();
        builder.AddMarkupContent(176, "\n");
        builder.OpenElement(177, "span");
        builder.AddAttribute(178, "class", "cnt");
        // Header wording: one question gives "one question", three give "3 questions".
        builder.AddContent(179, questions.Count == 1 ? "one question" : $"{questions.Count} questions");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(180, "\n");
        builder.OpenElement(181, "div");
        builder.AddAttribute(182, "class", "cb");
        foreach (var question in questions)
        {
            var answer = ClientPlanRules.Read(review.Voice, question.Field);
            builder.OpenElement(183, "div");
            builder.AddAttribute(184, "class", "pair");
            builder.AddAttribute(185, "data-cmp", Compared is null ? "0" : "1");
            RenderQuote(builder, question.Label, answer, "Not recorded");
            if (Compared is { } compared)
            {
                // Review types can ask different questions, so the field is looked up among the
                // compared type's questions. A null result means that type never asked it.
                var asked = ClientPlanRules.VoiceQuestions(compared.Type).FirstOrDefault(q => q.Field == question.Field);
                var theirs = asked is null ? null : ClientPlanRules.Read(compared.Voice, question.Field);
                // When the compared type asks the field, its own label is used. When it does not,
                // the placeholder names the type in lower case, for example "Not asked at a "
                // followed by compared.TypeDisplay lower-cased.
                RenderQuote(builder, asked?.Label ?? question.Label, theirs,
                    asked is null ? "Not asked at a " + compared.TypeDisplay.ToLowerInvariant() : "Not recorded");
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes one labelled quote. data-empty marks a placeholder, and null or empty text shows the
    /// supplied empty wording.
    /// </summary>
    private static void RenderQuote(RenderTreeBuilder builder, string label, string? text, string empty)
    {
        var hasText = text is { Length: > 0 };
        builder.OpenElement(190, "blockquote");
        builder.AddAttribute(191, "class", "q");
        builder.AddAttribute(192, "data-empty", hasText ? "0" : "1");
        builder.OpenElement(193, "span");
        builder.AddContent(194, label);
        builder.CloseElement();
        builder.AddMarkupContent(195, "\n");
        builder.OpenElement(196, "p");
        builder.AddContent(197, hasText ? text : empty);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// In compare mode, writes one paired row per SummaryRows entry. Otherwise it writes the four
    /// summary fields, plus the year summary when it applies.
    /// </summary>
    private void RenderSummary(RenderTreeBuilder builder, PlanReviewDto review)
    {
        builder.OpenElement(200, "section");
        builder.AddAttribute(201, "class", "c");
        builder.AddMarkupContent(202, "<div class=\"ch\"><h2>Manager's summary</h2></div>");
        if (Compared is { } compared)
        {
            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "cb");
            foreach (var (label, mine, theirs) in SummaryRows(compared))
            {
                builder.OpenElement(205, "div");
                builder.AddAttribute(206, "class", "pair");
                builder.AddAttribute(207, "data-cmp", "1");
                builder.AddContent(208, Prose(label, mine));
                builder.AddMarkupContent(209, "\n");
                builder.AddContent(210, Prose(label, theirs));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(211, "div");
            builder.AddAttribute(212, "class", "two");
            builder.AddContent(213, Prose("Overall impression", review.Summary.Overall));
            builder.AddMarkupContent(214, "\n");
            builder.AddContent(215, Prose("Immediate priorities", review.Summary.Priorities));
            builder.AddMarkupContent(216, "\n");
            builder.AddContent(217, Prose("Changes agreed", review.Summary.Changes));
            builder.AddMarkupContent(218, "\n");
            builder.AddContent(219, Prose("Success indicator for next review", review.Summary.Success));
            // The year summary is shown for a YearSummary review even when empty, so that type
            // always shows the field; for other types it appears only when text exists.
            if (review.Type == MyPlanAssessmentType.YearSummary || review.Summary.YearSummary is { Length: > 0 })
            {
                builder.OpenElement(220, "div");
                builder.AddAttribute(221, "class", "full");
                builder.AddContent(222, Prose("Year summary", review.Summary.YearSummary));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Writes the "About me" section from AboutMe, either the review's snapshot or the live plan's.
    /// Every section and the "Read in full" link raise OnAbout.
    /// </summary>
    private void RenderAboutMe(RenderTreeBuilder builder)
    {
        var aboutMe = AboutMe;
        builder.OpenElement(230, "section");
        builder.AddAttribute(231, "class", "c");
        builder.AddAttribute(232, "data-tour", "plan-about-me");
        builder.OpenElement(233, "div");
        builder.AddAttribute(234, "class", "ch");
        builder.AddMarkupContent(235, "<h2>About me</h2>\n");
        builder.OpenElement(236, "span");
        builder.AddAttribute(237, "class", "cnt");
        builder.AddContent(238, $"{aboutMe.Count} sections");
        builder.CloseElement();
        // The "Read in full" link is offered only when there is at least one section to read.
        if (aboutMe.Count > 0)
        {
            builder.OpenElement(239, "button");
            builder.AddAttribute(240, "class", "lnk");
            builder.AddAttribute(241, "type", "button");
            builder.AddAttribute(242, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAbout.InvokeAsync()));
            builder.AddMarkupContent(243, "Read in full →");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(244, "\n");
        builder.OpenElement(245, "div");
        builder.AddAttribute(246, "class", "cb");
        builder.AddAttribute(247, "style", "gap:6px");
        // The empty message differs between the live plan and a review, since a review records
        // what existed at that time.
        if (aboutMe.Count == 0)
        {
            builder.OpenElement(248, "span");
            builder.AddAttribute(249, "class", "empty");
            builder.AddContent(250, IsLive ? "No About me is written yet." : "No About me was written at this review.");
            builder.CloseElement();
        }
        foreach (var section in aboutMe)
        {
            builder.OpenElement(251, "button");
            builder.AddAttribute(252, "class", "am");
            builder.AddAttribute(253, "type", "button");
            builder.AddAttribute(254, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAbout.InvokeAsync()));
            builder.OpenElement(255, "b");
            builder.AddContent(256, section.Title);
            // Sections flagged Unchanged get a " · unchanged" suffix after the title.
            builder.AddContent(257, section.Unchanged ? " · unchanged" : "");
            builder.CloseElement();
            builder.AddMarkupContent(258, "\n");
            builder.OpenElement(259, "p");
            builder.AddContent(260, ProfileFormat.Text(section.Body));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes the "Risks" section from RiskRows: a count, an empty message when there are none, and
    /// one button per row that opens the row's domain.
    /// </summary>
    private void RenderRisks(RenderTreeBuilder builder)
    {
        var risks = RiskRows;
        builder.OpenElement(270, "section");
        builder.AddAttribute(271, "class", "c");
        builder.AddAttribute(272, "data-tour", "plan-risks");
        builder.OpenElement(273, "div");
        builder.AddAttribute(274, "class", "ch");
        builder.AddMarkupContent(275, "<h2>Risks</h2>");
        builder.OpenElement(276, "span");
        builder.AddAttribute(277, "class", "cnt");
        // The count is the number of rows, so a risk attached to two domains counts twice.
        builder.AddContent(278, risks.Count);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(279, "\n");
        builder.OpenElement(280, "div");
        builder.AddAttribute(281, "class", "cb");
        builder.AddAttribute(282, "style", "gap:6px");
        if (risks.Count == 0)
            builder.AddMarkupContent(283, "<span class=\"empty\">No risk is recorded.</span>");
        foreach (var (risk, domain) in risks)
        {
            builder.OpenElement(284, "button");
            builder.AddAttribute(285, "class", "rk");
            builder.AddAttribute(286, "type", "button");
            builder.AddAttribute(287, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(domain)));
            builder.OpenElement(288, "b");
            // An empty or null title falls back to "(Untitled risk)" so the button always has
            // text.
            builder.AddContent(289, risk.Title is { Length: > 0 } ? risk.Title : "(Untitled risk)");
            builder.CloseElement();
            builder.AddMarkupContent(290, "\n");
            builder.OpenElement(291, "span");
            builder.AddAttribute(292, "class", "bd");
            // data-s carries the tone; the badge text is the action word, both from
            // ClientPlanRules.
            builder.AddAttribute(293, "data-s", RiskTone(risk));
            builder.AddContent(294, RiskAction(risk));
            builder.CloseElement();
            builder.AddMarkupContent(295, "\n");
            builder.OpenElement(296, "i");
            builder.AddContent(297, RiskSub(risk, domain));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Forwards only the domain's LifeDomainId to the parent.
    /// </summary>
    private Task Open(PlanDomainDto domain) => OnDomain.InvokeAsync(domain.LifeDomainId);

    /// <summary>
    /// Builds the numbers and wording of one domain card for a shown review; the live plan goes to
    /// LiveCard instead.
    /// </summary>
    private DomainCard Card(PlanDomainDto domain)
    {
        var review = Review;
        if (review is null) return LiveCard(domain);
        // The review's rating for this domain, or 0 when the review has no entry for it.
        var rating = review.Domains.GetValueOrDefault(domain.LifeDomainId)?.Rating ?? 0;
        // The latest review, outside compare mode, leaves an assigned domain unrated while the
        // live plan rates it: the live card is shown and its Movement is replaced by
        // NotChangedAtThisReview.
        if (rating == 0 && !domain.IsUnassigned && Compared is null && !IsOlder && domain.Rating > 0) return LiveCard(domain) with { Movement = NotChangedAtThisReview };
        var blank = domain.IsUnassigned || rating == 0;
        // Outside compare mode, an older review shows today's rating as the large number;
        // otherwise the review's own rating is shown. Example: live 7, review 4, older review
        // gives showing 7, compared 4, Small "4", Movement "Rated 4 at this review".
        var showing = Compared is null && IsOlder ? domain.Rating : rating;
        // Outside compare mode, compared equals the review's rating, so on the latest review it
        // matches showing and no small number appears.
        var compared = Compared is null ? rating : Compared.Domains.GetValueOrDefault(domain.LifeDomainId)?.Rating ?? 0;
        // Compare mode example: the shown review rates 5 and the compared review rates 3, so
        // Movement is "<Short>: 3", plus " · " and the stage word when StageWord returns one, and
        // Small is "3". A compared rating of 0 gives "<Short>: not in that review".
        var movement = domain.IsUnassigned ? "No domain recorded" : Compared is { } cmp
            ? compared <= 0 ? $"{cmp.Short}: not in that review" : $"{cmp.Short}: {compared}{(ClientPlanRules.StageWord(domain, compared) is { Length: > 0 } csw ? " · " + csw : string.Empty)}"
            : blank ? string.Empty
            : IsOlder ? $"Rated {rating} at this review"
            : ClientPlanRules.Movement(rating, review.Domains.GetValueOrDefault(domain.LifeDomainId)?.PreviousRating, Previous?.Short);
        // Unassigned domains list objectives and risks only. Rated domains add the support level
        // first. A blank assigned domain lists nothing.
        var lines = new List<string>(4);
        if (domain.IsUnassigned)
        {
            AddObjectives(lines, domain);
            lines.Add(Plural(domain.RiskIds.Count, "risk"));
        }
        else if (!blank)
        {
            if (!string.IsNullOrEmpty(domain.SupportLevelDisplay)) lines.Add(domain.SupportLevelDisplay);
            AddObjectives(lines, domain);
            lines.Add(Plural(domain.RiskIds.Count, "risk"));
        }
        // A blank card shows "–" large and "0" as data-r. Small is set only for an assigned domain
        // whose compared rating is above 0 and differs from the shown one.
        return new DomainCard(
            blank,
            blank ? "0" : showing.ToString(),
            blank ? "–" : showing.ToString(),
            !domain.IsUnassigned && compared > 0 && compared != showing ? compared.ToString() : null,
            Compared is { } c ? "Rated at " + c.Short : "Rated at this review",
            domain.IsUnassigned ? "Legacy rows" : blank ? "Not in this review" : ClientPlanRules.StageWord(domain, showing) ?? $"Rated {showing}",
            movement,
            lines);
    }

    /// <summary>
    /// Builds a card from the live plan only. It never has a small number or a title, and its
    /// Movement is empty except for unassigned domains.
    /// </summary>
    private DomainCard LiveCard(PlanDomainDto domain)
    {
        var rating = domain.Rating;
        var hasObjectives = domain.GoalIds.Count > 0 || domain.RiskIds.Count > 0;
        var lines = new List<string>(4);
        // Objective and risk lines are always added, even for unrated domains, so the card still
        // shows what hangs off it.
        if (!domain.IsUnassigned && !string.IsNullOrEmpty(domain.SupportLevelDisplay)) lines.Add(domain.SupportLevelDisplay);
        AddObjectives(lines, domain);
        lines.Add(Plural(domain.RiskIds.Count, "risk"));
        // && binds before ||, so an assigned domain is greyed out only when it is unrated and has
        // no goals or risks. A rating of 0 with one goal stays active and shows "–" with "Not
        // rated".
        var blank = domain.IsUnassigned || rating == 0 && !hasObjectives;
        return new DomainCard(
            blank,
            rating > 0 ? rating.ToString() : "0",
            rating > 0 ? rating.ToString() : "–",
            null,
            string.Empty,
            domain.IsUnassigned ? "Legacy rows" : rating <= 0 ? "Not rated" : ClientPlanRules.StageWord(domain, rating) ?? $"Rated {rating}",
            domain.IsUnassigned ? "No domain recorded" : string.Empty,
            lines);
    }

    /// <summary>
    /// Pairs each summary field of the shown review with the compared review's. It is called only
    /// in compare mode, after BuildRenderTree has checked that Review is set.
    /// </summary>
    private List<(string Label, string? Mine, string? Theirs)> SummaryRows(PlanReviewDto other)
    {
        var a = Review!;
        var rows = new List<(string, string?, string?)>
        {
            ("Overall impression", a.Summary.Overall, other.Summary.Overall),
            ("Immediate priorities", a.Summary.Priorities, other.Summary.Priorities),
            ("Changes agreed", a.Summary.Changes, other.Summary.Changes),
            ("Success indicator for next review", a.Summary.Success, other.Summary.Success),
        };
        // The year summary row is added only when either side has text, unlike the single-review
        // view, which also shows it for YearSummary reviews.
        if (a.Summary.YearSummary is { Length: > 0 } || other.Summary.YearSummary is { Length: > 0 })
            rows.Add(("Year summary", a.Summary.YearSummary, other.Summary.YearSummary));
        return rows;
    }

    /// <summary>
    /// Returns a fragment for a labelled field. Its sequence numbers 100–106 sit in the fragment's
    /// own region, so they do not clash with the same numbers in RenderDomains.
    /// </summary>
    private RenderFragment Prose(string label, string? text, string empty = "Not recorded") => __b => { __b.OpenElement(100, "div"); __b.AddAttribute(101, "class", "fld"); __b.OpenElement(102, "span");
        __b.AddContent(103, label);
        __b.CloseElement();
        __b.OpenElement(104, "p");
        // Blazor omits an attribute whose value is null, so data-empty appears only on placeholder
        // text.
        __b.AddAttribute(105, "data-empty", text is { Length: > 0 } ? null : "1");
        __b.AddContent(106, text is { Length: > 0 } ? text : empty);
        __b.CloseElement();
        __b.CloseElement(); };

    /// <summary>
    /// Resolves the domain's GoalIds against Plan.Goals, dropping ids with no entry. It splits the
    /// result into goals and support needs by Kind.
    /// </summary>
    private void AddObjectives(List<string> lines, PlanDomainDto domain)
    {
        var objectives = domain.GoalIds.Select(id => Plan.Goals.GetValueOrDefault(id)).OfType<PlanGoalDto>().ToList();
        var goals = objectives.Count(g => g.Kind != MyPlanObjectiveType.SupportNeed);
        var needs = objectives.Count - goals;
        // Examples: 2 goals and 1 need give "2 goals", "1 support need"; 0 goals and 3 needs give
        // only "3 support needs"; nothing at all gives "0 goals".
        if (goals > 0 || needs == 0) lines.Add(Plural(goals, "goal"));
        if (needs > 0) lines.Add(Plural(needs, "support need"));
    }

    /// <summary>
    /// Adds "s" for every count except 1, so 0 gives "0 risks" and 1 gives "1 risk".
    /// </summary>
    private static string Plural(int count, string word) => $"{count} {word}{(count == 1 ? "" : "s")}";

    /// <summary>
    /// A review takes its action word from ClientPlanRules.RiskAction for that review; the live
    /// plan uses LiveRiskWord.
    /// </summary>
    private string? RiskAction(PlanRiskDto risk) => Review is { } review
        ? ClientPlanRules.RiskAction(review, risk)
        : ClientPlanRules.LiveRiskWord(risk);

    /// <summary>
    /// In review mode the tone is derived from the action word itself, so badge text and colour
    /// stay consistent.
    /// </summary>
    private string? RiskTone(PlanRiskDto risk) => Review is not null
        ? ClientPlanRules.RiskActionTone(RiskAction(risk))
        : ClientPlanRules.LiveRiskTone(risk);

    /// <summary>
    /// IsOff drives data-off. Rating goes to data-r, Big and Small are the large and small numbers,
    /// SmallTitle is the small number's tooltip, and Lines are the objective, risk and support
    /// lines.
    /// </summary>
    private sealed record DomainCard(bool IsOff, string Rating, string Big, string? Small, string SmallTitle, string Stage, string Movement, List<string> Lines);

    /// <summary>
    /// True when any of the five voice fields holds non-whitespace text; used only to decide
    /// whether the voice section is drawn at all.
    /// </summary>
    private static bool HasVoice(PlanReviewDto review) => new[]
    {
        review.Voice.OwnWords, review.Voice.WhatMatters, review.Voice.Reflection,
        review.Voice.SatisfactionWithSupport, review.Voice.SatisfactionWithPlan,
    }.Any(t => !string.IsNullOrWhiteSpace(t));

    /// <summary>
    /// Example: a risk in a named domain with both displays set reads "&lt;domain&gt; ·
    /// &lt;probability&gt; / &lt;severity&gt;"; if either display is empty, the part after the dot
    /// is "not assessed".
    /// </summary>
    private static string RiskSub(PlanRiskDto risk, PlanDomainDto domain) => (domain.IsUnassigned ? "No domain recorded" : domain.Name)
        + " · " + (risk.ProbabilityDisplay is { Length: > 0 } p && risk.SeverityDisplay is { Length: > 0 } s ? p + " / " + s : "not assessed");

    /// <summary>
    /// Takes the first letter of the first and last space-separated words, upper-cased: "alpha beta
    /// gamma" gives "AG", a single word gives one letter, and a blank name gives "?".
    /// </summary>
    private static string Initials(string name)
    {
        var words = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return words.Length == 0 ? "?"
            : words.Length == 1 ? words[0][..1].ToUpperInvariant()
            : (words[0][..1] + words[^1][..1]).ToUpperInvariant();
    }
}
