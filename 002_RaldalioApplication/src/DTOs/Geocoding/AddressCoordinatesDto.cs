/*
 * Holds a position as a latitude and longitude, either of which may be null.
 */
namespace Raldalio.Application.DTOs.Geocoding;

public record AddressCoordinatesDto(
    decimal? Latitude,
    decimal? Longitude
);
