using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;

namespace EvtaRel.UI.Admin;

/// <summary>A tick in the offline-access grid that has not been saved yet.</summary>
public sealed class OfflineTickDraft
{
    public const string Rule = "Tick a task to give it to everyone in that position. "
        + "Administrators always have every task. A person also needs the "
        + "organisation's switch on in Settings, and for Sign in offline a computer "
        + "approved in Computers.";

    public const string ReadOnlyRule = "Ticks here are read only for you: changing them needs Manage positions and permissions.";

    public const string AdministratorsName = "Administrators";

    public const string Always = "Always";

    public const string NoPositions = "This organisation has no positions below administrator.";

    public const string AboveYou = "At or above your rank, so you cannot change it";

    /// <summary>
    /// Unsaved ticks only, keyed by position and task; true ticks, false unticks. A tick put back
    /// to its saved state is removed, so Count is the number of real changes.
    /// </summary>
    private readonly Dictionary<(int RoleId, string Task), bool> _ticks = new();
    private readonly Dictionary<string, IReadOnlyList<string>> _requires;

    public OfflineTickDraft(
        PermissionEditorDto editor,
        bool managesPositions,
        IReadOnlyList<OfflineTask>? tasks = null)
    {
        ArgumentNullException.ThrowIfNull(editor);

        ManagesPositions = managesPositions;
        Tasks = tasks ?? OfflineTasks.All;

        // Required keys for every permission, for the helpers the editor shares.
        _requires = editor.Permissions.ToDictionary(
            p => p.Key, p => p.Requires ?? (IReadOnlyList<string>)Array.Empty<string>(),
            StringComparer.Ordinal);

        // Each position paired with its authority option once, so the administrator test and the
        // sort read the same level.
        var bands = editor.Positions
            .Select(p => (Row: p, Level: AuthorityOption.For(p.AuthorityLevel)))
            .ToList();

        // The server's Administers flag wins; the band and rank test only applies when it is null.
        Administrators = bands.Count(p => p.Row.Administers ?? IsAdministrator(p.Level.Level, p.Row.Rank));

        Rows = bands
            // Down the ladder by band, then by rank, then by name within a rank.
            .Where(p => !(p.Row.Administers ?? IsAdministrator(p.Level.Level, p.Row.Rank)))
            .OrderBy(p => p.Level.Level)
            .ThenByDescending(p => p.Row.Rank)
            .ThenBy(p => p.Row.RoleName, StringComparer.OrdinalIgnoreCase)
            .Select(p => new OfflineTickRow
            {
                RoleId = p.Row.RoleId,
                Name = p.Row.RoleName,
                Band = p.Level.Label,
                Level = p.Level.Level,
                Rank = p.Row.Rank,
                People = p.Row.HolderCount,
                CanEdit = p.Row.CanEdit,
                // Ordinal, like the editor.
                Keys = p.Row.Keys.ToHashSet(StringComparer.Ordinal)
            })
            .ToList();
    }

    // The band is not enough on its own: a custom authority above the ladder
    // still administers permissions, and a position moved into a lower band can
    // still be the administrator. The server says which; reading it from the band
    // is a fallback for a server that sent nothing.
    public static bool IsAdministrator(Raldalio.Core.Enums.AuthorityLevel level, int rank) =>
        level == Raldalio.Core.Enums.AuthorityLevel.Everything || rank >= 10000;

    public IReadOnlyList<OfflineTask> Tasks { get; }

    public bool ManagesPositions { get; }

    /// <summary>How many administrator positions there are. They always get every task.</summary>
    public int Administrators { get; }

    public IReadOnlyList<OfflineTickRow> Rows { get; }

    /// <summary>The rows in bands, in ladder order - administrators are not here.</summary>
    public IReadOnlyList<(string Band, IReadOnlyList<OfflineTickRow> Rows)> Groups =>
        Rows.GroupBy(r => r.Band)
            .Select(g => (g.Key, (IReadOnlyList<OfflineTickRow>)g.ToList()))
            .ToList();

    /// <summary>May this manager change this position's tasks?</summary>
    public bool MayTick(OfflineTickRow row) => ManagesPositions && row.CanEdit;

    /// <summary>Is the task held by this position, counting unsaved ticks?</summary>
    public bool Has(OfflineTickRow row, string key) =>
        _ticks.TryGetValue((row.RoleId, key), out var on) ? on : row.Keys.Contains(key);

