using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid;

/// <summary>
/// What each update check needs to remember from the one before: which version's notes this
/// installation last showed, the one it last signed in under, when it last checked, when an
/// installer was last handed over and for which version, which version was last seen
/// withdrawn, and when a wait on held work began and under which version.
/// </summary>
public sealed class InstallRecord
{
    private readonly string _filePath;

    /// <summary>The file this record was written to before the data folder got its own name:
    /// read once, carried across and removed.</summary>
    private readonly string? _legacyFilePath;

    private readonly ILogger _logger;
    private State? _state;
    private readonly Lock _gate = new();

    /// <summary>The record of this copy, in its data folder, carried across from the former folder.</summary>
    public InstallRecord(ILogger logger)
        : this(logger, Path.Combine(LocalDataFolder.Root, FileName),
            LocalDataFolder.LegacyRoot is { } legacy ? Path.Combine(legacy, FileName) : null)
    {
    }

    internal const string FileName = "install-record.json";

    /// <summary>
    /// legacyFilePath may be null when there is no older location to carry across.
    /// </summary>
    public InstallRecord(ILogger logger, string filePath, string? legacyFilePath)
    {
        _logger = logger;
        _filePath = filePath;
        _legacyFilePath = legacyFilePath;
    }

    /// <summary>The version this installation last signed in under. Null when this is a fresh
    /// installation's first read.</summary>
    public string? LastSeenVersion { get { lock (_gate) return Load().LastSeenVersion; } }

    /// <summary>The version whose notes this installation has already shown. A re-sign-in under
    /// the same version does not reopen the notes; a new version's first sign-in does.</summary>
    public string? NotesSeenForVersion { get { lock (_gate) return Load().NotesSeenForVersion; } }

    /// <summary>When this installation last checked for updates. Null when never.</summary>
    public DateTime? LastCheckedUtc { get { lock (_gate) return Load().LastCheckedUtc; } }

    /// <summary>When this installation last handed an installer to the host, and which version,
    /// so the next check does not hand it over again while the host is still fetching or
    /// running it. Null when never.</summary>
    public (string Version, DateTime WhenUtc)? LastApplyAttempt
    {
        get
        {
            lock (_gate)
            {
                var s = Load();
                // Only a pair with both parts is returned, so a half-written attempt reads as
                // none.
                return s.ApplyAttemptVersion is { } version && s.ApplyAttemptUtc is { } when
                    ? (version, when) : null;
            }
        }
    }

    /// <summary>The version this machine last saw withdrawn. Null when never.</summary>
    public string? WithdrawnVersion { get { lock (_gate) return Load().WithdrawnVersion; } }

    /// <summary>Remember that this machine has seen <paramref name="version"/> withdrawn.</summary>
    public void RecordWithdrawn(string version)
    {
        lock (_gate)
        {
            var state = Load();
            if (state.WithdrawnVersion == version) return;
            state.WithdrawnVersion = version;
            Save();
        }
    }

    /// <summary>
    /// When a wait on held work began under <paramref name="runningVersion"/>, kept across
    /// restarts. Null once no wait is running, or when it was recorded under another version.
    /// </summary>
    public DateTime? HeldWorkWaitSince(string runningVersion)
    {
        lock (_gate)
        {
            var state = Load();
            // The version matches without regard to case, unlike the other version checks here,
            // which compare exactly.
            return string.Equals(state.HeldWorkWaitVersion, runningVersion, StringComparison.OrdinalIgnoreCase)
                ? state.HeldWorkWaitSinceUtc : null;
        }
    }

    /// <summary>
    /// Record the instant a wait on held work began under <paramref name="runningVersion"/>
    /// (<c>null</c> clears it).
    /// </summary>
    public void RecordHeldWorkWait(DateTime? sinceUtc, string runningVersion)
    {
        lock (_gate)
        {
            var state = Load();
            // Clearing also clears the version, so a cleared wait matches no running version.
            var version = sinceUtc is null ? null : runningVersion;
            if (state.HeldWorkWaitSinceUtc == sinceUtc && state.HeldWorkWaitVersion == version) return;
            state.HeldWorkWaitSinceUtc = sinceUtc;
            state.HeldWorkWaitVersion = version;
            Save();
        }
    }

