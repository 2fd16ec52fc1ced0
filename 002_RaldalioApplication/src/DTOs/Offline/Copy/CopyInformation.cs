/*
 * Holds a contact and service snapshot as an immutable sealed record; properties are set only by
 * an object initializer or a with-expression, and the type has no logic of its own.
 */
namespace Raldalio.Application.DTOs.Offline.Copy;

using Raldalio.Core.Enums;

/// <summary>
/// Record equality compares each property, but the list properties compare by reference, so
/// separately built equal lists make instances unequal; a with-expression copies list references,
/// not the lists.
/// </summary>
public sealed record CopyInformation
{
    // ── Channels ───────────────────────────────────────────────────────────
    public IReadOnlyList<CopyPhoneNumber> PhoneNumbers { get; init; } = [];
    public IReadOnlyList<CopyEmailAddress> Emails { get; init; } = [];

    public string? PrimaryPhone { get; init; }
    /// <summary>
    /// Unlike the nullable phone fields, Email falls back to an empty string when not set.
    /// </summary>
    public string Email { get; init; } = string.Empty;

    // ── Communication preferences ──────────────────────────────────────────
    public PreferredCommunicationType? PreferredCommunication { get; init; }
    public bool CannotReceiveCalls { get; init; }
    public bool IsNonVerbal { get; init; }
    public bool RequiresInterpreter { get; init; }
    public bool ContactViaPrimaryContactOnly { get; init; }

    // ── Effective contact ──────────────────────────────────────────────────
    public string? EffectivePhone { get; init; }
    public string? EffectiveEmail { get; init; }
    public string? EffectiveContactLabel { get; init; }
    public string? EffectiveContactName { get; init; }
    public bool IsContactRerouted { get; init; }
    public string? EmergencyContactName { get; init; }
    public string? EmergencyContactPhone { get; init; }
    public string? EmergencyContactRelationship { get; init; }

    // ── Service location ───────────────────────────────────────────────────
    public int? RegionId { get; init; }
    public string? RegionName { get; init; }
    public int? DistrictId { get; init; }
    public string? DistrictName { get; init; }

    // ── Demographics ───────────────────────────────────────────────────────
    public IReadOnlyList<int> LanguageIds { get; init; } = [];
    public IReadOnlyList<string> Languages { get; init; } = [];
    public IReadOnlyList<CopyLanguageDetail> LanguageDetails { get; init; } = []; 
    public IReadOnlyList<int> EthnicityIds { get; init; } = [];
    public IReadOnlyList<string> Ethnicities { get; init; } = [];

    // ── Teams ──────────────────────────────────────────────────────────────
    public IReadOnlyList<CopyTeam> Teams { get; init; } = [];
    public string? SupervisorName { get; init; }
    public string? SupervisorPhone { get; init; }
    public string? LeadSupportWorkerName { get; init; }

    // ── EPA ────────────────────────────────────────────────────────────────
    public bool HasEpa { get; init; }
    public string? EpaHolderName { get; init; }

    // ── Flags ──────────────────────────────────────────────────────────────
    public IReadOnlyList<CopyAlert> Alerts { get; init; } = [];
    /// <summary>
    /// HasAlert is its own init value, not derived from Alerts, so the two agree only if the
    /// builder sets both.
    /// </summary>
    public bool HasAlert { get; init; }

    public IReadOnlyList<CopyContact> Contacts { get; init; } = [];
    public IReadOnlyList<CopyMeetingPlace> MeetingPlaces { get; init; } = [];
}
