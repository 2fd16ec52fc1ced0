/*
 * Immutable record of one address: street, suburb, city, postcode, optional coordinates, region
 * and district.
 */
namespace Raldalio.Application.DTOs.Geocoding;
public record AddressDetailsDto(
    decimal? Latitude,
    decimal? Longitude,
    string AddressLine1,
    string Suburb,
    string City,
    string PostCode,
    string? Region = null,
    string? District = null);
