using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// Keeps each account's wrong-PIN count in a file of its own under the data folder, so a restart
/// does not reset it. A record that is there and cannot be read answers as erased: a count past
/// any limit, so the next try erases the offline copy rather than starting the count again.
/// </summary>
internal sealed class FilePinTryStore : IPinTryStore
{
    /// <summary>The folder under the data folder that holds the records.</summary>
    public const string FolderName = "pin-tries";

    /// <summary>What a record that cannot be read answers: every try past the limit.</summary>
    public static PinTryRecord Unreadable => new(new PinTryState(int.MaxValue, null), 0);

    private readonly string _folder;

    private readonly ILogger<FilePinTryStore>? _logger;

    public FilePinTryStore(string root, ILogger<FilePinTryStore>? logger = null)
    {
        _folder = Path.Combine(root, FolderName);
        _logger = logger;
    }

    public FilePinTryStore(ILogger<FilePinTryStore>? logger = null)
        : this(LocalDataFolder.Root, logger)
    {
    }

    private string FileOf(VaultAccount account) =>
        Path.Combine(_folder, $"{account.TenantId:N}-{account.AccountId:N}.bin");

    public PinTryRecord Read(VaultAccount account)
    {
        var path = FileOf(account);
        try
        {
            if (!File.Exists(path)) return PinTryRecord.None;
            if (PinTryRecord.TryRead(File.ReadAllBytes(path), out var record)) return record;
            _logger?.LogWarning("The wrong-PIN count is not in a shape this version reads; it counts as erased");
            return Unreadable;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogWarning("The wrong-PIN count could not be read ({Exception}); it counts as erased", ex.GetType().Name);
            return Unreadable;
        }
    }

    public bool Write(VaultAccount account, PinTryRecord record)
    {
        try
        {
            Directory.CreateDirectory(_folder);
            DurableFile.WriteAllBytes(FileOf(account), record.ToBytes());
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogWarning("The wrong-PIN count could not be kept ({Exception})", ex.GetType().Name);
            return false;
        }
    }
}
