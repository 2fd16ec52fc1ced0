/*
 * Per-user preferences read and written by string key with a typed default, plus a sync step and
 * typed properties for display settings and draft auto-save.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Interfaces;

public interface IUserPreferencesService
{
    Task InitializeAsync(Guid userId);
    T? GetPreference<T>(string key, T? defaultValue = default);
    Task SetPreferenceAsync<T>(string key, T value);
    Task SyncAsync();
    void Clear();

    // Convenience properties
    FontScale FontScale { get; set; }
    bool IsHighContrastMode { get; set; }
    string? Theme { get; set; }
    string? Language { get; set; }
    List<int> SelectedTeamIds { get; set; }
    bool AutoSaveDrafts { get; set; }
    int DraftAutoSaveIntervalSeconds { get; set; }
}
