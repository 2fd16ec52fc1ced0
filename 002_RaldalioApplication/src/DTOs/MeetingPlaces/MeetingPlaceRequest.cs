/*
 * Holds a meeting place's name, type, area, address lines, notes, default flag and coordinates;
 * unlike the read model, it carries no locks or codes.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.MeetingPlaces;

public class MeetingPlaceRequest
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// A request that leaves the type out reads as Other, not Home.
    /// </summary>
    public MeetingPlaceAddressType AddressType { get; set; } = MeetingPlaceAddressType.Other;
    public int? RegionId { get; set; }
    public int? DistrictId { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? Suburb { get; set; }
    public string? City { get; set; }
    public string? PostCode { get; set; }
    public string? Notes { get; set; }
    public bool IsDefault { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
}
