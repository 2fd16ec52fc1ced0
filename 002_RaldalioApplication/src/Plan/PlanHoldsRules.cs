namespace Raldalio.Application.Plan;

using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;

/// <summary>
/// Which parts of a plan a body of support holds — goals, support needs and risks.
///
/// Each is <c>Optional</c>, <c>RequiredIfCommissioned</c> or <c>Off</c>. A part that is
/// required must be recorded in the plan before any of that support is commissioned; a
/// part that is off is not used at all.
/// </summary>
public static class PlanHoldsRules
{
    /// <summary>The three things one body of support may hold in a plan.</summary>
    public readonly record struct Holds(
        PlanDomainCoverage Goals,
        PlanDomainCoverage SupportNeeds,
        PlanDomainCoverage Risks) : IEquatable<Holds>
    {
        /// <summary>Goals — what the young person is working towards, and how far they have travelled.</summary>
        public PlanDomainCoverage Goals { get; init; } = Goals;

        /// <summary>Support needs — what a placement, a service or an activity must meet.</summary>
        public PlanDomainCoverage SupportNeeds { get; init; } = SupportNeeds;

        /// <summary>Risks — what the plan is there to manage, and aim to reduce.</summary>
        public PlanDomainCoverage Risks { get; init; } = Risks;

        /// <summary>Holds at least one part of the plan at all.</summary>
        public bool HoldsAny =>
            Goals != PlanDomainCoverage.NotUsed ||
            SupportNeeds != PlanDomainCoverage.NotUsed ||
            Risks != PlanDomainCoverage.NotUsed;

        /// <summary>The hold it has over one part of the plan.</summary>
        public PlanDomainCoverage Of(Kind kind) => kind switch
        {
            Kind.Goal => Goals,
            Kind.SupportNeed => SupportNeeds,
            _ => Risks
        };

        /// <summary>Whether this body of support is concerned with that part of the plan at all.</summary>
        public bool Takes(Kind kind) => Of(kind) != PlanDomainCoverage.NotUsed;

        /// <summary>Whether that part of the plan must be recorded before one of this support is commissioned.</summary>
        public bool Requires(Kind kind) => Of(kind) == PlanDomainCoverage.Required;
    }

    /// <summary>The parts of a plan a body of support may hold.</summary>
    public enum Kind
    {
        Goal,
        SupportNeed,
        /// <summary>
        /// Kinds is written out by hand, and every switch here sends any value it does not name to
        /// the Risk branch. A new kind has to be added to Kinds and to each switch, or it will read
        /// as a risk.
        /// </summary>
        Risk,
        Goals = Goal,
        SupportNeeds = SupportNeed,
        Risks = Risk,
    }

    /// <summary>Every kind there is, in what the pages read.</summary>
    public static readonly IReadOnlyList<Kind> Kinds = [Kind.Goal, Kind.SupportNeed, Kind.Risk];

    /// <summary>Holds everything, optionally — the holds an assessment without holds of its own is given.</summary>
    public static readonly Holds Everything = new(
        PlanDomainCoverage.Optional,
        PlanDomainCoverage.Optional,
        PlanDomainCoverage.Optional);

    /// <summary>Holds nothing — no plan entry at all, from any department taken alone.</summary>
    public static readonly Holds Nothing = new(
        PlanDomainCoverage.NotUsed,
        PlanDomainCoverage.NotUsed,
        PlanDomainCoverage.NotUsed);

    /// <summary>
    /// The hold a department stands to start with, before anyone has set its holds
    /// to any service type.
    /// </summary>
    public static Holds SeedFor(ServiceCategory category) =>
        category is ServiceCategory.Residential or ServiceCategory.SIL
            ? new Holds(
                PlanDomainCoverage.Required,
                PlanDomainCoverage.NotUsed,
                PlanDomainCoverage.Optional)
            : new Holds(PlanDomainCoverage.Optional, PlanDomainCoverage.Required, PlanDomainCoverage.Optional);

    /// <summary>
    /// The hold a department stands for, per part of the plan — where one is set, and
    /// <paramref name="category"/>'s seed where it is not.
    /// A value outside the enum reads as unset, so the seed applies.
    /// </summary>
    public static Holds Of(
        PlanDomainCoverage? goals, PlanDomainCoverage? supportNeeds, PlanDomainCoverage? risks,
        ServiceCategory category)
    {
        // The seed only fills in parts that are unset or hold an undefined value. A part set to
        // Off stays Off.
        var seed = SeedFor(category);
        return new Holds(
            Valid(goals) ?? seed.Goals,
            Valid(supportNeeds) ?? seed.SupportNeeds,
            Valid(risks) ?? seed.Risks);
    }

