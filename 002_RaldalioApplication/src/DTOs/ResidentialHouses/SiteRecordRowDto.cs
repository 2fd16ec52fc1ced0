using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A landlord or a site contact, for the site's page.</summary>
public sealed class SiteRecordRowDto
{
    /// <summary>Landlord or contact.</summary>
    public SiteRecordKind Kind { get; set; }

    /// <summary>The record.</summary>
    public int Id { get; set; }

    /// <summary>The name.</summary>
    public string Title { get; set; } = "";

    /// <summary>A contact's role, or their organisation.</summary>
    public string? State { get; set; }

    /// <summary>From, for a landlord.</summary>
    public DateTime? On { get; set; }

    /// <summary>The houses on the tracked list.</summary>
    public List<HouseChoiceDto> Houses { get; set; } = new();

    /// <summary>The house it was recorded from -- for where Edit sends you back to.</summary>
    public int HouseId { get; set; }
}
