using System.Security.Cryptography;
using System.Text;
using Raldalio.Client.Offline;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

// The index of the accounts enrolled for offline use on this computer, kept in a single file that
// is protected with DPAPI for the current Windows user, as the held-work list is.

public sealed class DpapiOfflineEnrolmentIndex : IOfflineEnrolmentIndex
{
    internal const string FileName = "enrolments.bin";

    // ERROR_INVALID_DATA as an HRESULT: what DPAPI reports for data it can never open.
    private const int InvalidData = -2147024883;

    private static readonly byte[] Header = "INXE1D"u8.ToArray();

    /// <summary>Part of the protection key material: changing it strands every file written with the old one.</summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("EvtaRel.Offline.Enrolments.v1");

    internal static readonly TimeSpan LockWait = TimeSpan.FromSeconds(10);

    private readonly ILogger<DpapiOfflineEnrolmentIndex> _logger;
    private readonly string _root;
    private readonly string _lockName;

    public DpapiOfflineEnrolmentIndex(ILogger<DpapiOfflineEnrolmentIndex> logger)
        : this(logger, LocalDataFolder.Root, "Local\\EvtaRel.Offline.enrolments")
    {
    }

    internal DpapiOfflineEnrolmentIndex(ILogger<DpapiOfflineEnrolmentIndex> logger, string root, string lockName)
    {
        _logger = logger;
        _root = root;
        _lockName = lockName;
    }

    private string IndexPath => Path.Combine(_root, FileName);

    public Task<OfflineIndexRead> ReadAsync(CancellationToken cancellationToken = default) => Task.Run(() =>
    {
        var (outcome, body) = Load();
        return outcome switch
        {
            OfflineReadOutcome.Found => OfflineIndexRead.Of(body!.Accounts.Select(entry => entry.ToAccount()).ToList()),
            OfflineReadOutcome.Absent => OfflineIndexRead.None,
            _ => OfflineIndexRead.Failed("The index of offline enrolments could not be read."),
        };
    }, cancellationToken);

    public Task<OfflineWrite> AddAsync(OfflineAccount account, CancellationToken cancellationToken = default)
        => ChangeAsync(body => body.With(account), cancellationToken);

    public Task<OfflineWrite> RemoveAsync(OfflineAccount account, CancellationToken cancellationToken = default)
        => ChangeAsync(body => body.Without(account), cancellationToken);

    /// <summary>Read, changed and written under a lock every process on the machine takes, so no two writers lose each other's account.</summary>
    private Task<OfflineWrite> ChangeAsync(Func<OfflineEnrolmentIndexBody, OfflineEnrolmentIndexBody> change, CancellationToken cancellationToken) => Task.Run(() =>
    {
        var written = OfflineWrite.NotKept("The index of offline enrolments is in use; try again.");
        HostLocks.TryRun(_lockName, LockWait, () =>
        {
            var (outcome, body) = Load();
            // A file that cannot be read now is left as it is rather than overwritten.
            if (outcome == OfflineReadOutcome.Failed)
            {
                written = OfflineWrite.NotKept("The index of offline enrolments could not be read.");
                return;
            }
            try
            {
                var sealedBytes = ProtectedData.Protect(
                    OfflineEnrolmentIndexFormat.Write(change(body ?? new OfflineEnrolmentIndexBody())), Entropy, DataProtectionScope.CurrentUser);
                Directory.CreateDirectory(_root);
                DurableFile.WriteAllBytes(IndexPath, [.. Header, .. sealedBytes]);
                written = OfflineWrite.Done;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or CryptographicException)
            {
                _logger.LogWarning("The index of offline enrolments was not kept ({Exception})", e.GetType().Name);
                written = OfflineWrite.NotKept("The index of offline enrolments could not be written.");
            }
        });
        return written;
    }, cancellationToken);

    /// <summary>
    /// Absent for no file, or one that can never be opened here (another user's, another
    /// computer's, or not this file at all); Failed for one that cannot be read just now, or
    /// whose opened body is not an index this build can read.
    /// </summary>
    private (OfflineReadOutcome, OfflineEnrolmentIndexBody?) Load()
    {
        byte[] stored;
        try
        {
            if (!File.Exists(IndexPath)) return (OfflineReadOutcome.Absent, null);
            stored = File.ReadAllBytes(IndexPath);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _logger.LogInformation("The index of offline enrolments could not be read now ({Exception})", e.GetType().Name);
            return (OfflineReadOutcome.Failed, null);
        }
        if (!stored.AsSpan().StartsWith(Header)) return (OfflineReadOutcome.Absent, null);

        byte[] bytes;
        try
        {
            bytes = ProtectedData.Unprotect(stored[Header.Length..], Entropy, DataProtectionScope.CurrentUser);
        }
        catch (CryptographicException e) when (e.HResult == InvalidData || stored.Length == Header.Length)
        {
            return (OfflineReadOutcome.Absent, null);
        }
        catch (CryptographicException e)
        {
            _logger.LogInformation("The index of offline enrolments could not be opened now (0x{Result:X8})", e.HResult);
            return (OfflineReadOutcome.Failed, null);
        }
        return OfflineEnrolmentIndexFormat.Read(bytes);
    }
}
