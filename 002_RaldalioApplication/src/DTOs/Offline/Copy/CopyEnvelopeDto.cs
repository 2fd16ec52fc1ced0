using System.Text.Json.Serialization;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Plan;

namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// The signed-in staff member's rights and preferences as held in the offline Copy.
/// </summary>
public sealed record CopyHolder
{
    public int HolderUserId { get; init; }
    public string FullName { get; init; } = string.Empty;
    public string RoleName { get; init; } = string.Empty;
    public int RoleRank { get; init; }
    public bool FullAccess { get; init; }
    /// <summary>
    /// Keys defaults to an empty array, so a holder with no keys sends an empty list rather than
    /// null.
    /// </summary>
    public IReadOnlyList<string> Keys { get; init; } = Array.Empty<string>();
    public int NoteTierReach { get; init; }
    /// <summary>
    /// Look starts as an empty CopyLook rather than null, so a holder built without one still
    /// serializes a look object.
    /// </summary>
    public CopyLook Look { get; init; } = new();

    /// <summary>
    /// Tenant-configured idle auto-lock, in minutes (0 = off). The client arms its idle
    /// countdown from this at sign-in; 0 means the countdown stays off.
    /// </summary>
    public int IdleLockMinutes { get; init; }

    /// <summary>
    /// The tenant's name — the one place the client learns it, so it can brand a lock
    /// screen seconds after a relaunch where the block is still loading.
    /// </summary>
    public string TenantName { get; init; } = string.Empty;

    /// <summary>
    /// The tenant's active modules, by key — the client's offline mirror of the same
    /// rule <c>RequireModuleAttribute</c> enforces live: a module the Enterprise
    /// implementation removed is disabled, not merely hidden. Omitted from
    /// the wire when empty so a widened-again tenant's old Copy block, which defaults
    /// this to nothing, does not read as "every module off" (see <c>ModulesStamp</c>).
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Modules { get; init; }

    /// <summary>
    /// The version token the server stamps whenever the active module set changes —
    /// the one signal a device parked in <c>app_unlock</c> too long to refresh still
    /// receives, so it knows to ask the server for a fresh Copy, matching
    /// the copy-versioning rule that the server version-bumps every downstream block the
    /// instant its source data changes. Null/empty on a Copy issued before the tenant
    /// first changes an Enterprise level, or against an older block that predates this
    /// token — both read as "no change to know about."
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ModulesStamp { get; init; }
}

public sealed record CopyLook
{
    public string Theme { get; init; } = string.Empty;
    /// <summary>
    /// Accent has no default, unlike the other look fields, so it stays null when not set.
    /// </summary>
    public string Accent { get; init; }
    public string Scale { get; init; } = string.Empty;
    public string Typeface { get; init; } = string.Empty;
}

/// <summary>
/// The deadline lists in the offline Copy, stamped with the time they were computed.
/// </summary>
public sealed record CopyDeadlines
{
    /// <summary>
    /// AsOfUtc goes through CopyUtcConverter rather than the default DateTime handling, so the
    /// moment the deadlines were computed is read and written the way that converter defines.
    /// </summary>
    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime AsOfUtc { get; init; }
    public IReadOnlyList<CopyDeadlineClient> Clients { get; init; } = Array.Empty<CopyDeadlineClient>();
    public IReadOnlyList<CopyDeadlineStaff> Staff { get; init; } = Array.Empty<CopyDeadlineStaff>();
}

public sealed record CopyDeadlineClient
{
    public int PersonId { get; init; }
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Team has no default and can be null here.
    /// </summary>
    public string Team { get; init; }
    public AssessmentClock Clock { get; init; }
    public DateTime? DeadlineOn { get; init; }
    /// <summary>
    /// DaysPastDeadline is an int beside a nullable DeadlineOn, so a client with no deadline still
    /// carries a number here.
    /// </summary>
    public int DaysPastDeadline { get; init; }
}

public sealed record CopyDeadlineStaff
{
    public int PersonId { get; init; }
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Position and Team have no default, so both can be null.
    /// </summary>
    public string Position { get; init; }
    public string Team { get; init; }
}
