/*
 * Carries init-only copies of reference data: meeting places, notes, disabilities, ethnicities,
 * languages, positions and regions. CopyJournals and CopyReferenceTeam declare no members. Most
 * types pair an Id and a Name; several also carry DisplayOrder and IsActive.
 */
namespace Raldalio.Application.DTOs.Offline.Copy;

public sealed class CopyJournals
{
}

public sealed class CopyMeetingPlace
{
    public int Id { get; init; }
    /// <summary>
    /// Typed by the core MeetingPlaceAddressType enum; every address part below is nullable.
    /// </summary>
    public Raldalio.Core.Enums.MeetingPlaceAddressType AddressType { get; init; }
    public string Name { get; init; } = string.Empty;
    public string? AddressLine1 { get; init; }
    public string? AddressLine2 { get; init; }
    public string? Suburb { get; init; }
    public string? City { get; init; }
    public string? PostCode { get; init; }
    public string? RegionName { get; init; }
    public string? DistrictName { get; init; }
    public string? Notes { get; init; }
    /// <summary>
    /// IsDefault and IsActive are independent flags.
    /// </summary>
    public bool IsDefault { get; init; }
    public bool IsActive { get; init; }
    public int DisplayOrder { get; init; }
}

public sealed class CopyNotes
{
    /// <summary>
    /// Defaults to an empty array, so an unset copy has no notes rather than null.
    /// </summary>
    public IReadOnlyList<CopyNote> Notes { get; init; } = [];
}

public sealed class CopyReferenceDisability
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// Type is the DisabilityType enum, and TypeName is a separate nullable string beside it.
    /// </summary>
    public Raldalio.Core.Enums.DisabilityType Type { get; init; }
    public string? Description { get; init; }
    public int DisplayOrder { get; init; }
    public bool IsActive { get; init; }
    public string? TypeName { get; init; }
}

public sealed class CopyReferenceEthnicity
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// A plain int here, not an enum as on CopyReferenceDisability.
    /// </summary>
    public int Type { get; init; }
}

public sealed class CopyReferenceLanguage
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// A nullable ISO 639 language code.
    /// </summary>
    public string? ISO639Code { get; init; }
    public int DisplayOrder { get; init; }
    public bool IsActive { get; init; }
}

public sealed class CopyReferencePosition
{
    public int Id { get; init; }
    public string RoleName { get; init; } = string.Empty;
    /// <summary>
    /// Typed by the core AuthorityLevel enum.
    /// </summary>
    public Raldalio.Core.Enums.AuthorityLevel AuthorityLevel { get; init; }
}

public sealed class CopyReferenceRegion
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Code { get; init; } = string.Empty;
    public int DisplayOrder { get; init; }
}

public sealed class CopyReferenceTeam
{
}
