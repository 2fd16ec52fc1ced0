using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.MeetingPlaces;

/// <summary>A meeting place as the screens read it.</summary>
public class MeetingPlaceDto
{
    /// <summary>
    /// Null when the place belongs to no single user.
    /// </summary>
    public int Id { get; set; }
    public int? UserId { get; set; }

    public MeetingPlaceAddressType AddressType { get; set; }
    /// <summary>
    /// Derived from AddressType on every read, so it can never disagree with the stored type.
    /// </summary>
    public bool IsHome => AddressType == MeetingPlaceAddressType.Home;
    /// <summary>
    /// Any type other than Home or Work reads "Other", including values added to the enum later.
    /// </summary>
    public string TypeLabel => AddressType switch
    {
        MeetingPlaceAddressType.Home => "Home",
        MeetingPlaceAddressType.Work => "Work",
        _ => "Other",
    };

    /// <summary>Region and district — where this place is. Null where it was never said.</summary>
    public int? RegionId { get; set; }
    /// <summary>
    /// The names ride alongside the ids for display; nothing here keeps them in step with RegionId
    /// and DistrictId.
    /// </summary>
    public string? RegionName { get; set; }
    public int? DistrictId { get; set; }
    public string? DistrictName { get; set; }
    /// <summary>Region and district read together, as "Region — District".</summary>
    public string AreaLabel =>
        string.IsNullOrWhiteSpace(RegionName) && string.IsNullOrWhiteSpace(DistrictName)
            ? string.Empty
            : RegionName + (string.IsNullOrWhiteSpace(DistrictName) ? "" : " — " + DistrictName);

    /// <summary>The place's own name, or its type where the name is blank or only repeats the address.</summary>
    public string DisplayTitle
    {
        get
        {
            // A null Name is treated as blank, so a place with no name falls back to its type
            // label.
            var name = (Name ?? string.Empty).Trim();
            // Compared case-insensitively after trimming, so "12 high st" against "12 High St"
            // still counts as a repeat.
            return name.Length > 0 && !string.Equals(name, DisplayAddress.Trim(), StringComparison.OrdinalIgnoreCase)
                ? name
                : TypeLabel;
        }
    }

    public string Name { get; set; } = string.Empty;

    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? Suburb { get; set; }
    public string? City { get; set; }
    public string? PostCode { get; set; }
    public string? Notes { get; set; }

    public bool IsDefault { get; set; }
    public bool IsActive { get; set; }
    public int DisplayOrder { get; set; }

    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }

    /// <summary>
    /// The place's locks and codes. Not carried offline —
    /// <see cref="Raldalio.Core.Offline.Copy.NeverOfflineAttribute"/> keeps them off offline copies.
    /// </summary>
    [Raldalio.Core.Offline.Copy.NeverOffline]
    public List<MeetingPlaceAccessCodeDto> AccessCodes { get; set; } = new();

    /// <summary>
    /// Kept off offline copies alongside the codes, so the lock state cannot travel without them.
    /// </summary>
    [Raldalio.Core.Offline.Copy.NeverOffline]
    public bool AccessCodesLocked { get; set; }

    /// <summary>
    /// AddressLine2 and PostCode are left out; only line one, suburb and city make up this text.
    /// </summary>
    public string DisplayAddress
    {
        get
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(AddressLine1)) parts.Add(AddressLine1);
            if (!string.IsNullOrWhiteSpace(Suburb)) parts.Add(Suburb);
            if (!string.IsNullOrWhiteSpace(City)) parts.Add(City);
            // With all three parts blank this returns the literal "No address", and
            // ShowAddressSeparately tests for that exact string.
            return parts.Count > 0 ? string.Join(", ", parts) : "No address";
        }
    }

    /// <summary>
    /// False when there is no address or when the title already reads as the address, so the same
    /// text is never shown twice.
    /// </summary>
    public bool ShowAddressSeparately =>
        DisplayAddress != "No address" &&
        !string.Equals(DisplayTitle.Trim(), (DisplayAddress ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
}
