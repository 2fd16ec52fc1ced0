using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Email address data for copy tray preview. Maps to person_communication.
/// </summary>
public sealed record CopyEmailAddress
{
    /// <summary>The email address.</summary>
    public required string Email { get; init; } = string.Empty;

    /// <summary>Email address type (Personal, Work, School).</summary>
    public required EmailAddressType Type { get; init; }

    /// <summary>Whether this is the primary email address.</summary>
    public required bool IsPrimary { get; init; }

    /// <summary>Optional display label.</summary>
    public string? Label { get; init; }

    /// <summary>Display order (lower = first).</summary>
    public required int DisplayOrder { get; init; }
}
