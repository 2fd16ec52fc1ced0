namespace Raldalio.Application.Interfaces;

/// <summary>
/// Whether a place is the staff person's own or sits in place-scope. The
/// real implementation reads PlacesOfCurrentUserAsync(); a parked endpoint is not
/// wired to a tenant context, so its tests hand in a stand-in. Mirrors
/// PlanAssessmentService's PlaceReach and records' IAttendancePlaceReach -- one
/// place for the answer, several holders of it.
/// </summary>
public interface IPlaceReach
{
    /// <summary>
    /// True when the place is the staff person's own or falls within their place-scope; false
    /// otherwise.
    /// </summary>
    Task<bool> ReachesPlaceAsync(int placeId);
}
