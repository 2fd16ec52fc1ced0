/*
 * Edits how clients on one service type are assessed: which support types are offered, what a plan
 * holds, how each domain is covered and which ratings compel an objective. The constructor copies
 * these settings from the type's DTO into mutable fields. Each toggle or set method changes one
 * field and calls Notify. Every summary line is rebuilt from the current fields each time it is
 * read, so it always matches the latest edit. IsDirty compares the fields with the DTO the
 * workflow was opened with. FinishAsync sends everything in one update request and calls Done with
 * the service type id only when the server returns a result.
 */
using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>How clients on a service type are assessed: the support types offered, what a
/// plan holds, which domains are walked and which ratings compel an objective.</summary>
/// <remarks>
/// Peer wizard pattern; the wording is PlanHoldsRules and PlanCoverageRules' own.
///
/// A kind already on a plan stays when it is set to Not used. The domains are set here,
/// by reference: the assessment itself stays the UI's job.
/// </remarks>
public sealed class ReferenceAssessmentWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;

    private readonly ServiceTypeAssessmentsDto _all;
    private readonly ServiceTypeAssessmentDto _type;

    /// <summary>
    /// Coverage keyed by life domain id. It starts with the domains the type already lists.
    /// SetCoverage can add other reference domains, and CoverageOf reads any id not present as
    /// Optional.
    /// </summary>
    private readonly Dictionary<int, PlanDomainCoverage> _coverage;
    /// <summary>
    /// A SortedSet keeps each rating once and in ascending order, so OrList receives them sorted
    /// and ToggleRating can flip a rating with a single Remove.
    /// </summary>
    private readonly SortedSet<int> _ratings;
    /// <summary>
    /// A set of flags, one per support type; ToggleSupport flips single bits, and SupportProblem
    /// checks whether the resulting combination may be saved.
    /// </summary>
    private ServicePurchase _supportTypes;
    private PlanHoldsRules.Holds _holds;

    public ReferenceAssessmentWorkflow(
        IRaldalioApiClient api, ServiceTypeAssessmentsDto all, ServiceTypeAssessmentDto type,
        bool setsSupportTypes)
    {
        _api = api;
        _all = all;
        _type = type;
        SetsSupportTypes = setsSupportTypes;

        // ToDictionary throws if the type lists the same LifeDomainId twice.
        _coverage = type.Domains.ToDictionary(d => d.LifeDomainId, d => d.Coverage);
        _ratings = new SortedSet<int>(type.ObjectiveRatings);
        _supportTypes = type.SupportTypes;
        _holds = PlanHoldsRules.FromDto(type.Holds);

        // With ClientCount 1 this reads "1 client is"; with 1250 it reads "1,250 clients are",
        // because N0 adds the current culture's group separator.
        Subtitle = type.Name + " · " + (type.ClientCount == 1
            ? "1 client is"
            : type.ClientCount.ToString("N0") + " clients are") + " assessed under it.";
    }

    public override string Title => "Assessment settings";
    public override IReadOnlyList<string> StepNames =>
        ["Which support types", "What the plan holds", "Which domains",
         "Which ratings need an objective"];
    public override string FinishLabel => "Save these settings";

    /// <summary>
    /// Steps are counted from 1, so the default arm gives the fourth step, ratings, its rule.
    /// </summary>
    public override string Rule => Step switch
    {
        1 => "An assessment for a client on this type can only be started on a support "
             + "type ticked here. The Funding tab's services purchased offers the same set.",
        2 => "A kind set to Not used stops new ones. Those already on a plan stay, carry "
             + "forward and can be ended at an assessment.",
        3 => "Taking a domain out stops it being asked for. Ratings and objectives already "
             + "recorded in it stay on the plans that hold them, and stay readable.",
        _ => "Facilitated buying and direct fundholding hold no goals, support needs or "
             + "risks at all, whatever this type says — this reaches direct and flexible "
             + "support.",
    };

    public string TypeName => _type.Name;

    /// <summary>
    /// Gives one entry per support type in PlanSupportTypes.All: its flag, its name and a place
    /// line. Only "direct" and "flexible" build that line from the current holds, so those two
    /// lines change after SetHold.
    /// </summary>
    public IReadOnlyList<(ServicePurchase Value, string Name, string Place)> SupportChoices =>
        PlanSupportTypes.All
            .Select(k => (PlanSupportTypes.PurchaseOf(k), PlanSupportTypes.Name(k), k switch
            {
                "direct" => PlanHoldsRules.SupportChoiceLine("Hours", _holds),
                "flexible" => PlanHoldsRules.SupportChoiceLine("Bulk funding", _holds),
                _ => "Bulk funding · overview only, no goals",
            }))
            .ToList();

    /// <summary>
    /// For a single flag, HasFlag tells whether that flag is ticked in the current selection.
    /// </summary>
    public bool Offers(ServicePurchase value) => _supportTypes.HasFlag(value);

    /// <summary>False where the caller cannot write the Funding tab's services purchased,
    /// which decides whether a type is funded in hours at all. The rest then saves
    /// without the support types.</summary>
    public bool SetsSupportTypes { get; }

    public string SupportReadOnlyLine =>
        "Changing which support types " + _type.Name + " offers needs Manage funding lists: "
        + "the Funding tab's services purchased offers the same set, and it decides "
        + "whether the type is funded in hours or in bulk.";

    public void ToggleSupport(ServicePurchase value)
    {
        // When support types may not be set, a toggle is ignored and nothing is notified, so the
        // selection stays as loaded.
        if (!SetsSupportTypes)
        {
            return;
        }
        // XOR flips only this flag: an unticked type is added and a ticked one is removed.
        _supportTypes ^= value;
        Notify();
    }

    /// <summary>Null when the selection may be saved.</summary>
    public string? SupportProblem
    {
        get
        {
            // The shape check comes first, so its message wins over the funding-model message.
            var shape = ServicePurchaseRules.ValidateAllowed(_supportTypes);
            if (shape is not null)
            {
                return shape;
            }
            // With clients on the type, its funding model cannot change: direct support is
            // counted in hours and the rest are bulk-funded.
            if (_type.ClientCount > 0 && ServicePurchaseRules.ModelOf(_supportTypes)
                                      != ServicePurchaseRules.ModelOf(_type.SupportTypes))
            {
                return _type.Name + " is funded in "
                       + ServicePurchaseRules.Label(ServicePurchaseRules.ModelOf(_type.SupportTypes)).ToLowerInvariant()
                       + " and has clients on it, so direct support and the bulk-funded types cannot be swapped here.";
            }
            // Null here is what lets CanNext move on from step 1.
            return null;
        }
    }

    public string SupportLine => "Offered: " + ServicePurchaseRules.Label(_supportTypes);

    public IReadOnlyList<PlanHoldsRules.Kind> Kinds => PlanHoldsRules.Kinds;
    public PlanDomainCoverage HoldOf(PlanHoldsRules.Kind kind) => _holds.Of(kind);

    public void SetHold(PlanHoldsRules.Kind kind, PlanDomainCoverage coverage)
    {
        // Builds a new holds value with only one kind changed. The default arm catches Risks and
        // any other Kind.
        _holds = kind switch
        {
            PlanHoldsRules.Kind.Goals => _holds with { Goals = coverage },
            PlanHoldsRules.Kind.SupportNeeds => _holds with { SupportNeeds = coverage },
            _ => _holds with { Risks = coverage },
        };
        Notify();
    }

    public string HoldLine => PlanHoldsRules.HoldLine(_holds);

    public bool HoldsNone => !_holds.HoldsAny;

    /// <summary>
    /// The wording depends on whether the selected types share the funding model of
    /// ServicePurchase.Enhanced: "hours only" if they do, "an overview only" otherwise.
    /// </summary>
    public string HoldNoneLine =>
        ServicePurchaseRules.ModelOf(_supportTypes) == ServicePurchaseRules.ModelOf(ServicePurchase.Enhanced)
            ? "With all three out, a plan for a client on " + _type.Name + " holds hours only."
            : "With all three out, a plan for a client on " + _type.Name + " holds an overview only.";

    public string WillHold
    {
        get
        {
            // A null result means no kind is taken at all, which gets its own sentence.
            var taken = PlanHoldsRules.TakenWords(_holds);
            if (taken is null)
            {
                return "A plan for a client on " + _type.Name + " takes no new goals, support "
                       + "needs or risks.";
            }
            // Lists only the kinds whose holds are required, each as "one" plus its singular. If
            // none are required, the sentence ends after the taken words.
            var held = PlanHoldsRules.Kinds
                .Where(_holds.Requires)
                .Select(k => "one " + PlanHoldsRules.Singular(k))
                .ToList();
            return held.Count == 0
                ? "A plan for a client on " + _type.Name + " takes " + taken + "."
                : "A plan for a client on " + _type.Name + " takes " + taken + ", and is not finished "
                  + "until it holds at least " + PlanHoldsRules.And(held) + ".";
        }
    }

    public IReadOnlyList<PlanDomainRefDto> Domains => _all.Domains;

    /// <summary>
    /// An id that was never set reads as Optional, which is also the value IsDirty ignores for
    /// domains the type did not list.
    /// </summary>
    public PlanDomainCoverage CoverageOf(int lifeDomainId) =>
        _coverage.TryGetValue(lifeDomainId, out var c) ? c : PlanDomainCoverage.Optional;

    public void SetCoverage(int lifeDomainId, PlanDomainCoverage coverage)
    {
        _coverage[lifeDomainId] = coverage;
        Notify();
    }

    /// <summary>All domains, in reference order, with the coverage each is set to.</summary>
    private List<PlanDomainCoverage> Coverage =>
        _all.Domains.Select(d => CoverageOf(d.LifeDomainId)).ToList();

    public string DomainLine => PlanCoverageRules.DomainLine(Coverage);

    /// <summary>
    /// Counts Required and Optional domains; only Not used is excluded.
    /// </summary>
    private int InAssessment => Coverage.Count(c => c != PlanDomainCoverage.None);

    private int Required => Coverage.Count(c => c == PlanDomainCoverage.Required);

    /// <summary>No domain at all: ratings, objectives and the target all live in a domain,
    /// so an assessment would have nothing to walk.</summary>
    public bool NoDomains => InAssessment == 0;

    public string NoDomainsLine =>
        "Every domain is out, so an assessment for a client on " + _type.Name + " would have "
        + "nothing to walk — a rating, a target and an objective all live in a domain.";

    public IReadOnlyList<PlanRatingStageRefDto> Stages => _all.Stages;
    public bool Compels(int rating) => _ratings.Contains(rating);
    public void ToggleRating(int rating)
    {
        // Remove returns false when the rating is absent, so one call either removes it or adds
        // it.
        if (!_ratings.Remove(rating))
        {
            _ratings.Add(rating);
        }
        Notify();
    }

    /// <summary>
    /// Null when neither goals nor support needs are taken, which NoObjectives and WillRatings both
    /// rely on.
    /// </summary>
    private string? MeetWith => PlanHoldsRules.ObjectiveWords(_holds);

    /// <summary>True where the plan takes neither goals nor support needs, so no rating
    /// can compel an objective.</summary>
    public bool NoObjectives => MeetWith is null;

    public string NoObjectivesLine =>
        "Goals and support needs are both Not used, so no rating can compel an objective for "
        + "a client on " + _type.Name + ".";

    public string WillSupport =>
        $"A manager starting an assessment for a client on {_type.Name} chooses from "
        + $"{ServicePurchaseRules.Label(_supportTypes).ToLowerInvariant()}.";

    /// <summary>
    /// For coverage Required, Optional and Not used, InAssessment is 2 and Required is 1, giving
    /// "covers 2 domains, 1 of them required."
    /// </summary>
    public string WillDomains => InAssessment == 0
        ? "An assessment started for a client on " + _type.Name + " walks no domains."
        : "The next assessment started for a client on " + _type.Name + " covers "
          + (InAssessment == 1 ? "1 domain" : $"{InAssessment} domains")
          + (Required > 0 ? $", {Required} of them required" : ", none of them required")
          + ". One already in progress keeps the domains it started with, and an approved plan is untouched.";

    public string WillRatings
    {
        get
        {
            var meetWith = MeetWith;
            if (meetWith is null)
            {
                return "No rating compels an objective, because a plan for a client on "
                       + _type.Name + " takes no goals or support needs.";
            }
            // With ratings {1, 3} the sentence names them in that order through OrList, followed
            // by the objective words from the holds.
            return _ratings.Count == 0
                ? "No rating compels an objective, so nothing on " + _type.Name + " is held up by one."
                : $"A domain rated {PlanCoverageRules.OrList(_ratings.ToList())} is listed as "
                  + $"outstanding on Review and submit until it holds {meetWith}.";
        }
    }

    /// <summary>
    /// The only content check is SupportProblem on step 1; on other steps this depends only on
    /// IsBusy.
    /// </summary>
    public override bool CanNext => !IsBusy && (Step != 1 || SupportProblem is null);
    /// <summary>
    /// The fourth test catches coverage set on a domain the type did not list, but only when it is
    /// not Optional, since an unset domain already reads as Optional.
    /// </summary>
    public override bool IsDirty =>
        _supportTypes != _type.SupportTypes
        || _holds != PlanHoldsRules.FromDto(_type.Holds)
        || _type.Domains.Any(d => CoverageOf(d.LifeDomainId) != d.Coverage)
        || _coverage.Any(c => _type.Domains.All(d => d.LifeDomainId != c.Key)
                              && c.Value != PlanDomainCoverage.Optional)
        || !_ratings.SetEquals(_type.ObjectiveRatings);

    public override string DiscardLine =>
        "Nothing has been saved. An assessment for a client on " + _type.Name + " covers what it did before.";

    protected override async Task FinishAsync()
    {
        ServiceTypeAssessmentsDto? saved = null;
        // When RunAsync reports false, the method returns without calling Done.
        if (!await RunAsync(async () =>
        {
            // SupportTypes is null when the caller may not set them. Domains are sent for every
            // reference domain in reference order, including ones that only default to Optional.
            saved = await _api.UpdateServiceTypeAssessmentAsync(_type.ServiceTypeId,
                new UpdateServiceTypeAssessmentRequest
                {
                    SupportTypes = SetsSupportTypes ? _supportTypes : null,
                    Holds = PlanHoldsRules.ToDto(_holds),
                    Domains = _all.Domains.Select(d => new ServiceTypeDomainCoverageDto
                    {
                        LifeDomainId = d.LifeDomainId,
                        Coverage = CoverageOf(d.LifeDomainId),
                    }).ToList(),
                    ObjectiveRatings = _ratings.ToList(),
                });
        }))
        {
            return;
        }
        // A successful call that returns null sets Failure and notifies, and does not call Done.
        if (saved is null)
        {
            Failure = "The server accepted the request but returned nothing. Check the list before trying again.";
            Notify();
            return;
        }
        Done(_type.ServiceTypeId);
    }

    /// <summary>Required · Optional · Not used — the same words a manager sees when
    /// starting an assessment.</summary>
    public static readonly IReadOnlyList<(PlanDomainCoverage Value, string Label)> Choices =
    [
        (PlanDomainCoverage.Required, "Required"),
        (PlanDomainCoverage.Optional, "Optional"),
        (PlanDomainCoverage.None, "Not used"),
    ];

    public const string SupportHint =
        "The support types a manager can choose from when starting an assessment for a client on "
        + "this type. Direct support is counted in hours and cannot be offered alongside the "
        + "other three.";

    public const string HoldHint =
        "Required — the assessment is not finished until the plan holds at least one. "
        + "Optional — a manager adds them where they help. Not used — none are added, "
        + "by hand or by a draft.";

    public const string WillKeep =
        "Any already on a plan stay and carry forward. An assessment in progress follows this "
        + "from its next save.";

    public const string DomainHint =
        "Required — the assessment is not finished until the domain is rated. Optional — it is "
        + "there, and a manager fills it in where it is relevant. Not used — it is not in the "
        + "assessment at all.";

    public const string RatingHint =
        "The rating the domain is given now, not the target it is heading for. It applies "
        + "wherever the rating is given, in a required domain or an optional one.";

    public const string WillLog = "The change is logged against your name in the access log.";
}
