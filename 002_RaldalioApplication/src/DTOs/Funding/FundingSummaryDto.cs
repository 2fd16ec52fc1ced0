/*
 * Carries funding figures for each service line, plus an overview that totals them. Callers set
 * the stored amounts, and the remaining amount, percent used, weeks left and dollar strings are
 * recomputed on every read from those amounts and today's date.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Funding;

public class FundingSummaryDto
{
    public int ServiceLineId { get; set; }
    public int ServiceClientId { get; set; }
    public string? NHINumber { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public int ServiceTypeId { get; set; }
    public string ServiceTypeName { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string ServicePeriod => $"{StartDate:dd/MM/yyyy} - {EndDate:dd/MM/yyyy}";
    public decimal AnnualAllocation { get; set; }
    public decimal Spent { get; set; }
    public decimal Pending { get; set; }
    public decimal Remaining => AnnualAllocation - Spent - Pending;
    /// <summary>
    /// Counts pending with spent, so 2500 spent plus 500 pending against 12000 gives 25.0. An
    /// allocation of zero or less gives 0 instead of dividing.
    /// </summary>
    public decimal PercentUsed => AnnualAllocation > 0 ? Math.Round((Spent + Pending) / AnnualAllocation * 100, 1) : 0;
    public FundingStatus Status { get; set; }
    public string StatusText => Status.ToString();
    public string StatusColor { get; set; } = "#6B7280";
    /// <summary>
    /// Rounds the days left up to whole weeks, so 10 days gives 2, and never drops below 0 once
    /// EndDate has passed.
    /// </summary>
    public int WeeksRemaining => Math.Max(0, (int)Math.Ceiling((EndDate - DateTime.Today).TotalDays / 7));
    public string FormattedAllocation => $"${AnnualAllocation:N0}";
    public string FormattedSpent => $"${Spent:N0}";
    public string FormattedPending => $"${Pending:N0}";
    public string FormattedRemaining => $"${Remaining:N0}";
}

public class FundingOverviewDto
{
    public int TotalClientsCount { get; set; }
    public int ActiveServiceLinesCount { get; set; }
    public decimal TotalFundingAllocated { get; set; }
    public decimal TotalFundingSpent { get; set; }
    public decimal TotalFundingPending { get; set; }
    public decimal TotalFundingRemaining => TotalFundingAllocated - TotalFundingSpent - TotalFundingPending;
    public List<FundingSummaryDto> ServiceLines { get; set; } = new();
}
