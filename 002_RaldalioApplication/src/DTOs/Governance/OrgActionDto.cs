namespace Raldalio.Application.DTOs.Governance;

/// <summary>An action open across the organisation: what was asked, for whom, and under which program.</summary>
public sealed class OrgActionDto
{
    public int Id { get; set; }
    public string ActionType { get; set; } = string.Empty;
    public string Request { get; set; } = string.Empty;
    public string? Notes { get; set; }

    /// <summary>The people the action is about, as one line.</summary>
    public string? People { get; set; }

    /// <summary>open, awaiting-approval or closed.</summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>The service program the action falls under.</summary>
    public string? Program { get; set; }

    /// <summary>Who gives the go while the action awaits approval.</summary>
    public int? ApproverId { get; set; }

    /// <summary>True when the action is in the hands of whoever asks for it.</summary>
    public bool Mine { get; set; }
}
