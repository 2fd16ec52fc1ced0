/*
 * Moves selected holders of one position to another over two steps. LoadAsync fills the holder
 * list. The user ticks who moves and picks a destination from a list filtered at construction.
 * Leaving step 1 reads the destination's bundles and builds the gained/lost diff. FinishAsync then
 * posts the ticked user ids. Each state change calls Notify, and busy/failure handling wraps every
 * API call.
 */
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Admin.Workflows;

#pragma warning disable CS8618, CS8625, CS8974

/// <summary>
///     Moving the people in a position to another position: a person holds exactly one position, so a move
///     replaces theirs.
/// </summary>
public sealed class PositionMoveWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly PositionBundlesDto _from;
    private readonly IReadOnlyList<PositionSummaryDto> _all;
    /// <summary>
    /// Null until leaving step 1 reads the destination; GainedLines and LostLine depend on it.
    /// </summary>
    private PositionBundlesDto? _to;

    public PositionMoveWorkflow
    (
        IRaldalioApiClient api,
        PositionBundlesDto from,
        IReadOnlyList<PositionSummaryDto> all,
        Func<int, bool>? mayGive = null
    )
    {
        _api = api;
        _from = from;
        _all = all;

        Subtitle = "Move the people in " + from.RoleName + " to another position. A person holds exactly one, "
            + "so this replaces theirs.";

        // Keeps only active positions other than the source, and only ranks mayGive accepts when
        // it is supplied. They are sorted by highest rank first, then by name ignoring case, so
        // ranks 5, 3 "beta", 3 "Alpha" list as 5, Alpha, beta.
        Destinations = all
            .Where(p => p.IsActive && p.RoleId != from.RoleId && (mayGive is null || mayGive(p.Rank)))
            .OrderByDescending(p => p.Rank)
            .ThenBy(p => p.RoleName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    public override string Title => "Move holders";

    public override IReadOnlyList<string> StepNames =>
        [
            "Who moves, and where to",
            "What changes for them"
        ];

    public override string FinishLabel => PositionMoveRules.FinishLabel(Moving.Count);

    public override bool Fill => Step == 1;

    public override string Rule =>
        Step == 1
            ? "Everybody is ticked to start. Untick anybody who should stay where they are."
            : "A position carries rank as well as access, so this changes their rank too.";

    // ── Step 1 ──────────────────────────────────────────────────────────

    private List<HolderPick> _holders = [];

    public async Task LoadAsync()
    {
        // Busy is set and the old failure cleared before the await, so the page shows loading and
        // no stale error.
        IsBusy = true;
        Failure = null;
        Notify();

        try
        {
            // If this throws, Loaded stays false, and CanNext keeps step 1 from advancing.
            var users = await _api.GetRoleUsersAsync(_from.RoleId);

            // Active holders first, and alphabetical within that.
            _holders = users
                .OrderBy(u => u.IsActive ? 0 : 1)
                .ThenBy(u => u.FullName, StringComparer.CurrentCultureIgnoreCase)
                .Select(u => new HolderPick { Source = u })
                .ToList();

            Loaded = true;
        }
        catch (Exception ex)
        {
            Failure = ex.ToUserMessage();
        }
        finally
        {
            IsBusy = false;
            Notify();
        }
    }

    public bool Loaded { get; private set; }
    public string Search { get; private set; } = string.Empty;
    public string PositionName => _from.RoleName;
    public string PositionAbbr => WfWorkflow.Abbr(_from.RoleName);

    public string PositionMeta
    {
        get
        {
            // Counts holders who have not left; the rest are counted as left. With 5 holders of
            // whom 1 left, the text adds "1 more has left, still on record".
            var active = _holders.Count(h => !h.HasLeft);
            var left = _holders.Count - active;

            return PositionPaneRules.People(active) + " hold it"
                + (left > 0 ? $" · {left:N0} more {(left == 1 ? "has" : "have")} left, still on record" : string.Empty)
                + $" · {_from.Bundles.Count} {(_from.Bundles.Count == 1 ? "bundle" : "bundles")}"
                + $" · {_from.EffectiveKeys.Count} {(_from.EffectiveKeys.Count == 1 ? "key" : "keys")}";
        }
    }

    public void SetSearch(string v)
    {
        Search = v;
        Notify();
    }

    /// <summary>
    /// The search is trimmed on every read, and the filtered list is rebuilt each time the property
    /// is read.
    /// </summary>
    public IReadOnlyList<HolderPick> Holders =>
        _holders
            .Where(h => WfWorkflow.Matches(Search.Trim(), h.Name, h.Source.Email))
            .ToList();

    public int HolderCount => _holders.Count;
    /// <summary>
    /// Passes the count visible under the current search and the full count.
    /// </summary>
    public string PickLabel => PositionMoveRules.PickLabel(Holders.Count, _holders.Count);

    public void Toggle(HolderPick h)
    {
        h.Moves = !h.Moves;
        Notify();
    }

    /// <summary>
    /// Ticks every holder, including any the current search hides.
    /// </summary>
    public void PickAll()
    {
        foreach (var h in _holders)
        {
            h.Moves = true;
        }

        Notify();
    }

    public void PickNone()
    {
        foreach (var h in _holders)
        {
            h.Moves = false;
        }

        Notify();
    }

    /// <summary>
    /// Built over all holders, not the search-filtered list, so ticked holders hidden by a search
    /// still move.
    /// </summary>
    public IReadOnlyList<HolderPick> Moving => _holders.Where(h => h.Moves).ToList();
    /// <summary>
    /// Holders not ticked; for example, 7 holders with 5 ticked gives 2.
    /// </summary>
    public int Staying => _holders.Count - Moving.Count;

    // ── Step 2 ──────────────────────────────────────────────────────────

    public IReadOnlyList<PositionSummaryDto> Destinations { get; }
    public int? DestinationId { get; private set; }

    /// <summary>
    /// Resolves the picked id against Destinations, so an id outside that list yields null and
    /// blocks CanNext.
    /// </summary>
    public PositionSummaryDto? Destination =>
        Destinations.FirstOrDefault(p => p.RoleId == DestinationId);

    public void PickDestination(int roleId)
    {
        DestinationId = roleId;
        Notify();
    }

    /// <summary>Said under each destination in the picker.</summary>
    public static string DestinationNote(PositionSummaryDto p) =>
        PositionMoveRules.DestinationNote(p.Rank, p.BundleCount, p.HolderCount);

    public MoveDiff? Diff { get; private set; }

    public string DiffHead =>
        Destination is { } d ? _from.RoleName + " → " + d.RoleName : "What changes";

    public string MovingLabel =>
        PositionMoveRules.MovingLabel(Moving.Count, Destination?.RoleName ?? "the other position");

    public string LeftLabel => PositionMoveRules.LeftLabel(Staying, _from.RoleName);

    public string MoveLine =>
        PositionMoveRules.MoveLine(Moving.Count, Destination?.RoleName ?? "the other position");

    /// <summary>Gained through the other position wins its description, because it is that position the mover will
    /// then hold.</summary>
    public IReadOnlyList<CapabilityRow> GainedLines =>
        Diff is null || _to is null
            ? Array.Empty<CapabilityRow>()
            : CapabilityRows.Build(
                Diff.KeysGained,
                k => _to.Lines.GetValueOrDefault(k) ?? _from.Lines.GetValueOrDefault(k),
                int.MaxValue);

    /// <summary>
    /// LostLine looks up each description in the source first, since the mover held that key
    /// through the source; it falls back to the destination.
    /// </summary>
    public IReadOnlyList<CapabilityRow> LostLines =>
        Diff is null
            ? Array.Empty<CapabilityRow>()
            : CapabilityRows.Build(Diff.KeysLost, LostLine, int.MaxValue);

    public static string GainHead(int n) =>
        n + (n == 1 ? " thing they can do that they cannot today" : " things they can do that they cannot today");

    public static string LoseHead(int n) =>
        n + (n == 1 ? " thing they can do today and will not be able to" : " things they can do today and will not be able to");

    // ── The shell ──────────────────────────────────────────────────────

    public override bool CanNext =>
        !IsBusy && (Step == 1
            ? Loaded && Destination is not null && Moving.Count > 0
            : Diff is not null && Moving.Count > 0);

    /// <summary>
    /// Untouched, with no destination picked and nobody unticked, counts as not dirty.
    /// </summary>
    public override bool IsDirty => DestinationId is not null || _holders.Any(h => !h.Moves);

    public override string DiscardLine => "Nobody has been moved.";

    protected override async Task<bool> LeavingStepAsync()
    {
        // Only the step 1 exit with a destination picked needs the read; any other transition goes
        // ahead at once.
        if (Step != 1 || Destination is not { } dest)
        {
            return true;
        }

        IsBusy = true;
        Failure = null;
        Notify();

        try
        {
            // Read the destination too, so the page can say what the movers will end up with.
            _to = await _api.GetPositionBundlesAsync(dest.RoleId);

            // A null read returns false, which keeps the user on step 1 with a message naming the
            // position.
            if (_to is null)
            {
                Failure = dest.RoleName + " could not be read, so what changes for the movers cannot be shown.";
                return false;
            }

            // The diff is built from both bundle sets once both have been read.
            Diff = PositionMoveRules.Diff(_from, _to);
            return true;
        }
        catch (Exception ex)
        {
            Failure = ex.ToUserMessage();
            return false;
        }
        finally
        {
            IsBusy = false;
            Notify();
        }
    }

    protected override async Task FinishAsync()
    {
        // Without a resolved destination nothing is sent.
        if (Destination is not { } dest)
        {
            return;
        }

        // Done runs with the source role id only when RunAsync reports success.
        if (await RunAsync(() => _api.MoveHoldersAsync(_from.RoleId, new MoveHoldersRequest
            {
                UserIds = Moving.Select(h => h.UserId).ToList(),
                ToRoleId = dest.RoleId
            })))
        {
            Done(_from.RoleId);
        }
    }

    /// <summary>
    /// The source is tried first, then the destination, which is null-guarded because _to may not
    /// have been read.
    /// </summary>
    private PermissionLineDto? LostLine(string k) =>
        _from.Lines.GetValueOrDefault(k) ?? _to?.Lines.GetValueOrDefault(k);
}
