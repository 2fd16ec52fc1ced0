using Raldalio.Core.Entities.Tenant.Authorization;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// The access state of one person's record: its sections, who may
/// decide requests, the tenant's lengths and reason settings, and any
/// pending, declined or open approval.
/// </summary>
public class ProfileRecordAccessDto
{
    public List<AccessDeciderDto> Deciders { get; set; } = new();

    public string NoDeciders { get; set; } = string.Empty;

    public List<ProfileSectionAccessDto> Sections { get; set; } = new();

    public int? Length { get; set; }

    public List<int> Spans { get; set; } = new();

    public int DefaultSpan { get; set; }

    public bool EveryDecider { get; set; }

    public ReasonAccessLength ReasonLength { get; set; }

    public int EndOfDayHour { get; set; }

    public bool ReasonsEnforced { get; set; }

    public DateTime? ReasonGivenUntil { get; set; }

    public string? ReasonGiven { get; set; }

    /// <summary>
    /// Null when there is no pending request; the same holds for Declined and OpenApproval.
    /// </summary>
    public PendingAccessRequestDto? Pending { get; set; }

    public DeclinedAccessRequestDto? Declined { get; set; }

    public OpenAccessApprovalDto? OpenApproval { get; set; }

    public List<string> HeldBack { get; set; } = new();

    /// <summary>
    /// Exact, case-sensitive match against the keys in HeldBack.
    /// </summary>
    public bool HoldsBack(string key) => HeldBack.Contains(key);

    /// <summary>
    /// Request state always closes a section; reason state closes it only when reasons are
    /// enforced, through WantsReason.
    /// </summary>
    public bool Closes(string key) =>
        Sections.Any(x => x.Key == key && x.State == "request") || WantsReason(key);

    /// <summary>
    /// False whenever ReasonsEnforced is off, whatever the section states say.
    /// </summary>
    public bool WantsReason(string key) =>
        ReasonsEnforced && Sections.Any(x => x.Key == key && x.State == "reason");
}
