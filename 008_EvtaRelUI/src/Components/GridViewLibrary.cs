using System.Text.Json;
using Microsoft.JSInterop;
using Raldalio.Client;

namespace EvtaRel.UI.Components;

/// <summary>
/// The views a person saved on their grids, and the one each grid opens in, kept in the
/// browser's storage under the signed-in account and organisation, so no one else on the
/// computer sees them.
/// </summary>
public sealed class GridViewLibrary
{
    private static readonly JsonSerializerOptions Json = new() { IncludeFields = true };
    private readonly ISessionStorage _session;
    private Dictionary<string, GridShelf> _shelves = new(StringComparer.Ordinal);

    public GridViewLibrary(ISessionStorage session) => _session = session;

    public bool IsLoaded { get; private set; }

    private string StoreKey => $"evtarel.gridViews.{_session.UserAccountId}.{_session.TenantId}";

    public GridShelf Shelf(string key) => _shelves.TryGetValue(key, out var shelf) ? shelf : new GridShelf();

    public async Task EnsureLoadedAsync(IJSRuntime js)
    {
        if (IsLoaded) return;
        try
        {
            var stored = await js.InvokeAsync<string?>("localStorage.getItem", StoreKey);
            _shelves = stored is { Length: > 0 }
                ? JsonSerializer.Deserialize<Dictionary<string, GridShelf>>(stored, Json) ?? new(StringComparer.Ordinal)
                : new(StringComparer.Ordinal);
        }
        catch (Exception e) when (e is JSException or JsonException or InvalidOperationException)
        {
            _shelves = new(StringComparer.Ordinal);
        }
        IsLoaded = true;
    }

    public async Task KeepAsync(IJSRuntime js, string key, GridShelf shelf)
    {
        _shelves[key] = shelf;
        await js.InvokeVoidAsync("localStorage.setItem", StoreKey, JsonSerializer.Serialize(_shelves, Json));
    }

    /// <summary>On sign-out: the next person's views are read afresh.</summary>
    public void Clear()
    {
        _shelves = new(StringComparer.Ordinal);
        IsLoaded = false;
    }
}

/// <summary>One grid's saved views, and the one it opens in (null for the default).</summary>
public sealed class GridShelf
{
    public List<GridSavedView> Views { get; set; } = [];
    public string? Primary { get; set; }
}

/// <summary>A view a person saved: its name and the shape of the grid.</summary>
public sealed record GridSavedView(string Id, string Name, GridViewShape Shape)
{
    public static GridSavedView From(string id, string name, GridViewShape shape) => new(id, name, shape);

    public GridViewShape ToShape() => Shape;
}

/// <summary>A view a grid offers: built in (the default and the caller's) or saved.</summary>
public sealed record ViewEntry(string Id, string Name, bool BuiltIn, GridViewShape Shape);
