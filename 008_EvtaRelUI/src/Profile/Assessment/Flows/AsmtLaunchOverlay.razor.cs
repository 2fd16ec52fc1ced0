namespace EvtaRel.UI.Profile.Assessment.Flows;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// starts an assessment for a client, and decides what happens to a draft that is already there
///
/// The launch questions come before there is an assessment at all: the kind of assessment, the
/// support type and, for a checkpoint, the domains it is about. The lock questions come when a
/// draft is already open, held by somebody else, or was taken over while it was being edited.
public class AsmtLaunchOverlay : ComponentBase
{
    /// is this the first plan the organisation is building for this client.
    ///
    /// A property in its own right rather than the absence of <see cref="LastPlanLine" />,
    /// because nothing enforces that the two are read the same way round.
    [Parameter]
    public bool FirstPlan { get; set; }

    /// the last finalised assessment, as one line
    [Parameter]
    public string? LastPlanLine { get; set; }

    /// what the client is receiving at this organisation, read from their services
    [Parameter]
    public string? ServiceLine { get; set; }

    /// why <see cref="ServiceLine" /> is what it is — an absence of lines is a real state and should say so
    [Parameter]
    public string? ServiceNote { get; set; }

    /// <summary>
    /// This is one of "launch", "resume" or "open". Any other value is read as the taken-over case
    /// throughout.
    /// </summary>
    [Parameter]
    public string Mode { get; set; } = "launch";

    [Parameter]
    public string ClientName { get; set; } = string.Empty;

    [Parameter]
    public string FirstName { get; set; } = string.Empty;

    /// the signed-in user's id, so a draft can be recognised as their own by id and not by display name
    [Parameter]
    public int CurrentUserId { get; set; }

    /// what the service offers for this launch: assessment types, support types, domains and what
    /// the plan holds. When it is null, only a comprehensive assessment and every support type are offered.
    [Parameter]
    public PlanAssessmentLaunchDto? Launch { get; set; }

    /// goals and support needs the plan holds now — what a support-type change would take with it
    [Parameter]
    public int LiveObjectiveCount { get; set; }

    /// risks the plan holds now
    [Parameter]
    public int LiveRiskCount { get; set; }

    /// the support type the last plan was rated against, and so the first one that could be switched away from
    [Parameter]
    public string? PreviousSupportType { get; set; }

    /// what someone else is editing, when there is one
    [Parameter]
    public PlanAssessmentDraftSummaryDto? Draft { get; set; }

    /// what is already in the draft, read by the page from the draft's own saved fields.
    ///
    /// null while it is being read, an empty list when it was read and there is nothing in it,
    /// and a separate thing again when reading it failed — because presenting a draft as empty
    /// when its contents could not be read is exactly what a third choice's "goes with it" line
    /// would get wrong.
    [Parameter]
    public IReadOnlyList<string>? DraftDone { get; set; }

    /// whether reading the draft's contents failed, still reported honestly on discard
    [Parameter]
    public bool DraftDoneFailed { get; set; }

    /// the detail of a refused acquisition, when the strip cannot say enough
    [Parameter]
    public PlanAssessmentLockConflictDto? Conflict { get; set; }

    /// <summary>
    /// While true, every button is disabled, the primary button reads as working, and Escape is
    /// ignored.
    /// </summary>
    [Parameter]
    public bool Busy { get; set; }

    [Parameter]
    public string? Failure { get; set; }

    /// <summary>
    /// The domain list is null unless a checkpoint's domains were chosen on step 3.
    /// </summary>
    [Parameter]
    public EventCallback<(MyPlanAssessmentType Type, string SupportType, IReadOnlyList<int> Domains)> OnStart { get; set; }