    /// <summary>The hold as set when set to a real <see cref="PlanDomainCoverage"/> value; otherwise <c>null</c>.</summary>
    private static PlanDomainCoverage? Valid(PlanDomainCoverage? c) =>
        c is { } value && Enum.IsDefined(value) ? value : null;

    /// <summary>The plan holds of a household's services taken together — the most any of them is held to, in each respect.</summary>
    public static Holds Combine(IReadOnlyCollection<Holds> types) => types.Count == 0
        ? Everything
        : new Holds(
            types.Max(t => t.Goals),
            types.Max(t => t.SupportNeeds),
            types.Max(t => t.Risks));

    /// <summary>The plan holds of one named service.</summary>
    public sealed record TypeHolds(string Name, Holds Holds);

    /// <summary>The requirements line a row of assessment pages standing behind the plan card carries, naming the services.</summary>
    public static PlanHoldsDto ForAssessment(
        IReadOnlyCollection<TypeHolds> types, string supportType)
    {
        // The services are combined first and the route is applied after. With no services the
        // combined holds are Everything, and a facilitated or fundholding route still turns that
        // into Nothing.
        var holds = ForSupportType(Combine(types.Select(t => t.Holds).ToList()), supportType);
        var dto = ToDto(holds);

        // Distinct lets a service that appears twice be named once. With no services the line is
        // null, not an empty string.
        dto.ServiceNames = types.Count == 0 ? null : And(types.Select(t => t.Name).Distinct().ToList());
        dto.GoalsRequiredBy = Requiring(Kind.Goal);
        dto.SupportNeedsRequiredBy = Requiring(Kind.SupportNeed);
        dto.RisksRequiredBy = Requiring(Kind.Risk);
        return dto;

        // A part is named only when the combined holds require it. The names then come from the
        // services that require it themselves, so services that hold it only as optional are left
        // out. The Length check turns an empty join into null, which callers read as optional.
        string? Requiring(Kind kind) => !holds.Requires(kind)
            ? null
            : (And(types.Where(t => t.Holds.Requires(kind)).Select(t => t.Name).Distinct().ToList()) is { Length: > 0 } named
                ? named
                : null);
    }

    /// <summary>
    /// A part of the plan, read off an assessment's holds: which services a row's section of the
    /// plan card is required by. <c>null</c> reads as optional.
    /// </summary>
    public static string? RequiredBy(PlanAssessmentDto assessment, Kind kind) => kind switch
    {
        Kind.Goal => assessment.Holds?.GoalsRequiredBy,
        Kind.SupportNeed => assessment.Holds?.SupportNeedsRequiredBy,
        _ => assessment.Holds?.RisksRequiredBy
    };

    /// <summary>A household's route narrowed to what it holds as such — which is nothing for an overview-only route.</summary>
    public static Holds ForSupportType(Holds holds, string supportType) => IsOverviewOnly(supportType)
        ? Nothing
        : holds;

    /// <summary>
    /// Whether a household's route is facilitated or fundholding, so that it holds none of the plan as such.
    /// </summary>
    public static bool IsOverviewOnly(string supportType) =>
        supportType is "facilitated" or "fundholding";

    /// <summary>A service-side value object as a readable DTO.</summary>
    public static PlanHoldsDto ToDto(Holds h) => new()
    {
        Goals = h.Goals,
        SupportNeeds = h.SupportNeeds,
        Risks = h.Risks
    };

    /// <summary>A readable DTO as a service-side value object.</summary>
    public static Holds FromDto(PlanHoldsDto dto) => new(
        dto.Goals, dto.SupportNeeds, dto.Risks);

    /// <summary>
    /// An assessment's holds, falling back to its route when it carries none.
    /// </summary>
    public static Holds Of(PlanAssessmentDto assessment) =>
        assessment.Holds is { } holds
            ? FromDto(holds)
            : ForSupportType(Everything, assessment.Extras.SupportType);

    /// <summary>The part of the plan a kind of plan objective is about.</summary>
    public static Kind KindOf(MyPlanObjectiveType type) =>
        type == MyPlanObjectiveType.SupportNeed ? Kind.SupportNeed : Kind.Goal;

    /// <summary>The lowercase plural the pages use — "goals required by X and Y".</summary>
    public static string Plural(Kind kind) => kind switch
    {
        Kind.Goal => "goals",
        Kind.SupportNeed => "support needs",
        _ => "risks"
    };

