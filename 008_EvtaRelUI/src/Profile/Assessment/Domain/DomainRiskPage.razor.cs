/*
 * Renders the editing page for one risk record in an assessment session. If the session's current
 * item key no longer resolves to a risk and its domain, it shows a short notice with a way back to
 * the list instead. BuildRenderTree reads the risk from Session and works out read-only mode, a
 * rating level and which sections are already filled. It then builds the header, note and write-up
 * components, followed by two folding sections whose contents come from local render fragments.
 * Every field change goes through Edit, which applies it, flags a plan-held risk as edited and
 * updated unless it is being resolved, and marks the session changed. Which section is open is
 * read from and written to the session through DomainVocab, not kept in this component.
 */
namespace EvtaRel.UI.Profile.Assessment.Domain;

using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Profile.Assessment.Controls;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;

/// <summary>
/// One risk on a review. A header gives its name, what is recorded
/// about it, its rating and the actions on it (draft, move, remove,
/// change status). Below it, two sections are filled in order: the
/// risk itself (summary, category, likelihood, severity) and what is
/// written about it (description, early warning signs, safeguards).
/// Editing a risk the plan already had marks it as updated.
/// </summary>
public class DomainRiskPage : ComponentBase
{
    /// <summary>
    /// Every read and write on this page goes through this session, so it must be set before the
    /// first render.
    /// </summary>
    [Parameter][EditorRequired] public AssessmentSession Session { get; set; } = null!;

    // The framework's likelihood and severity options, by their labels,
    // with a note for each label.
    private static readonly List<string> LikeKeys =
        DomainVocab.Likelihoods.Select(x => x.Label).ToList();
    /// <summary>
    /// The options appear in the pickers in the same order as DomainVocab lists them.
    /// </summary>
    private static readonly List<string> SevKeys =
        DomainVocab.Severities.Select(x => x.Label).ToList();
    /// <summary>
    /// ToDictionary throws on a repeated label, so every label in the framework's lists must be
    /// unique or the class fails on first use; the same holds for the other dictionaries here.
    /// </summary>
    private static readonly Dictionary<string, string> LikeNotes =
        DomainVocab.Likelihoods.ToDictionary(x => x.Label, x => x.Hint);
    private static readonly Dictionary<string, string> SevNotes =
        DomainVocab.Severities.ToDictionary(x => x.Label, x => x.Hint);

