namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// The copy data for one plan: review history, domains, goals, risks, routines and "About Me".
/// </summary>
public sealed record CopyPlan
{
    public int ClientId { get; init; }
    public string ClientName { get; init; } = string.Empty;
    /// <summary>
    /// History, domains and "About Me" default to empty lists, never null.
    /// </summary>
    public IReadOnlyList<CopyPlanReview> History { get; init; } = [];
    public IReadOnlyList<CopyPlanDomain> Domains { get; init; } = [];
    /// <summary>
    /// Goals, risks and routines are keyed by an int id and default to empty dictionaries, so a
    /// plan without them reads as empty rather than null.
    /// </summary>
    public IReadOnlyDictionary<int, CopyPlanGoal> Goals { get; init; } = new Dictionary<int, CopyPlanGoal>();
    public IReadOnlyDictionary<int, CopyPlanRisk> Risks { get; init; } = new Dictionary<int, CopyPlanRisk>();
    public IReadOnlyDictionary<int, CopyPlanRoutine> Routines { get; init; } = new Dictionary<int, CopyPlanRoutine>();
    public IReadOnlyList<CopyPlanAboutMe> AboutMe { get; init; } = [];
}
