namespace Raldalio.Client.Meetings;

/// <summary>
/// Who "Put them on the roster" places: only these people when the list is given, everyone clear
/// when no body is sent. (Declared here, beside its one sender, since the 002 name
/// <c>MeetingPlaceRequest</c> of DTOs.MeetingPlaces is an address.)
/// </summary>
public sealed class MeetingPlaceRequest
{
    public List<int> UserIds { get; set; } = new();
}
