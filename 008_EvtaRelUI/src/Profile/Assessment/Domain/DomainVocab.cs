using System.Runtime.CompilerServices;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;
using Raldalio.Core.Plan;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// The answer vocabularies a facilitator picks from — support levels, reporting cadences, the
/// indicative examples, and the guided-move actions. The page types none of them — it offers
/// chips — so each list is defined once here rather than copied where it is used.
/// </summary>
public static class DomainVocab
{
    // How much support a need or goal is given, from building independence to the person running it.
    public static readonly IReadOnlyList<(MyPlanSupportLevel Value, string Label, string Hint)> Levels =
    [
        (MyPlanSupportLevel.IndependenceBuilding, "Independence building", "Working towards doing it without us."),
        (MyPlanSupportLevel.Supervised,           "Supervised",            "Staff are there while they do it."),
        (MyPlanSupportLevel.FullAssistance,       "Full assistance",       "Staff do it with them, every time."),
        (MyPlanSupportLevel.PreferenceOnly,       "Preference only",       "Their preference is recorded; no support is delivered."),
        (MyPlanSupportLevel.PersonManaged,        "Person managed",        "They run it themselves, their own way.")
    ];

    // Review cadence. The person — or their representative — and the worker agree how often this need
    // or goal is looked at; the system handles the rest. Shorter suits a fast-moving goal or one that
    // needs the extra eyes while it is new; longer suits a settled one.
    public static readonly IReadOnlyList<(int Months, string Label, string Hint)> Cadences =
    [
        (3,  "3 months",  "Something is changing fast, or a new goal needs watching."),
        (6,  "6 months",  "The usual for a goal that is running steadily."),
        (12, "12 months", "Settled, and unlikely to move before the annual reflection.")
    ];

