namespace EvtaRel.UI.Updates;

/// <summary>
/// Names the version of a downloaded but not yet applied update, so the banner can say which
/// version quitting restarts onto.
///
/// A downloaded version is not worth naming when it is the version already running or the version
/// that has since been withdrawn.
/// </summary>
public static class EarlierDownload
{
    /// <summary>
    /// The version <paramref name="downloaded"/> names, when it is neither the withdrawn version nor
    /// the one running; otherwise null.
    /// </summary>
    public static string? ReadyVersion(
        string? downloaded,
        string? withdrawn,
        string running)
    {
        // Comparison ignores case, so "1.2.0-RC" and "1.2.0-rc" count as the same version; a blank
        // download always gives null.
        if (!string.IsNullOrWhiteSpace(downloaded) &&
            !string.Equals(downloaded, withdrawn, StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(downloaded, running, StringComparison.OrdinalIgnoreCase))
            return downloaded;

        return null;
    }

    /// <summary>
    /// The banner's reader: null when updates are disabled, nothing is ready, or reading fails.
    /// </summary>
    public static async Task<string?> ReadyVersionAsync(IUpdateService updates)
    {
        // Any exception from the service is turned into null, so the banner simply says nothing
        // rather than failing.
        try
        {
            // The reads may touch the disk, so they run off the caller's thread.
            if (!updates.IsEnabled) return null;

            return await Task.Run(() => ReadyVersion(
                updates.DownloadedVersion, updates.WithdrawnVersion, updates.CurrentVersion)
            ).ConfigureAwait(false);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