    /// <summary>Record that an installer was just given to the host for <paramref name="version"/>.</summary>
    public void RecordApplyAttempt(string version)
    {
        lock (_gate)
        {
            var state = Load();
            state.ApplyAttemptVersion = version;
            state.ApplyAttemptUtc = DateTime.UtcNow;
            Save();
        }
    }

    /// <summary>
    /// When this installation first ran <paramref name="currentVersion"/>: recorded on the first
    /// call under that version, kept separate from the sign-in record.
    /// </summary>
    public DateTime? InstalledOnUtc(string currentVersion)
    {
        lock (_gate)
        {
            var state = Load();
            // A change of version restarts the date, so this is the first run of that version, not
            // of the installation.
            if (state.FirstSeenVersion == currentVersion) return state.FirstSeenUtc;
            state.FirstSeenVersion = currentVersion;
            state.FirstSeenUtc = DateTime.UtcNow;
            Save();
            return state.FirstSeenUtc;
        }
    }

    /// <summary>Loads the record without anything else to record, carrying a legacy copy across
    /// to the data folder.</summary>
    public void CarryAcross() { lock (_gate) _ = Load(); }

    /// <summary>Remember that this machine has just checked.</summary>
    public void RecordCheck()
    {
        lock (_gate)
        {
            // Writes are attempted and a failed one is logged, not thrown, so the value stays in
            // memory for this process only.
            Load().LastCheckedUtc = DateTime.UtcNow;
            Save();
        }
    }

    /// <summary>Remember that this installation's notes for <paramref name="version"/> have been
    /// shown, and that this installation is on that version.</summary>
    public void RecordNotesSeen(string version)
    {
        lock (_gate)
        {
            var state = Load();
            state.NotesSeenForVersion = version;
            state.LastSeenVersion = version;
            Save();
        }
    }

    /// <summary>
    /// Remember that this installation signed in under <paramref name="version"/>, without
    /// otherwise disturbing the notes-seen record.
    /// </summary>
    public void RecordSignedIn(string version)
    {
        lock (_gate)
        {
            var state = Load();
            if (state.LastSeenVersion == version) return;
            state.LastSeenVersion = version;
            Save();
        }
    }

    private State Load()
    {
        // The state is read from disk only once; later changes to the file by another process are
        // not seen.
        if (_state is not null) return _state;
        try
        {
            var hasLegacy = _legacyFilePath is not null && File.Exists(_legacyFilePath);
            // Whichever file was written later wins, so a legacy file left behind by an older copy
            // still in use is not overwritten by a stale new one.
            var legacyIsNewer = hasLegacy
                && (!File.Exists(_filePath)
                    || File.GetLastWriteTimeUtc(_legacyFilePath!) > File.GetLastWriteTimeUtc(_filePath));
            var source = legacyIsNewer ? _legacyFilePath! : _filePath;
            if (File.Exists(source))
                _state = JsonSerializer.Deserialize<State>(File.ReadAllText(source));
            if (!hasLegacy) return _state ?? (_state = new State());
            // The legacy file is dropped only once the record has been written to its new home.
            _state ??= new State();
            // If the save fails, the legacy file stays and the same choice is made on the next
            // start.
            if (TrySave()) File.Delete(_legacyFilePath!);
        }
        catch (Exception ex) { _logger.LogWarning(ex, "Could not read the install record; starting a fresh one"); }
        // A file that cannot be parsed yields a fresh, empty record, and the next save writes over
        // the old file.
        return _state ?? (_state = new State());
    }

    private void Save() => TrySave();

    private bool TrySave()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            DurableFile.WriteAllText(_filePath, JsonSerializer.Serialize(_state, new JsonSerializerOptions { WriteIndented = true }));
            return true;
        }
        catch (Exception ex) { _logger.LogWarning(ex, "Could not write the install record"); return false; }
    }

    private sealed class State
    {
        public string? LastSeenVersion { get; set; }
        public string? NotesSeenForVersion { get; set; }
        public DateTime? LastCheckedUtc { get; set; }
        public DateTime? FirstSeenUtc { get; set; }
        public string? FirstSeenVersion { get; set; }
        public string? ApplyAttemptVersion { get; set; }
        public DateTime? ApplyAttemptUtc { get; set; }
        public string? WithdrawnVersion { get; set; }
        public DateTime? HeldWorkWaitSinceUtc { get; set; }
        public string? HeldWorkWaitVersion { get; set; }
    }
}
