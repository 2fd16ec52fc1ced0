namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// An access request still waiting: who it was sent to, for which
/// sections, for what, and since when.
/// </summary>
public class PendingAccessRequestDto
{
    public int Id { get; set; }

    public string ToName { get; set; } = string.Empty;

    /// <summary>
    /// Starts empty, never null, so callers can enumerate it without a null check.
    /// </summary>
    public List<string> SectionKeys { get; set; } = new();

    public string What { get; set; } = string.Empty;

    public DateTime SentOn { get; set; }

    public int Days { get; set; }
}
