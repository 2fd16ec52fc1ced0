using Raldalio.Application.Interfaces;

namespace Raldalio.Application.Replay;

/// <summary>The two server-side tables the offline copy reads.</summary>
public static class OfflineCopyTables
{
    public const string People = "offline_copy_people";
    /// <summary>
    /// These names are passed straight to the table-state reads, so they must match the server
    /// table names exactly.
    /// </summary>
    public const string RecordAccess = "recordaccess";

    /// <summary>In the order the build creates them — people first, its FK dependency second.</summary>
    public static IReadOnlyList<string> All { get; } = [People, RecordAccess];
}

/// <summary>
/// Replay's own view of feature capability, assembled from
/// <see cref="ISwitchboard"/> + <see cref="IReplayTables"/>.
/// </summary>
public sealed class ReplayCapabilities
{
    private readonly ISwitchboard _switches;
    private readonly IReplayTables _tables;
    private readonly ReplaySettings _settings;
    private readonly IModuleGate _modules;
    private readonly IOfflineEpoch? _epoch;
    private readonly Core.Modules.ModuleLookups _map;

    public ReplayCapabilities(
        ISwitchboard switches,
        IReplayTables tables,
        ReplaySettings settings,
        IModuleGate modules,
        IOfflineEpoch? epoch = null,
        Core.Modules.ModuleLookups? map = null)
    {
        _switches = switches;
        _tables = tables;
        _settings = settings;
        _modules = modules;
        _epoch = epoch;
        // Without a map the shared catalogue is used, so every family is still checked against its
        // module.
        _map = map ?? Core.Modules.ModuleMap.Catalogue;
    }

    public async Task<DTOs.Offline.OfflineCapabilitiesDto> ReadAsync(CancellationToken cancellationToken = default)
    {
        // A read that says more than the switches do is the worst failure here: "on" over a
        // table the build has not finished is a sync that throws on its first row. Hence
        // "starting" and not "on", and hence a disabled family's row is "off".
        var capture = _epoch is null
            ? Core.Replay.OfflineEpochRead.None
            : await _epoch.ReadAsync(cancellationToken);

        var families = new List<DTOs.Offline.OfflineFamilyDto>();
        foreach (var family in Core.Replay.ReplayFamilies.All)
        {
            // A module with its family switched off reports "off" whatever the switch and the
            // table say — so a disabled sub-feature is exactly as absent as a family that has not
            // been built.
            if (OffByModule(_map, _modules, family.Name) is not null)
            {
                families.Add(new DTOs.Offline.OfflineFamilyDto
                {
                    Family = family.Name, Switch = family.Switch.Key,
                    Table = family.Table, SchemaVersion = family.SchemaVersion, State = "off"
                });
                continue;
            }
            // A switch that cannot be read counts as unresolved, and the row is "starting".
            bool? switchOn;
            // Cancellation is let through; any other failure to read the switch becomes null,
            // which StateOf turns into "starting" unless the table is missing.
            try { switchOn = await _switches.IsOnAsync(family.Switch, cancellationToken); }
            catch (Exception ex) when (ex is not OperationCanceledException) { switchOn = null; }

            // A family with no table passes null, and its TableState is null too; StateOf then
            // decides on the switch and epoch alone.
            ReplayTableState? table = family.Table is null ? null : await _tables.StateAsync(family.Table, cancellationToken);

            families.Add(new DTOs.Offline.OfflineFamilyDto
            {
                Family = family.Name, Switch = family.Switch.Key, Table = family.Table,
                TableState = table switch
                {
                    ReplayTableState.Present => "present",
                    ReplayTableState.Missing => "missing",
                    ReplayTableState.Starting => "starting",
                    _ => null
                },
                SchemaVersion = family.SchemaVersion,
                // Until the epoch is known the client_requests table cannot be trusted NOT to
                // carry rows from the dead line — so its row is starting, never on.
                State = StateOf(switchOn, table, capture.NotKnownYet && family.Table == "client_requests")
            });
        }

        // "present" when the table exists is not "on": a switch left off over a built table
        // is off.
        var copyPicks = await CopyListStateAsync(Core.Switches.OfflineCopySwitches.CopyPicks, cancellationToken);
        // Each list reads the shared offline and copy switches again; a failure in either makes
        // both lists "starting", not "off".
        var copyRecent = await CopyListStateAsync(Core.Switches.OfflineCopySwitches.CopyRecent, cancellationToken);

        return new DTOs.Offline.OfflineCapabilitiesDto
        {
            // A copy that remembers a different id knows to drop everything and re-sync.
            // Nothing until the build has run — a capability read never mints one.
            EpochId = capture.Epoch?.EpochId,
            // The WHY goes out with the id, so a copy can log why its data was dropped.
            EpochReason = capture.Epoch?.Reason,
            // Absent until a build has run.
            ServerStartId = capture.Epoch is null ? null : capture.StartId,
            Families = families,
            CopyPicks = copyPicks,
            CopyRecent = copyRecent,
            CrashReportsOnce = true,
            MinimumReplayVersion = _settings.MinimumReplayVersion,
            MinimumPhoneReplayVersion = _settings.MinimumPhoneReplayVersion,
            ServerUtc = DateTime.UtcNow
        };
    }

    /// <summary>
    /// The state of one copy list, from the offline switch, the copy switch, the list's own
    /// switch and the copy tables together: "off", "starting" or "on".
    /// </summary>
    private async Task<string> CopyListStateAsync(Core.Switches.SwitchKey list, CancellationToken cancellationToken)
    {
        var switchesOn = new List<bool?>();
        // All three switches are read even after one is false, so one slow switch delays the
        // answer.
        foreach (var key in new[] { Core.Switches.OfflineSwitches.Enabled, Core.Switches.OfflineCopySwitches.Copy, list })
        {
            try { switchesOn.Add(await _switches.IsOnAsync(key, cancellationToken)); }
            catch (Exception ex) when (ex is not OperationCanceledException) { switchesOn.Add(null); }
        }

        // A switch read false anywhere is checked before anything unknown can soften it into
        // "starting": false wins over null.
        if (switchesOn.Contains(false)) return "off";

        var tableStates = new List<ReplayTableState>();
        // Both copy tables are read in order, and any Missing makes the list "off" even when every
        // switch is on.
        foreach (var table in OfflineCopyTables.All) tableStates.Add(await _tables.StateAsync(table, cancellationToken));

        if (tableStates.Contains(ReplayTableState.Missing)) return "off";

        // Unresolved is starting over on.
        return switchesOn.Contains(null) || tableStates.Contains(ReplayTableState.Starting)
            ? "starting" : "on";
    }

    /// <summary>
    /// The module that switches off this feature's whole family, or null when its module is on
    /// or the family belongs to no module.
    /// </summary>
    public static string? OffByModule(Core.Modules.ModuleLookups map, IModuleGate modules, string family)
    {
        ArgumentNullException.ThrowIfNull(map);
        ArgumentNullException.ThrowIfNull(modules);
        var module = map.ModuleOfReplayFamily(family);
        // A family mapped to no module is never switched off here; it falls through to its own
        // switch and table.
        return module is null || modules.IsOn(module) ? null : module;
    }

    /// <summary>
    /// "off" when the switch is off or the table is missing; "on" when the switch is on, the
    /// table is not still starting and the epoch is known; otherwise "starting".
    /// </summary>
    public static string StateOf(bool? switchOn, ReplayTableState? table, bool epochNotKnown = false) =>
        switchOn == false || table == ReplayTableState.Missing ? "off"
        : switchOn == true && table != ReplayTableState.Starting && !epochNotKnown ? "on"
        : "starting";
}
