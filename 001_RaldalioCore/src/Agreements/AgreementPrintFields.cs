using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Agreements;

/// <summary>
/// What a printed agreement's sections can leave out of the print, and where that choice is kept.
/// The sections that have a choice choose in groups, and the groups hold each other's words.
/// </summary>
public static class AgreementPrintFields
{
    /// <summary>
    /// Keys are stored lower case and matched after lower-casing. "needs" names no field of its
    /// own: Resolve expands it to the three per-need keys.
    /// </summary>
    public const string Starting = "starting";
    public const string Staff = "staff";
    public const string Safeguards = "safeguards";
    public const string Closing = "closing";
    public const string Needs = "needs";
    public const string Need = "need";
    public const string NeedStaff = "needstaff";
    public const string NeedSafeguards = "needsafeguards";
    public const string Routines = "routines";
    public const string When = "when";
    public const string Instructions = "instructions";
    public const string RoutineSafeguards = "routinesafeguards";
    public const string Rating = "rating";
    public const string Description = "description";
    public const string Triggers = "triggers";
    public const string Warnings = "warnings";
    public const string Symptoms = "symptoms";
    public const string Guidance = "guidance";
    public const string Emergency = "emergency";
    public const string Where = "where";
    public const string How = "how";
    public const string Reason = "reason";
    public const string Year = "year";
    public const string Target = "target";
    public const string Details = "details";
    public const string OwnWords = "ownwords";
    public const string View = "view";
    public const string Progress = "progress";
    public const string SupportSatisfaction = "supportsatisfaction";
    public const string PlanSatisfaction = "plansatisfaction";
    public const string Changes = "changes";
    public const string Priorities = "priorities";

    /// <summary>
    /// FixedNote tells goal sections apart by reference, so For must hand back these same arrays
    /// and never a copy.
    /// </summary>
    private static readonly AgreementPrintField[] GoalCard =
    [
        new(Starting, "Where we are starting", true),
        new(Staff, "What staff do", true),
        new(Safeguards, "Safeguards", true),
    ];

    /// <summary>
    /// The spread builds a new array, so FixedNote checks this one separately. Closing is off by
    /// default, so a stored null leaves it out.
    /// </summary>
    private static readonly AgreementPrintField[] FinishedGoalCard =
        [.. GoalCard, new AgreementPrintField(Closing, "What was achieved, or why it stopped", false)];

    /// <summary>
    /// The per-need fields are off by default, so with nothing stored only the routines print. The
    /// "needs" group key or the single keys switch them on.
    /// </summary>
    private static readonly AgreementPrintField[] SupportNeeds =
    [
        new(Need, "Each support need", false),
        new(NeedStaff, "What staff do for each need", false),
        new(NeedSafeguards, "Each need's safeguards", false),
        new(Routines, "Routines", true),
        new(When, "When each routine happens", true),
        new(Instructions, "Routine instructions", true),
        new(RoutineSafeguards, "Routine safeguards", true),
    ];

    /// <summary>
    /// Keys are unique only within a section: "safeguards" and "description" also appear in other
    /// sections' lists.
    /// </summary>
    private static readonly AgreementPrintField[] RiskFields =
    [
        new(Rating, "Likelihood and severity", true),
        new(Description, "Description", true),
        new(Triggers, "Triggers", true),
        new(Warnings, "Early warning signs", true),
        new(Symptoms, "Symptoms", true),
        new(Safeguards, "Safeguards", true),
        new(Guidance, "Guidance", true),
        new(Emergency, "Emergency procedures", true),
    ];

    private static readonly AgreementPrintField[] OutcomeFields =
    [
        new(Where, "Where are we?", true),
        new(How, "How can we get there?", true),
    ];

    private static readonly AgreementPrintField[] ProgressFields =
    [
        new(Reason, "What changed", true),
        new(Year, "Year in review", true),
        new(Target, "Next target", true),
    ];

    private static readonly AgreementPrintField[] PurchaseFields =
    [
        new(Details, "Category, amount and how often", true),
        new(Description, "Description", true),
    ];

    private static readonly AgreementPrintField[] ReviewFields =
    [
        new(OwnWords, "In my own words", true),
        new(View, "My view", true),
        new(Progress, "Overall progress", true),
        new(SupportSatisfaction, "Satisfaction with support", true),
        new(PlanSatisfaction, "Satisfaction with the plan", true),
        new(Changes, "Changes agreed", true),
        new(Priorities, "New priorities", true),
    ];

    /// <summary>
    /// Built once, when the type is first used, with one field per enum value, keyed by AboutKey
    /// and all on by default.
    /// </summary>
    private static readonly AgreementPrintField[] AboutFields = Enum.GetValues<MyPlanAboutMeSectionType>()
        .Select(t => new AgreementPrintField(AboutKey(t), AgreementDocumentReader.AboutHeading(t), true))
        .ToArray();

