namespace Raldalio.Application.DTOs.Offline;

/// <summary>OfflineSettingsDto.cs.</summary>
public sealed record OfflineSettingsDto(
    int RecordsHours, int KitHours, int NotesMonths, int JournalDays, int PeopleCap,
    int PicksCap, int RecentCap, int NamedLeaseHours, int? PrivacyOfficerUserId, string? PrivacyOfficerName,
    DateTime? ChangedAt, int PhoneLeaseHours = 72);
