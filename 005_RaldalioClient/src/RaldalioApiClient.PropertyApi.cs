/*
 * Each method is a thin wrapper over SendJsonAsync that chooses the HTTP verb, the route, an
 * optional JSON body and the failure text, and returns the decoded answer; most writes answer with
 * a PropertyWriteResultDto. Routes with an id go through At, which formats with the invariant
 * culture. Boolean query flags are spelled out as lowercase "true" or "false" rather than through
 * bool.ToString, which would give "True". The booking range drops seconds: a from of 09:30:45 is
 * sent as 09:30. CancelCarBookingAsync adds its query only when andLater is set, so the plain
 * route means this booking alone.
 */
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Enums;

namespace Raldalio.Client;

public partial class RaldalioApiClient
{
    /// <summary>Record an odometer reading for a car.</summary>
    public Task<PropertyWriteResultDto> RecordOdometerAsync(int id, RecordOdometerRequest request)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Post, At("api/property/items/{0}/odometer", id), request,
            "The reading was not saved");

    // ---------- Cars: the screen and a booking ----------

    /// <summary>Every booking between the two instants.</summary>
    public Task<List<PropertyBookingDto>> GetPropertyBookingsAsync(
        DateTime from, DateTime to)
        => SendJsonAsync<List<PropertyBookingDto>>(
            HttpMethod.Get,
            $"{"api/property/bookings"}?from={from:yyyy-MM-ddTHH:mm}&to={to:yyyy-MM-ddTHH:mm}",
            null, "Failed to read the bookings");

    /// <summary>Book a car.</summary>
    public Task<PropertyWriteResultDto> BookCarAsync(BookCarRequest request)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Post,
            "api/property/bookings",
            request,
            "The car was not booked");

    /// <summary>Change a booking.</summary>
    public Task<PropertyWriteResultDto> ChangeCarBookingAsync(
        int bookingId, BookCarRequest request)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Put,
            At("api/property/bookings/{0}", bookingId), request,
            "The booking was not changed");

    /// <summary>Pick the car up.</summary>
    public Task<PropertyWriteResultDto> PickUpCarAsync(
        int bookingId, BookingTripRequest request)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Post, At("api/property/bookings/{0}/pickup", bookingId), request,
            "The pick-up was not saved");

    /// <summary>Bring the car back.</summary>
    public Task<PropertyWriteResultDto> BringBackCarAsync(
        int bookingId, BookingTripRequest request)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Post, At("api/property/bookings/{0}/returned", bookingId), request,
            "The return was not saved");

    /// <summary>Cancel a car booking. Pass andLater to cancel everything
    /// after this one as well.</summary>
    public Task<PropertyWriteResultDto> CancelCarBookingAsync(
        int bookingId, bool andLater = false)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Post,
            At("api/property/bookings/{0}/cancel", bookingId)
                + (andLater ? "?andLater=true" : ""),
            null, "The booking was not cancelled");

    // ---------- Property: the person's card - what they hold ----------

    public Task<PropertyPersonCardDto> GetPropertyPersonCardAsync(int userId)
        => SendJsonAsync<PropertyPersonCardDto>(
            HttpMethod.Get,
            At("api/property/person/{0}", userId), null,
            "Failed to read what they hold");

    // ---------- Settings ----------

    /// <summary>The offices the property screen offers.</summary>
    public Task<List<PropertyOfficeDto>> GetPropertyOfficesAsync()
        => SendJsonAsync<List<PropertyOfficeDto>>(
            HttpMethod.Get, "api/property/offices", null,
            "Failed to read the offices");

    /// <summary>
    /// Reads the whole settings record with a GET and no body, and needs no id, so the route is
    /// passed as a literal instead of through At. The vehicle service part is written back
    /// separately by SaveVehicleServiceSettingsAsync, which sends a PUT to the sub-route
    /// api/property/settings/service.
    /// </summary>
    public Task<PropertySettingsDto> GetPropertySettingsAsync()
        => SendJsonAsync<PropertySettingsDto>(
            HttpMethod.Get, "api/property/settings", null,
            "Failed to read the property settings");

    /// <summary>Set the office flag on a place.</summary>
    public Task<PropertyWriteResultDto> SetPropertyOfficeAsync(int placeId, bool isOffice)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Put,
            At("api/property/settings/places/{0}", placeId) + "?isOffice=" + (isOffice ? "true" : "false"),
            null, "The office was not saved");

    /// <summary>Add an office.</summary>
    public Task<PropertyWriteResultDto> AddPropertyOfficeAsync(AddOfficeRequest request)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Post, "api/property/settings/offices", request,
            "The office was not added");

    /// <summary>Delete a place.</summary>
    public Task<PropertyWriteResultDto> RemovePropertyPlaceAsync(int placeId)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Delete, At("api/property/settings/places/{0}", placeId), null,
            "The place was not removed");

    /// <summary>Add a repairer.</summary>
    public Task<PropertyWriteResultDto> AddPropertyRepairerAsync(string name)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Post, "api/property/settings/repairers",
            new PropertyRepairerDto { Name = name }, "The repairer was not added");

    /// <summary>Retire or restore a repairer.</summary>
    public Task<PropertyWriteResultDto> SetPropertyRepairerActiveAsync(
        int repairerId, bool active)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Put,
            At("api/property/settings/repairers/{0}", repairerId) + "?active=" + (active ? "true" : "false"),
            null, "The repairer was not saved");

    /// <summary>Save the vehicle service settings.</summary>
    public Task<PropertyWriteResultDto> SaveVehicleServiceSettingsAsync(
        VehicleServiceSettingsDto request)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Put, "api/property/settings/service", request,
            "The vehicle service settings were not saved");

    // ---------- Tidy up ----------

    /// <summary>Read the Tidy up list.</summary>
    public Task<PropertyTidyDto> GetPropertyTidyAsync()
        => SendJsonAsync<PropertyTidyDto>(
            HttpMethod.Get, "api/property/tidy", null, "Failed to read Tidy up");

    /// <summary>Save the Tidy up choices.</summary>
    public Task<PropertyWriteResultDto> SavePropertyTidyAsync(
        PropertyTidySaveRequest request)
        => SendJsonAsync<PropertyWriteResultDto>(
            HttpMethod.Post, "api/property/tidy", request, "Tidy up was not saved");

    /// <summary>A route with its id filled in.</summary>
    private static string At(string format, int id) =>
        string.Format(System.Globalization.CultureInfo.InvariantCulture, format, id);
}