    /// <summary>
    /// The keys are the life domain names matched without regard to case. A domain with no entry
    /// gets no examples, only the areas its own plan already uses.
    /// </summary>
    private static readonly Dictionary<string, (string Name, string Hint)[]> AreaExamples =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Home and Daily Living"] =
            [
                ("Daily routines",         "Getting up, meals, bedtime — the shape of the day."),
                ("Household tasks",        "Washing, dishes, tidying, the rubbish."),
                ("Meal preparation",       "Planning, shopping, cooking, clearing up."),
                ("Personal care",          "Showering, dressing, teeth, hair."),
                ("Safety in the home",     "The oven, hot water, locking up, answering the door.")
            ],
            ["Physical Health"] =
            [
                ("Appointments and health checks",        "GP, dentist, specialists, the annual check."),
                ("Medication",                            "Taking it, storing it, reordering it."),
                ("Nutrition and physical activity",       "What they eat, and moving every day."),
                ("Managing a condition",                  "Living with a diagnosis day to day."),
                ("Sleep",                                 "Getting to sleep, staying asleep, waking too early.")
            ],
            ["Emotional and Behavioural Wellbeing"] =
            [
                ("Coping strategies",        "What they do when it gets too much."),
                ("Recognising triggers",     "Naming what sets it off, before it does."),
                ("Routine and structure",    "Knowing what is happening, and when."),
                ("Support after an incident","The hours and days afterwards, and who is there.")
            ]
        };

    // The decisions a worker can take on a need or goal mid-review.
    public static readonly IReadOnlyList<(string Key, string Name, string Hint)> Actions =
    [
        ("no-change", "No change", "It stays exactly as it is."),
        ("hold",      "Put on hold", "Pausing. The next review has to decide again."),
        ("end",       "End", "Close it out with an outcome and a closing statement.")
    ];

    public static readonly IReadOnlyList<(
        string Key, string Name, string Hint
    )> HeldActions =
    [
        ("resume", "Resume", "Back to active when this review is approved. Staff can journal on it again."),
        ("end",    "End", "Close it out with an outcome and a closing statement.")
    ];

    // How an ended need or goal is closed out (Achieved / Not achieved / Cancelled).
    public static readonly IReadOnlyList<(string Key, string Name, string Hint)> Outcomes =
    [
        ("achieved",     "Achieved", "The person has reached this goal. Time to celebrate and move on."),
        ("not-achieved", "Not achieved", "The goal didn't land this time. Reflect honestly on why."),
        ("cancelled",    "Cancelled", "Life moved on, or the support is no longer needed.")
    ];

    // The alert names the reading cue can point at, so the review page knows which row to open.
    public static readonly IReadOnlyList<string> AlertNames =
    [
        "Repeated barriers", "No journals", "Risk concern", "Stalled goal",
        "Consistency drop", "No evidence"
    ];

    // The priority, day-part and weekday vocabularies, shared with the routine planner so there is
    // one definition of each.
    public static readonly IReadOnlyList<(MyPlanRoutinePriority Value, string Label, string Hint)> Priorities =
        PlanRoutineVocabulary.Priorities;

    public static readonly IReadOnlyList<(MyPlanPreferredTime Value, string Label, string Hint)> Whens =
        PlanRoutineVocabulary.Whens;

    public static readonly IReadOnlyList<(MyPlanDaysOfWeek Value, string Label)> Days =
        PlanRoutineVocabulary.Days;

    /// <summary>
    /// Likelihood and severity are each three steps, so the matrix that reads them has nine cells and
    /// the two axes are obvious — 1 sits top left and 3 bottom right. Plain words, because the person
    /// doing the rating is a support worker and the prototype's three-step scale is kept.
    /// </summary>
    public static readonly IReadOnlyList<(MyPlanRiskProbability Value, string Label, string Hint)> Likelihoods =
    [
        (MyPlanRiskProbability.Improbable, "Improbable", "Unlikely, even over a year."),
        (MyPlanRiskProbability.Occasional, "Occasional", "Has happened before, and could again."),
        (MyPlanRiskProbability.Probable,   "Probable",   "Expect it, unless something changes.")
    ];

    public static readonly IReadOnlyList<(MyPlanRiskSeverity Value, string Label, string Hint)> Severities =
    [
        (MyPlanRiskSeverity.Marginal, "Marginal", "Upsetting or uncomfortable. No lasting harm."),
        (MyPlanRiskSeverity.Moderate, "Moderate", "Injury or harm that needs treating."),
        (MyPlanRiskSeverity.Critical, "Critical", "Serious or lasting harm, or worse.")
    ];

    /// <summary>
    /// What the facilitator does with a risk.
    /// </summary>
    public static readonly IReadOnlyList<(string Key, string Name, string Hint)> RiskActions =
    [
        ("no-change", "No change", "It stays on the plan as it is."),
        ("resolve",   "Resolve", "It is no longer a risk. Say what changed.")
    ];

    /// <summary>
    /// Indicative risk categories, by life domain — examples only, never a fixed list. Risk is fluid,
    /// so a worker can name another category against any domain, here or when adding a risk.
    /// </summary>
    private static readonly Dictionary<string, (string Name, string Hint)[]> RiskCategoryExamples =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Physical Health"] =
            [
                ("Choking or swallowing", "Food, drink or medication going down the wrong way."),
                ("Medication",            "A dose missed, doubled, or the wrong one given."),
                ("Falls",                 "Losing balance, tripping, or getting stuck."),
                ("Health deterioration",  "A condition getting worse without anybody noticing."),
                ("Nutrition",             "Not eating or drinking enough.")
            ],
            ["Emotional and Behavioural Wellbeing"] =
            [
                ("Absconding",            "Leaving without telling staff where they are going."),
                ("Harm to self",          "Hurting themselves, on purpose or not."),
                ("Harm to others",        "Hurting somebody else."),
                ("Escalation in public",  "Distress somewhere they cannot easily leave."),
                ("Property damage",       "Breaking things, their own or somebody else's.")
            ]
        };

    /// <summary>
    /// The categories on offer for a domain — the examples for it (when one is named there), then the
    /// worker's own recorded risk categories in that domain. Mirrors <see cref="Areas"/>: an offered
    /// example carries its own look.
    /// </summary>
    public static (List<string> Names, Dictionary<string, string> Looks) RiskCategories(
        PlanAssessmentDto assessment, PlanAssessmentDomainDto domain)
    {
        var names = new List<string>();
        var looks = new Dictionary<string, string>();

        if (RiskCategoryExamples.TryGetValue(domain.Name, out var list))
        {
            foreach (var (name, looksLike) in list)
            {
                names.Add(name);
                looks[name] = looksLike;
            }
        }

        // Categories are trimmed before comparing, so trailing spaces in stored text do not make a
        // second chip.
        foreach (var category in assessment.Risks
                     .Where(r => r.LifeDomainId == domain.LifeDomainId && !string.IsNullOrWhiteSpace(r.Category))
                     .Select(r => r.Category.Trim()))
        {
            // A recorded category that differs from an example only by case is not added a second
            // time. Only examples carry a hint, so a worker's own category has no entry in looks.
            if (!names.Contains(category, StringComparer.OrdinalIgnoreCase))
                names.Add(category);
        }

        return (names, looks);
    }

    /// <summary>
    /// The overall risk, read off likelihood × severity — nine cells, so the colour and the words
    /// never disagree. A rating that is not complete has no level yet; the matrix says so rather than
    /// guessing.
    /// </summary>
    public static string? RiskLevel(MyPlanRiskProbability likelihood, MyPlanRiskSeverity severity)
    {
        // Either axis left unrated means no level at all, so an incomplete rating never shows a
        // colour. This check has to come before the index below, which is only valid for rated
        // values.
        if (likelihood == MyPlanRiskProbability.NotRated || severity == MyPlanRiskSeverity.NotRated)
            return null;

        // The table is row-major by likelihood, three cells per row, so the index is (likelihood −
        // 1) × 3 + (severity − 1), and this relies on both enums rating 1 to 3. Example:
        // Occasional (2) × Critical (3) gives (2 − 1) × 3 + (3 − 1) = 5, which is "High". A rated
        // value outside 1 to 3 would index outside the nine cells and throw.
        return new[]
        {
            "Low",    "Low",  "Medium",
            "Low",    "Medium", "High",
            "Medium", "High", "High"
        }[((int)likelihood - 1) * 3 + ((int)severity - 1)];
    }

    /// <summary>
    /// The state a need or goal is in, read the way the full tracker reads it (Active · Pending · On
    /// hold · Achieved · Not achieved · Cancelled · New).
    /// </summary>
    public static string StateWord(PlanAssessmentObjectiveDto o)
    {
        // A row counts as new when it is flagged so or has no stored id yet, and that comes before
        // any status check, so a new row never reads as held or ended.
        if (o.IsNew || !o.ObjectiveId.HasValue)
            return "New";

        // A live status of Pending reads as "On hold" and Draft reads as "Pending". IsHeld and
        // StateTone use the same mapping, so all three must change together.
        if (o.LiveStatus == MyPlanObjectiveStatus.Pending)
            return "On hold";

        if (o.LiveStatus == MyPlanObjectiveStatus.Draft)
            return "Pending";

        // The ended word gets the day it ended when one is recorded, e.g. "Achieved" followed by
        // the day. StateTone matches exact words only, so an ended state always falls to its calm
        // default.
        if (EndedWord(o) is { } ended)
            return o.LiveEndedOn is { } when ? $"{ended} {AssessmentWords.Day(when)}" : ended;

        return "Active";
    }

    /// <summary>
    /// The resting word for an ended need or goal, null when nothing has ended.
    /// </summary>
    public static string? EndedWord(PlanAssessmentObjectiveDto o) => o.IsNew ? null : o.LiveStatus switch
    {
        MyPlanObjectiveStatus.Achieved                                          => "Achieved",
        MyPlanObjectiveStatus.NotAchieved                                       => "Not achieved",
        MyPlanObjectiveStatus.Ended or MyPlanObjectiveStatus.SuspendedBySystem  => "Cancelled",
        _                                                                       => null
    };

    /// <summary>
    /// A new row never counts as ended, whatever its live status, because EndedWord returns null
    /// for it.
    /// </summary>
    public static bool IsEnded(PlanAssessmentObjectiveDto o) => EndedWord(o) is not null;

    /// <summary>
    /// How worried the state looks, for the words that want asking: someone waiting on an answer is a
    /// warning, a need or goal nobody has started yet is shown as staged rather than as calm.
    /// Everything else — active, achieved, ended — reads calm, so a normal row stays quiet and
    /// attention goes where there is something to do.
    /// </summary>
    public static string? StateTone(string word) => word switch
    {
        "On hold" => "warn",
        "New"     => "new",
        _         => null
    };

    public static bool IsHeld(PlanAssessmentObjectiveDto o) =>
        !o.IsNew && o.LiveStatus == MyPlanObjectiveStatus.Pending;

    /// <summary>
    /// The row's one-line feel for what the facilitator has decided. Used when a row collapses back
    /// after the work is entered, e.g. "End — Achieved", "No change", "Put on hold", "Resumed",
    /// "Not decided yet".
    /// </summary>
    public static string DecisionWord(AssessmentSession session, PlanAssessmentObjectiveDto o)
    {
        var noun = o.ObjectiveType == MyPlanObjectiveType.SupportNeed ? "support need" : "goal";

        if (o.IsNew || !o.ObjectiveId.HasValue)
            return "New";

        var extras = Peek(session, o.Key);
        var edited = extras.Recorded.Contains(EditedMark);

        // An unknown or missing action falls through to a reading based on the stored state. An
        // ended row that nobody has touched reads "Leave it ended" and not "Not decided yet".
        return extras.Action switch
        {
            "end" => extras.EndOutcome is { } outcome
                ? $"End — {Outcomes.First(x => x.Key == outcome).Name}"
                : "End — outcome not chosen",
            "hold"  => edited ? "Update and put on hold" : "Put on hold",
            "resume" => edited ? "Update and resume" : "Resumed",
            "reopen" => edited ? "Update and reopen" : "Reopen",
            "no-change" => edited ? "Update" : "No change",
            _ => IsEnded(o) ? "Leave it ended"
                : IsHeld(o) ? $"Not decided — this {noun} is on hold"
                : "Not decided yet"
        };
    }

    /// <summary>
    /// What is in the facilitator's hands on a row right now, for the row to say while the work is
    /// open: <c>Being paused</c>, <c>Being reopened</c>, <c>Being ended — achieved</c>,
    /// <c>Being updated</c>. Null when nothing is being done to it.
    /// </summary>
    public static string? DoingPhrase(AssessmentSession session, PlanAssessmentObjectiveDto o)
    {
        if (o.IsNew || !o.ObjectiveId.HasValue)
            return null;

        var extras = Peek(session, o.Key);
        var edited = extras.Recorded.Contains(EditedMark);

        return extras.Action switch
        {
            "hold"   => "Being paused",
            "resume" => "Resuming",
            "reopen" => edited ? "Update and reopen" : "Being reopened",
            "end" when IsEnded(o) => edited ? "Being updated" : null,
            "end"    => extras.EndOutcome is { } outcome
                ? "Being ended — " + Outcomes.First(x => x.Key == outcome).Name.ToLowerInvariant()
                : "Being ended",
            _ => edited ? "Being updated" : null
        };
    }

    /// <summary>As <see cref="DoingPhrase"/>, for a risk.</summary>
    public static string? DoingPhrase(AssessmentSession session, PlanAssessmentRiskDto r)
    {
        if (r.IsNew || !r.RiskId.HasValue)
            return null;

        var extras = Peek(session, r.Key);

        // Resolve wins over an edit, so a risk that was both edited and resolved reads "Being
        // resolved".
        return extras.Action == "resolve"
            ? "Being resolved"
            : extras.Recorded.Contains(EditedMark) ? "Being updated" : null;
    }

    /// <summary>
    /// The word the save-and-go-on control carries. It tells the truth about the assessment rather
    /// than asking after it, so a box that says "Saved" is not a box that might be doing nothing.
    /// </summary>
    public static string SaveWord(AssessmentSession s) =>
        s.IsSaving ? "Saving…" : s.IsDirty ? "Save" : "Saved";

    /// <summary>How the save control explains itself — what it saves, and why "Saved" is not greyed.</summary>
    public static string SaveTitle(AssessmentSession s) => !s.IsDirty && !s.IsSaving
        ? "Everything on this assessment is saved."
        : "Saves the assessment now. It also saves by itself when you move on.";

    /// <summary>The control is only worth pressing when there is something unsaved and nothing in flight.</summary>
    public static bool CanSave(AssessmentSession s) => !s.IsViewOnly && s.IsDirty && !s.IsSaving;

    /// <summary>
    /// What the facilitator has done to an item, read without recording it. One that has not been
    /// touched reads as empty and no action.
    /// </summary>
    public static PlanAssessmentObjectiveExtrasDto Peek(AssessmentSession session, string key) =>
        session.Assessment.Extras.ObjectiveExtras.TryGetValue(key, out var extras) ? extras : new();

    /// <summary>
    /// What the facilitator has decided about an item, from the action chosen and whether any work
    /// has been entered on it — what the pill shows, and what the page counts. It reads the same
    /// decision the panel records, so the pill, the count and the record cannot disagree.
    /// </summary>
    public static void ApplyDecision(AssessmentSession session, PlanAssessmentObjectiveDto o)
    {
        // This goes through the session's ObjectiveExtras rather than Peek, unlike the read-only
        // helpers above, because the decision is being recorded here and not just displayed.
        var extras = session.ObjectiveExtras(o.Key);
        var edited = extras.Recorded.Contains(EditedMark);

        // Any action or outcome not matched here keeps the existing Decision rather than clearing
        // it. Choosing "end" without an outcome therefore leaves the earlier decision standing
        // until an outcome is picked.
        o.Decision = extras.Action switch
        {
            "hold"   => MyPlanObjectiveDecision.HoldUntilNextReview,
            "resume" or "reopen" => MyPlanObjectiveDecision.Resume,
            "leave"  => edited ? MyPlanObjectiveDecision.UpdateAndContinue : MyPlanObjectiveDecision.Continue,
            "end" => extras.EndOutcome switch
            {
                "achieved"     => MyPlanObjectiveDecision.Achieved,
                "not-achieved" => MyPlanObjectiveDecision.NotAchieved,
                "cancelled"    => o.ObjectiveType == MyPlanObjectiveType.SupportNeed
                                    ? MyPlanObjectiveDecision.CancelNotNeeded
                                    : MyPlanObjectiveDecision.CancelOther,
                _              => o.Decision
            },
            "no-change" => edited ? MyPlanObjectiveDecision.UpdateAndContinue : MyPlanObjectiveDecision.Continue,
            _           => o.Decision
        };
    }

    /// <summary>A key's one member, for the one-field record, or null when there is none yet.</summary>
    public static IReadOnlyCollection<string>? One(string? key) =>
        string.IsNullOrEmpty(key) ? null : [key];

    /// <summary>The cadence a months value is known by, or just "n months" for one not on offer.</summary>
    public static string? CadenceLabel(int? months) => months is { } m
        ? Cadences.FirstOrDefault(c => c.Months == m).Label ?? $"{m} months"
        : null;

    /// <summary>The support level a value is known by.</summary>
    public static string? LevelLabel(MyPlanSupportLevel level) =>
        Levels.FirstOrDefault(l => l.Value == level).Label;

    /// <summary>
    /// The days a daily routine falls, as a worker reads it — "Daily" when every day is ticked,
    /// "Weekdays" and "Weekend" when exactly those are, otherwise the days joined. A routine with
    /// nothing ticked is one that has not been given times yet, and says so.
    /// </summary>
    public static string DaysLabel(MyPlanDaysOfWeek days)
    {
        // The names come from the shared day list in its order and are only used once none of the
        // named patterns match. If nothing is ticked the list is empty and the label is "No days
        // set".
        var names = Days.Where(d => days.HasFlag(d.Value)).Select(d => d.Label).ToList();

        // Masking with Daily first means any bits outside the seven days cannot stop a match.
        // Weekdays and Weekend must match exactly, so Monday to Friday plus Saturday falls through
        // to the joined list of day names.
        return (days & MyPlanDaysOfWeek.Daily) == MyPlanDaysOfWeek.Daily ? "Daily"
             : (days & MyPlanDaysOfWeek.Daily) == MyPlanDaysOfWeek.Weekdays ? "Weekdays"
             : (days & MyPlanDaysOfWeek.Daily) == (MyPlanDaysOfWeek.Saturday | MyPlanDaysOfWeek.Sunday) ? "Weekend"
             : names.Count > 0 ? string.Join(", ", names)
             : "No days set";
    }

    public static string PriorityLabel(MyPlanRoutinePriority p) => MyPlanDisplay.Badge(p);

    /// <summary>
    /// Only the Normal priority gets a badge and separator in front. Every other priority returns
    /// an empty lead.
    /// </summary>
    public static string PriorityLead(MyPlanRoutinePriority p) =>
        p != MyPlanRoutinePriority.Normal ? string.Empty : $"{MyPlanDisplay.Badge(p)} · ";

    /// <summary>
    /// A time span that RoutineWindows treats as a normal window takes its wording. Anything else
    /// falls back to the single preferred time's label, then to the enum name.
    /// </summary>
    public static string WhenLabel(MyPlanPreferredTime t, MyPlanPreferredTime? until = null) =>
        RoutineWindows.Normal(t, until) is not null ? RoutineWindows.Label(t, until) : Whens.FirstOrDefault(x => x.Value == t).Label ?? $"{t}";

    public static string WhenWindow(MyPlanPreferredTime t, MyPlanPreferredTime? until = null) =>
        RoutineWindows.Normal(t, until) is not null ? RoutineWindows.HoursWords(t, until) : Whens.FirstOrDefault(x => x.Value == t).Hint ?? string.Empty;

    // Every edit to a need or goal during a review is recorded for the team, and the page says
    // so where it could matter: a mark by the words entered, and naming who reviewed and when,
    // in the notes beside it.
    public const string EditedMark = "edited";

    /// <summary>
    /// The areas a domain is thought about in — the indicative examples for it (when one is
    /// named there), then what the plan's needs and goals are already filed under, without
    /// repeating an example in a different word. An example carries its own look. Other
    /// domains get only what their own plan settled on.
    /// </summary>
    public static (List<string> Names, Dictionary<string, string> Looks) Areas(
        PlanAssessmentDto assessment, PlanAssessmentDomainDto domain)
    {
        var names = new List<string>();
        var looks = new Dictionary<string, string>();

        if (AreaExamples.TryGetValue(domain.Name, out var examples))
        {
            foreach (var (name, looksLike) in examples)
            {
                names.Add(name);
                looks[name] = looksLike;
            }
        }

        // Distinct and the Contains check below both ignore case, so "Sleep" and "sleep " reduce
        // to the single example already offered.
        foreach (var area in assessment.Objectives
                     .Where(o => o.LifeDomainId == domain.LifeDomainId && !string.IsNullOrWhiteSpace(o.Category))
                     .Select(o => o.Category!.Trim())
                     .Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (!names.Contains(area, StringComparer.OrdinalIgnoreCase))
                names.Add(area);
        }

        return (names, looks);
    }

    /// <summary>
    /// Keeps a small bit of open/closed state per assessment session: a domain expands only when
    /// it is opened, and what is opened stays that way while the session is alive. Weak, so
    /// nothing here outlives the session it describes.
    /// </summary>
    private static readonly ConditionalWeakTable<AssessmentSession, Dictionary<string, string>> Open = new();

    public static string? OpenSection(AssessmentSession session, string key) =>
        Open.GetOrCreateValue(session).TryGetValue(key, out var s) ? s : null;

    public static void SetOpenSection(AssessmentSession session, string key, string section) =>
        Open.GetOrCreateValue(session)[key] = section;

    /// <summary>Ensures the first section is open when nothing has been chosen yet.</summary>
    public static string OpenSectionOr(AssessmentSession session, string key, string first)
    {
        var d = Open.GetOrCreateValue(session);
        // The first call stores the default, so later calls keep returning it even if a different
        // default is passed.
        return d.TryGetValue(key, out var s) ? s : d[key] = first;
    }
}