    /// one of resume, fresh, discard, view, take, reclaim, drop, keep
    [Parameter]
    public EventCallback<string> OnAnswer { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// open the type question on a checkpoint, when a checkpoint can be chosen
    [Parameter]
    public bool PreferCheckpoint { get; set; }

    /// what the alert that led here says, shown beside a draft being resumed
    [Parameter]
    public string? AlertNote { get; set; }

    /// the domain the alert was raised in; a checkpoint always covers it
    [Parameter]
    public string? AlertDomain { get; set; }

    // launch state
    private string _mode = string.Empty;
    /// <summary>
    /// Step 1 is the type, step 2 the support type, and step 3 the domains.
    /// </summary>
    private int _step = 1;
    private string _atype = "comprehensive";
    private string? _stype;
    /// <summary>
    /// This holds ids of ticked domains, including the alert's domain once step 3 is reached.
    /// </summary>
    private readonly HashSet<int> _domains = [];

    // lock state
    private string? _lockPick;
    /// <summary>
    /// This is true only while a discard in resume mode waits for its second press.
    /// </summary>
    private bool _confirm;

    private ElementReference _dialog;

    // A checkpoint is rated against the last plan's support type, so it is refused once that type
    // is no longer offered.
    public static string? CheckpointRefusal(string? previousSupportType, IReadOnlyList<string> supportTypes)
        => previousSupportType is not null && !supportTypes.Contains(previousSupportType)
            ? "Their support type changed"
            : null;

    // The type question opens on a checkpoint only when one was asked for and can be chosen.
    public static string OpensOn(bool preferCheckpoint, IReadOnlyList<MyPlanAssessmentType> types, string? previousSupportType, IReadOnlyList<string> supportTypes)
        => preferCheckpoint && types.Contains(MyPlanAssessmentType.Checkpoint) && CheckpointRefusal(previousSupportType, supportTypes) is null
            ? "checkpoint"
            : "comprehensive";

    /// <summary>
    /// An empty list from the service is treated as no answer, and only comprehensive is offered.
    /// </summary>
    private IReadOnlyList<MyPlanAssessmentType> AssessmentTypes
        => Launch?.AssessmentTypes is { Count: > 0 } fromService ? fromService : [MyPlanAssessmentType.Comprehensive];

    /// <summary>
    /// An empty list from the service is treated as no answer, and every support type is offered.
    /// </summary>
    private IReadOnlyList<string> SupportTypes
        => Launch?.SupportTypes is { Count: > 0 } fromService ? fromService : PlanSupportTypes.All;

    /// <summary>
    /// This is true for one assessment type, and also for none once the fallback applies.
    /// </summary>
    private bool OneType => AssessmentTypes.Count <= 1;

    protected override void OnParametersSet()
    {
        // The step belongs to the assessment being looked at, so a change of mode is a new one and
        // starts at the first question.
        if (_mode != Mode)
        {
            // These reset together, so no pick or confirmation from the previous mode survives
            // into the new one.
            _mode = Mode;
            _step = 1;
            _lockPick = null;
            _confirm = false;
            _domains.Clear();

            // An assessment type that cannot be chosen is not shown, so the wizard does not open
            // on a step that asks nothing.
            if (Mode == "launch" && OneType)
            {
                // With one assessment type or none, step 1 is skipped. The Back button in the foot
                // is not shown on step 2 then, so the user cannot return to a step that asks
                // nothing.
                _step = 2;
            }

            // The assessment type is worked out again on every mode change. A checkpoint picked
            // earlier is not carried into a new launch.
            _atype = OpensOn(PreferCheckpoint, AssessmentTypes, PreviousSupportType, SupportTypes);

            // Opens on what the service suggests when it is on offer, and otherwise on the first
            // support type offered.
            if (_stype is null || !SupportTypes.Contains(_stype))
            {
                // The support type is kept across mode changes while it is still offered, and
                // chosen again only when it is missing or no longer offered. When Launch is null
                // or has no support types, the fallback list is used, so FirstOrDefault only
                // yields null if that list is empty.
                _stype = Launch?.Suggested is { } suggested && SupportTypes.Contains(suggested) ? suggested : SupportTypes.FirstOrDefault();
            }
        }
    }

    /// Focus lands on the dialog when it first renders, so keyboard and screen-reader users start
    /// in it. A failure to focus is ignored.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        try
        {
            // preventScroll keeps the page where it is when the dialog takes focus.
            await _dialog.FocusAsync(preventScroll: true);
        }
        catch
        {
        }
    }

    private void OnKeyDown(KeyboardEventArgs e)
    {
        // Escape does nothing while an answer is being worked on, so the dialog cannot close under
        // it.
        if (e.Key != "Escape" || Busy)
        {
            return;
        }

        // Escape on the confirm step steps back out of it rather than closing the whole dialog,
        // which is the step the user pressed to get here.
        if (_confirm)
        {
            _confirm = false;
            return;
        }

        // The callback is started without being awaited, because a key handler here returns void.
        _ = OnCancel.InvokeAsync();
    }

    private bool Switched => PreviousSupportType is not null && _stype is not null && PreviousSupportType != _stype;

    /// checkpoint is the one assessment with domains left to choose, and only while the type holds
    ///
    /// A switch of support type makes it a comprehensive, which is started with no domains, so a
    /// switch must not send the user to the step that asks for them.
    private bool NeedsDomains
        => Mode == "launch" && _atype == "checkpoint" && !Switched && Launch?.Domains is { Count: > 0 };

    /// <summary>
    /// Only the domain step lets more than one option be on at once.
    /// </summary>
    private bool Multi => Mode == "launch" && _step == 3;

    /// <summary>
    /// On the domain step an option is on when its key parses as an id that is in the set. On other
    /// steps it is on when its key matches the current pick.
    /// </summary>
    private bool IsOn(Option option) => Multi
        ? int.TryParse(option.Key, out var id) && _domains.Contains(id)
        : option.Key == Picked;

