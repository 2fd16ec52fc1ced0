using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Raldalio.Client.Offline;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// This computer's offline keys, readable to nothing but this computer and this windows account.
/// </summary>
/// <remarks>
/// Two keys per account, each in its own file under the account's folder: the <c>LocalKey</c> and the
/// <c>NamingKey</c>. If the bytes on the drive are not a key file this build understands, they are never read as a key.
/// </remarks>
/// <remarks>
/// Each file is the six byte header <c>INXH1D</c> followed by the sealed key, which was drawn from the random
/// number generator, not derived. The folder is made private (<c>PrivateFolder.Ensure</c>) and the scope is
/// <see cref="DataProtectionScope.CurrentUser"/>.
/// </remarks>
public sealed class DpapiOfflineLocalKeys : IOfflineLocalKeys
{
    /// <summary>The approval record seal for one account, under the account's folder (<see cref="OfflineAccount.Folder"/>).</summary>
    internal const string LocalKeyFile = "local.key";

    /// <summary>The key that names an offline backup part for one account, under the same folder.</summary>
    internal const string NamingKeyFile = "naming.key";

    /// <summary>The HRESULT Data Protection answers with for data it can never open (0x8007000D).</summary>
    private const int InvalidData = -2147024883;

    /// <summary>The six byte header every key file carries: <c>INXH1D</c>.</summary>
    private static readonly byte[] Header = "INXH1D"u8.ToArray();

    /// <summary>How long the tight hold around opening and setting up one key waits for it; no longer, so a person in sign-in is never waiting long.</summary>
    internal static readonly TimeSpan KeyLockWait = TimeSpan.FromSeconds(10);

    /// <summary>What one key's file is, once found and not changed under the hold.</summary>
    private enum KeyFile
    {
        /// <summary>Not on the drive; nothing has been set up here.</summary>
        Absent,

        /// <summary>On the drive and opened.</summary>
        Opened,

        /// <summary>On the drive but not read on this pass: it could not be opened now, or it is in a version this build does not read.</summary>
        Busy,

        /// <summary>On the drive and not something this key is: the wrong bytes, nothing sealed, or sealed elsewhere.</summary>
        Unreadable,
    }

    private readonly ILogger<DpapiOfflineLocalKeys> _logger;
    private readonly string _root;
    private readonly string _lockPrefix;

    /// <summary>Starts one for real use.</summary>
    public DpapiOfflineLocalKeys(ILogger<DpapiOfflineLocalKeys> logger)
        : this(logger, LocalDataFolder.Root, "Local\\EvtaRel.Offline.") { }

    internal DpapiOfflineLocalKeys(ILogger<DpapiOfflineLocalKeys> logger, string root, string lockPrefix)
    {
        _logger = logger;
        _root = root;
        _lockPrefix = lockPrefix;
    }

    /// <inheritdoc />
    public Task<Guid?> MachineIdAsync(CancellationToken cancellationToken = default)
        => Task.Run(() => Guarded(MachineId, "This computer's offline id"), cancellationToken);

    /// <inheritdoc />
    public Task<ContentKey?> LocalKeyAsync(OfflineAccount account, OfflineKeyUse use = OfflineKeyUse.ReadOrCreate, CancellationToken cancellationToken = default)
        => Task.Run(() => Guarded(() =>
        {
            // Null means no key was opened or made, including a file only set aside on this pass.
            byte[]? bytes = Key(account, LocalKeyFile, "LocalKey", use);
            if (bytes is null)
            {
                return null;
            }

            try
            {
                return ContentKey.FromBytes(bytes);
            }
            finally
            {
                // The raw bytes are cleared once the key is made from them, even if FromBytes
                // throws.
                CryptographicOperations.ZeroMemory(bytes);
            }
        }, "An offline local key"), cancellationToken);

    /// <inheritdoc />
    public Task<byte[]?> NamingKeyAsync(OfflineAccount account, OfflineKeyUse use = OfflineKeyUse.ReadOrCreate, CancellationToken cancellationToken = default)
        => Task.Run(() => Guarded(() => Key(account, NamingKeyFile, "NamingKey", use), "An offline naming key"), cancellationToken);

