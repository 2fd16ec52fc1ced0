using System.Text;
using System.Text.Json;

using EvtaRel.UI.Services.ComputerSignIn;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.ComputerSignIn;

/// <summary>
/// Keeps what the user set up on this computer, as a file in the local data folder.
/// </summary>
internal sealed class FileComputerSignInRecords : IComputerSignInRecords
{
    /// <summary>
    /// Web defaults read and write camelCase names and match them without regard to case, so the
    /// file's property names follow that rule, not the record's own casing.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly Microsoft.Extensions.Logging.ILogger<FileComputerSignInRecords> _logger;
    private readonly string _path;
    /// <summary>
    /// One gate over every read-modify-write, so two saves in this process can't each read the old
    /// list and lose the other's record.
    /// </summary>
    private readonly object _gate = new();

    public FileComputerSignInRecords(
        Microsoft.Extensions.Logging.ILogger<FileComputerSignInRecords> logger)
        : this(logger, Path.Combine(LocalDataFolder.Root, "sign-in", "computer-sign-ins.json"))
    {
    }

    /// <summary>Tests rehearse the reads and the writes against a file they made.</summary>
    internal FileComputerSignInRecords(
        Microsoft.Extensions.Logging.ILogger<FileComputerSignInRecords> logger,
        string path)
    {
        _logger = logger;
        _path = path;
    }

    public bool IsAvailable => true;

    /// <summary>
    /// Where this computer's <see cref="HelloShared"/> marker is written, beside the records file.
    /// </summary>
    private string SharedPath =>
        Path.Combine(Path.GetDirectoryName(_path)!, "windows-hello-shared");

    /// <summary>
    /// A marker file, not a field in the records, so it stands apart from the set-ups and outlives
    /// a records file that can't be read.
    /// </summary>
    public bool HelloShared
    {
        get
        {
            try
            {
                return File.Exists(SharedPath);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                // Read it as shared when the marker can't be looked at.
                return true;
            }
        }
    }

    /// <summary>The marker holds the time it was written.</summary>
    public void MarkHelloShared()
    {
        // Taken so the marker's folder and file aren't made while a save is writing beside them.
        lock (_gate)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                DurableFile.WriteAllBytes(
                    SharedPath, Encoding.UTF8.GetBytes(DateTime.UtcNow.ToString("O")));
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                _logger.LogWarning(e,
                    "This Windows sign-in could not be marked shared; Windows Hello set-ups were still removed");
            }
        }
    }

    public IReadOnlyList<ComputerSignInRecord> All()
    {
        lock (_gate)
        {
            return Read();
        }
    }

    public void Save(ComputerSignInRecord record)
    {
        lock (_gate)
        {
            // Read under the same lock as the write; a file that can't be read comes back empty,
            // so a save then leaves only this record.
            var records = Read();
            // One record per Id: an older one with the same Id is dropped and the new one goes
            // last, so saving twice changes nothing more.
            var replaced = records
                .Where(r => r.Id != record.Id)
                .Append(record)
                .ToList();
            Write(replaced);
        }
    }

    public void Forget(Guid id)
    {
        lock (_gate)
        {
            var records = Read();
            // An Id not present writes nothing, so forgetting twice or an unknown Id leaves the
            // file as it was.
            if (records.All(r => r.Id != id))
            {
                return;
            }

            Write(records.Where(r => r.Id != id).ToList());
        }
    }

    private List<ComputerSignInRecord> Read()
    {
        try
        {
            if (!File.Exists(_path))
            {
                return [];
            }

            // A file holding the JSON null reads as no set-ups rather than a null list.
            return JsonSerializer.Deserialize<List<ComputerSignInRecord>>(
                File.ReadAllBytes(_path), Json) ?? [];
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            // A set-up left unread is one that isn't listed — the password is offered,
            // which always works — and the file is rewritten by the next set-up made.
            _logger.LogWarning(e,
                "The computer's sign-in set-ups could not be read; the password is offered");
            return [];
        }
    }

    private void Write(List<ComputerSignInRecord> records)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            // Only the whole list is ever written; a failed write is logged and the file on disk
            // stays as it was before the call.
            DurableFile.WriteAllBytes(_path, JsonSerializer.SerializeToUtf8Bytes(records, Json));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _logger.LogWarning(e,
                "The computer's sign-in set-ups could not be written");
        }
    }
}