    /// <summary>The lowercase singular the pages use — "a goal" or "a risk".</summary>
    public static string Singular(Kind kind) => kind switch
    {
        Kind.Goal => "goal",
        Kind.SupportNeed => "support need",
        _ => "risk"
    };

    /// <summary>The capitalised name a setting is named by.</summary>
    public static string Name(Kind kind) => kind switch
    {
        Kind.Goal => "Goals",
        Kind.SupportNeed => "Support needs",
        _ => "Risks"
    };

    /// <summary>
    /// The parts of the plan a service holds, in page order. Empty when it holds none of them.
    /// </summary>
    public static IReadOnlyList<Kind>? Taken(Holds holds)
        => Kinds.Where(holds.Takes).ToList();

    /// <summary>
    /// The parts of the plan a service or activity type holds, taken together, in the voice the notices
    /// read. <c>null</c> when it holds none of them.
    /// </summary>
    public static string? TakenWords(Holds holds)
        => Taken(holds) is { Count: > 0 } taken
            ? And(taken.Select(Plural).ToList())
            : null;

    /// <summary>
    /// The goal and support-need words by themselves ("a goal or a support need"), or <c>null</c>
    /// when neither is held.
    /// </summary>
    public static string? ObjectiveWords(Holds holds)
    {
        // The goal words always come before the support-need words. When both are held the result
        // is "a goal or a support need".
        var words = new List<string>(capacity: 2);
        if (holds.Takes(Kind.Goal)) words.Add("a goal");
        if (holds.Takes(Kind.SupportNeed)) words.Add("a support need");
        return words.Count switch
        {
            0 => null,
            1 => words[0],
            _ => words[0] + " or " + words[1]
        };
    }

    /// <summary>
    /// What a department holds, written out as one line: the parts it holds and which of them are required.
    /// </summary>
    public static string HoldLine(Holds holds)
    {
        var taken = TakenWords(holds);
        // TakenWords is null exactly when every part is Off, so this fixed sentence covers the
        // "holds nothing" case.
        if (taken is null)
        {
            return "The plan holds no goals, support needs or risks";
        }

        // Requires implies Takes, so every required part is already among the taken ones. For
        // example, goals required, support needs Off and risks optional give "The plan holds goals
        // and risks · goals required".
        var required = Kinds.Where(holds.Requires).Select(Plural).ToList();
        return "The plan holds " + taken + " · " + (required.Count > 0 ? And(required) + " required" : "none required");
    }

    /// <summary>
    /// The body of support's part in a young person's support options — "{unit} · goals and support needs" —
    /// and "{unit} only" when it holds none of the plan.
    /// </summary>
    public static string SupportChoiceLine(string unit, Holds holds)
    {
        // For example, unit "Overnight" with nothing held gives "Overnight only". With goals and
        // risks held it gives "Overnight · goals and risks".
        var taken = TakenWords(holds);
        return taken is null ? unit + " only" : unit + " · " + taken;
    }

    /// <summary>
    /// A short note for a list row: which parts are required and which are not used, or that all are optional.
    /// </summary>
    public static string RowNote(Holds holds)
    {
        var required = Kinds.Where(holds.Requires).Select(Plural).ToList();
        var notHeld = Kinds.Where(k => !holds.Takes(k)).Select(Plural).ToList();
        // When all three parts are Off, this returns before the required and not-used lists are
        // joined. That stops the note from reading "goals, support needs and risks not used".
        if (notHeld.Count == Kinds.Count)
        {
            return "no goals, support needs or risks";
        }

        // Required parts come first, then unused ones. For the Accommodation seed (goals required,
        // support needs Off, risks optional) the note reads "goals required, support needs not
        // used".
        var parts = new List<string>(capacity: 2);
        if (required.Count > 0) parts.Add(And(required) + " required");
        if (notHeld.Count > 0) parts.Add(And(notHeld) + " not used");
        // No parts means every held part is Optional and none is Off, so all three are named as
        // optional.
        return parts.Count > 0 ? string.Join(", ", parts) : "goals, support needs and risks optional";
    }

    /// <summary>Words joined as "a, b and c".</summary>
    public static string And(IReadOnlyList<string> words) => words.Count switch
    {
        0 => string.Empty,
        1 => words[0],
        _ => string.Join(", ", words.Take(words.Count - 1)) + " and " + words[^1]
    };
}
