/*
 * Shows a region's DSS sheet for one month: a summary for each site, every site's rows in one
 * list, and the payment, which is null when absent.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class RegionalDssSheetDto
{
    public ResidentialRegion Region { get; set; }

    /// <summary>1-12.</summary>
    public int Month { get; set; }
    public int Year { get; set; }

    /// <summary>
    /// Starts as null despite its type, so it has a value only once it is assigned.
    /// </summary>
    public string RegionId { get; set; } = null!;

    public DssPaymentDto? Payment { get; set; }

    /// <summary>One per member site.</summary>
    public List<RegionalDssSiteSummaryDto> Sites { get; set; } = new();

    /// <summary>Flat across all sites, each carrying its house's name.</summary>
    public List<DssCommentSheetItemDto> Items { get; set; } = new();
}

public class RegionalDssSiteSummaryDto
{
    public int SiteId { get; set; }
    public string SiteName { get; set; } = string.Empty;
    /// <summary>
    /// Both are nullable, so a site can be listed before it has a sheet.
    /// </summary>
    public int? SheetId { get; set; }
    public DssCommentSheetStatus? Status { get; set; }
    public int ItemCount { get; set; }
    public int UnprocessedCount { get; set; }
}

public class GenerateRegionalDssRequest
{
    public ResidentialRegion Region { get; set; }

    /// <summary>1-12.</summary>
    public int Month { get; set; }
    public int Year { get; set; }
}
