namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A site, for the list.</summary>
public sealed class SiteRowDto
{
    /// <summary>The site.</summary>
    public int Id { get; set; }

    /// <summary>The name.</summary>
    public string Name { get; set; } = "";

    /// <summary>For the absence report.</summary>
    public string? ShortCode { get; set; }

    /// <summary>The suburb.</summary>
    public string? Suburb { get; set; }

    /// <summary>The address.</summary>
    public string? AddressLine { get; set; }

    /// <summary>Residents now.</summary>
    public int Current { get; set; }

    /// <summary>Moving to one of them.</summary>
    public int MovingIn { get; set; }

    /// <summary>The places.</summary>
    public int Capacity { get; set; }

    /// <summary>Absent now.</summary>
    public int AwayNow { get; set; }

    /// <summary>Who work at it.</summary>
    public int StaffCount { get; set; }

    /// <summary>The managers.</summary>
    public List<string> Managers { get; set; } = new();

    /// <summary>The houses in it.</summary>
    public List<HouseChoiceDto> Houses { get; set; } = new();
}
