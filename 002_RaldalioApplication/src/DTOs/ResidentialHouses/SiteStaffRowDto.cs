namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>A person at a site, and where.</summary>
public sealed class SiteStaffRowDto
{
    /// <summary>The user.</summary>
    public int UserId { get; set; }

    /// <summary>Who they are.</summary>
    public string Name { get; set; } = "";

    /// <summary>Permanent or contractor.</summary>
    public string? Position { get; set; }

    /// <summary>Yes when borrowed from provider staff.</summary>
    public bool Contractor { get; set; }

    /// <summary>The houses they work at.</summary>
    public List<string> Houses { get; set; } = new();
}
