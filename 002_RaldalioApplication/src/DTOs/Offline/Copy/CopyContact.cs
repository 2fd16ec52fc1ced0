using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Contact data for copy tray preview. Maps to person_contact.
/// </summary>
public sealed record CopyContact
{
    /// <summary>Contact name. Null for anonymous contacts.</summary>
    public string? Name { get; init; }

    /// <summary>Relationship to the client.</summary>
    public required RelationshipType Relationship { get; init; }

    /// <summary>Detail text for "Other" relationship type. Null for non-Other relationships.</summary>
    public required string? RelationshipOther { get; init; }

    /// <summary>Mobile phone number. HIPAA: Identified data, ONLINE ONLY.</summary>
    public string? MobilePhone { get; init; }

    /// <summary>Work phone number. HIPAA: Identified data, ONLINE ONLY.</summary>
    public string? WorkPhone { get; init; }

    /// <summary>Home phone number. HIPAA: Identified data, ONLINE ONLY.</summary>
    public string? HomePhone { get; init; }

    /// <summary>Whether this contact has decision-making authority.</summary>
    public required bool HasDecisionMakingAuthority { get; init; }

    /// <summary>Whether this is an emergency contact.</summary>
    public required bool IsEmergencyContact { get; init; }

    /// <summary>Whether this is the primary contact.</summary>
    public required bool IsPrimaryContact { get; init; }
}
