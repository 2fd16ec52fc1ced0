/*
 * Stores a trade contact for a site by trade type and company, with optional contact details,
 * notes and a preferred flag. The save request mirrors the read shape without Id and CreatedAt.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class SiteTradeProviderDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public TradeType TradeType { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string? ContactName { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// IsPreferred is a flag on each record. Nothing here limits how many providers of one trade
    /// type carry it.
    /// </summary>
    public bool IsPreferred { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class SaveSiteTradeProviderRequest
{
    public int SiteId { get; set; }
    public TradeType TradeType { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string? ContactName { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Notes { get; set; }
    public bool IsPreferred { get; set; }
}
