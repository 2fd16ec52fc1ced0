/*
 * Contract for recording user activity: screen views, moves between screens with an optional
 * duration in milliseconds, named actions with optional details, searches with their result
 * counts, and errors. It can also take a whole TrackActivityRequest. Each call returns a Task.
 */
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Activity;

namespace Raldalio.Application.Interfaces;

/// <summary>Track user activity server-side</summary>
public interface IActivityTracker
{
    Task TrackScreenViewAsync(string screenName);
    Task TrackNavigationAsync(string screen, string previousScreen, int? durationMs);
    Task TrackActionAsync(string screen, string actionName, object details = null);
    Task TrackSearchAsync(string screen, string searchTerm, int resultCount);
    Task TrackErrorAsync(string screen, string action, string errorMessage);
    Task TrackActivityAsync(TrackActivityRequest request);
}
