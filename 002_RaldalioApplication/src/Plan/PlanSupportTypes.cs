using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Application.Plan;

/// <summary>
/// The four ways a client's supports are purchased and allowed, and how the
/// assessment page reads and writes the answer.
/// </summary>
public static class PlanSupportTypes
{
    /// <summary>
    /// These keys are stored and compared exactly as written, so changing one strands plans already
    /// recorded with it.
    /// </summary>
    public const string Direct = "direct";
    public const string Flexible = "flexible";
    public const string Facilitated = "facilitated";
    public const string FundHolding = "fundholding";

    /// <summary>
    /// The four support types in the order the choice is shown.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        Direct, Flexible, Facilitated, FundHolding,
    ];

    /// <summary>
    /// The support type a plan was recorded with, or <c>null</c> when it is
    /// not offered now, the plan started before services decided what is
    /// offered, and no service line started after the plan did.
    /// </summary>
    public static string? PreviousOf(
        string? recorded, DateTime planStarted, IReadOnlyList<string> offered, DateTime? newestLineStart)
        => recorded is not null
            && !offered.Contains(recorded)
            && planStarted < ServicesDecideFrom
            && !(newestLineStart > planStarted)
                ? null
                : recorded;

    /// <summary>
    /// When a person's services began to decide what support types are offered.
    /// </summary>
    public static readonly DateTime ServicesDecideFrom = new DateTime(2026, 10, 21);

    /// <summary>
    /// The assessment kinds a plan's state lets someone start: a checkpoint
    /// only once a plan is finalised.
    /// </summary>
    public static IReadOnlyList<MyPlanAssessmentType> AssessmentTypes(bool hasFinalisedPlan)
        => hasFinalisedPlan
            ? [MyPlanAssessmentType.Comprehensive, MyPlanAssessmentType.Checkpoint]
            : [MyPlanAssessmentType.Comprehensive];

    /// <summary>
    /// Why the starting choices do not let someone begin, or null when the
    /// assessment may be started.
    /// </summary>
    public static string? WhyRefused(
        MyPlanAssessmentType type, string supportType,
        IReadOnlyList<string> offered,
        bool hasFinalisedPlan, string? previousSupportType)
    {
        // A null or unknown key is refused before the offered list is looked at.
        if (!All.Contains(supportType ?? string.Empty))
        {
            return "Choose which support the person is receiving.";
        }

        // Offered can be narrower than All, and with no service lines it is all of them.
        if (!offered.Contains(supportType))
        {
            return Name(supportType) + " is not offered on this person's services. "
                + "They can be assessed on " + OfferedWords(offered) + ".";
        }

        // This kind is refused even though the enum still holds it, so older assessments can still
        // be read.
        if (type == MyPlanAssessmentType.AnnualReflection)
        {
            return "Annual reflections are no longer started. The yearly review is a comprehensive assessment.";
        }

        if (type == MyPlanAssessmentType.Checkpoint && !hasFinalisedPlan)
        {
            return "A checkpoint reviews a finalised plan, and this person has none yet. Start a comprehensive assessment.";
        }

        // A checkpoint cannot carry a change of support type. With no previous type on record, any
        // offered type is accepted.
        return type == MyPlanAssessmentType.Checkpoint
            && previousSupportType is not null
            && previousSupportType != supportType
                ? "A change of support type needs a comprehensive assessment."
                : null;
    }

    /// <summary>
    /// The support types a person's services offer, in the order of
    /// <see cref="All"/>; with no services, every type.
    /// </summary>
    public static IReadOnlyList<string> Offered(IReadOnlyCollection<PlanSupportTypes.Line> lines)
    {
        // With no lines at all, nothing restricts the choice, so every type is offered.
        if (lines.Count == 0)
        {
            return All;
        }

        // The lines are joined as flags, so a type offered by any one line is offered to the
        // person.
        var offered = lines.Aggregate(ServicePurchase.None, (set, l) => set | OfferedBy(l));

        // Filtering All keeps the display order fixed, whatever order the lines arrive in.
        return [.. All.Where(k => offered.HasFlag(PurchaseOf(k)))];
    }

    private static ServicePurchase OfferedBy(Line line)
    {
        // what the services say now, falling back to what they allow.
        var now = ServicePurchaseRules.Effective(line.Allowed, line.Stored);
        // A line whose effective purchase is None still offers whatever it allows.
        return now == ServicePurchase.None ? line.Allowed : now;
    }

    /// <summary>
    /// The support types a person's services record as purchased, in the
    /// order of <see cref="All"/>.
    /// </summary>
    public static IReadOnlyList<string> Purchased(IReadOnlyCollection<PlanSupportTypes.Line> lines)
    {
        // Unlike Offered, this has no fallback to what is allowed, so empty lines give an empty
        // list.
        var purchased = lines.Aggregate(
            ServicePurchase.None,
            (set, l) => set | ServicePurchaseRules.Effective(l.Allowed, l.Stored));

        return [.. All.Where(k => purchased.HasFlag(PurchaseOf(k)))];
    }

    /// <summary>
    /// Two or more types read as "a, b or c", while an empty list reads "nothing".
    /// </summary>
    private static string OfferedWords(IReadOnlyList<string> offered)
        => offered.Count switch
        {
            0 => "nothing",
            1 => Name(offered[0]).ToLowerInvariant(),
            _ => string.Join(", ", offered.Take(offered.Count - 1).Select(k => Name(k).ToLowerInvariant()))
                 + " or " + Name(offered[^1]).ToLowerInvariant(),
        };

    /// <summary>
    /// An unknown key maps to None, which matches no type in Offered or Purchased.
    /// </summary>
    public static ServicePurchase PurchaseOf(string key)
        => key switch
        {
            Direct => ServicePurchase.DirectSupport,
            Flexible => ServicePurchase.FlexibleSupport,
            Facilitated => ServicePurchase.FacilitatedBuying,
            FundHolding => ServicePurchase.DirectFundHolding,
            _ => ServicePurchase.None,
        };

    public static string Name(string key)
        => key switch
        {
            Direct => "Direct support",
            Flexible => "Flexible support",
            Facilitated => "Facilitated buying",
            FundHolding => "Direct fundholding",
            _ => "Support type not set",
        };

    /// <summary>
    /// What a service allows: what was stored, or its category's defaults
    /// when nothing was.
    /// </summary>
    public static ServicePurchase AllowedFor(ServicePurchase stored, ServiceCategory category)
        => stored == ServicePurchase.None ? ServicePurchaseRules.DefaultsFor(category) : stored;

    /// <summary>
    /// Only the direct and flexible types hold objectives. The other two do not.
    /// </summary>
    public static bool HoldsObjectives(string key)
        => key is Direct or Flexible;

    public readonly record struct Line(ServicePurchase Allowed, ServicePurchase Stored);
}
