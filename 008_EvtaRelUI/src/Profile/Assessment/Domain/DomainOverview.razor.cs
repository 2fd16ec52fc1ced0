/*
 * Backs the view of one life domain in an assessment session, split into three folds: the current
 * rating ("now"), the target rating ("tgt") and who gives support ("who"). A progression object
 * tracks which fold is open or done, and it is rebuilt whenever the session moves to another
 * domain. Every edit changes the domain DTO in place and then calls Session.MarkChanged. Text
 * inserted into the two answer fields keeps its earlier value in a one-level undo map. Helper
 * methods build summary sentences from the previous plan, objectives and risks, and render
 * fragments show the chosen rung, a rating proposed from the write-up or a rating carried from a
 * checkpoint.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;
using Raldalio.Core.Plan;
using Raldalio.Core.Time;
using EvtaRel.UI.Profile.Assessment;
using EvtaRel.UI.Profile.Assessment.Controls;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// The overview of one domain in an assessment, in three folds: where I am
/// now, where I want to get to and who supports me. Each folded answer shows
/// the chosen rating and what it means, and the person's own words.
/// </summary>
public partial class DomainOverview : ComponentBase
{
    /// <summary>
    /// The side panels of the domain. At most one is open at a time, held in _side, which is null
    /// when all are closed.
    /// </summary>
    private enum Side { Time, Evidence, Starters, Adjust }

    [Inject] private EvtaRel.UI.Services.AuthFlow Auth { get; set; } = default!;

    [Inject] private IJSRuntime Js { get; set; } = default!;

    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = default!;

    /// <summary>
    /// Fold progression for "now", "tgt" and "who". It is replaced in OnParametersSet when the
    /// domain changes.
    /// </summary>
    private AsmtProgression _p = default!;
    /// <summary>
    /// The domain id that _p was built for. Comparing it with Session.Place.DomainId detects a move
    /// to another domain.
    /// </summary>
    private int? _forDomain;
    private Side? _side;
    /// <summary>
    /// The field the Adjust panel writes to: "get" means GetThere, and any other value means
    /// WorkingWell.
    /// </summary>
    private string _adjustField = "well";
    private bool _allEvidence;
    /// <summary>
    /// Key of the item last copied or placed, used to show short feedback on that item.
    /// </summary>
    private string? _copied;
    /// <summary>
    /// Earlier text per "domainId|field" key, one level deep. A new write overwrites the saved
    /// value, and Undo removes it, so a second undo does nothing.
    /// </summary>
    private readonly Dictionary<string, string> _undo = new();

    /// <summary>
    /// This order sets the order of the labels produced by Chosen, WhoAnswers and
    /// PreviousSupportLine.
    /// </summary>
    private static readonly IReadOnlyList<string> SourceKeys = new[] { "provider", "other", "family", "self" };

    /// <summary>Label of the text about how the person can get to the target.</summary>
    private const string WellLabel = "How I can get there";

    /// <summary>
    /// Label shown above the GetThere text in the target fold.
    /// </summary>
    private const string GetLabel = "What I am working towards";

    private static readonly IReadOnlyDictionary<string, string> SourceIcons =
        new Dictionary<string, string>
        {
            ["provider"] = "org", ["other"] = "org", ["family"] = "people", ["self"] = "person"
        };

    /// <summary>
    /// SupportSource is a flags value, so several sources can be set at once. Every key in
    /// SourceKeys and OtherKeys must be present here, or the indexer throws KeyNotFoundException.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, MyPlanDomainSupportSource> SourceFlags =
        new Dictionary<string, MyPlanDomainSupportSource>
        {
            ["provider"] = MyPlanDomainSupportSource.VelneRex,
            ["other"]    = MyPlanDomainSupportSource.AnotherProvider,
            ["family"]   = MyPlanDomainSupportSource.Family,
            ["self"]     = MyPlanDomainSupportSource.SelfSufficient
        };

    /// <summary>The sources other than the provider; choosing one asks how they support.</summary>
    private static readonly IReadOnlyList<string> OtherKeys = new[] { "other", "family", "self" };

    /// <summary>
    /// Built on each call because the provider label depends on the tenant name.
    /// </summary>
    private static IReadOnlyDictionary<string, string> SourceLabels(string provider) =>
        new Dictionary<string, string>
        {
            ["provider"] = provider,
            ["other"]    = "Another provider",
            ["family"]   = "Family",
            ["self"]     = "I support myself"
        };

    private static IReadOnlyDictionary<string, string> SourceNotes(string provider) =>
        new Dictionary<string, string>
        {
            ["provider"] = "Our staff support them here.",
            ["other"]    = "A service outside " + provider + ".",
            ["family"]   = "Whānau, rather than paid support.",
            ["self"]     = "Nobody does this for me."
        };

    /// <summary>
    /// The fallback is null at runtime, so callers such as Complete pattern-match before they use
    /// it.
    /// </summary>
    private PlanAssessmentDomainDto Domain =>
        Session.Domain(Session.Place.DomainId) ?? default!;

    private string Provider
    {
        get
        {
            var t = Auth.TenantName;
            // A null or empty tenant name falls back to a generic label.
            return string.IsNullOrEmpty(t) ? "Our organisation" : t;
        }
    }

    /// <summary>
    /// Runs on every parameter update, but rebuilds only on first use or after a domain change, so
    /// fold progress and open panels survive re-renders within one domain.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (_forDomain != Session.Place.DomainId || _p == null)
        {
            _forDomain = Session.Place.DomainId;
            // The progression gets the fold keys in order, a getter for the answered store, and a
            // prefix built from the domain id, e.g. "dom7:" for domain 7.
            _p = new AsmtProgression(
                ["now", "tgt", "who"],
                () => Session.Assessment.Extras.Answered,
                $"dom{_forDomain}:");
            // Closes the side panel and collapses the evidence list, so state from the previous
            // domain does not carry over.
            _side = null;
            _allEvidence = false;
        }
    }

    /// <summary>
    /// Renders a DomainGlyph of the given kind at a fixed 15px size.
    /// </summary>
    private static RenderFragment Glyph(string kind) =>
        __builder2 =>
        {
            __builder2.OpenComponent<DomainGlyph>(442);
            __builder2.AddComponentParameter(443, "Kind", kind);
            __builder2.AddComponentParameter(444, "Size", "15px");
            __builder2.CloseComponent();
        };

    /// <summary>
    /// On and Expanded return "1"/"0" and "true"/"false" attribute strings. Toggle closes the panel
    /// if it is already open, and otherwise switches to it.
    /// </summary>
    private string On(Side side) => _side == side ? "1" : "0";
    private string Expanded(Side side) => _side == side ? "true" : "false";
    private void Toggle(Side side) => _side = _side == side ? null : side;

    /// <summary>
    /// Clicking Adjust for the open field closes it. Clicking another field keeps Adjust open and
    /// retargets it: with "well" open, clicking "get" leaves _side at Adjust and sets _adjustField
    /// to "get".
    /// </summary>
    private void OpenAdjust(string field)
    {
        _side = _side == Side.Adjust && _adjustField == field ? null : Side.Adjust;
        _adjustField = field;
    }

    /// <summary>
    /// Domain 3 and field "get" give "3|get".
    /// </summary>
    private string UndoKey(string field) => Session.Place.DomainId + "|" + field;

    /// <summary>
    /// Replaces the whole field, unlike PutIn, which appends. It relies on OpenAdjust having set
    /// _adjustField, and it closes the panel afterwards.
    /// </summary>
    private void UseAdjust(PlanAssessmentDomainDto d, string text)
    {
        _undo[UndoKey(_adjustField)] = _adjustField == "get" ? d.GetThere ?? string.Empty : d.WorkingWell ?? string.Empty;
        if (_adjustField == "get") d.GetThere = text; else d.WorkingWell = text;
        _side = null;
        Session.MarkChanged();
    }

    private void Undo(PlanAssessmentDomainDto d, string field)
    {
        // When no earlier value is saved for this field, nothing changes. Otherwise the value is
        // restored and its undo entry removed.
        if (!_undo.Remove(UndoKey(field), out var was)) return;
        if (field == "get") d.GetThere = was; else d.WorkingWell = was;
        Session.MarkChanged();
    }

    /// <summary>
    /// Appends text to the chosen field, keeps the earlier value for undo and
    /// marks the text as placed for a moment.
    /// </summary>
    private void PutIn(PlanAssessmentDomainDto d, string field, string text, string key)
    {
        // Target text is ignored silently until the current rating is given.
        if (field == "get" && !d.IsRated) return;
        // Opens the fold the text lands in, so the person sees the change.
        _p.Open(field == "get" ? "tgt" : "now");
        var was = (field == "get" ? d.GetThere : d.WorkingWell) ?? string.Empty;
        _undo[UndoKey(field)] = was;
        // Trailing whitespace is trimmed and a blank line separates the parts: "Gym twice a week
        // \n" plus "Walks" gives "Gym twice a week\n\nWalks". An empty or whitespace-only field
        // takes the text alone.
        var existing = was.TrimEnd();
        var merged = existing.Length > 0 ? existing + "\n\n" + text : text;
        if (field == "get") d.GetThere = merged; else d.WorkingWell = merged;
        Session.MarkChanged();
        _copied = key;
        // Not awaited, so PutIn returns at once while the marker clears later.
        _ = ClearCopiedAsync(key);
    }

    /// <summary>
    /// After 1.8 seconds it clears the marker only if no newer key replaced it, so a later
    /// placement keeps its marker for its full time. InvokeAsync re-renders through the component's
    /// dispatcher.
    /// </summary>
    private async Task ClearCopiedAsync(string key)
    {
        await Task.Delay(1800);
        if (_copied != key) return;
        _copied = null;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Copies the two answers of an earlier plan for this domain to the clipboard.</summary>
    private async Task CopyWords(string key, PlanAssessmentDomainHistoryDto h)
    {
        // Blank answers are skipped. If both are blank, an empty string is copied.
        var text = string.Join("\n\n",
            new[] { h.WorkingWell, h.GetThere }.Where(t => !string.IsNullOrWhiteSpace(t)));
        try
        {
            // Writes through the browser clipboard API. If the call fails with a JSException, no
            // item is marked as copied.
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", text);
            _copied = key;
        }
        catch (JSException) { _copied = null; }
    }

    /// <summary>
    /// Short month for markers and full month for sentences, with fallbacks when there is no
    /// previous assessment.
    /// </summary>
    private string PlanMark => Session.Assessment.Previous is { } p ? p.Date.ToString("MMM") : "Last plan";
    private string PlanWhen => Session.Assessment.Previous is { } p ? p.Date.ToString("MMMM") : "last";

    /// <summary>
    /// Any other value falls back to the enum name.
    /// </summary>
    private static string PlanType(MyPlanAssessmentType type) => type switch
    {
        MyPlanAssessmentType.ComprehensiveAssessment => "Comprehensive plan",
        MyPlanAssessmentType.Checkpoint              => "Checkpoint",
        MyPlanAssessmentType.AnnualReflection        => "Annual reflection",
        _                                            => type.ToString()
    };

    /// <summary>
    /// Counts the objectives and risks tied to this domain. With previous rating 3, target 4, two
    /// objectives and one risk, it returns "Last rated 3, aiming for 4. 2 goals and support needs
    /// running and 1 risk."
    /// </summary>
    private string WhyHere(PlanAssessmentDomainDto d)
    {
        var ledHere = Session.Assessment.Objectives.Count(o => o.LifeDomainId == d.LifeDomainId);
        var watched = Session.Assessment.Risks.Count(r => r.LifeDomainId == d.LifeDomainId);
        var bits = new List<string>();
        if (ledHere > 0)
            bits.Add(ledHere == 1 ? "1 goal or support need running" : ledHere + " goals and support needs running");
        if (watched > 0)
            bits.Add(watched == 1 ? "1 risk" : watched + " risks");

        var rated = d.PreviousRating is int r ? $"Last rated {r}" : "Not rated on an earlier plan";
        var aim = d.PreviousTarget is int t ? $", aiming for {t}" : "";
        return rated + aim + (bits.Count == 0 ? ". Nothing in the plan for this domain." : ". " + string.Join(" and ", bits) + ".");
    }

    /// <summary>
    /// A nonzero count adds the previous plan's date as day and short month, when there is a
    /// previous plan.
    /// </summary>
    private string EvidenceLabel(PlanAssessmentDomainDto d) =>
        d.JournalCount == 0
            ? "None since the last review"
            : d.JournalCount + (d.JournalCount == 1 ? " journal" : " journals") + " in this domain"
                + (Session.Assessment.Previous is { } p ? " since " + NzStamp.ToStamp(p.Date, "d MMM") : string.Empty);

    /// <summary>
    /// Prefers the stage whose Rating matches. Otherwise it falls back to position, so rating 2
    /// gives Stages[1]; a rating out of range gives an empty string.
    /// </summary>
    private static string StageName(PlanAssessmentDomainDto d, int rating) =>
        d.Stages.FirstOrDefault(s => s.Rating == rating)?.Name
        ?? (rating >= 1 && rating <= d.Stages.Count ? d.Stages[rating - 1].Name : string.Empty);

    /// <summary>
    /// Same lookup as StageName, but returns the Summary, or null when no stage is found.
    /// </summary>
    private static string? StageSummary(PlanAssessmentDomainDto d, int rating) =>
        (d.Stages.FirstOrDefault(s => s.Rating == rating)
         ?? (rating >= 1 && rating <= d.Stages.Count ? d.Stages[rating - 1] : null))?.Summary;

    /// <summary>
    /// A target equal to the current rating shows as "Staying at" in TargetCompact.
    /// </summary>
    private static bool Holding(PlanAssessmentDomainDto d) =>
        d.IsRated && d.TargetRating == d.NewRating;

    /// <summary>
    /// PickNow keeps this floor by raising a lower target to the new rating.
    /// </summary>
    private static string TargetFloor(PlanAssessmentDomainDto d) =>
        d.NewRating == 5
            ? "5 is the top of the scale"
            : "Not below where I am now";

    private AsmtFoldState TargetState(PlanAssessmentDomainDto d) =>
        d.IsRated || _p.Current != "tgt"
            ? _p.StateOf("tgt")
            : _p.IsDone("tgt") ? AsmtFoldState.Done : AsmtFoldState.Todo;

    /// <summary>
    /// Names the fold after key. When there is no next fold, or any other value, it returns the
    /// closing sentence.
    /// </summary>
    private string NextNote(string key) => _p.NextAfter(key) switch
    {
        "now" => "Next: Where I am now",
        "tgt" => "Next: Where I want to get to",
        "who" => "Next: Who supports me",
        _     => "That is everything in the overview."
    };

    private void Complete(string key)
    {
        // Finishing "now" sets IsRated even if NewRating is still 0. NowCompact still hides the
        // rung in that case.
        if (key == "now" && Domain is { } domain) domain.IsRated = true;
        // The session is marked changed when _p.Complete returns true, and only notified
        // otherwise.
        if (_p.Complete(key)) Session.MarkChanged(); else Session.Notify();
    }

    /// <summary>
    /// Records the rating as set by hand and clears the stored read for this domain.
    /// </summary>
    private void PickNow(PlanAssessmentDomainDto d, int rating)
    {
        d.NewRating = rating;
        d.IsRated = true;
        AssessmentWriteUp.RatingSetByHand(Session, d.LifeDomainId);
        AsmtRatingReadStore.Clear(Session, d.LifeDomainId);
        // A target below the new rating is raised: target 2 with a new rating of 4 becomes 4.
        if (d.TargetRating is { } t && t < rating) d.TargetRating = rating;
        DropCarriedIfMoved(d);
        Session.MarkChanged();
    }

    private void PickTarget(PlanAssessmentDomainDto d, int rating)
    {
        d.TargetRating = rating;
        DropCarriedIfMoved(d);
        Session.MarkChanged();
    }

    /// <summary>
    /// A carried rating stays only while both the rating and the target still equal the
    /// checkpoint's values. Any change clears it, and CarriedRating then no longer applies.
    /// </summary>
    private static void DropCarriedIfMoved(PlanAssessmentDomainDto d)
    {
        if (d.CarriedFrom is { } c && (d.NewRating != c.Rating || d.TargetRating != c.TargetRating))
            d.CarriedFrom = null;
    }

    /// <summary>
    /// Chosen returns every set source in SourceKeys order. Others does the same but excludes the
    /// provider.
    /// </summary>
    private static List<string> Chosen(PlanAssessmentDomainDto d) =>
        SourceKeys.Where(k => d.SupportSource.HasFlag(SourceFlags[k])).ToList();

    private static List<string> Others(PlanAssessmentDomainDto d) =>
        OtherKeys.Where(k => d.SupportSource.HasFlag(SourceFlags[k])).ToList();

    /// <summary>
    /// The provider alone needs no details. Any other source also needs non-blank SupportDetails.
    /// WhoIsMissing reports the first unmet rule in the same order.
    /// </summary>
    private static bool WhoIsAnswered(PlanAssessmentDomainDto d) =>
        Chosen(d).Count > 0 && (Others(d).Count == 0 || !string.IsNullOrWhiteSpace(d.SupportDetails));

    private static string? WhoIsMissing(PlanAssessmentDomainDto d)
    {
        if (Chosen(d).Count == 0) return "Choose at least one";
        if (Others(d).Count > 0 && string.IsNullOrWhiteSpace(d.SupportDetails))
            return "Say how they support";
        return null;
    }

    private void ToggleSource(PlanAssessmentDomainDto d, string key)
    {
        if (Session.IsViewOnly) return;
        // XOR flips the flag, so ticking a chosen source clears it. View-only sessions return
        // before this line.
        d.SupportSource ^= SourceFlags[key];
        Session.MarkChanged();
    }

    private string PreviousSupportLine(PlanAssessmentDomainDto d)
    {
        // A null source and a source with no flags both give the "Not answered" sentence. A single
        // label equal to the provider reads "X only". Otherwise the labels are joined with "and".
        if (d.PreviousSupportSource is not { } src) return "Not answered in " + PlanWhen + ".";
        var labels = SourceLabels(Provider);
        var named = SourceKeys.Where(k => src.HasFlag(SourceFlags[k])).Select(k => labels[k]).ToList();
        return named.Count switch
        {
            0 => "Not answered in " + PlanWhen + ".",
            1 when named[0] == Provider => Provider + " only, ticked in " + PlanWhen + ".",
            _ => string.Join(" and ", named) + ", ticked in " + PlanWhen + "."
        };
    }

    /// <summary>
    /// The rating proposed from the write-up, with its reason and the sentences
    /// it was read from. The rating set by hand lands through
    /// <see cref="PickNow"/>.
    /// </summary>
    private RenderFragment DraftedRating(PlanDraftRatingDto r) => __builder2 =>
    {
        // Shows a heading, the rating and stage name in bold, and the reason in italics only when
        // it is non-empty. Each source sentence follows with its label, or "The write-up" when
        // there is none.
        __builder2.AddMarkupContent(445, "\r\n        ");
        __builder2.AddMarkupContent(446, "<span class=\"fvh\">From the write-up</span>\r\n        ");
        __builder2.OpenElement(447, "span");
        __builder2.AddAttribute(448, "class", "rread-m");
        __builder2.OpenElement(449, "b");
        __builder2.OpenElement(450, "span");
        __builder2.AddAttribute(451, "class", "rnum");
        __builder2.AddContent(452, r.Rating);
        __builder2.CloseElement();
        __builder2.AddContent(453, r.StageName);
        __builder2.CloseElement();
        if (r.Why is { Length: > 0 } why)
        {
            __builder2.OpenElement(454, "i");
            __builder2.AddContent(455, why);
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
        foreach (var s in r.Sources)
        {
            __builder2.OpenElement(456, "span");
            __builder2.AddAttribute(457, "class", "rread-s");
            __builder2.OpenElement(458, "u");
            __builder2.AddContent(459, s.Label ?? "The write-up");
            __builder2.CloseElement();
            __builder2.OpenElement(460, "i");
            __builder2.AddMarkupContent(461, "“");
            // Quote marks around the sentence are trimmed before curly quotes are added, so they
            // are not doubled.
            __builder2.AddContent(462, s.Sentence.Trim('“', '”', '"'));
            __builder2.AddMarkupContent(463, "”");
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        __builder2.AddMarkupContent(464, "<span class=\"rread-f\">Raldalio proposed this rating. Set the number yourself and it is yours.</span>\r\n    ");
    };

    /// <summary>
    /// The rating carried from an earlier checkpoint: when and by whom it was
    /// set, and a warning when it is too old to carry.
    /// </summary>
    private RenderFragment CarriedRating(PlanCarriedRatingDto c) => __builder2 =>
    {
        __builder2.AddMarkupContent(465, "\r\n        ");
        __builder2.OpenElement(466, "span");
        __builder2.AddAttribute(467, "class", "dfw");
        __builder2.AddContent(468, "From the checkpoint of ");
        __builder2.AddContent(469, NzStamp.ToStamp(c.DoneOn, "d MMM yyyy"));
        __builder2.AddContent(470, c.AuthorName is { Length: > 0 } a ? " · " + a : "");
        __builder2.CloseElement();
        // A stale carry shows a warning and returns early, so the note that the rating carries is
        // left out.
        if (c.Stale)
        {
            __builder2.OpenElement(471, "i");
            // A positive month limit is named in the warning. A null or zero limit means ratings
            // no longer carry at all.
            __builder2.AddContent(472, Session.Assessment.CheckpointCarryMonths is { } months and > 0
                ? "That checkpoint was done more than " + PlanCycleRules.MonthsLabel(months) + " before this review."
                : "Ratings no longer carry from a checkpoint.");
            __builder2.AddContent(473, " Rate this domain again before this is submitted.");
            __builder2.CloseElement();
            return;
        }
        __builder2.AddMarkupContent(474, "<i>A recent checkpoint rated this domain, so its rating carries into this assessment. Change it if anything has moved since.</i>");
    };

    /// <summary>
    /// The folded note for the rung the person chose: what that rung means
    /// and where the rating came from. Omitted until there is something for
    /// it to show.
    /// </summary>
    private RenderFragment? NowCompact(PlanAssessmentDomainDto d) =>
        d.IsRated && d.NewRating > 0 || !string.IsNullOrWhiteSpace(d.WorkingWell)
            ? __builder2 =>
            {
                // Because && binds tighter than ||, the fragment is null unless a rung or
                // WorkingWell text exists. A proposed rating alone does not make the fragment
                // appear.
                if (d.IsRated && d.NewRating > 0)
                {
                    __builder2.OpenElement(475, "span");
                    __builder2.AddAttribute(476, "class", "fv1");
                    __builder2.AddAttribute(477, "data-w", "0");
                    __builder2.AddAttribute(478, "data-r", d.NewRating);
                    __builder2.OpenElement(479, "b");
                    __builder2.AddContent(480, d.NewRating);
                    __builder2.AddMarkupContent(481, " · ");
                    __builder2.AddContent(482, StageName(d, d.NewRating));
                    __builder2.CloseElement();
                    __builder2.OpenElement(483, "i");
                    __builder2.AddContent(484, StageSummary(d, d.NewRating));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                // The proposed rating from the write-up, when one exists for this domain.
                if (AssessmentWriteUp.RatingReason(Session, d.LifeDomainId) is { } reason)
                {
                    __builder2.OpenElement(485, "span");
                    __builder2.AddAttribute(486, "class", "fv1");
                    __builder2.AddAttribute(487, "data-w", "1");
                    __builder2.AddContent(488, DraftedRating(reason));
                    __builder2.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(d.WorkingWell))
                {
                    __builder2.OpenElement(489, "span");
                    __builder2.AddAttribute(490, "class", "fvh");
                    __builder2.AddContent(491, WellLabel);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(492, "\r\n                ");
                    __builder2.OpenElement(493, "span");
                    __builder2.AddAttribute(494, "class", "fv1");
                    __builder2.AddAttribute(495, "data-w", "1");
                    __builder2.OpenElement(496, "b");
                    __builder2.AddContent(497, d.WorkingWell);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
            }
            : null;

    /// <summary>
    /// Null when there is neither a target nor GetThere text.
    /// </summary>
    private RenderFragment? TargetCompact(PlanAssessmentDomainDto d) =>
        d.TargetRating is not null || !string.IsNullOrWhiteSpace(d.GetThere)
            ? __builder2 =>
            {
                if (d.TargetRating is { } r)
                {
                    __builder2.OpenElement(498, "span");
                    __builder2.AddAttribute(499, "class", "fv1");
                    __builder2.AddAttribute(500, "data-w", "0");
                    __builder2.AddAttribute(501, "data-r", r);
                    __builder2.OpenElement(502, "b");
                    // Current 3 with target 3 shows "Staying at 3". Target 4 shows "4 · " and the
                    // stage name.
                    __builder2.AddContent(503, Holding(d) ? "Staying at " + r : r + " · " + StageName(d, r));
                    __builder2.CloseElement();
                    __builder2.OpenElement(504, "i");
                    __builder2.AddContent(505, StageSummary(d, r));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(d.GetThere))
                {
                    __builder2.OpenElement(506, "span");
                    __builder2.AddAttribute(507, "class", "fvh");
                    __builder2.AddContent(508, GetLabel);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(509, "\r\n                ");
                    __builder2.OpenElement(510, "span");
                    __builder2.AddAttribute(511, "class", "fv1");
                    __builder2.AddAttribute(512, "data-w", "1");
                    __builder2.OpenElement(513, "b");
                    __builder2.AddContent(514, d.GetThere);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
            }
            : null;

    /// <summary>
    /// No sources gives a single placeholder line. Otherwise there is one line per label in
    /// SourceKeys order, plus a heading and the details when SupportDetails is non-blank.
    /// </summary>
    private IReadOnlyList<AsmtFoldAnswer> WhoAnswers(PlanAssessmentDomainDto d, bool answered)
    {
        var chosen = Chosen(d);
        if (chosen.Count == 0)
            return new[] { new AsmtFoldAnswer("Not chosen yet.", null, AsSource: true, Tilted: false) };
        var labels = SourceLabels(Provider);
        var lines = chosen.Select(k => new AsmtFoldAnswer(labels[k], null, false, false)).ToList();
        if (!string.IsNullOrWhiteSpace(d.SupportDetails))
        {
            lines.Add(AsmtFoldAnswer.Heading("How they're supported"));
            lines.Add(new AsmtFoldAnswer(d.SupportDetails!, null, AsSource: true, Tilted: false));
        }
        return lines;
    }
}
