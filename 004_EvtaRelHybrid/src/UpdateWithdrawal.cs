using Velopack;

namespace EvtaRel.Hybrid;

/// <summary>
/// Whether a downloaded, unapplied update is no longer offered by the feed.
/// See <see cref="VelopackUpdateService.DownloadedVersion"/>.
/// </summary>
internal static class UpdateWithdrawal
{
    /// <summary>
    /// True when the feed offers nothing newer than the running copy, or only a version older than
    /// what is downloaded. False when the feed's newest version is the downloaded one. Null when the
    /// feed offers something newer than the download.
    /// </summary>
    public static bool? Judge(SemanticVersion? downloaded, SemanticVersion? newestOnFeed)
    {
        // A null feed version counts as withdrawn. With downloaded 2.0, a feed at 1.9 is
        // withdrawn, 2.0 gives false and 2.1 gives null.
        if (newestOnFeed is not null && !(newestOnFeed < downloaded))
        {
            if (newestOnFeed != downloaded)
                return null;
            return false;
        }
        return true;
    }
}
