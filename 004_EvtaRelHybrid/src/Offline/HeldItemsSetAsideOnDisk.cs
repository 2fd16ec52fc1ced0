/*
 * Lists when held offline work was set aside for one account. It walks the account's quarantine
 * folder under the data root, the same folder the key store moves unreadable key files into, and
 * answers the sorted times of the files whose names HeldSetAsideNames accepts.
 */
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

/// <summary>Held offline work(<c>IHeldItemsSetAside</c>): the account's own quarantine folder, walked against the held entries' shared name shape.</summary>
public sealed class HeldItemsSetAsideOnDisk : IHeldItemsSetAside
{
    private readonly ILogger<HeldItemsSetAsideOnDisk> _logger;
    private readonly string _root;

    public HeldItemsSetAsideOnDisk(ILogger<HeldItemsSetAsideOnDisk> logger)
        : this(logger, LocalDataFolder.Root) { }

    internal HeldItemsSetAsideOnDisk(ILogger<HeldItemsSetAsideOnDisk> logger, string root)
    {
        _logger = logger;
        // The root is made absolute once, so each later listing resolves against the same folder.
        _root = Path.GetFullPath(root);
    }

    public Task<HeldSetAsideRead> ListAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // An incomplete account answers NotRead without touching the drive.
        if (!account.IsComplete)
        {
            return Task.FromResult(HeldSetAsideRead.NotRead);
        }

        return Task.Run(() =>
        {
            string folder = Path.Combine(_root, "quarantine/".TrimEnd('/'), account.Folder);
            try
            {
                if (!Directory.Exists(folder))
                {
                    // A missing folder means nothing was ever set aside, unlike NotRead.
                    return HeldSetAsideRead.None;
                }

                List<DateTime> times = [];
                DateTime moved = default;
                foreach (string path in Directory.EnumerateFiles(folder))
                {
                    // Files whose names TryItem rejects add no time.
                    if (HeldSetAsideNames.TryItem(Path.GetFileName(path), out moved))
                    {
                        times.Add(moved);
                    }
                }

                // Ascending, so the earliest set-aside comes first.
                times.Sort();
                return new HeldSetAsideRead(true, times);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
            {
                // Any failure here answers NotRead rather than throwing.
                _logger.LogWarning("Held work set aside could not be listed ({Exception})", ex.GetType().Name);
                return HeldSetAsideRead.NotRead;
            }
        }, cancellationToken);
    }
}
