using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A site, with its houses.</summary>
public sealed class SiteDto
{
    /// <summary>The date analysis runs on.</summary>
    public DateTime Today { get; set; }

    /// <summary>
    /// How the time is worked out, for a record with no time of its own.
    /// </summary>
    public DateTime Now { get; set; }

    /// <summary>The site.</summary>
    public int Id { get; set; }

    /// <summary>For the absence report.</summary>
    public string? ShortCode { get; set; }

    /// <summary>What the group works to.</summary>
    public string? Notes { get; set; }

    /// <summary>The place the site stands for.</summary>
    public int PlaceId { get; set; }

    /// <summary>
    /// Who you are about this site -- oversight members get the whole picture and no staff figures.
    /// </summary>
    public HouseViewerDto Viewer { get; set; } = new();

    /// <summary>Its name.</summary>
    public string Name { get; set; } = "";

    /// <summary>Its own address, if any.</summary>
    public HouseAddressDto Address { get; set; } = new();

    /// <summary>The fewest a house of this site may sit at.</summary>
    public int MinOnSite { get; set; } = 1;

    /// <summary>Its hours a week to work to.</summary>
    public int? WeeklyBudgetHours { get; set; }

    /// <summary>Who manages it.</summary>
    public int? ManagerUserId { get; set; }

    /// <summary>The manager.</summary>
    public string? ManagerName { get; set; }

    /// <summary>The houses in it.</summary>
    public List<HouseRowDto> Houses { get; set; } = new();

    /// <summary>Who are away from them now.</summary>
    public List<AwayNowRowDto> AwayNow { get; set; } = new();

    /// <summary>Who work at them.</summary>
    public List<SiteStaffRowDto> Staff { get; set; } = new();

    /// <summary>Houses that could still join.</summary>
    public List<HouseChoiceDto> Joinable { get; set; } = new();

    /// <summary>Houses a client could still move to.</summary>
    public List<HouseChoiceDto> MoveTo { get; set; } = new();

    /// <summary>The site's running contacts.</summary>
    public List<SiteRecordRowDto> Records { get; set; } = new();

    /// <summary>The version, for the save's concurrency check.</summary>
    public DateTime? ModifiedAt { get; set; }

    /// <summary>How many houses the site holds.</summary>
    public int HouseCount { get; set; }
}
