namespace Raldalio.Application.DTOs.Offline.Copy;

public sealed class CopyJournals
{
}

public sealed class CopyMeetingPlace
{
    public int Id { get; init; }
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
    public bool IsDefault { get; init; }
    public bool IsActive { get; init; }
    public int DisplayOrder { get; init; }
}

public sealed class CopyNotes
{
}

public sealed class CopyReferenceDisability
{
}

public sealed class CopyReferenceEthnicity
{
}

public sealed class CopyReferenceLanguage
{
}

public sealed class CopyReferencePosition
{
}

public sealed class CopyReferenceRegion
{
}

public sealed class CopyReferenceTeam
{
}
