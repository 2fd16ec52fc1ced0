namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// An access request that was declined: by whom, when, and for which
/// sections.
/// </summary>
public class DeclinedAccessRequestDto
{
    public int Id { get; set; }

    public string ByName { get; set; } = string.Empty;

    public DateTime On { get; set; }

    /// <summary>
    /// Starts empty, never null.
    /// </summary>
    public List<string> SectionKeys { get; set; } = new();
}
