/*
 * Loads the permission editor from the API, derives band rows from it, and shows them as pick
 * lists: the bands with their defaults, then the positions that no longer match a given band's
 * defaults. Picking a band records it, while picking a position raises the open-position callback
 * with that position's id. When a freshness tracker cascades in, a registered source reloads and
 * re-renders the board, and it is disposed with the component.
 */
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Client.People;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin;

/// <summary>The Bands board. A band's defaults are the shape a new position
/// in it starts from, and a check names who is holding permissions a changed
/// default changed.</summary>
public partial class BandsBoard : IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The permissions in use, listed in what they mean.</summary>
    [Parameter] public IReadOnlyList<BundleDto> Catalogue { get; set; } = [];

    /// <summary>Edit a band's defaults.</summary>
    [Parameter] public EventCallback<string> OnEdit { get; set; }

    /// <summary>Open a position a check named.</summary>
    [Parameter] public EventCallback<int> OnOpenPosition { get; set; }

    /// <summary>A band a caller named.</summary>
    [Parameter] public string? Open { get; set; }

    /// <summary>Refreshes the read as its subject changes.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Registered at most once and disposed in Dispose, so the tracker stops calling back after the
    /// component goes.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    public void Dispose() => _freshnessSource?.Dispose();

    private IReadOnlyList<BandRow> _rows = [];
    private PermissionEditorDto? _editor;
    private string? _failure;
    /// <summary>
    /// Set after a failed load too, so it marks that a load was tried, not that it succeeded.
    /// </summary>
    private bool _loaded;
    private string? _picked;

    protected override Task OnInitializedAsync()
    {
        _picked = Open;
        // Without a cascading tracker nothing registers and the board loads only once; the
        // callback re-renders through InvokeAsync because it may run outside the render context.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        return LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Cleared so a successful reload hides an old message; a failed load keeps the previous
        // editor and rows.
        _failure = null;
        try
        {
            _editor = await Api.GetPermissionEditorAsync();
            _rows = BandBoardRules.Rows(_editor);
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
        finally
        {
            _loaded = true;
        }
    }

    /// <summary>
    /// An unknown level string gives no token rather than throwing.
    /// </summary>
    private static string? BandToken(BandRow band) =>
        Enum.TryParse<Raldalio.Core.Enums.AuthorityLevel>(band.AuthorityLevel, out var level)
            ? AuthorityBandRules.ForPosition(level).Token
            : null;

    /// <summary>
    /// The second group is always present, but with no row it has no items and no title.
    /// </summary>
    private IReadOnlyList<DsPickList.Group> Lists(BandRow? row)
    {
        var bands = new[]
        {
            new DsPickList.Group(null,
                _rows.Select(b => new DsPickList.Item(
                    b.AuthorityLevel, b.Label, b.Defaults.ToString(),
                    BandBoardRules.SideLine(b), BandBoardRules.StartsLine(b),
                    BandToken(b))).ToList()),
            new DsPickList.Group("Positions no longer on these defaults",
                row is null
                    ? Array.Empty<DsPickList.Item>()
                    : row.Differs.Select(d => new DsPickList.Item(
                        "p:" + d.RoleId,
                        d.Name,
                        BandBoardRules.ShortDelta(d),
                        Sub: BandBoardRules.DeltaLine(d) + ". Open its permissions")).ToList(),
                Title: row is null ? null : BandBoardRules.DifferNote(row)),
        };
        return bands;
    }

    private Task Pick(string key)
    {
        // Position keys carry the role id after "p:", so "p:42" opens position 42; any other key
        // is a band's level.
        if (key.StartsWith("p:", StringComparison.Ordinal))
        {
            return OnOpenPosition.InvokeAsync(int.Parse(key[2..]));
        }
        _picked = key;
        return Task.CompletedTask;
    }
}