    /// <summary>Has this tick been changed and not yet saved?</summary>
    public bool Changed(OfflineTickRow row, string key) => _ticks.ContainsKey((row.RoleId, key));

    /// <summary>Tick or untick one task.</summary>
    public void Set(OfflineTickRow row, string key, bool on)
    {
        // Ticks are ignored for positions this manager may not change and for keys that are not
        // offline tasks, so nothing outside Tasks ever reaches the draft.
        if (!MayTick(row) || Tasks.All(t => t.Key != key))
        {
            return;
        }

        // Returning to the saved value drops the entry instead of storing it, so Changed and
        // Changes stay false and zero after a tick and untick.
        if (on == row.Keys.Contains(key))
        {
            _ticks.Remove((row.RoleId, key));
        }
        else
        {
            _ticks[(row.RoleId, key)] = on;
        }
    }

    public int Changes => _ticks.Count;

    public IReadOnlyList<OfflineTickRow> ChangedRows =>
        Rows.Where(r => Tasks.Any(t => Changed(r, t.Key))).ToList();

    /// <summary>How many positions hold a task right now, counting unsaved ticks.</summary>
    public int Holding(OfflineTask task) => Rows.Count(r => Has(r, task.Key));

    /// <summary>Put every unsaved tick back to what was saved.</summary>
    public void Discard() => _ticks.Clear();

    /// <summary>What one changed position should hold once its ticks are saved.</summary>
    public List<string> KeysToSave(OfflineTickRow row)
    {
        // Starts from the saved keys, so permissions that are not offline tasks are kept on save.
        var keys = row.Keys.ToHashSet(StringComparer.Ordinal);
        var ticked = new List<string>();
        foreach (var task in Tasks)
        {
            if (!_ticks.TryGetValue((row.RoleId, task.Key), out var on))
            {
                continue;
            }

            if (on)
            {
                keys.Add(task.Key);
                ticked.Add(task.Key);
            }
            else
            {
                keys.Remove(task.Key);
            }
        }

        // Ticking a task ticks the tasks it needs too. Only a tick that is new
        // adds them; nothing is removed behind it.
        PermissionEditorRules.WithRequired(keys, ticked, k => _requires.GetValueOrDefault(k));

        // Ordinal order gives the same list for the same set, whatever order the ticks came in.
        return keys.OrderBy(k => k, StringComparer.Ordinal).ToList();
    }

    /// <summary>Save every position that has been changed. Null when they all saved.</summary>
    public async Task<string?> SaveAsync(IRaldalioApiClient api)
    {
        ArgumentNullException.ThrowIfNull(api);
        // Positions save one at a time; the first failure stops the loop, so earlier positions
        // stay saved and cleared while later ones keep their ticks.
        foreach (var row in ChangedRows)
        {
            try
            {
                var saved = await api.UpdatePositionKeySetAsync(
                    row.RoleId, new UpdateKeySetRequest { Keys = KeysToSave(row) });

                // The server's reply becomes the saved state, so any keys it added or refused show
                // in the grid, not what was sent.
                row.Keys = saved.Keys.ToHashSet(StringComparer.Ordinal);
                foreach (var task in Tasks)
                {
                    _ticks.Remove((row.RoleId, task.Key));
                }
            }
            catch (Exception ex)
            {
                // A refusal's own message is shown as it is; any other error goes through
                // ToUserMessage. The position's name says which one failed.
                return row.Name + ": " + (ex.IsRefusal() ? ex.Message : ex.ToUserMessage());
            }
        }

        return null;
    }

    public string AdministratorsNote =>
        Administrators == 1 ? "1 administrator position" : $"{Administrators:N0} administrator positions";

    /// <summary>What the saved list has and this draft would change, in words.</summary>
    public string ChangeLine
    {
        get
        {
            var positions = ChangedRows;
            return positions.Count == 0
                ? string.Empty
                : (Changes == 1 ? "1 change not saved" : $"{Changes:N0} changes not saved")
                    + " · " + string.Join(", ", positions.Select(r => r.Name));
        }
    }

    public string HoldingLine(OfflineTask task)
    {
        var n = Holding(task);
        return n switch
        {
            0 => "No position yet",
            1 => "1 position",
            _ => $"{n:N0} positions"
        };
    }
}