    /// <inheritdoc />
    public Task<bool> ForgetAsync(OfflineAccount account, CancellationToken cancellationToken = default)
        => Task.Run(() => Guarded(() =>
        {
            if (!account.IsComplete)
            {
                return false;
            }

            string folder = Path.Combine(_root, account.Folder);
            bool gone = true;
            // While the lock is held, no key can be made for this account as its files are
            // deleted.
            if (!HostLocks.TryRun(_lockPrefix + account.Folder + ".keys", KeyLockWait, () =>
            {
                foreach (string file in new[] { LocalKeyFile, NamingKeyFile })
                {
                    try
                    {
                        // File.Delete does nothing for a file that is not there, so an account
                        // with no keys counts as forgotten.
                        File.Delete(Path.Combine(folder, file));
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                    {
                        _logger.LogWarning("An offline key file could not be deleted ({Exception})", ex.GetType().Name);
                        gone = false;
                    }
                }
            }))
            {
                // If the lock was not taken, nothing was deleted and the answer is false.
                return false;
            }

            return gone;
        }, "Forgetting an account's offline keys"), cancellationToken);

    /// <summary>
    /// Answers the default rather than throws if anything goes wrong.
    /// </summary>
    private T? Guarded<T>(Func<T?> act, string what)
    {
        try
        {
            return act();
        }
        catch (Exception ex)
        {
            // Only the exception type is logged, never its message, so no path or key detail
            // reaches the log.
            _logger.LogWarning("{What} failed unexpectedly ({Exception})", what, ex.GetType().Name);
            return default;
        }
    }

    /// <summary>
    /// The id file when there is one and it reads, or a new one's when there is none, under the host lock
    /// so two copies trying at once settle on one.
    /// </summary>
    private Guid? MachineId()
    {
        string path = Path.Combine(_root, "machine.json");
        // A quick read without the lock settles the common case where the id is already on the
        // drive.
        if (ReadMachineId(path, out Guid id) == KeyFile.Opened)
        {
            return id;
        }

        Guid? made = null;
        if (!HostLocks.TryRun(_lockPrefix + "machine", KeyLockWait, () =>
            {
                KeyFile now = ReadMachineId(path, out Guid id);
                // Under the lock, an id another process just wrote is used, and a file that could
                // not be read is never replaced.
                if (now != KeyFile.Absent)
                {
                    if (now == KeyFile.Opened)
                    {
                        made = id;
                    }

                    return;
                }

                Guid fresh = Guid.NewGuid();
                try
                {
                    Directory.CreateDirectory(_root);
                    DurableFile.WriteAllText(path, JsonSerializer.Serialize(new MachineRecord(1, fresh), JsonSerializerOptions.Web));
                    // The id is handed out only once it reads back from the drive, so every caller
                    // gets the value the next read will find.
                    if (ReadMachineId(path, out Guid written) == KeyFile.Opened && written == fresh)
                    {
                        made = fresh;
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    _logger.LogWarning("This computer's offline id could not be written ({Exception})", ex.GetType().Name);
                }
            }))
        {
            _logger.LogWarning("This computer's offline id could not be made: its lock was not taken");
        }

        return made;
    }

    private KeyFile ReadMachineId(string path, out Guid id)
    {
        id = Guid.Empty;
        byte[] bytes;
        try
        {
            if (!File.Exists(path))
            {
                return KeyFile.Absent;
            }

            bytes = File.ReadAllBytes(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning("This computer's offline id could not be read now ({Exception})", ex.GetType().Name);
            return KeyFile.Busy;
        }

        try
        {
            // A UTF-8 byte order mark is tolerated rather than read as damage.
            ReadOnlySpan<byte> text = bytes.AsSpan().StartsWith(Utf8Mark) ? bytes.AsSpan()[Utf8Mark.Length..] : bytes;
            MachineRecordRead? record = JsonSerializer.Deserialize<MachineRecordRead>(text, JsonSerializerOptions.Web);
            // A missing format, a zero format, a text that is not a guid or an all-zero guid all
            // count as unreadable.
            if (record is { Format: >= 1 } && record.MachineId is { } raw && Guid.TryParse(raw, out Guid made) && made != Guid.Empty)
            {
                id = made;
                return KeyFile.Opened;
            }
        }
        catch (JsonException)
        {
        }

        // Kept as it is rather than written over: a replacement would give this machine a new id.
        _logger.LogWarning("This computer's offline id is in a file this build cannot read; it is kept as it is");
        return KeyFile.Busy;
    }

    private static ReadOnlySpan<byte> Utf8Mark => [0xEF, 0xBB, 0xBF];

    /// <summary>
    /// One key file, under the host lock. An existing key that opens is handed out; otherwise, only where
    /// <see cref="OfflineKeyUse.ReadOrCreate"/> asks, a file that can never be opened is set aside and a fresh
    /// key is written in its place.
    /// </summary>
    private byte[]? Key(OfflineAccount account, string fileName, string purpose, OfflineKeyUse use)
    {
        if (!account.IsComplete)
        {
            return null;
        }

        string folder = Path.Combine(_root, account.Folder);
        string path = Path.Combine(folder, fileName);
        // The entropy binds each sealed key to its purpose and account folder, so a local.key
        // copied over naming.key, or into another account's folder, does not open and reads as
        // unreadable.
        byte[] entropy = Encoding.UTF8.GetBytes("EvtaRel.Offline." + purpose + ".v1/" + account.Folder);
        if (TryRead(path, entropy, out byte[] existing) == KeyFile.Opened)
        {
            return existing;
        }

        if (use != OfflineKeyUse.ReadOrCreate)
        {
            return null;
        }

        byte[]? made = null;
        // The lock name matches the one ForgetAsync takes, so forgetting an account and making its
        // keys never run at the same time.
        if (!HostLocks.TryRun(_lockPrefix + account.Folder + ".keys", KeyLockWait, () =>
            {
                // Read again under the lock: another process may have written the key between the
                // first read and taking the lock, and its key must win over a second fresh one.
                switch (TryRead(path, entropy, out byte[] again))
                {
                    case KeyFile.Opened:
                        made = again;
                        return;
                    // A file that could not be read now is left alone; making a key here would
                    // overwrite a key that may open on a later try.
                    case KeyFile.Busy:
                        return;
                    case KeyFile.Unreadable:
                        // Set aside rather than overwritten; a fresh key is made only once it is out of the way.
                        if (!SetAside(account, path, fileName + " can never be opened here"))
                        {
                            // If the old file is still in place, no fresh key is written over it.
                            return;
                        }

                        break;
                }

                // A fresh key is always 32 random bytes, the same length TryRead requires before
                // it hands anything out.
                byte[] key = RandomNumberGenerator.GetBytes(32);
                try
                {
                    PrivateFolder.Ensure(folder);
                    byte[] sealed32 = ProtectedData.Protect(key, entropy, DataProtectionScope.CurrentUser);
                    // The file is the six header bytes and then the sealed blob, e.g. a 200 byte
                    // blob gives a 206 byte file.
                    DurableFile.WriteAllBytes(path, [.. Header, .. sealed32]);
                    // Read back the way the next use would read it, and handed out only if that is what came
                    // back: the same rule the machine id follows.
                    if (TryRead(path, entropy, out byte[] written) == KeyFile.Opened)
                    {
                        // Only a key that reads back equal to the one just drawn is handed out;
                        // anything else comes back as null, never as a different key.
                        if (CryptographicOperations.FixedTimeEquals(written, key))
                        {
                            made = written;
                        }
                        else
                        {
                            // The read-back copy that did not match is cleared, since it is not
                            // handed out.
                            CryptographicOperations.ZeroMemory(written);
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or InvalidOperationException)
                {
                    _logger.LogWarning("An offline key could not be made ({Exception})", ex.GetType().Name);
                }
                finally
                {
                    // The drawn key is cleared on every path; a key that is handed out is always
                    // the separate read-back copy.
                    CryptographicOperations.ZeroMemory(key);
                }
            }))
        {
            _logger.LogWarning("An offline key could not be made: its lock was not taken");
        }

        return made;
    }

    private KeyFile TryRead(string path, byte[] entropy, out byte[] key)
    {
        key = [];
        byte[] bytes;
        try
        {
            if (!File.Exists(path))
            {
                return KeyFile.Absent;
            }

            bytes = File.ReadAllBytes(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning("An offline key file could not be read now ({Exception})", ex.GetType().Name);
            return KeyFile.Busy;
        }

        if (!bytes.AsSpan().StartsWith(HostFileMark))
        {
            // Not a key file of this host at all.
            return KeyFile.Unreadable;
        }

        // Checked after the four byte host mark, so a file from another version with the same mark
        // counts as busy and is kept, never set aside.
        if (!bytes.AsSpan().StartsWith(Header))
        {
            // The host mark is there but not this version: kept as it is for a build that reads it.
            _logger.LogWarning("An offline key file is in a version this build does not read; it is kept as it is");
            return KeyFile.Busy;
        }

        if (bytes.Length == Header.Length)
        {
            // Nothing sealed after the header.
            return KeyFile.Unreadable;
        }

        try
        {
            // The sealed part starts right after the six byte header.
            byte[] opened = ProtectedData.Unprotect(bytes[Header.Length..], entropy, DataProtectionScope.CurrentUser);
            if (opened.Length != 32)
            {
                CryptographicOperations.ZeroMemory(opened);
                // Nothing that is not exactly 32 bytes is ever handed out as a key.
                return KeyFile.Unreadable;
            }

            key = opened;
            return KeyFile.Opened;
        }
        catch (CryptographicException ex) when (ex.HResult == InvalidData)
        {
            // DPAPI's answer when these bytes cannot be opened for good: the wrong windows account, a different
            // machine, or damage.
            return KeyFile.Unreadable;
        }
        catch (CryptographicException ex)
        {
            _logger.LogWarning("An offline key file could not be opened now (0x{Result:X8})", ex.HResult);
            return KeyFile.Busy;
        }
    }

    /// <summary>
    /// Set aside under the account's quarantine folder rather than deleted, with a note of why.
    /// </summary>
    private bool SetAside(OfflineAccount account, string path, string why)
    {
        try
        {
            // The trailing slash is trimmed, so this is the quarantine folder under the data root,
            // then the account's folder.
            string quarantine = Path.Combine(_root, "quarantine/".TrimEnd('/'), account.Folder);
            PrivateFolder.Ensure(quarantine);
            string name = Path.GetFileName(path);
            // The UTC time and a fresh guid in the name keep two files set aside in the same
            // second from colliding.
            string moved = Path.Combine(quarantine, $"{DateTime.UtcNow:yyyyMMddHHmmss}-{Guid.NewGuid():N}-{name}");
            File.Move(path, moved);
            File.WriteAllText(moved + ".why.txt", name + "\n" + why);
            _logger.LogWarning("An offline file that could not be opened was set aside, not deleted");
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            _logger.LogWarning("An offline file that could not be opened could not be set aside ({Exception})", ex.GetType().Name);
            // A failure still counts as success if the file is already gone, for example moved
            // before the note could be written.
            return !File.Exists(path);
        }
    }

    /// <summary>The first bytes every key file shares.</summary>
    private static ReadOnlySpan<byte> HostFileMark => "INXH"u8;

    /// <summary>
    /// The machine id file as written.
    /// </summary>
    private sealed record MachineRecord(int Format, Guid MachineId);

    /// <summary>
    /// The machine id file as read; the id is taken as text so <see cref="Guid.TryParse"/> decides whether it is
    /// one, rather than the JSON reader refusing the whole file first.
    /// </summary>
    private sealed record MachineRecordRead(int? Format, string? MachineId);
}