    /// <summary>
    /// The alert's domain is matched by name, ignoring case. It is null when there is no alert
    /// domain, no Launch, or no domain with that name.
    /// </summary>
    private int? AlertDomainId
        => AlertDomain is { Length: > 0 } name
            && Launch?.Domains.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)) is { } domain
                ? domain.LifeDomainId
                : null;

    private IReadOnlyList<Option> DomainOptions => (Launch?.Domains ?? []).Select(d =>
    {
        var key = d.LifeDomainId.ToString();
        var on = _domains.Contains(d.LifeDomainId);
        var tag = d.LifeDomainId == AlertDomainId ? "The alert's goal" : null;
        return new Option(key, d.Name, on ? "In this checkpoint" : "Left as the plan has it", null, tag);
    }).ToList();

    private Detail DomainDetail
    {
        get
        {
            // Chosen names follow the service's domain order. An empty choice shows a placeholder
            // line instead.
            var chosen = (Launch?.Domains ?? []).Where(d => _domains.Contains(d.LifeDomainId)).Select(d => d.Name).ToList();
            return new Detail(
                "The domains it is about",
                $"A checkpoint holds only the domains you choose here. The others are not part of it: they are not shown in it or at approval, nothing is asked in them, and they keep what {FirstName}'s plan says now.",
                "In this checkpoint",
                chosen.Count > 0 ? chosen : ["None chosen yet"],
                "To change it",
                "Not once it is started. To cover another domain, discard the draft and start again.",
                "Start the assessment");
        }
    }

    /// Facilitated and fundholding support hold an overview per domain, and no goals, support
    /// needs or risks.
    private static bool OverviewOnly(string? key) => key is "facilitated" or "fundholding";

    /// What the plan holds, as the service says; everything when it does not say.
    private PlanHoldsRules.Holds Holds => Launch?.Holds is { } holds ? PlanHoldsRules.FromDto(holds) : PlanHoldsRules.Everything;

    /// Sentence case over the rules' own string, which names its parts but does not capitalise,
    /// so a subtitle that starts with it does not need to.
    private static string RecordsWords(PlanHoldsRules.Holds holds)
        => PlanHoldsRules.TakenWords(holds) is { } taken
            ? char.ToUpperInvariant(taken[0]) + taken[1..]
            : "No goals, support needs or risks";

    private IReadOnlyList<Option> TypeOptions => AssessmentTypes.Select(t => t == MyPlanAssessmentType.Checkpoint
        ? new Option("checkpoint", "Checkpoint", "When a signal fires", CheckpointRefusal(PreviousSupportType, SupportTypes))
        : new Option("comprehensive", "Comprehensive", "The whole plan, rewritten")).ToList();

    private Detail TypeDetail(string key) => key switch
    {
        "onboarding" => new Detail(
            "Initial onboarding",
            "The short one, used once. Enough to get first objectives and the things staff must know onto the record, so nobody goes in blind while the full assessment is arranged.",
            "What it covers",
            ["A first objective or two", "What staff must know", "No domain review"],
            "Used",
            "Once per client, before the first comprehensive assessment.",
            "Next"),
        "checkpoint" => new Detail(
            "Checkpoint",
            "A short review of what has changed since the last plan. Only the domains you choose for it, and About me carries forward untouched except where the trigger reaches it.",
            "What it covers",
            ["Only the domains you choose", "About me carried forward", "The trigger, in their own words"],
            "Last one",
            LastPlanLine ?? "No finalised assessment yet.",
            "Next"),
        _ => new Detail(
            "Comprehensive",
            "Every domain their services use, About me written from the beginning, goals and support needs agreed again. This is the assessment the plan is rebuilt from.",
            "What it covers",
            ["Every domain their services use, rated with them", "About me, seven sections", RecordsWords(Holds)],
            "Last one",
            LastPlanLine ?? "No finalised assessment yet.",
            "Next"),
    };

    private IReadOnlyList<Option> SupportOptions => SupportTypes.Select(key =>
    {
        var bought = new List<string>();
        if (PreviousSupportType == key)
        {
            bought.Add("their last plan");
        }
        if (Launch?.Purchased.Contains(key) == true)
        {
            bought.Add("their services");
        }
        // Null when the support type is neither the last plan's nor one the client's services buy,
        // so the option shows no tag.
        var why = bought.Count == 0 ? null : string.Join(" and ", bought);
        // This applies only on a checkpoint that has a previous support type. Every other type
        // differs from it and is refused.
        var changed = _atype == "checkpoint" && PreviousSupportType is not null && PreviousSupportType != key
            ? "A change needs a comprehensive assessment"
            : null;

        // What each support type means for the client, in a few words.
        string kind = key switch
        {
            "direct" => "Supported living, in hours",
            "flexible" => "We deliver it, funded in dollars",
            "facilitated" => "They buy it, we arrange it",
            _ => "A third party delivers it",
        };

        // The change note goes in the Refused slot. On a checkpoint, every support type other than
        // the last plan's is therefore refused, and the primary button stays disabled on it.
        return new Option(
            key,
            AssessmentWords.SupportTypeName(key),
            kind,
            changed,
            why is null ? null : char.ToUpperInvariant(why[0]) + why[1..]);
    }).ToList();

    private Detail SupportDetail(string key)
    {
        var full = !OverviewOnly(key);
        var records = full
            ? new[] { "A rating and a target per domain", "Who supports them, per domain", RecordsWords(Holds) }
            : new[] { "A rating and a target per domain", "Who supports them, per domain", "No goals, support needs or risks" };
        var beyond = full
            ? "Full — the wizard walks the overview and the plan in each domain."
            : "Overview only — one page per domain, and no second page.";

        string cover = key switch
        {
            "direct" => "Support we deliver ourselves against authorised hours, to clients in supported independent living.",
            "flexible" => "Support we deliver out of a dollar allocation, residential care included. Identical to direct support today, and kept apart because the two are expected to diverge.",
            "facilitated" => "Support the client buys for themselves, with us arranging it. The provider does not hold objectives for supports it does not deliver.",
            _ => "Support generally delivered by a third party, with us holding the funding. The provider does not hold objectives for supports it does not deliver.",
        };

        return new Detail(
            AssessmentWords.SupportTypeName(key),
            cover,
            "What each domain holds",
            records,
            "Domains",
            beyond,
            "Start the assessment");
    }

    private IEnumerable<string> SwitchLines
    {
        get
        {
            // Counts of one take the singular. For example, 1 and 3 read "1 live goal or support
            // need" and "3 risks".
            var objectives = LiveObjectiveCount == 1 ? "1 live goal or support need" : $"{LiveObjectiveCount} live goals and support needs";
            var risks = LiveRiskCount == 1 ? "1 risk" : $"{LiveRiskCount} risks";

            if (OverviewOnly(_stype))
            {
                // Overview-only types hold no goals or risks, so the switch makes every live one
                // inactive on approval.
                yield return $"{FirstName}'s {objectives} and {risks} all become inactive when this assessment is approved.";
                yield return "They stay readable on the last plan and in each goal's own timeline, and come back as a choice if " + FirstName + " moves to direct or flexible support again.";
            }
            else
            {
                // Types that keep objectives ask for a decision on each one in the assessment
                // itself.
                yield return $"Each of {FirstName}'s {objectives} and {risks} needs a decision in this assessment — keep it active, or make it inactive.";
            }

            // A switch's own business rule, not this dialog's opinion.
            yield return "The assessment has to be comprehensive.";

            yield return "The last plan stays as it is, and its ratings carry into this one as the previous rating.";
        }
    }

    /// <summary>
    /// Zero and one both read "a minute ago", and 5 reads "5 minutes ago".
    /// </summary>
    private static string Minutes(int minutes) => minutes > 1 ? $"{minutes} minutes ago" : "a minute ago";

    // The draft is somebody else's until it is their user id. Two people can share a display name,
    // and a single match on one admits the wrong person to the editor. An unresolved caller id
    // counts as nobody's rather than anyone's, so no draft can be resumed on that state.
    private bool DraftIsMine => Draft is not null && CurrentUserId > 0 && Draft.AuthorId == CurrentUserId;

    private string DraftAuthorSubject => DraftIsMine ? "you" : Draft?.AuthorName ?? "its author";

    /// <summary>
    /// An empty or missing author name falls back to a neutral possessive, never to "'s" on its
    /// own.
    /// </summary>
    private string DraftAuthorPossessive => DraftIsMine
        ? "Your"
        : string.IsNullOrEmpty(Draft?.AuthorName) ? "Its author's" : $"{Draft.AuthorName}'s";

    /// <summary>
    /// The author part is left off when there is no author name.
    /// </summary>
    private string DraftLine => Draft is null
        ? "A draft assessment"
        : AssessmentWords.TypeName(Draft.AssessmentType) + ", started " + AssessmentWords.Stamp(Draft.DateCreated)
            + (string.IsNullOrEmpty(Draft.AuthorName) ? "" : " by " + Draft.AuthorName);

    /// <summary>
    /// The conflict's holder wins over the draft's, because the conflict is the fresher report of
    /// who holds it.
    /// </summary>
    private string LockHolder => Conflict?.LockedByName ?? Draft?.LockedByName ?? "Somebody else";

    /// the lock options, minus the discards this draft does not allow
    private IReadOnlyList<(Option Opt, Detail P)> LockOptions
        => AllLockOptions.Where(x => x.Opt.Key is not ("fresh" or "discard") || Draft?.Discardable == true).ToList();

    /// whether the answer throws the draft away
    private static bool Discards(string? key) => key is "fresh" or "discard";

    private IReadOnlyList<(Option Opt, Detail P)> AllLockOptions => Mode switch
    {
        "resume" => [
            (new Option("resume", "Resume the existing draft", "Open it where " + DraftAuthorSubject + " left it"),
                new Detail("Resume the existing draft", "Everything already entered is kept.", "What is in it", DraftList, "Last saved", AssessmentWords.Ago(Draft?.LastSaved ?? Draft?.DateCreated), "Resume the draft")),
            (new Option("fresh", "Discard it and start fresh", DraftAuthorPossessive + " draft goes"),
                new Detail("Discard it and start fresh", "A new draft starts empty, on the type and support answers you give next.", "What goes", DraftList, "Recoverable", "No. Nothing in a discarded draft can be brought back.", "Discard and start fresh", Danger: true)),
            (new Option("discard", "Discard this draft", "Nothing new is started"),
                new Detail("Discard this draft", "The draft is thrown away and " + FirstName + " is left with no assessment in progress. The plan stays as it is.", "What goes", DraftList, "Recoverable", "No. Nothing in a discarded draft can be brought back.", "Discard the draft", Danger: true)),
        ],
        "open" => [
            (new Option("view", "Open view-only", "Read it without taking it"),
                new Detail("Open view-only", "Every step reads as it stands. Nothing can be changed while " + LockHolder + " has it.", "What you can do", ["Read every step, including the write-up", "Nothing can be edited, and nothing can be submitted", "A banner says who is editing"], "When you can edit", "When " + LockHolder + " closes it, or you take it over.", "Open view-only")),
            (new Option("take", "Take over editing", LockHolder + "'s window becomes view-only"),
                new Detail("Take over editing", "You get the draft as it was last saved, and " + LockHolder + " is told that you took it.", $"What happens to {LockHolder}", ["Their window becomes view-only where they are standing", "Anything they have not saved is lost", "They are told who took it, and when"], "You get", Conflict is null ? "The draft as last saved." : $"The draft as at their last save, {Conflict.MinutesAgo} minutes ago.", "Take over editing", Danger: true)),
        ],
        _ => [
            (new Option("reclaim", "Reclaim and save", "Your changes go in"),
                new Detail("Reclaim and save", "Editing comes back to you and your changes save over " + LockHolder + "'s.", $"What happens to {LockHolder}", ["Their window becomes view-only", "Anything they have not saved is lost", "They are told who reclaimed it"], "Saved", "Your unsaved changes, over theirs.", "Reclaim and save", Danger: true)),
            (new Option("drop", "Discard mine and view only", LockHolder + " keeps it"),
                new Detail("Discard mine and view only", "Your changes are dropped and the draft reopens read-only.", "What goes", ["Everything you changed since your last save"], "Recoverable", "No. Unsaved changes cannot be brought back.", "Discard and view only", Danger: true)),
            (new Option("keep", "Keep editing here", "Decide at the next save"),
                new Detail("Keep editing here", "Nothing is saved and nothing is dropped. You will be asked this again.", "What this does", ["Your changes stay on screen, unsaved", LockHolder + " keeps editing, and may save over what you have", "You are asked again the next time you save"], "Asked again", "At your next save, with whatever the draft says then.", "Keep editing")),
        ],
    };

    /// <summary>
    /// In lock modes the options come from the allowed lock answers, so a hidden discard is never
    /// listed.
    /// </summary>
    private IReadOnlyList<Option> Options => Mode == "launch"
        ? _step switch
        {
            1 => TypeOptions,
            2 => SupportOptions,
            _ => DomainOptions,
        }
        : LockOptions.Select(x => x.Opt).ToList();

    /// <summary>
    /// In lock modes, the first allowed option counts as picked until the user picks one. Picked is
    /// only null when no lock option is left.
    /// </summary>
    private string? Picked => Mode == "launch"
        ? _step switch { 1 => _atype, 2 => _stype, _ => null }
        : (_lockPick ?? LockOptions.FirstOrDefault().Opt?.Key);

    private bool PickedRefused => Options.Any(o => o.Key == Picked && o.Refused is not null);

    /// <summary>
    /// A null support type shows direct's detail, but Start stays disabled until one is picked.
    /// </summary>
    private Detail? Current => Mode == "launch"
        ? _step switch
        {
            1 => TypeDetail(_atype),
            2 => SupportDetail(_stype ?? "direct"),
            _ => DomainDetail,
        }
        : _confirm
            ? ConfirmDetail
            : LockOptions.FirstOrDefault(x => x.Opt.Key == Picked).P;

    /// <summary>
    /// What goes with a discarded draft, one line per answered part.
    ///
    /// "Nothing has been entered in it yet" is said only once the contents are known. While they
    /// have not arrived the line says what is happening, and where they could not be read it says
    /// the draft still goes.
    /// </summary>
    private IReadOnlyList<string> DraftList => DraftDone is { Count: > 0 } done
        ? done
        : DraftDone is not null
            ? ["Nothing has been entered in it yet."]
            : DraftDoneFailed
                ? ["What is in it could not be read. It still goes if you discard it."]
                : ["Reading what is in it…"];

    /// <summary>
    /// This is reached only for a discarding pick while confirming. Any pick other than "discard"
    /// gets the start-fresh wording.
    /// </summary>
    private Detail ConfirmDetail => Picked == "discard"
        ? new Detail(
            "Discard this draft",
            DraftAuthorPossessive + " draft is discarded straight away, and no new assessment is started.",
            "What goes",
            DraftList,
            "Recoverable",
            "No. Nothing in a discarded draft can be brought back.",
            "Yes, discard it",
            Danger: true)
        : new Detail(
            "Discard it and start fresh",
            DraftAuthorPossessive + " draft is discarded as soon as the new assessment starts. Cancel before then and it stays.",
            "What goes",
            DraftList,
            "Recoverable",
            "No. Nothing in a discarded draft can be brought back.",
            "Yes, discard it",
            Danger: true);

    private string Head => Mode switch
    {
        "resume" when _confirm => "Discard this draft?",
        "resume" => "Resume this draft?",
        "open" => "Somebody else is editing this draft",
        "taken" => "Somebody took this draft over while you were in it",
        _ => _step switch
        {
            1 => "What kind of assessment",
            2 => "What support is " + FirstName + " receiving",
            _ => "Which domains is this checkpoint about",
        },
    };

    private string Who => Mode switch
    {
        "launch" when _step >= 2 => $"{ClientName} · {TypeDetail(_atype).Name.ToLowerInvariant()} assessment",
        "launch" => $"{ClientName} · {(FirstPlan ? "no previous plan" : "last plan " + LastPlanLine)}",
        "resume" => ClientName,
        _ => Draft is null
            ? ClientName
            : $"{ClientName} · {AssessmentWords.TypeName(Draft.AssessmentType).ToLowerInvariant()}, started {NzStamp.ToStamp(Draft.DateCreated, "d MMM")}",
    };

    /// <summary>
    /// Step 2 explains the services line. When the service reports no service lines, the note says
    /// every type is offered instead.
    /// </summary>
    private StripFacts? Strip => Mode switch
    {
        "launch" when _step == 2 => new StripFacts(
            "Their services",
            ServiceLine ?? "Not read",
            Launch is null || Launch.HasServiceLines
                ? ServiceNote ?? "From their Services tab. Their service types decide which support types are offered."
                : "No service line, so nothing narrows the support types and every one is offered."),
        "launch" => null,
        "resume" => new StripFacts(
            "The draft",
            DraftLine,
            "Last saved " + AssessmentWords.Ago(Draft?.LastSaved ?? Draft?.DateCreated)),
        "open" => new StripFacts(
            "Open by",
            Conflict is null ? LockHolder : $"{LockHolder} · opened {Minutes(Conflict.MinutesAgo)}",
            Draft?.LastSaved is { } savedOn ? "Last saved " + AssessmentWords.Ago(savedOn) : "Editing now"),
        _ => new StripFacts(
            "Taken over by",
            Conflict is null ? LockHolder : $"{LockHolder} · {Minutes(Conflict.MinutesAgo)}",
            "You have unsaved changes on this draft"),
    };

    /// <summary>
    /// The wording counts the answers. It says two answers, or all three when the domain step
    /// follows.
    /// </summary>
    private string FootRule => Mode switch
    {
        "launch" when NeedsDomains => "None of these answers can be changed once the assessment is started.",
        "launch" => "Neither answer can be changed once the assessment is started.",
        "resume" => "Only one assessment can be open for a person at a time.",
        "open" => "Two people cannot edit one assessment at the same time.",
        _ => string.Empty,
    };

    /// <summary>
    /// Next is shown while another step follows. Otherwise the label comes from the current
    /// answer's own detail.
    /// </summary>
    private string PrimaryLabel => Mode switch
    {
        "launch" when _step is 1 || (_step == 2 && NeedsDomains) => "Next",
        "launch" => "Start the assessment",
        _ => Current?.Finish ?? "Continue",
    };

    private void Pick(Option option)
    {
        // A refused option ignores clicks even though it is still rendered as a button.
        if (option.Refused is not null)
        {
            return;
        }

        if (Mode != "launch")
        {
            // Changing your mind about what to do with the draft backs out of any confirmation.
            if (option.Key != Picked)
            {
                // Picking the same option again keeps the confirmation open. Any other pick closes
                // it, so a confirmation never shows for an answer that is not picked.
                _confirm = false;
            }

            _lockPick = option.Key;
            return;
        }

        if (_step == 1)
        {
            _atype = option.Key;
        }
        else if (_step == 2)
        {
            _stype = option.Key;
        }
        else if (int.TryParse(option.Key, out var id) && id != AlertDomainId && !_domains.Remove(id))
        {
            _domains.Add(id);
        }
    }

    private async Task PrimaryAsync()
    {
        if (Mode != "launch")
        {
            // Discarding cannot be undone, so it asks first.
            if (Mode == "resume" && Discards(Picked) && !_confirm)
            {
                _confirm = true;
                return;
            }

            if (Picked is { } answer)
            {
                await OnAnswer.InvokeAsync(answer);
            }

            return;
        }

        if (_step == 1)
        {
            // Moving past step 1 always lands on step 2, whatever the type.
            _step = 2;

            // A checkpoint is rated against the previous plan, so it opens on that plan's support
            // type when it is still offered.
            if (_atype == "checkpoint" && PreviousSupportType is { } previous && SupportTypes.Contains(previous))
            {
                _stype = previous;
            }

            return;
        }

        // Nothing can start without a support type. This also stops step 2 moving on when no
        // support type is offered.
        if (_stype is null)
        {
            return;
        }

        // The domain step is entered only from step 2, and only when a checkpoint keeps its
        // support type and the service lists domains.
        if (_step == 2 && NeedsDomains)
        {
            _step = 3;

            // The alert's domain is always part of the checkpoint, and cannot be unticked.
            if (AlertDomainId is { } selected)
            {
                // The alert's domain goes into a set, so coming back to step 3 after Back adds no
                // duplicate. Domains ticked before going Back are kept.
                _domains.Add(selected);
            }

            return;
        }

        var type = _atype == "checkpoint" ? MyPlanAssessmentType.Checkpoint : MyPlanAssessmentType.Comprehensive;

        // Sent as ids, in the order the service listed the domains.
        var choices = _step == 3 && NeedsDomains
            ? (Launch?.Domains ?? []).Select(d => d.LifeDomainId).Where(_domains.Contains).ToList()
            : null;
        // A change of support type always sends a comprehensive, even when checkpoint was chosen
        // on the first step. The domain list is null then too, because NeedsDomains is false while
        // Switched holds.
        await OnStart.InvokeAsync((Switched ? MyPlanAssessmentType.Comprehensive : type, _stype, choices));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site, so the diff can match elements across renders.
        // They must stay constant, and must not be computed.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "as-lscrim");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "as-ldlg");
        builder.AddAttribute(4, "role", "dialog");
        builder.AddAttribute(5, "aria-modal", "true");
        builder.AddAttribute(6, "aria-labelledby", "as-ldlg-head");
        builder.AddAttribute(7, "tabindex", "-1");
        builder.AddAttribute(8, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddElementReferenceCapture(9, reference => _dialog = reference);

        RenderHead(builder);

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "as-ldb");
        RenderStrip(builder);
        RenderOptions(builder);
        RenderDetail(builder);
        builder.CloseElement();

        RenderFoot(builder);

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHead(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "as-ldh");

        builder.OpenElement(12, "h2");
        builder.AddAttribute(13, "id", "as-ldlg-head");
        builder.AddContent(14, Head);
        builder.CloseElement();

        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "as-lwho");
        builder.AddContent(17, Who);
        builder.CloseElement();

        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "class", "as-ldx");
        builder.AddAttribute(20, "type", "button");
        builder.AddAttribute(21, "title", "Cancel");
        builder.AddAttribute(22, "aria-label", "Cancel");
        builder.AddAttribute(25, "disabled", Busy);
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
        builder.AddContent(24, "✕");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderStrip(RenderTreeBuilder builder)
    {
        if (Strip is not { } strip)
        {
            return;
        }

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "as-lsvc");
        builder.OpenElement(42, "u");
        builder.AddContent(43, strip.Label);
        builder.CloseElement();
        builder.OpenElement(44, "b");
        builder.AddContent(45, strip.Line);
        builder.CloseElement();
        builder.OpenElement(46, "span");
        builder.AddContent(47, strip.Note);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderOptions(RenderTreeBuilder builder)
    {
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "as-lopts");
        // Multi-select reads as a group of checkboxes, and every other step reads as a radio
        // group.
        builder.AddAttribute(52, "role", Multi ? "group" : "radiogroup");
        builder.AddAttribute(53, "aria-label", Head);

        foreach (var option in Options)
        {
            var on = IsOn(option);
            var refused = option.Refused is not null;

            builder.OpenElement(54, "button");
            builder.AddAttribute(55, "type", "button");
            builder.AddAttribute(56, "class", "as-lopt");
            builder.AddAttribute(57, "role", Multi ? "checkbox" : "radio");
            builder.AddAttribute(58, "aria-checked", on ? "true" : "false");
            // A null value leaves the attribute off the button rather than writing it empty.
            builder.AddAttribute(59, "aria-disabled", refused ? "true" : null);
            builder.AddAttribute(60, "data-multi", Multi ? "1" : null);
            // The plain discard answer is marked so it can be set apart from the others.
            builder.AddAttribute(61, "data-apart", option.Key == "discard" ? "1" : null);
            builder.AddAttribute(62, "data-on", on ? "1" : "0");
            builder.AddAttribute(63, "data-off", refused ? "1" : "0");
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(option)));
            builder.AddMarkupContent(65, "<span class=\"as-mk\" aria-hidden=\"true\"></span>");

            builder.OpenElement(66, "b");
            builder.AddContent(67, option.Name);
            builder.CloseElement();

            builder.OpenElement(68, "span");
            builder.AddContent(69, option.Refused ?? option.Qualifier);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(option.Tag))
            {
                builder.OpenElement(70, "em");
                builder.AddContent(71, option.Tag);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderDetail(RenderTreeBuilder builder)
    {
        if (Current is not { } detail)
        {
            return;
        }

        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "as-ldet");

        builder.OpenElement(82, "h3");
        builder.AddContent(83, detail.Name);
        builder.CloseElement();

        builder.OpenElement(84, "span");
        builder.AddAttribute(85, "class", "as-sec");
        builder.AddContent(86, detail.Description);
        builder.CloseElement();

        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "as-dgrp");
        builder.OpenElement(89, "u");
        builder.AddContent(90, detail.CoversLabel);
        builder.CloseElement();
        foreach (var covered in detail.Covers)
        {
            builder.OpenElement(91, "span");
            builder.AddMarkupContent(92, "<i></i>");
            builder.AddContent(93, covered);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (!string.IsNullOrEmpty(detail.FactLabel))
        {
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "as-dfact");
            builder.OpenElement(96, "u");
            builder.AddContent(97, detail.FactLabel);
            builder.CloseElement();
            builder.OpenElement(98, "span");
            builder.AddContent(99, detail.Fact);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The alert's note is shown only when resuming, beside the draft's detail.
        if (Mode == "resume" && !string.IsNullOrEmpty(AlertNote))
        {
            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "as-dfact");
            builder.AddMarkupContent(102, "<u>The alert</u>");
            builder.OpenElement(103, "span");
            builder.AddContent(104, AlertNote);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The support-type change warning appears only on the support step, and only while the
        // pick differs from the last plan's type.
        if (Mode == "launch" && _step == 2 && Switched)
        {
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "as-dwarn");
            builder.AddAttribute(107, "role", "note");

            builder.OpenElement(108, "b");
            builder.AddMarkupContent(109, "<i aria-hidden=\"true\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M8 2.4 14.2 13H1.8z\"></path><path d=\"M8 6.4v3.2\"></path><path d=\"M8 11.4v.1\"></path></svg></i>This changes ");
            builder.AddContent(110, FirstName);
            builder.AddContent(111, "'s support type — ");
            builder.AddContent(112, AssessmentWords.SupportTypeName(PreviousSupportType));
            builder.AddContent(113, " to ");
            builder.AddContent(114, AssessmentWords.SupportTypeName(_stype));
            builder.CloseElement();

            foreach (var line in SwitchLines)
            {
                builder.OpenElement(115, "span");
                builder.AddMarkupContent(116, "<i></i>");
                builder.AddContent(117, line);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderFoot(RenderTreeBuilder builder)
    {
        builder.OpenElement(130, "div");
        builder.AddAttribute(131, "class", "as-ldf");

        // The failure is announced as an alert so screen readers read it when it appears.
        if (!string.IsNullOrEmpty(Failure))
        {
            builder.OpenElement(132, "span");
            builder.AddAttribute(133, "class", "as-lfail");
            builder.AddAttribute(134, "role", "alert");
            builder.AddContent(135, Failure);
            builder.CloseElement();
        }

        if (Mode == "launch" && !OneType)
        {
            builder.OpenElement(136, "span");
            builder.AddAttribute(137, "class", "as-fstep");
            builder.AddContent(138, "Step ");
            builder.AddContent(139, _step);
            builder.AddContent(140, " of ");
            // The total is 3 only when the domain step follows. It is counted again on every
            // render, so it changes as the answers do.
            builder.AddContent(141, NeedsDomains ? 3 : 2);
            builder.CloseElement();
        }

        builder.OpenElement(142, "span");
        builder.AddAttribute(143, "class", "as-frule");
        builder.AddContent(144, FootRule);
        builder.CloseElement();

        // Back steps down one step. It is shown on step 3 always, and on step 2 only when step 1
        // could be answered.
        if (Mode == "launch" && (_step == 3 || (_step == 2 && !OneType)))
        {
            builder.OpenElement(145, "button");
            builder.AddAttribute(146, "type", "button");
            builder.AddAttribute(147, "class", "as-dbtn");
            builder.AddAttribute(148, "disabled", Busy);
            // Going back from step 3 keeps the ticked domains. They are sent only if the user
            // returns to step 3.
            builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _step--));
            builder.AddContent(150, "Back");
            builder.CloseElement();
        }
        else if (_confirm)
        {
            builder.OpenElement(151, "button");
            builder.AddAttribute(152, "type", "button");
            builder.AddAttribute(153, "class", "as-dbtn");
            builder.AddAttribute(154, "disabled", Busy);
            builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirm = false));
            builder.AddContent(156, "Back");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(157, "button");
            builder.AddAttribute(158, "type", "button");
            builder.AddAttribute(159, "class", "as-dbtn");
            builder.AddAttribute(160, "disabled", Busy);
            builder.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
            builder.AddContent(162, "Cancel");
            builder.CloseElement();
        }

        builder.OpenElement(163, "button");
        builder.AddAttribute(164, "type", "button");
        builder.AddAttribute(165, "class", "as-dbtn");
        // Only the first step's primary button carries the primary key marker.
        builder.AddAttribute(166, "data-key", Mode == "launch" && _step == 1 ? "primary" : null);
        builder.AddAttribute(167, "data-v", Current?.Danger == true ? "dgr" : "pri");
        // On the domain step at least one domain must be ticked. On every other step an answer
        // must be picked and not refused. Busy disables it in both cases.
        builder.AddAttribute(168, "disabled", Busy || (Multi ? _domains.Count == 0 : Picked is null || PickedRefused));
        builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrimaryAsync));
        builder.AddContent(170, Busy ? "Working…" : PrimaryLabel);
        builder.CloseElement();

        builder.CloseElement();
    }

    private sealed record Option(string Key, string Name, string Qualifier, string? Refused = null, string? Tag = null);

    private sealed record Detail(string Name, string Description, string CoversLabel, IReadOnlyList<string> Covers, string FactLabel, string Fact, string Finish, bool Danger = false);

    private sealed record StripFacts(string Label, string Line, string Note);
}
