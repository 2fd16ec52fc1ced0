/*
 * Declares the asynchronous contract for tracked property: the property centre, item search and
 * detail, issuing and returning items, car bookings with pick-up and bring-back, a per-person
 * card, office, repairer and service settings, and an admin tidy view. Every write method returns
 * a PropertyWriteResultDto, so callers read one result shape after any change.
 */
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.Search;

namespace Raldalio.Application.Interfaces;

public interface IPropertyService
{
    // ----- the centre + items -----
    Task<PropertyCentreDto> GetCentreAsync();
    Task<List<PropertySearchHitDto>> SearchAsync(string term, int take);
    Task<PropertyItemDetailDto> GetItemAsync(int id);
    Task<PropertyWriteResultDto> IssueAsync(IssuePropertyRequest request);
    Task<PropertyWriteResultDto> ReturnAsync(ReturnPropertyRequest request);
    Task<PropertyWriteResultDto> ReturnAllAsync(ReturnAllPropertyRequest request);
    Task<PropertyWriteResultDto> AddItemAsync(AddPropertyItemRequest request);
    Task<PropertyWriteResultDto> EditItemAsync(int id, EditPropertyItemRequest request);
    Task<PropertyWriteResultDto> EditKindAsync(int kindId, EditPropertyKindRequest request);
    Task<PropertyWriteResultDto> StatusAsync(int id, PropertyStatusRequest request);
    Task<PropertyWriteResultDto> AddNoteAsync(int id, AddPropertyNoteRequest request);
    Task<PropertyWriteResultDto> RecordServiceAsync(int id, RecordServiceRequest request);
    Task<PropertyWriteResultDto> RecordOdometerAsync(int id, RecordOdometerRequest request);

    // ----- bookings --------------------------------------------------
    Task<List<PropertyBookingDto>> GetBookingsAsync(DateTime from, DateTime to);
    Task<PropertyWriteResultDto> BookAsync(BookCarRequest request);
    /// <summary>
    /// Takes the same BookCarRequest as BookAsync, addressed by the existing booking's id.
    /// </summary>
    Task<PropertyWriteResultDto> ChangeBookingAsync(int bookingId, BookCarRequest request);
    /// <summary>
    /// Pick-up and bring-back share BookingTripRequest and both address a booking id, not an item
    /// id.
    /// </summary>
    Task<PropertyWriteResultDto> PickUpAsync(int bookingId, BookingTripRequest request);
    Task<PropertyWriteResultDto> BringBackAsync(int bookingId, BookingTripRequest request);
    /// <summary>
    /// andLater defaults to false, so a caller that omits it passes false.
    /// </summary>
    Task<PropertyWriteResultDto> CancelBookingAsync(int bookingId, bool andLater = false);

    // ----- the person card --------------------------------------------
    Task<PropertyPersonCardDto> GetPersonCardAsync(int userId);

    // ----- settings ----------------------------------------------------
    Task<List<PropertyOfficeDto>> GetOfficesAsync();
    Task<PropertySettingsDto> GetSettingsAsync();
    /// <summary>
    /// One call with a flag both marks and unmarks a place as an office; adding and removing places
    /// are separate calls.
    /// </summary>
    Task<PropertyWriteResultDto> SetOfficeAsync(int placeId, bool isOffice);
    Task<PropertyWriteResultDto> AddOfficeAsync(AddOfficeRequest request);
    Task<PropertyWriteResultDto> RemovePlaceAsync(int placeId);
    Task<PropertyWriteResultDto> AddRepairerAsync(string name);
    /// <summary>
    /// Repairers are added by name alone, then switched on or off by id.
    /// </summary>
    Task<PropertyWriteResultDto> SetRepairerActiveAsync(int repairerId, bool active);
    Task<PropertyWriteResultDto> SaveServiceSettingsAsync(VehicleServiceSettingsDto request);

    // ----- tidy (admin-only triage) ----------------------------------
    Task<PropertyTidyDto> GetTidyAsync();
    Task<PropertyWriteResultDto> SaveTidyAsync(PropertyTidySaveRequest request);
}
