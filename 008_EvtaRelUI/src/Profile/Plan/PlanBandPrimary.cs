using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Plan;

/// <summary>
/// What the plan band offers first: pick something up rather than start
/// something new.
/// </summary>
public static class PlanBandPrimary
{
    public const string New = "New assessment";

    public const string Continue = "Continue assessment";

    public const string Review = "Review assessment";

    public const string ContinueReview = "Continue review";

    /// <summary>
    /// Without an assessment in progress, the label is New, or empty when the viewer may not start
    /// one. A draft always means Continue. With no draft, a reviewer sees ContinueReview when they
    /// hold the pending version, Review when nobody holds it, and Continue when someone else holds
    /// it.
    /// </summary>
    public static string Label(
        ClientPlanReadDto plan,
        bool reviewsAssessments,
        int? viewerId,
        bool startsAssessments = true)
    {
        if (!plan.HasAssessmentInProgress)
        {
            return startsAssessments ? New : string.Empty;
        }

        if (plan.Draft is null && reviewsAssessments)
        {
            var waiting = Waiting(plan);
            if (waiting is not null)
            {
                // A null viewerId never matches a holder.
                return waiting.InReviewById is { } holder && holder == viewerId
                    ? ContinueReview
                    : waiting.InReviewById is null ? Review
                    : Continue;
            }
        }

        return Continue;
    }

    /// <summary>
    /// Which assessment the open button takes up.
    /// </summary>
    public static string? Title(ClientPlanReadDto plan)
    {
        // A draft takes precedence over any open version in history. With neither, there is no
        // title.
        if (plan.Draft is { } draft)
        {
            return Opens(draft.TypeDisplay, draft.StartedDate, draft.AuthorName);
        }

        return Open(plan) is { } review
            ? Opens(review.TypeDisplay, review.Created, review.AuthorName)
            : null;
    }

    /// <summary>
    /// For example: "Opens the annual assessment started 3 Mar 2024 by Sam." The author part is
    /// left out when it is blank.
    /// </summary>
    static string Opens(string type, DateTime started, string? author) =>
        $"Opens the {type.ToLowerInvariant()} assessment started "
        + Raldalio.Core.Time.NzStamp.ToStamp(started, "d MMM yyyy")
        + (string.IsNullOrWhiteSpace(author) ? "." : $" by {author}.");

    /// <summary>
    /// The newest open version, but only when it is waiting for a decision.
    /// </summary>
    static PlanReviewDto? Waiting(ClientPlanReadDto plan) =>
        Open(plan) is { Status: MyPlanAssessmentStatus.Pending } open ? open : null;

    /// <summary>
    /// The newest version that is still pending or incomplete.
    /// </summary>
    static PlanReviewDto? Open(ClientPlanReadDto plan) =>
        plan.History.LastOrDefault(r => r.Status
            is MyPlanAssessmentStatus.Pending
            or MyPlanAssessmentStatus.Incomplete);
}
