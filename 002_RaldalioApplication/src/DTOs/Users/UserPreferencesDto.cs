/*
 * Holds a user's display, notification and draft preferences, with a default for every setting
 * except UpdatedAt and HomeWidgets. UpdateUserPreferencesRequest mirrors the settings with every
 * field nullable, so a request can leave any of them unset. It has no UpdatedAt or HomeWidgets.
 */
using Raldalio.Application.DTOs.Dashboard;

namespace Raldalio.Application.DTOs.Users;

public class UserPreferencesDto
{
    public string Theme { get; set; } = "Calm";
    public string Language { get; set; } = "en-US";
    public string PrimaryColor { get; set; } = "#7C3AED";
    public string? AccentName { get; set; }
    public string FontScale { get; set; } = "Medium";
    public string ContrastMode { get; set; } = "Normal";
    public string FontFamily { get; set; } = "SegoeUI";
    public string NavigationMode { get; set; } = "Rail";
    public List<int> SelectedTeamIds { get; set; } = new();
    public bool AutoSaveDrafts { get; set; } = true;
    /// <summary>
    /// Measured in seconds: the default 30 means one auto-save every half minute when
    /// AutoSaveDrafts is on.
    /// </summary>
    public int DraftAutoSaveIntervalSeconds { get; set; } = 30;
    public bool EnableDesktopNotifications { get; set; } = true;
    public bool EnableNotificationSounds { get; set; } = true;
    public List<string> MutedNotificationKinds { get; set; } = new();
    public int ReminderStaleDays { get; set; } = 14;
    public bool RosterSidePanelOpen { get; set; } = true;
    /// <summary>
    /// Has no initializer, so it stays DateTime.MinValue until assigned.
    /// </summary>
    public DateTime UpdatedAt { get; set; }

    /// <summary>
    /// Unlike the other lists this one starts null, so "no widgets stored" and "an empty widget
    /// list" stay distinct.
    /// </summary>
    public List<WidgetPreferenceDto>? HomeWidgets { get; set; }
}

public class UpdateUserPreferencesRequest
{
    public string? Theme { get; set; }
    public string? Language { get; set; }
    public string? PrimaryColor { get; set; }
    public string? AccentName { get; set; }
    public string? FontScale { get; set; }
    public string? ContrastMode { get; set; }
    public string? FontFamily { get; set; }
    public string? NavigationMode { get; set; }
    /// <summary>
    /// Null here leaves the setting unset, while an empty list is a real value.
    /// </summary>
    public List<int>? SelectedTeamIds { get; set; }
    public bool? AutoSaveDrafts { get; set; }
    public int? DraftAutoSaveIntervalSeconds { get; set; }
    public bool? EnableDesktopNotifications { get; set; }
    public bool? EnableNotificationSounds { get; set; }
    public List<string>? MutedNotificationKinds { get; set; }
    public int? ReminderStaleDays { get; set; }
    public bool? RosterSidePanelOpen { get; set; }
}
