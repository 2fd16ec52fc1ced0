/*
 * Carries one service document's claims view: its period, funding pots, an optional spend-rate
 * summary, and its claims split into support, administration and correction lists. The pots and
 * the three lists start as empty instances, so a reader never meets them as null.
 */
using Raldalio.Core.Enums;
using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Services;

public class ServiceDocumentClaimsDto
{
    public int ServiceDocumentId { get; set; }

    public int ServiceLineId { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public bool IsCurrent { get; set; }

    public FundingPotsDto Pots { get; set; } = new FundingPotsDto();

    public SpendRateDto? SpendRate { get; set; }

    public List<ServiceClaimListDto> SupportClaims { get; set; } = new List<ServiceClaimListDto>();

    public List<ServiceClaimListDto> AdministrationClaims { get; set; } = new List<ServiceClaimListDto>();

    public List<ServiceClaimListDto> Corrections { get; set; } = new List<ServiceClaimListDto>();

    public bool AdministrationWithheld { get; set; }
}

public class SpendRateDto
{
    public decimal FortnightlyBudget { get; set; }

    public decimal FortnightlyActual { get; set; }

    public decimal FortnightlySustainable { get; set; }

    /// <summary>
    /// Computed, never stored: true only when actual strictly exceeds budget, e.g. 510 against 500
    /// is overspending, while 500 against 500 is not.
    /// </summary>
    public bool IsOverspending => FortnightlyActual > FortnightlyBudget;

    public int WeeksRemaining { get; set; }

    public DateTime ReviewDate { get; set; }
}
