namespace Raldalio.Application.DTOs.Offline;

/// <summary>UpdateOfflineSettingsRequest.cs.</summary>
public sealed record UpdateOfflineSettingsRequest(
    int? RecordsHours = null, int? KitHours = null, int? NotesMonths = null,
    int? JournalDays = null, int? PeopleCap = null, int? PicksCap = null,
    int? RecentCap = null, int? NamedLeaseHours = null,
    int? PrivacyOfficerUserId = null, bool ClearPrivacyOfficer = false, int? PhoneLeaseHours = null);
