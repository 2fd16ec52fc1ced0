using System.Security.Cryptography;
using System.Text;
using Raldalio.Client.Offline;
using EvtaRel.UI.Services.Offline;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

// The list of accounts whose work is held on this computer, kept in a single file that is
// protected with DPAPI for the current Windows user.

public sealed partial class DpapiHeldWorkAccounts : IHeldWorkAccounts
{
    internal const string FileName = "held-accounts.bin";

    // ERROR_INVALID_DATA as an HRESULT: what DPAPI reports for data it can never open.
    private const int InvalidData = -2147024883;


    private readonly ILogger<DpapiHeldWorkAccounts> _logger;
    private readonly string _root;
    private readonly string _lockPrefix;

    public DpapiHeldWorkAccounts(ILogger<DpapiHeldWorkAccounts> logger)
        : this(logger, LocalDataFolder.Root, "Local\\EvtaRel.Offline.")
    {
    }
    internal DpapiHeldWorkAccounts(ILogger<DpapiHeldWorkAccounts> logger, string root, string lockPrefix)
    {
        _logger = logger;
        _root = root;
        _lockPrefix = lockPrefix;
    }

    private string ListPath => Path.Combine(_root, FileName);

    public Task<IReadOnlyList<OfflineAccount>> ListAsync(CancellationToken cancellationToken = default)
    {
        return Task.Run<IReadOnlyList<OfflineAccount>>(() =>
        {
            try
            {
                var (loaded, body) = Load();
                // Absent, unreadable and never-openable files all list as empty.
                if (loaded != LoadOutcome.Found) return Array.Empty<OfflineAccount>();
                var accounts = new List<OfflineAccount>();
                accounts.AddRange(body!.Accounts.Select(entry => entry.ToAccount()));
                return accounts.AsReadOnly();
            }
            catch (Exception e)
            {
                // Only the kind of failure is logged, so no text of the exception can surface.
                _logger.LogWarning("The list of accounts with held work failed unexpectedly ({Exception})", e.GetType().Name);
                return Array.Empty<OfflineAccount>();
            }
        }, cancellationToken);
    }

    /// <summary><see cref="HostLocks"/>-serialised against any other process running on the machine. Without the lock two processes
    /// reading the same absent file could both write a list with only themselves; with the lock the second always reads
    /// the first's version and adds to it.
    ///
    /// Read before the lock, because an account that is already held is the common case and there is nothing
    /// to add - without the shortcut every one of these waits for whatever another process happens to be doing.</summary>

    public Task<bool> NoteAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            // An incomplete account is refused without touching the file.
            if (account.IsComplete == false) return false;   // cannot be keyed without one of them
            try
            {
                var (loaded, body) = Load();
                if (loaded == LoadOutcome.Found && Lists(body!, account)) return true;

                var noted = false;
                // If the lock is not won within LockWait, noted stays false and the account is
                // reported as not held.
                HostLocks.TryRun(_lockPrefix + "held-accounts", LockWait, () => noted = Note(account));
                return noted;
            }
            catch (Exception e)
            {
                _logger.LogWarning("Noting an account with held work failed unexpectedly ({Exception})", e.GetType().Name);
                return false;
            }
        }, cancellationToken);
    }

    private bool Note(OfflineAccount account)
    {
        var (loaded, body) = Load();
        switch (loaded)
        {
            // A file that exists but cannot be read now is left untouched rather than overwritten
            // with a one-account list.
            case LoadOutcome.Failed: return false;
            // A file that can never be opened here is replaced by a fresh list, dropping whatever
            // it held.
            case LoadOutcome.Absent or LoadOutcome.NeverOpens: body = new OfflineEnrolmentIndexBody(); break;
        }
        // Checked again under the lock, since another process may have added it after the first
        // read.
        if (Lists(body!, account)) return true;

        var bytes = OfflineEnrolmentIndexFormat.Write(body!.With(account));
        try
        {
            var protectedBytes = ProtectedData.Protect(bytes, Entropy, DataProtectionScope.CurrentUser);
            Directory.CreateDirectory(_root);
            // The header is prepended before writing, so Load can recognise the file before
            // decrypting it.
            Replace([.. Header, .. protectedBytes]);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or CryptographicException or InvalidOperationException)
        {
            _logger.LogWarning("The list of accounts with held work was not kept ({Exception})", e.GetType().Name);
            return false;
        }

        // Read back, so true is returned only once the account is actually in the stored list.
        var (afterLoad, now) = Load();
        return afterLoad == LoadOutcome.Found && Lists(now!, account);
    }
    private static bool Lists(OfflineEnrolmentIndexBody body, OfflineAccount account) =>
        body.Accounts.Any(entry => entry.TenantId == account.TenantId && entry.AccountId == account.AccountId);

    // Tells apart a file that is not there, one that cannot be read just now, and one that can
    // never be opened here.

    private (LoadOutcome, OfflineEnrolmentIndexBody?) Load()
    {
        byte[] protectedBytes;
        try
        {
            if (File.Exists(ListPath) == false) return (LoadOutcome.Absent, null);
            protectedBytes = File.ReadAllBytes(ListPath);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _logger.LogInformation("The list of accounts with held work could not be read now ({Exception})", e.GetType().Name);
            return (LoadOutcome.Failed, null);
        }
        // A file without the header is treated as foreign and will be overwritten by the next
        // Note.
        if (protectedBytes.AsSpan().StartsWith(Header) == false) return (LoadOutcome.NeverOpens, null);

        byte[] bytes;
        try
        {
            // The same entropy and scope are required to unprotect as to protect; changing either
            // makes every existing file never open.
            bytes = ProtectedData.Unprotect(protectedBytes[Header.Length..], Entropy, DataProtectionScope.CurrentUser);
        }
        catch (CryptographicException e) when (e.HResult == InvalidData || protectedBytes.Length == Header.Length)
        {
            // Kept by another account or on another computer, or empty: it can never be opened here.
            return (LoadOutcome.NeverOpens, null);
        }
        catch (CryptographicException e)
        {
            _logger.LogInformation("The list of accounts with held work could not be opened now (0x{Result:X8})", e.HResult);
            return (LoadOutcome.Failed, null);
        }

        var (outcome, body) = OfflineEnrolmentIndexFormat.Read(bytes);
        return outcome switch
        {
            OfflineReadOutcome.Found => (LoadOutcome.Found, body!),
            OfflineReadOutcome.Failed => (LoadOutcome.Failed, null),
            _ => (LoadOutcome.NeverOpens, null),
        };
    }

    // Marks the file as this one, so an unrelated file cannot be taken for it. It is not a
    // secret; DPAPI is what the secrecy rests on.

    private static readonly byte[] Header = "INXH1D"u8.ToArray();
    /// <summary>
    /// Part of the protection key material: changing this string strands every file written with
    /// the old one.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("EvtaRel.Offline.HeldAccounts.v1");
    internal static readonly TimeSpan LockWait = TimeSpan.FromSeconds(10);

    private enum LoadOutcome { Found, Absent, NeverOpens, Failed }
}
