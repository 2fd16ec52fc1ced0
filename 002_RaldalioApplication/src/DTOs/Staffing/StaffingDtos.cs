namespace Raldalio.Application.DTOs.Staffing;

/// <summary>Where a session of the caller's team stands today.</summary>
public enum SessionStatus
{
    Planned = 0,
    Submitted = 1,
    Approved = 2,
    CancelledPunitive = 3,
}

/// <summary>One of today's sessions of the caller's team (GetMyTeamAsync).</summary>
public sealed record MyTeamSessionDto
{
    public SessionStatus Status { get; init; }

    /// <summary>The staff member the session is for.</summary>
    public SessionStaffDto Staff { get; init; } = new();
}

/// <summary>The staff member a session is for.</summary>
public sealed record SessionStaffDto
{
    public int Id { get; init; }
}

/// <summary>One person of the caller's team on duty today (GetMyResourceAsync).</summary>
public sealed record MyResourceMemberDto
{
    /// <summary>-1 when the person is on duty without a session for today.</summary>
    public int StatusFlag { get; init; }
}

/// <summary>An application to join the staff still to be finished (GetStaffApplicationsAsync).</summary>
public sealed record StaffApplicationDto
{
    /// <summary>The applicant's answer to the marketing question; null, "No answer" or "No reply" when not answered.</summary>
    public string? MarketingConsent { get; init; }
}
