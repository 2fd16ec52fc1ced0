namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// The claims approval settings screen draws one of these: what is in
/// force, and which worker positions can be named for direct review.
/// </summary>
public sealed class ApptClaimSettingsDto
{
    /// <summary>
    /// Role ids in force; each should match a RoleId in Positions so the screen can name it.
    /// </summary>
    public List<int> DirectReviewRoleIds { get; set; } = new List<int>();
    public List<ApptClaimPositionDto> Positions { get; set; } = new List<ApptClaimPositionDto>();
}

public sealed class ApptClaimPositionDto
{
    public int RoleId { get; set; }
    public string Name { get; set; } = string.Empty;
}

public sealed class ApptClaimSettingsRequest
{
    /// <summary>
    /// Sends the whole list, not just the change, so an empty list clears every role.
    /// </summary>
    public List<int> DirectReviewRoleIds { get; set; } = new List<int>();
}

public sealed class ApptClaimSettingsResultDto
{
    /// <summary>Not saved, and the reason. Null when it was.</summary>
    public string Problem { get; set; }

    public ApptClaimSettingsDto Settings { get; set; }

    /// <summary>
    /// Whether anything was actually written.
    /// </summary>
    public bool Changed { get; set; }

    /// <summary>
    /// Names before and after the save, so the change can be shown or logged in words.
    /// </summary>
    public List<string> Before { get; set; } = new List<string>();

    public List<string> After { get; set; } = new List<string>();
}
