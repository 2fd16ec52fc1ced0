namespace Raldalio.Client.Offline.Reading;

/// <summary>The offline copy read values its users name.</summary>
public enum OfflineCopyRead
{
    People,
    Person,
    RecordAccess,
    Notes,
    MeetingPlaces,
    Plan,
    Permissions,
    Regions,
    Languages,
    Ethnicities,
    Positions,
    Disabilities,
    Look,
    LockMinutes,
}
