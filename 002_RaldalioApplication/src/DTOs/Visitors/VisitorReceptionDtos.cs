/*
 * Plain data holders with no logic of their own: one shape for a logged visitor entry, one for a
 * host who can be chosen, and two request shapes for signing in and for signing out by name.
 */
namespace Raldalio.Application.DTOs.Visitors;

public class VisitorLogEntryDto
{
    public int Id { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string? Company { get; set; }
    /// <summary>
    /// Nullable here, whereas the sign-in request's host id is a plain int.
    /// </summary>
    public int? HostUserId { get; set; }
    public string HostName { get; set; } = string.Empty;
    public bool NeedsAssistance { get; set; }
    public DateTime SignedInAt { get; set; }
    public DateTime? SignedOutAt { get; set; }
    public bool SignedOutByStaff { get; set; }
    public bool HostAlerted { get; set; }
    public int? OfficeId { get; set; }
    public string? OfficeName { get; set; }
    public bool IsStaff { get; set; }
    public bool IsClient { get; set; }
    public bool SignedInByStaff { get; set; }
    public DateTime? HostToldAt { get; set; }
    public DateTime? HostComingAt { get; set; }
    public string? Mobile { get; set; }
    public DateTime? SafetyReadAt { get; set; }
}

public class VisitorHostDto
{
    public int Id { get; set; }
    public string FullName { get; set; } = string.Empty;
    public bool CanAlert { get; set; }
    public string? Position { get; set; }
    public bool IsReception { get; set; }
}

public class VisitorSignInRequest
{
    public string FullName { get; set; } = string.Empty;
    public string? Company { get; set; }
    /// <summary>
    /// A plain int, so a request that leaves it out arrives as 0 rather than null.
    /// </summary>
    public int HostUserId { get; set; }
    public bool NeedsAssistance { get; set; }
    public bool AlertHost { get; set; }
    public int? OfficeId { get; set; }
    public string? Mobile { get; set; }
    public bool ReadSafety { get; set; }
}

public class VisitorSignOutByNameRequest
{
    public string FullName { get; set; } = string.Empty;
    /// <summary>
    /// Not nullable, unlike the sign-in request's office, so an omitted value becomes 0.
    /// </summary>
    public int OfficeId { get; set; }
}