    /// <summary>
    /// The choice a section offers, in the reader's order. Empty where the section has no choice.
    /// </summary>
    public static IReadOnlyList<AgreementPrintField> For(SaSectionType type) => type switch
    {
        SaSectionType.DomainActiveGoals or SaSectionType.ActiveGoals or
        SaSectionType.DomainNewGoals or SaSectionType.NewGoals => GoalCard,

        SaSectionType.DomainCompletedGoals or SaSectionType.CompletedGoals or
        SaSectionType.DomainAchievedGoals or SaSectionType.AchievedGoals or
        SaSectionType.DomainEndedGoals or SaSectionType.EndedGoals => FinishedGoalCard,

        SaSectionType.DomainSupportNeeds or SaSectionType.SupportNeeds => SupportNeeds,

        SaSectionType.DomainRisks or SaSectionType.Risks => RiskFields,

        SaSectionType.DomainOutcomes or SaSectionType.Outcomes => OutcomeFields,

        SaSectionType.DomainOutcomeProgress => ProgressFields,

        SaSectionType.FundingLegacy or SaSectionType.PlannedPurchases => PurchaseFields,

        SaSectionType.ReviewSummary => ReviewFields,

        SaSectionType.AboutMeLegacy => AboutFields,

        _ => [],
    };

    /// <summary>
    /// The key a printed choice for an About Me panel is stored under: the panel's own name, in lower case.
    /// </summary>
    public static string AboutKey(MyPlanAboutMeSectionType type) => type.ToString().ToLowerInvariant();

    /// <summary>
    /// Which of a section's choices a print of its clause in this position carries.
    /// Where nothing is stored, the fields that are on by default print.
    /// </summary>
    public static IReadOnlySet<string> Resolve(SaSectionType type, string? stored)
    {
        IReadOnlyList<AgreementPrintField> fields = For(type);
        // Only null means "use the defaults". An empty stored string splits to nothing, so no
        // field prints.
        if (stored == null)
            return fields.Where(f => f.Default).Select(f => f.Key).ToHashSet();

        // Entries are trimmed and lower-cased. Keys this section does not list are dropped at the
        // filter below.
        HashSet<string> asked = stored
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(k => k.ToLowerInvariant()).ToHashSet();

        // Needs switched on means each need, its staff and its safeguards print.
        if (asked.Remove(Needs))
            asked.UnionWith([Need, NeedStaff, NeedSafeguards]);

        // The result holds only this section's own keys, so a stale or mistyped key never reaches
        // the print.
        return fields.Where(f => asked.Contains(f.Key)).Select(f => f.Key).ToHashSet();
    }

    /// <summary>
    /// The stored form of a choice — the keys, in the section's own order. Null where the choice is the default.
    /// </summary>
    public static string? Format(SaSectionType type, IEnumerable<string> keys)
    {
        IReadOnlyList<AgreementPrintField> fields = For(type);
        // "needs" is not expanded here, and since it is no field it is dropped. Callers pass the
        // single per-need keys.
        HashSet<string> asked = keys.Select(k => k.Trim().ToLowerInvariant()).ToHashSet();
        List<AgreementPrintField> chosen = fields.Where(f => asked.Contains(f.Key)).ToList();
        List<AgreementPrintField> defaults = fields.Where(f => f.Default).ToList();
        // The order is the section's own order, not the caller's, so any set equal to the defaults
        // stores null. For the goal card, {staff, starting, safeguards} gives null and {staff}
        // gives "staff". An empty choice gives "", which Resolve reads as nothing printed.
        return chosen.Select(f => f.Key).SequenceEqual(defaults.Select(f => f.Key)) ? null : string.Join(",", chosen.Select(f => f.Key));
    }

    public static bool HasChoice(SaSectionType type) => For(type).Count > 0;

    /// <summary>
    /// What the print always carries: the goal card's statement cannot be switched off. Null where the printing is
    /// all choice.
    /// </summary>
    public static string? FixedNote(SaSectionType type)
    {
        IReadOnlyList<AgreementPrintField> fields = For(type);
        // Goal sections always print the statement, so LeavesOut is never true for them.
        return ReferenceEquals(fields, GoalCard) || ReferenceEquals(fields, FinishedGoalCard)
            ? "The goal's statement always prints."
            : null;
    }

    /// <summary>
    /// Whether this position prints no words of its clause at all.
    /// </summary>
    public static bool LeavesOut(SaSectionType type, string? stored) =>
        HasChoice(type) && FixedNote(type) == null && Resolve(type, stored).Count == 0;

    /// <summary>
    /// What a printed position says its choice is.
    /// </summary>
    public static string Summary(SaSectionType type, string? stored)
    {
        IReadOnlyList<AgreementPrintField> fields = For(type);
        IReadOnlySet<string> resolved = Resolve(type, stored);
        List<string> printed = fields.Where(f => resolved.Contains(f.Key)).Select(f => f.Label).ToList();

        // A section with no choice has zero fields, so it reads "Everything" before the empty
        // check below.
        if (printed.Count == fields.Count)
            return "Everything";
        if (printed.Count == 0)
            return FixedNote(type) != null ? "The goal's statement only" : "Nothing, so the section is left out";

        List<string> omitted = fields.Where(f => !resolved.Contains(f.Key)).Select(f => f.Label).ToList();
        // The shorter list is named, and a tie names what prints. With 8 risk fields and 2 off,
        // this gives "All but Triggers, Symptoms".
        return omitted.Count < printed.Count
            ? $"All but {string.Join(", ", omitted)}"
            : string.Join(", ", printed);
    }
}
