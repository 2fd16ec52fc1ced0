/*
 * Checks that the offline-mode configuration source turns the administrator's mode file into
 * Offline switches, that a source added after it overrides those switches, and that it adds no
 * keys when the file is unreadable or absent. Each test instance gets its own temporary directory,
 * which Dispose deletes with everything in it.
 */
using EvtaRel.Hybrid;
using EvtaRel.Hybrid.Offline;
using Microsoft.Extensions.Configuration;
using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Tests.Hybrid;

public class OfflineModeRolloutTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("offline-mode").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void The_administrator_s_mode_sets_the_switches_and_any_later_setting_wins()
    {
        // The mode file must be in the directory before Build, because that is when this builder
        // reads its sources.
        new OfflineModeFile(_root).Write(new OfflineModeDto { On = true, SignIn = true, Copy = false });

        var configuration = new ConfigurationBuilder()
            .AddOfflineModeRollout(_root)
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Offline:VaultEnabled"] = "false" })
            .Build();

        Assert.Equal("true", configuration["Offline:OutboxEnabled"]);
        Assert.Equal("false", configuration["Offline:CopyEnabled"]);
        // VaultEnabled is false because the in-memory source comes after the rollout source, and
        // the later source wins for any key both of them set.
        Assert.Equal("false", configuration["Offline:VaultEnabled"]);
    }

    [Fact]
    public void Without_a_mode_file_nothing_is_said()
    {
        // A file that does not parse as JSON gives no keys at all. A directory with no file,
        // checked next, behaves the same.
        File.WriteAllText(Path.Combine(_root, "offline-mode.json"), "{ not json");

        var configuration = new ConfigurationBuilder().AddOfflineModeRollout(_root).Build();

        Assert.Null(configuration["Offline:OutboxEnabled"]);
        Assert.Null(new ConfigurationBuilder().AddOfflineModeRollout(Path.Combine(_root, "none")).Build()["Offline:CopyEnabled"]);
    }
}
