using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Raldalio.Application.DTOs.Offline;

namespace EvtaRel.Hybrid.Offline;

/// <summary>The offline mode as the organisation's administrator last set it, kept on this computer.</summary>
internal interface IOfflineModeFile
{
    OfflineModeDto? Read();

    void Write(OfflineModeDto mode);
}

/// <summary>
/// The mode file under the local data root: written after sign-in, read at the next start by
/// <see cref="OfflineModeConfigurationSource"/>.
/// </summary>
internal sealed class OfflineModeFile(string root) : IOfflineModeFile
{
    public string FilePath { get; } = Path.Combine(root, "offline-mode.json");

    /// <summary>Null when there is no file, or it cannot be read.</summary>
    public OfflineModeDto? Read()
    {
        try
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<OfflineModeDto>(File.ReadAllText(FilePath)) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    public void Write(OfflineModeDto mode)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        DurableFile.WriteAllText(FilePath, JsonSerializer.Serialize(mode));
    }
}

/// <summary>
/// Supplies the offline switches from the mode file: the mode turns on held work, sign-in turns
/// on the key vault, copying turns on the copy. With no file it supplies nothing.
/// </summary>
internal sealed class OfflineModeConfigurationSource(string root) : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => new Provider(new OfflineModeFile(root));

    private sealed class Provider(IOfflineModeFile file) : ConfigurationProvider
    {
        public override void Load()
        {
            var data = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
            if (file.Read() is { } mode)
            {
                data["Offline:OutboxEnabled"] = Text(mode.On);
                data["Offline:VaultEnabled"] = Text(mode.SignIn);
                data["Offline:CopyEnabled"] = Text(mode.Copy);
            }
            Data = data;
        }

        private static string Text(bool on) => on ? "true" : "false";
    }
}
