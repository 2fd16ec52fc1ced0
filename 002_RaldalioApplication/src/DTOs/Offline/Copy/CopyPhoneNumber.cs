using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Phone number data for copy tray preview. Maps to person_communication.
/// </summary>
public sealed record CopyPhoneNumber
{
    /// <summary>The phone number in E.164 format.</summary>
    public required string Number { get; init; } = string.Empty;

    /// <summary>Phone number type (Cell, Home, Work).</summary>
    public required PhoneNumberType Type { get; init; }

    /// <summary>Whether this is the primary phone number.</summary>
    public required bool IsPrimary { get; init; }

    /// <summary>Optional display label.</summary>
    public string? Label { get; init; }

    /// <summary>Display order (lower = first).</summary>
    public required int DisplayOrder { get; init; }
}
