/*
 * Gives a short row for each client review in a list. It keeps the dates, state, rating and names
 * of the full detail but leaves out the free-text answers. The linked goals are given as a count
 * instead of a list of ids.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.ClientReviews;

/// <summary>
/// Summary DTO for client review lists
/// </summary>
public class ClientReviewListDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;

    public FormState FormState { get; set; }
    public string FormStateDisplay { get; set; } = string.Empty;

    public DateTime ReviewPeriodStart { get; set; }
    public DateTime ReviewPeriodEnd { get; set; }
    public DateTime? ReviewDate { get; set; }

    public int? SatisfactionRating { get; set; }
    public bool CompletedWithClient { get; set; }

    public string? CoordinatorName { get; set; }
    public string? ReviewedByManagerName { get; set; }

    public DateTime? NextReviewDate { get; set; }
    public bool RequiresFollowUp { get; set; }

    /// <summary>
    /// A number of goals only; the ids themselves come with ClientReviewDetailDto.
    /// </summary>
    public int LinkedGoalsCount { get; set; }

    public DateTime DateCreated { get; set; }
}
