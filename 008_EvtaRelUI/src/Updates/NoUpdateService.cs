namespace EvtaRel.UI.Updates;

/// <summary>
/// The update service for a build with no deployment channel compiled
/// in: it is always disabled, and anything that would go through the
/// package manager finds nothing and does nothing.
/// </summary>
public sealed class NoUpdateService : IUpdateService
{
    /// <inheritdoc/>
    public bool IsEnabled => false;

    /// <inheritdoc/>
    public bool AppliesUpdatesAtLaunch => false;

    /// <summary>Reads the version from the running executable; for DI.</summary>
    public NoUpdateService() : this(AppVersion.Current) { }

    /// <summary>Uses <paramref name="currentVersion"/>; for tests.</summary>
    public NoUpdateService(string currentVersion) => CurrentVersion = currentVersion;

    /// <inheritdoc/>
    public string CurrentVersion { get; }

    /// <inheritdoc/>
    public DateTime? InstalledOnUtc => null;

    /// <inheritdoc/>
    public string Channel => "none";

    /// <inheritdoc/>
    public DateTime? LastCheckedUtc => null;

    /// <inheritdoc/>
    public string? AvailableVersion => null;

    /// <inheritdoc/>
    public string? JustUpdatedVersion => null;

    /// <inheritdoc/>
    public string? LastSeenVersion => null;

    /// <inheritdoc/>
    public void MarkReleaseNotesSeen(string version) { }

    /// <inheritdoc/>
    public void RecordSignedIn() { }

    /// <inheritdoc/>
    public bool ShouldShowReleaseNotes => false;

    /// <inheritdoc/>
    public Task<UpdateCheckResult> CheckAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(new UpdateCheckResult(UpdateCheckOutcome.Disabled));

    /// <inheritdoc/>
    public Task<bool> DownloadAsync(IProgress<int>? progress, CancellationToken cancellationToken = default) =>
        Task.FromResult(false);

    /// <inheritdoc/>
    public bool ApplyAndRestart() => false;

    /// <inheritdoc/>
    public Task<string?> GetReleaseNotesAsync(string version) => Task.FromResult<string?>(null);

    /// <inheritdoc/>
    public Task<(bool UpdateRequired, string Message)> CheckMinimumVersionAsync() =>
        Task.FromResult<(bool, string?)>((false, null));
}
