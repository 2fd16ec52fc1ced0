using Raldalio.Core.Enums;

namespace Raldalio.Application.Plan;

/// <summary>
/// How an assessment covers the Life Domains and what rating demands an objective.
/// Both are <b>assessment settings</b>, so they are resolved per member, type by
/// type, then combined: a domain is required if any of the member's types requires
/// it, and a rating counts if any of their types want it.
///
/// Kept out of the web layer on purpose - it is the one place that decides what an
/// unanswered domain becomes and which ratings open every objective form, so the
/// report card, the completion check, and the export cannot drift apart.
/// </summary>
public static class PlanCoverageRules
{
    /// <summary>
    /// A type with no saved coverage has every domain optional - what a new
    /// type starts with.
    /// </summary>
    public const PlanDomainCoverage DefaultCoverage = PlanDomainCoverage.Optional;

    /// <summary>SCORE's own rule, used when no coverage exists at all.</summary>
    public static readonly IReadOnlyList<int> DefaultObjectiveRatings = [1, 2];

    /// <summary>The scale every control is drawn from - 1 (describes us well) to 5 (does not describe us at all).</summary>
    public static readonly IReadOnlyList<int> Ratings = [1, 2, 3, 4, 5];

    /// <summary>
    /// One assessment type's saved rules: coverage per life domain id, and the ratings that call
    /// for an objective.
    /// </summary>
    public sealed record TypeSettings(
        IReadOnlyDictionary<int, PlanDomainCoverage> Domains,
        IReadOnlyList<int> ObjectiveRatings);

    /// <summary>A domain a type has no setting for takes the default - never silently <b>not needed</b>.</summary>
    public static PlanDomainCoverage CoverageOf(TypeSettings? type, int lifeDomainId) =>
        (type is not null && type.Domains.TryGetValue(lifeDomainId, out var coverage)) ? coverage : DefaultCoverage;

    /// <summary>
    /// A type with no ratings list falls back to the default pair, but an empty list stays empty,
    /// so that type then asks for no objective.
    /// </summary>
    public static IReadOnlyList<int> RatingsOf(TypeSettings? type) =>
        type?.ObjectiveRatings ?? DefaultObjectiveRatings;

    /// <summary>
    /// The member's rules after merging all their types, keyed by the same domain ids that were
    /// passed in.
    /// </summary>
    public sealed record Combined(
        IReadOnlyDictionary<int, PlanDomainCoverage> Domains,
        IReadOnlyList<int> ObjectiveRatings);

    /// <summary>
    /// With no types every domain comes back optional and the ratings are the default pair;
    /// duplicate domain ids collapse to one entry.
    /// </summary>
    public static Combined Combine(IEnumerable<int> lifeDomainIds, IReadOnlyCollection<TypeSettings> types)
    {
        var ids = lifeDomainIds.Distinct().ToList();
        if (types.Count == 0)
            return new Combined(ids.ToDictionary(id => id, _ => PlanDomainCoverage.Optional), DefaultObjectiveRatings.ToList());

        // Required wins: an optional domain stops being optional for the member
        // the moment any of their assessment types needs an answer to it.
        var domains = ids.ToDictionary(id => id, id => types.Max(t => CoverageOf(t, id)));
        // The ratings are a union across types, sorted so AndList and OrList read in order; types
        // [2] and [1,2,4] give 1, 2, 4.
        var ratings = types.SelectMany(RatingsOf).Distinct().Order().ToList();
        return new Combined(domains, ratings);
    }

    // ---- Ratings serialised on a type (a comma set, e.g. "1,2") ----

    public static List<int> ParseRatings(string? csv) =>
        (csv ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => int.TryParse(s, out var n) ? n : 0)
            .Where(n => n is >= 1 and <= 5)
            .Distinct()
            .Order()
            .ToList();

    /// <summary>
    /// Out-of-range values are dropped and the rest sorted, so formatting and parsing round-trip;
    /// [3,1,3,9] gives "1,3".
    /// </summary>
    public static string FormatRatings(IEnumerable<int> ratings) =>
        string.Join(',', ratings.Where(n => n is >= 1 and <= 5).Distinct().Order());

    // ---- Words, so the settings page says what its rules amount to ----

    /// <summary>One assessment type's rules in a scope column - how many domains are needed, and at what ratings.</summary>
    public static string RowNote(int domainCount, IReadOnlyCollection<PlanDomainCoverage> coverage, IReadOnlyList<int> ratings)
    {
        // Required and optional both count as needed; only not-needed domains are left out of the
        // count.
        var needed = coverage.Count(c => c != PlanDomainCoverage.NotUsed);
        var required = coverage.Count(c => c == PlanDomainCoverage.Required);
        var parts = new[]
        {
            needed == 0 ? "No domains"
                : needed == domainCount ? $"All {domainCount} domains"
                : needed == 1 ? "1 domain" : $"{needed} domains",
            needed == 0 ? null
                : required == needed ? "all required"
                : required == 0 ? "none required" : $"{required} required",
            ratings.Count == 0 ? "no rating requires an objective" : "objective required at " + AndList(ratings),
        };
        // Gives, for example, "All 8 domains · 3 required · objective required at 1 and 2"; the
        // required part is skipped when nothing is needed.
        return string.Join(" · ", parts.Where(w => w is not null));
    }

    /// <summary>The headline under the Life Domain checkboxes, worked out from the scope in the top left.</summary>
    public static string DomainLine(IReadOnlyCollection<PlanDomainCoverage> coverage)
    {
        // Not-needed domains count towards neither total, so they never show in the headline.
        var required = coverage.Count(c => c == PlanDomainCoverage.Required);
        var optional = coverage.Count(c => c == PlanDomainCoverage.Optional);
        var total = required + optional;

        if (total == 0)
            return "No domains in the assessment";

        // With 2 required of 5 this reads "5 domains in the assessment · 2 required, 3 optional".
        var told = total == 1 ? "1 domain" : $"{total} domains";
        var told2 = required == total ? "all required"
                  : required == 0 ? "none required" : $"{required} required, {optional} optional";
        return $"{told} in the assessment · {told2}";
    }

    /// <summary>Ratings read as a sentence - 1, 2 and 4. Ordered values only.</summary>
    public static string AndList(IReadOnlyList<int> values) => Join(values, "and");

    /// <summary>Ratings read as a sentence - 1 or 2. Ordered values only.</summary>
    public static string OrList(IReadOnlyList<int> values) => Join(values, "or");

    /// <summary>
    /// No serial comma: [1, 2, 4] reads "1, 2 and 4", and an empty list gives an empty string.
    /// </summary>
    private static string Join(IReadOnlyList<int> values, string conjunction) => values.Count switch
    {
        0 => string.Empty,
        1 => values[0].ToString(),
        _ => $"{string.Join(", ", values.Take(values.Count - 1))} {conjunction} {values[^1]}",
    };
}
