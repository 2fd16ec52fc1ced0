using System;

namespace Raldalio.Application.DTOs.Visitors;

/// <summary>A reception-kiosk device as the admin screen lists it.</summary>
public class VisitorKioskDto
{
    /// <summary>
    /// Identifies the kiosk; the same Guid is the KioskId a device is given at set-up and presents
    /// when it starts.
    /// </summary>
    public Guid Id { get; set; }
    public string DeviceName { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime? LastStartedAt { get; set; }
    public DateTime? LastSeenAt { get; set; }
    public string? AppVersion { get; set; }
    public string? ConnectedBy { get; set; }
    public Guid? ConnectedById { get; set; }
}

/// <summary>Staff creates a one-time connect code for an office.</summary>
public class VisitorKioskCodeDto
{
    /// <summary>The code the kiosk shows and staff read out.</summary>
    public string Code { get; set; } = string.Empty;
    public int OfficeId { get; set; }
    public DateTime ExpiresAt { get; set; }
}

/// <summary>The result of setting a new kiosk up with a code.</summary>
public class VisitorKioskConnectResponse
{
    /// <summary>
    /// When false, ErrorMessage carries the reason and the other fields keep their defaults unless
    /// set: an empty Guid, 0 and an empty Secret.
    /// </summary>
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public Guid KioskId { get; set; }
    public int OfficeId { get; set; }

    /// <summary>The device's permanent secret.</summary>
    public string Secret { get; set; } = string.Empty;
}

/// <summary>The named details of the device being connected.</summary>
public class VisitorKioskSetUpRequest
{
    public string DeviceName { get; set; } = string.Empty;
    public int OfficeId { get; set; }
}

/// <summary>The permanent device credential a kiosk is set up with.</summary>
public class VisitorKioskSetUpResponse
{
    public Guid KioskId { get; set; }
    /// <summary>
    /// Keep this with KioskId: the pair is the credential sent back in VisitorKioskStartRequest.
    /// </summary>
    public string Secret { get; set; } = string.Empty;
}

/// <summary>The credential a kiosk presents when it starts.</summary>
public class VisitorKioskStartRequest
{
    /// <summary>
    /// Both values come from VisitorKioskSetUpResponse; Secret defaults to empty, not null, if the
    /// body leaves it out.
    /// </summary>
    public Guid KioskId { get; set; }
    public string Secret { get; set; } = string.Empty;
}

/// <summary>What a kiosk is handed once it has proved who it is.</summary>
public class VisitorKioskStartResponse
{
    /// <summary>False when the credential is missing or wrong — reads the same either way.</summary>
    public bool Success { get; set; }

    /// <summary>True when the device knew the credential but was unable to start.
    /// The kiosk waits and asks again rather than prompting.</summary>
    public bool Refused { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Nullable so a failed or refused start can leave the session fields empty.
    /// </summary>
    public Guid? SessionId { get; set; }
    public Guid? UserAccountId { get; set; }
    public string? Username { get; set; }
    public Guid? TenantId { get; set; }
    public string? TenantName { get; set; }
    public int? OfficeId { get; set; }

    /// <summary>When <see cref="Refused"/>, how long the kiosk should wait before it asks
    /// again. Absent otherwise.</summary>
    public int? RetryAfterSeconds { get; set; }
}

/// <summary>The state of the office a kiosk serves.</summary>
public class VisitorKioskStateDto
{
    public int OfficeId { get; set; }
    public string OfficeName { get; set; } = string.Empty;

    /// <summary>The code for the office's poster.</summary>
    public string ScanCode { get; set; } = string.Empty;
    /// <summary>
    /// Optional is used whenever the field is not assigned.
    /// </summary>
    public Core.Entities.Tenant.Visitors.VisitorMobileAsk AskMobile { get; set; } =
        Core.Entities.Tenant.Visitors.VisitorMobileAsk.Optional;
    public bool IsActive { get; set; }

    public int OnSiteCount { get; set; }

    /// <summary>True when the office has a kiosk password.</summary>
    public bool HasKioskPassword { get; set; }

    /// <summary>Shown above the sign-in options — an introduction or welcome in
    /// the office's own words. Blank when the office set none.</summary>
    public string? WelcomeLine { get; set; }

    /// <summary>Fire safety information for visitors. Blank when not set.</summary>
    public string? FireSafety { get; set; }

    /// <summary>Health and safety information for visitors. Blank when not set.</summary>
    public string? HealthSafety { get; set; }
}

/// <summary>The host's answer to a visitor's sign-in, shown on the kiosk.</summary>
public class VisitorHostReplyDto
{
    public int EntryId { get; set; }
    public string HostName { get; set; } = string.Empty;
    /// <summary>
    /// HostTold and HostComing are separate flags, so a host can be told without yet coming.
    /// </summary>
    public bool HostTold { get; set; }
    public bool HostComing { get; set; }
}

/// <summary>The office password a kiosk sends to unlock.</summary>
public class VisitorKioskUnlockRequest
{
    public string Password { get; set; } = string.Empty;
}

/// <summary>
/// The answer to VisitorKioskUnlockRequest; Message is only for the not-unlocked case.
/// </summary>
public class VisitorKioskUnlockResult
{
    public bool Unlocked { get; set; }

    /// <summary>Shown under the prompt when it did not unlock.</summary>
    public string? Message { get; set; }
}