    // The review's decision about this one, in the keys the record
    // stores, lifted from the framework's own review options.
    private static readonly List<string> ActionKeys =
        DomainVocab.RiskActions.Select(x => x.Key).ToList();
    /// <summary>
    /// Maps each stored action key to its display name, built from the same RiskActions list as the
    /// keys so the two stay aligned.
    /// </summary>
    private static readonly Dictionary<string, string> ActionLabels =
        DomainVocab.RiskActions.ToDictionary(x => x.Key, x => x.Name);
    private static readonly Dictionary<string, string> ActionNotes =
        DomainVocab.RiskActions.ToDictionary(x => x.Key, x => x.Hint);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The current place's item key picks the risk; a null result falls through to the "no
        // longer on the assessment" branch.
        var r = Session.Risk(Session.Place.ItemKey);
        // The page needs both the risk and its domain; the property pattern binds the domain only
        // when it is non-null.
        if (r != null && Session.Domain(r.LifeDomainId) is { } domain)
        {
            bool ro = Session.IsViewOnly;
            // A risk counts as new when it is flagged new or has never been given a plan id; Meta
            // uses the same test.
            bool isNew = r.IsNew || r.RiskId == null;
            DomainVocab.Peek(Session, r.Key);
            // The level may be null for an unrated risk; the header badge then reads "Not rated".
            string level = DomainVocab.RiskLevel(r.Probability, r.Severity);

            // The first section still to be filled is the one that opens.
            var sections = new[] { "risk", "desc" };
            // "risk" counts as filled only when both likelihood and severity are set, and category
            // does not count. "desc" looks only at Description, so warning signs and safeguards
            // alone leave it unfilled.
            var has = new Dictionary<string, bool>
            {
                ["risk"] = r.Probability != MyPlanRiskProbability.None
                           && r.Severity != MyPlanRiskSeverity.None,
                ["desc"] = !string.IsNullOrWhiteSpace(r.Description),
            };
            // Example: likelihood set but severity None gives "risk"; both set with a blank
            // description gives "desc"; both filled leaves FirstOrDefault null and falls back to
            // "risk". The result is passed as the fallback to the section stored in the session
            // for this key.
            string openField = DomainVocab.OpenSectionOr(Session, r.Key,
                sections.FirstOrDefault(s => !has[s]) ?? "risk");
            var categories =
                DomainVocab.RiskCategories(Session.Assessment, domain);

            // Any other level, including null, gives no tone.
            string badgeTone = level switch
            {
                "High" => "bad",
                "Medium" => "warn",
                "Low" => "ok",
                _ => null
            };

            // The header renders this fragment with its own builder, so these sequence numbers
            // only have to be unique and constant within the fragment for Blazor's diffing.
            RenderFragment actions = b =>
            {
                // In read-only mode none of the buttons are emitted, so the fragment renders
                // nothing.
                if (!ro)
                {
                    b.OpenElement(13, "button");
                    b.AddAttribute(14, "type", "button");
                    b.AddAttribute(15, "class", "ob");
                    // The page does not draft itself; it hands the flow name and record key to the
                    // session.
                    b.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => Session.RequestFlow("draft-risk", r.Key)));
                    b.AddAttribute(17, "title", "Draft with Raldalio: read what is written, the write-up and your brain dump, and propose this risk's writing section by section");
                    b.OpenComponent<DomainGlyph>(18);
                    b.AddComponentParameter(19, "Kind", "sparkle");
                    b.AddComponentParameter(20, "Size", "12px");
                    b.CloseComponent();
                    b.AddContent(21, "Draft");
                    b.CloseElement();

                    b.OpenElement(23, "button");
                    b.AddAttribute(24, "type", "button");
                    b.AddAttribute(25, "class", "ob");
                    b.AddAttribute(26, "title", "Move to another domain");
                    b.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => Session.RequestFlow("move", r.Key)));
                    b.AddContent(28, "Move");
                    b.CloseElement();
                }
                // Remove is offered only for risks added at this review; plan-held risks get Move
                // and Change status but no Remove.
                if (!ro && isNew)
                {
                    b.OpenElement(29, "button");
                    b.AddAttribute(30, "type", "button");
                    b.AddAttribute(31, "class", "ob");
                    b.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => Session.RequestFlow("remove", r.Key)));
                    b.AddContent(33, "Remove");
                    b.CloseElement();
                }
                if (!ro)
                {
                    b.OpenElement(34, "button");
                    b.AddAttribute(35, "type", "button");
                    b.AddAttribute(36, "class", "ob");
                    b.AddAttribute(37, "title", "Keep it going, or resolve it with closing notes");
                    b.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => Session.RequestFlow("decide", r.Key)));
                    b.AddContent(39, "Change status");
                    b.CloseElement();
                }
            };

            // The first section's fields, passed below as the first fold's ChildContent.
            RenderFragment riskFields = b =>
            {
                b.OpenElement(77, "div");
                b.AddAttribute(78, "class", "fld");
                b.AddAttribute(79, "data-fill", "0");
                b.OpenElement(80, "label");
                b.AddAttribute(81, "class", "lbl");
                b.AddAttribute(82, "for", "sum-" + r.Key);
                b.AddContent(83, "Summary");
                b.CloseElement();
                b.OpenElement(85, "input");
                b.AddAttribute(86, "id", "sum-" + r.Key);
                b.AddAttribute(87, "class", "in");
                b.AddAttribute(88, "placeholder", "One line a support worker reads first.");
                b.AddAttribute(89, "maxlength", 200);
                // Bound to the risk directly; oninput runs Edit on every keystroke, not on blur.
                b.AddAttribute(90, "value", r.Summary);
                // Blazor leaves out a boolean attribute whose value is false, so the input is
                // editable whenever ro is false.
                b.AddAttribute(91, "readonly", ro);
                b.AddAttribute(92, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => Edit(r, () => r.Summary = e.Value?.ToString())));
                b.CloseElement();
                b.CloseElement();

                b.OpenElement(94, "div");
                b.AddAttribute(95, "class", "fld");
                b.AddAttribute(96, "data-fill", "0");
                b.AddMarkupContent(97, "<span class=\"lbl\">Category</span>");
                b.OpenComponent<AsmtChipPicker>(98);
                b.AddComponentParameter(99, "Options", (IReadOnlyList<string>)categories.Names);
                b.AddComponentParameter(100, "Notes", (IReadOnlyDictionary<string, string>)categories.Looks);
                b.AddComponentParameter(101, "Presentation", "cards");
                b.AddComponentParameter(102, "Single", true);
                b.AddComponentParameter(103, "Label", "Category");
                // The search box appears only for ten or more categories.
                b.AddComponentParameter(104, "Search", categories.Names.Count > 9);
                b.AddComponentParameter(105, "Selected", DomainVocab.One(r.Category));
                // Passing every option as disabled locks the whole picker in read-only mode; null
                // leaves all options enabled.
                b.AddComponentParameter(106, "Disabled", ro ? categories.Names : null);
                b.AddComponentParameter(107, "OnToggle", EventCallback.Factory.Create<string>(this,
                    k => Edit(r, () => r.Category = k)));
                b.CloseComponent();
                b.CloseElement();

                b.OpenElement(109, "div");
                b.AddAttribute(110, "class", "fld");
                b.AddAttribute(111, "data-fill", "0");
                b.AddMarkupContent(112, "<span class=\"lbl\">Likelihood</span>");
                b.OpenComponent<AsmtChipPicker>(113);
                b.AddComponentParameter(114, "Options", (IReadOnlyList<string>)DomainRiskPage.LikeKeys);
                b.AddComponentParameter(115, "Notes", (IReadOnlyDictionary<string, string>)DomainRiskPage.LikeNotes);
                b.AddComponentParameter(116, "Presentation", "cards");
                b.AddComponentParameter(117, "Single", true);
                b.AddComponentParameter(118, "Label", "Likelihood");
                // None shows no selection. Any other value is mapped to its label with First,
                // which throws if the value is missing from Likelihoods.
                b.AddComponentParameter(119, "Selected", DomainVocab.One(r.Probability == MyPlanRiskProbability.None ? null
                    : DomainVocab.Likelihoods.First(x => x.Value == r.Probability).Label));
                b.AddComponentParameter(120, "Disabled", ro ? DomainRiskPage.LikeKeys : null);
                b.AddComponentParameter(121, "OnToggle", EventCallback.Factory.Create<string>(this,
                    k => Edit(r, () => r.Probability =
                        DomainVocab.Likelihoods.First(x => x.Label == k).Value)));
                b.CloseComponent();
                b.CloseElement();

                b.OpenElement(123, "div");
                b.AddAttribute(124, "class", "fld");
                b.AddAttribute(125, "data-fill", "0");
                b.AddMarkupContent(126, "<span class=\"lbl\">Severity</span>");
                b.OpenComponent<AsmtChipPicker>(127);
                b.AddComponentParameter(128, "Options", (IReadOnlyList<string>)DomainRiskPage.SevKeys);
                b.AddComponentParameter(129, "Notes", (IReadOnlyDictionary<string, string>)DomainRiskPage.SevNotes);
                b.AddComponentParameter(130, "Presentation", "cards");
                b.AddComponentParameter(131, "Single", true);
                b.AddComponentParameter(132, "Label", "Severity");
                // Same None-to-null and value-to-label mapping as likelihood, against Severities.
                b.AddComponentParameter(133, "Selected", DomainVocab.One(r.Severity == MyPlanRiskSeverity.None ? null
                    : DomainVocab.Severities.First(x => x.Value == r.Severity).Label));
                b.AddComponentParameter(134, "Disabled", ro ? DomainRiskPage.SevKeys : null);
                b.AddComponentParameter(135, "OnToggle", EventCallback.Factory.Create<string>(this,
                    k => Edit(r, () => r.Severity =
                        DomainVocab.Severities.First(x => x.Label == k).Value)));
                b.CloseComponent();
                b.CloseElement();
            };

            // The second section's fields. Each text box writes back through Edit, so the edited
            // and updated flags apply to writing as well.
            RenderFragment writingFields = b =>
            {
                b.OpenComponent<DomainText>(154);
                b.AddComponentParameter(155, "Session", Session);
                b.AddComponentParameter(156, "Label", "Description");
                b.AddComponentParameter(157, "Placeholder", "What the risk is, in plain words.");
                b.AddComponentParameter(158, "Value", r.Description);
                b.AddComponentParameter(159, "ReadOnly", ro);
                b.AddComponentParameter(160, "ValueChanged", EventCallback.Factory.Create<string>(this,
                    v => Edit(r, () => r.Description = v)));
                b.CloseComponent();

                b.OpenComponent<DomainText>(162);
                b.AddComponentParameter(163, "Session", Session);
                b.AddComponentParameter(164, "Label", "Early warning signs");
                b.AddComponentParameter(165, "Placeholder", "What staff see before it happens.");
                b.AddComponentParameter(166, "Value", r.EarlyWarningSigns);
                b.AddComponentParameter(167, "ReadOnly", ro);
                b.AddComponentParameter(168, "ValueChanged", EventCallback.Factory.Create<string>(this,
                    v => Edit(r, () => r.EarlyWarningSigns = v)));
                b.CloseComponent();

                b.OpenComponent<DomainText>(170);
                b.AddComponentParameter(171, "Session", Session);
                b.AddComponentParameter(172, "Label", "Safeguards");
                b.AddComponentParameter(173, "Placeholder", "What staff do to prevent it, and what to do if it happens.");
                b.AddComponentParameter(174, "Value", r.Safeguards);
                b.AddComponentParameter(175, "ReadOnly", ro);
                b.AddComponentParameter(176, "ValueChanged", EventCallback.Factory.Create<string>(this,
                    v => Edit(r, () => r.Safeguards = v)));
                b.CloseComponent();
            };

            // The outer wrapper, closed together with the three inner divs at the end of this
            // branch.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "gpw");
            __builder.AddAttribute(2, "data-side", "0");

            __builder.OpenComponent<DomainRecordHead>(3);
            __builder.AddComponentParameter(4, "Session", Session);
            __builder.AddComponentParameter(5, "ItemKey", r.Key);
            __builder.AddComponentParameter(6, "Title", DomainWalk.Name(r));
            // The cast lets the List from Meta be passed as the header's read-only list parameter.
            __builder.AddComponentParameter(7, "Meta", (IReadOnlyList<string>)Meta(r));
            __builder.AddComponentParameter(8, "Doing", DomainVocab.DoingPhrase(Session, r));
            // Example: level "High" gives "High risk" with tone "bad"; a null level gives "Not
            // rated" with no tone.
            __builder.AddComponentParameter(9, "Badge", level == null ? "Not rated" : level + " risk");
            __builder.AddComponentParameter(10, "BadgeTone", badgeTone);
            __builder.AddComponentParameter(11, "Why", RecordWhy.For(Session, r));
            __builder.AddComponentParameter(12, "Actions", actions);
            __builder.CloseComponent();

            __builder.OpenComponent<AsmtGmNote>(41);
            __builder.AddComponentParameter(42, "Session", Session);
            // The note is keyed through PlanGmNotes.RecordKey, while the write-up components below
            // take the raw record key.
            __builder.AddComponentParameter(43, "PlaceKey", Raldalio.Application.Plan.PlanGmNotes.RecordKey(r.Key));
            __builder.AddComponentParameter(44, "Place", "this risk");
            __builder.CloseComponent();

            __builder.OpenComponent<AsmtWriteUpMark>(46);
            __builder.AddComponentParameter(47, "Session", Session);
            __builder.AddComponentParameter(48, "PlaceKey", r.Key);
            __builder.AddComponentParameter(49, "Current", r.Summary);
            __builder.CloseComponent();

            __builder.OpenComponent<AsmtWriteUpAccept>(51);
            __builder.AddComponentParameter(52, "Session", Session);
            __builder.AddComponentParameter(53, "RecordKey", r.Key);
            __builder.AddComponentParameter(54, "Noun", "risk");
            __builder.CloseComponent();

            __builder.OpenElement(56, "div");
            __builder.AddAttribute(57, "class", "dxw");
            __builder.AddAttribute(58, "data-side", "0");
            __builder.AddAttribute(59, "data-rec", "1");
            __builder.OpenElement(60, "div");
            __builder.AddAttribute(61, "class", "colw");
            __builder.OpenElement(62, "div");
            __builder.AddAttribute(63, "class", "col");

            // First fold. Completing it stores "desc" as the open section, so the page re-renders
            // with the second fold open.
            __builder.OpenComponent<AsmtFold>(64);
            __builder.AddComponentParameter(65, "TodoLabel", "Add");
            __builder.AddComponentParameter(66, "Key", "risk");
            __builder.AddComponentParameter(67, "Label", "The risk");
            __builder.AddComponentParameter(68, "Icon", Glyph("warn"));
            // See StateOf: the open key wins over filled or to-do.
            __builder.AddComponentParameter(69, "State", DomainRiskPage.StateOf("risk", openField, has));
            __builder.AddComponentParameter(70, "Ask", "The category, how likely it is and how bad it would be");
            __builder.AddComponentParameter(71, "Answers", RiskAnswers(r));
            __builder.AddComponentParameter(72, "OnOpen", EventCallback.Factory.Create(this,
                () => DomainVocab.SetOpenSection(Session, r.Key, "risk")));
            __builder.AddComponentParameter(73, "FooterNote", "Section 1 of 2");
            __builder.AddComponentParameter(74, "CompleteLabel", "Next: Description and warning signs");
            __builder.AddComponentParameter(75, "OnComplete", EventCallback.Factory.Create(this,
                () => DomainVocab.SetOpenSection(Session, r.Key, "desc")));
            __builder.AddComponentParameter(76, "ChildContent", riskFields);
            __builder.CloseComponent();

            __builder.OpenComponent<AsmtFold>(137);
            __builder.AddComponentParameter(138, "TodoLabel", "Add");
            __builder.AddComponentParameter(139, "Key", "desc");
            __builder.AddComponentParameter(140, "Label", "Description and warning signs");
            __builder.AddComponentParameter(141, "Icon", Glyph("note"));
            __builder.AddComponentParameter(142, "State", DomainRiskPage.StateOf("desc", openField, has));
            __builder.AddComponentParameter(143, "Ask", "Nothing written about this risk yet");
            __builder.AddComponentParameter(144, "Answers", DescAnswers(r));
            // Only the writing fold passes Fill.
            __builder.AddComponentParameter(145, "Fill", true);
            __builder.AddComponentParameter(146, "OnOpen", EventCallback.Factory.Create(this,
                () => DomainVocab.SetOpenSection(Session, r.Key, "desc")));
            __builder.AddComponentParameter(147, "FooterNote", "Section 2 of 2");
            __builder.AddComponentParameter(148, "CompleteLabel", DomainVocab.SaveWord(Session));
            __builder.AddComponentParameter(149, "CompleteTitle", DomainVocab.SaveTitle(Session));
            // The session decides whether saving is allowed; the footer is hidden entirely in
            // read-only mode.
            __builder.AddComponentParameter(150, "CanComplete", DomainVocab.CanSave(Session));
            __builder.AddComponentParameter(151, "ShowFooter", !ro);
            __builder.AddComponentParameter(152, "OnComplete", EventCallback.Factory.Create(this,
                () => Session.SaveAsync(false)));
            __builder.AddComponentParameter(153, "ChildContent", writingFields);
            __builder.CloseComponent();

            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // Shown when the risk or its domain is missing; its sequence numbers start above those
            // used in the other branch.
            __builder.OpenElement(177, "div");
            __builder.AddAttribute(178, "class", "col");
            __builder.OpenElement(179, "div");
            __builder.AddAttribute(180, "class", "c");
            __builder.OpenElement(181, "div");
            __builder.AddAttribute(182, "class", "cb");
            __builder.AddMarkupContent(183, "<span class=\"emp\">This risk is no longer on the assessment.</span>");
            __builder.OpenElement(184, "button");
            __builder.AddAttribute(185, "type", "button");
            __builder.AddAttribute(186, "class", "asmt-lk");
            __builder.AddAttribute(187, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            __builder.AddContent(188, "Back");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// The with expression copies the current place, switching to the list page and clearing both
    /// keys so no stale item is selected.
    /// </summary>
    private void Back()
        => Session.GoTo(Session.Place with { Page = DomainPage.List, ItemKey = null, SubKey = null });

    // A section icon, built in code.
    private static RenderFragment Glyph(string kind) => __builder2 =>
    {
        // Section icons are 15px, larger than the 12px glyph inside the Draft button.
        __builder2.OpenComponent<DomainGlyph>(0);
        __builder2.AddComponentParameter(1, "Kind", kind);
        __builder2.AddComponentParameter(2, "Size", "15px");
        __builder2.CloseComponent();
    };

    // Its place in the reading order: the open section, one filled
    // already, or one still to do.
    private static AsmtFoldState StateOf(string key, string open,
        Dictionary<string, bool> has)
        => key == open ? AsmtFoldState.Now
            : has[key] ? AsmtFoldState.Done : AsmtFoldState.Todo;

    // Something written about the risk by hand changes it, so the record
    // says it was edited beside the review's decision.
    private void Edit(PlanAssessmentRiskDto r, System.Action apply)
    {
        // Inputs are already read-only in view-only mode; this guard also stops any callback that
        // still fires from changing the record.
        if (Session.IsViewOnly) return;
        // The change is applied before the flags are set, so the record is altered even when it is
        // new.
        apply();
        // Only risks already held by the plan are tracked as edited; new ones stay new.
        if (!r.IsNew && r.RiskId.HasValue)
        {
            var extras = Session.ObjectiveExtras(r.Key);
            // The Contains check keeps "edited" recorded at most once however many edits are made.
            if (!extras.Recorded.Contains("edited")) extras.Recorded.Add("edited");
            // A risk being resolved keeps its Resolved action; any other plan-held risk becomes
            // Updated on its first edit.
            if (extras.Action != "resolve")
                r.Action = MyPlanAssessmentRiskAction.Updated;
        }
        // Marks the session changed after every edit outside view-only mode, new risks included.
        Session.MarkChanged();
    }

    // The review's decision: resolving closes the risk; otherwise it is
    // updated if it was edited, or left with no change.
    private void Decide(PlanAssessmentRiskDto r, string action)
    {
        var extras = Session.ObjectiveExtras(r.Key);
        extras.Action = action;
        // Example: action "resolve" gives Resolved whatever was edited; "no-change" after an edit
        // gives Updated; "no-change" with no edit gives NoChange.
        r.Action = action == "resolve" ? MyPlanAssessmentRiskAction.Resolved
                 : extras.Recorded.Contains("edited") ? MyPlanAssessmentRiskAction.Updated
                 : MyPlanAssessmentRiskAction.NoChange;
        Session.MarkChanged();
    }

    /// <summary>
    /// Example: a new risk is always "New". Otherwise "resolve" gives "Resolved", "no-change"
    /// without an edit gives "No change", "no-change" after an edit gives "Updated", and any other
    /// action, such as none yet, gives "Not decided yet".
    /// </summary>
    private static string Decision(PlanAssessmentRiskDto r, bool isNew,
        PlanAssessmentObjectiveExtrasDto extras)
        => isNew ? "New"
            : extras.Action == "resolve" ? "Resolved"
            : extras.Action == "no-change"
              && !extras.Recorded.Contains("edited") ? "No change"
            : extras.Action == "no-change" ? "Updated"
            : "Not decided yet";

    // What is recorded about the risk so far, phrased where a record
    // says it rather than as labels.
    private static List<string> Meta(PlanAssessmentRiskDto r)
    {
        // Example: a new risk with a category and both ratings gives three entries: the category,
        // "likelihood label × severity label", and "Added at this review".
        var meta = new List<string>();
        if (!string.IsNullOrWhiteSpace(r.Category)) meta.Add(r.Category);
        // The rating pair is added only when both are set; a half-rated risk shows neither. Both
        // lookups use First and throw on a value missing from the vocabulary.
        if (r.Probability != MyPlanRiskProbability.None
            && r.Severity != MyPlanRiskSeverity.None)
            meta.Add(DomainVocab.Likelihoods.First(x => x.Value == r.Probability).Label
                   + " × " + DomainVocab.Severities.First(x => x.Value == r.Severity).Label);
        if (r.IsNew || r.RiskId == null) meta.Add("Added at this review");
        return meta;
    }

    // What the section asks for, the answer once given.
    private static IReadOnlyList<AsmtFoldAnswer> RiskAnswers(PlanAssessmentRiskDto r)
    {
        // Uses the same "likelihood × severity" wording as Meta, so the header and the folded
        // answer read alike; a blank category or a half rating adds nothing.
        var having = new List<AsmtFoldAnswer>();
        if (!string.IsNullOrWhiteSpace(r.Category))
            having.Add(new AsmtFoldAnswer(r.Category, "Category"));
        if (r.Probability != MyPlanRiskProbability.None
            && r.Severity != MyPlanRiskSeverity.None)
            having.Add(new AsmtFoldAnswer(
                DomainVocab.Likelihoods.First(x => x.Value == r.Probability).Label
                + " × " + DomainVocab.Severities.First(x => x.Value == r.Severity).Label,
                "Likelihood and severity"));
        return having;
    }

    // What has been written down, for the answer list just shown. Each
    // written piece is set apart by its label, so the writing reads as its
    // own parts rather than one run of text.
    private static IReadOnlyList<AsmtFoldAnswer> DescAnswers(PlanAssessmentRiskDto r)
    {
        // Each non-blank piece adds two entries, a heading and then its text, with the third
        // argument set; blank pieces are skipped. Example: only Safeguards written gives two
        // entries, and nothing written gives an empty list.
        var having = new List<AsmtFoldAnswer>();
        foreach (var (label, value) in new[] {
            ("Description", r.Description),
            ("Early warning signs", r.EarlyWarningSigns),
            ("Safeguards", r.Safeguards)})
            if (!string.IsNullOrWhiteSpace(value))
            {
                having.Add(AsmtFoldAnswer.Heading(label));
                having.Add(new AsmtFoldAnswer(value, null, true));
            }
        return having;
    }
}
