namespace EvtaRel.UI.Updates;

public interface IUpdateService
{
    bool IsEnabled { get; }

    /// <summary>
    /// Whether a downloaded update is applied when the application next starts.
    /// </summary>
    bool AppliesUpdatesAtLaunch { get; }

    string CurrentVersion { get; }
    DateTime? InstalledOnUtc { get; }
    string Channel { get; }
    DateTime? LastCheckedUtc { get; }
    string? AvailableVersion { get; }
    string? JustUpdatedVersion { get; }
    string? LastSeenVersion { get; }

    void MarkReleaseNotesSeen(string version);

    /// <summary>
    /// Records that a user has signed in on this device.
    /// </summary>
    void RecordSignedIn();

    bool ShouldShowReleaseNotes { get; }

    Task<UpdateCheckResult> CheckAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Downloads the update on offer, reporting progress; returns whether it succeeded.
    /// </summary>
    Task<bool> DownloadAsync(
        IProgress<int>? progress,
        CancellationToken cancellationToken = default);

    bool ApplyAndRestart();

    Task<string?> GetReleaseNotesAsync(string version);
    Task<(bool UpdateRequired, string Message)> CheckMinimumVersionAsync();

    /// <summary>
    /// The members with bodies give older implementations working defaults: restart arguments are
    /// ignored, apply on quit is refused and launch apply is allowed.
    /// </summary>
    public bool ApplyAndRestart(IReadOnlyList<string> restartArgs) => ApplyAndRestart();
    public bool ApplyOnQuit(string version) => false;
    public bool MayApplyAtLaunch(string version) => true;
    /// <summary>
    /// Defaults to false, so an implementation that cannot tell reports no other copies running.
    /// </summary>
    public bool OtherCopiesOpen => false;

    /// <summary>
    /// The version of an update downloaded but not yet applied, or null.
    /// </summary>
    string? DownloadedVersion => null;

    /// <summary>
    /// The version, if any, that has been withdrawn, so the banner's reading of
    /// <see cref="DownloadedVersion"/> can refuse it.
    /// </summary>
    string? WithdrawnVersion => null;

    /// <summary>
    /// When a wait held for work in progress began on this channel, or null when none is recorded.
    /// </summary>
    DateTime? HeldWorkWaitSinceUtc => null;

    /// <summary>
    /// Records when a wait held for work in progress began, for the channel <see cref="Channel"/>
    /// names.
    /// </summary>
    void RecordHeldWorkWait(DateTime? sinceUtc)
    {
    }
}
