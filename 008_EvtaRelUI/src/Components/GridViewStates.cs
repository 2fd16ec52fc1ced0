namespace EvtaRel.UI.Components;

/// <summary>
/// How a grid was last being read (its sort, filters, group, page and view), kept per grid key
/// for the session so the same list opened again comes back as it was left. Also the reading a
/// screen chose (chart or grid, clients or staff) and the row a list was left on.
/// </summary>
public sealed class GridViewStates
{
    private readonly Dictionary<string, GridViewState> _states = new(StringComparer.Ordinal);
    private readonly Dictionary<string, string?> _readings = new(StringComparer.Ordinal);
    private readonly Dictionary<string, (string Id, string? Next)> _places = new(StringComparer.Ordinal);
    private readonly Lock _gate = new();

    public GridViewState? Get(string key)
    {
        lock (_gate) return _states.TryGetValue(key, out var state) ? state : null;
    }

    public void Set(string key, GridViewState state)
    {
        lock (_gate) _states[key] = state;
    }

    public string? Reading(string key)
    {
        lock (_gate) return _readings.TryGetValue(key, out var reading) ? reading : null;
    }

    public void SetReading(string key, string? reading)
    {
        lock (_gate) _readings[key] = reading;
    }

    /// <summary>The row a list was left on, and the row beside it should that one go.</summary>
    public (string Id, string? Next)? Place(string key)
    {
        lock (_gate) return _places.TryGetValue(key, out var place) ? place : null;
    }

    public void SetPlace(string key, object? id, object? next)
    {
        lock (_gate)
        {
            if (id?.ToString() is { } found) _places[key] = (found, next?.ToString());
            else _places.Remove(key);
        }
    }

    public void Clear()
    {
        lock (_gate)
        {
            _states.Clear();
            _readings.Clear();
            _places.Clear();
        }
    }
}

/// <summary>One grid's reading, as <see cref="GridViewStates"/> keeps it.</summary>
public sealed record GridViewState(
    GridSort? Sort,
    GridSort? Then,
    string Group,
    string Query,
    Dictionary<string, List<string>> Picks,
    Dictionary<string, (string From, string To)> Ranges,
    int Page,
    List<string>? LeftOut,
    string Group2,
    List<string>? Hidden,
    string? ViewId);
