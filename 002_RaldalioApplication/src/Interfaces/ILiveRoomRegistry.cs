namespace Raldalio.Application.Interfaces;

/// <summary>
/// Which tenant and proceeding a live room code belongs to. The hub learns the tenant so broadcasts can
/// target the meeting group; the meetings land does not know it, because the code is how it finds the
/// meeting (the public-records rule — no managed route to a tenant).
/// </summary>
public interface ILiveRoomRegistry
{
    /// <summary>Remember a code → proceeding.</summary>
    void Register(string roomCode, Guid tenantId, int meetingId);

    /// <summary>Drop a code — called when its proceeding ends, so a finished room has nowhere to land.</summary>
    void Forget(string roomCode);

    /// <summary>True when the code was registered, with where it points.</summary>
    bool TryGet(string roomCode, out Guid tenantId, out int meetingId);
}
