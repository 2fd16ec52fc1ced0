/*
 * Pairs display text for an address with a latitude and longitude that may be null.
 */
namespace Raldalio.Application.DTOs.Geocoding;

public record AddressSuggestionDto(
    string DisplayAddress,
    decimal? Latitude,
    decimal? Longitude
);
