using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Services;

/// <summary>
/// Why: the contribution in effect over a date, with what entered it: which month's invoice,
/// or that a worker corrected it. Read-only; what transitions a period is written.
/// </summary>
public class ClientContributionDto
{
    /// <summary>
    /// Periods are bounded by FromDate and ToDate; an open ToDate marks the period still running.
    /// </summary>
    public int Id { get; set; }
    public DateTime FromDate { get; set; }

    /// <summary>Why: null is open ended: still in effect.</summary>
    public DateTime? ToDate { get; set; }

    /// <summary>
    /// A daily figure, so a period's total is the amount times its days: 12.50 over 30 days is
    /// 375.00.
    /// </summary>
    public decimal DailyAmount { get; set; }
    public string? Note { get; set; }

    /// <summary>Why: <see cref="ClientContributionSource.RosterInvoice"/> is what a month's read set against it.</summary>
    public ClientContributionSource Source { get; set; }

    public DateTime CreatedAt { get; set; }

    /// <summary>Why: who a worker entered it as. Null when it came off an invoice, which no one has to type.</summary>
    public string? CreatedByName { get; set; }
}

/// <summary>Why: a worker's correction, or the day a fee actually changed, typed in rather than read.</summary>
public class AddClientContributionRequest
{
    /// <summary>
    /// Only the start date is typed; the request carries no end date.
    /// </summary>
    public DateTime FromDate { get; set; }
    /// <summary>
    /// A per-day amount, as on ClientContributionDto.
    /// </summary>
    public decimal DailyAmount { get; set; }

    /// <summary>Why: what made them set this against the reading.</summary>
    [MaxLength(500, ErrorMessage = "The note is at most 500 characters.")]
    public string? Note { get; set; }
}
