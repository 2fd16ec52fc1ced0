using Raldalio.Application.DTOs.MeetingPlaces;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// User-saved meeting places. A place becomes the default when Make home is on and the user's current
/// default is unused; Make home off never clears a default.
/// </summary>
public interface IMeetingPlaceService
{
    /// <summary>
    /// Display block for one user's own places — manager-assigned global ones show the same through
    /// <see cref="GetGlobalMeetingPlacesAsync"/>, their own default flagged here too (the allocation says so).
    /// User-from-claims only; never a userId parameter from a browser.
    /// </summary>
    Task<List<MeetingPlaceDto>> GetMeetingPlacesAsync(int userId);

    /// <summary>
    /// The manager's global meeting places: one block every signed-in person pick from
    /// and gets defaulted by.
    /// </summary>
    Task<List<MeetingPlaceDto>> GetGlobalMeetingPlacesAsync();

    /// <summary>
    /// Create a global meeting place — manager-only at the endpoint. Validates the reject set on
    /// every text field; stamps LastUpdated + LastUpdatedById.
    /// </summary>
    Task<int> CreateGlobalMeetingPlaceAsync(MeetingPlaceRequest request);

    /// <summary>
    /// One place (own or global) by id. Null when missing — the endpoint layer distinguishes 404 from 403.
    /// </summary>
    Task<MeetingPlaceDto?> GetMeetingPlaceAsync(int id);

    /// <summary>
    /// Create a place. When <see cref="MeetingPlaceRequest.IsDefault"/> is true the user's current default (if any) is
    /// cleared first; when false the new place stays non-default or becomes default only if no default exists yet.
    /// </summary>
    Task<int> CreateMeetingPlaceAsync(int userId, MeetingPlaceRequest request);

    /// <summary>Update a place the user owns.</summary>
    Task UpdateMeetingPlaceAsync(int id, MeetingPlaceRequest request);

    /// <summary>
    /// Delete a place the user owns — definitive, no recycle bin, and FKs do not cascade. In one transaction:
    /// each dependent's recorded string is read first, THEN every dependent is released one by one,
    /// then the row is removed.
    /// </summary>
    Task DeleteMeetingPlaceAsync(int id);

    /// <summary>
    /// Reconciliation release: the store reads its held references the mail dependents' way and then
    /// calls here. Order: check <paramref name="newHomeId"/> resolves, then gate on <c>IsDefault</c> and
    /// either refuse WithdrawTheDefault, or stamp the successor in one transaction. Wrong-tenant ids fail the
    /// same way as missing (44).
    /// </summary>
    Task ReplaceHomeAsync(int deleteId, int newHomeId);
}
