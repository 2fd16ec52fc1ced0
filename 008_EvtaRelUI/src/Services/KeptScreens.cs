using System.Text.Json;
using Raldalio.Client;
using EvtaRel.UI.Services.OneClient;
using EvtaRel.UI.Services.ViewAs;

namespace EvtaRel.UI.Services;

/// <summary>
/// The last load of each screen, kept for the person who read it, so a screen opened again
/// shows what it had at once while the live read is under way (<see cref="KeptLoad"/>).
/// Each copy is held under the identity that read it: a copy read by one person, or under one
/// view-as, is never shown to another.
/// </summary>
public sealed class KeptScreens
{
    private readonly Func<string> _identity;
    private readonly ICacheIsolation? _isolation;
    private readonly Dictionary<string, object> _kept = new();
    private readonly Lock _gate = new();

    public KeptScreens(Func<string> identity, ICacheIsolation? isolation = null)
    {
        _identity = identity;
        _isolation = isolation;
    }

    /// <summary>Removes the handlers the registration added; the scope's owner calls it.</summary>
    public Action? Unhook { get; set; }

    /// <summary>Who is reading: the account and organisation, the view-as and the one client.</summary>
    public static string IdentityOf(AuthFlow auth, ViewAsState viewAs, OneClientState? oneClient)
        => string.Join('|',
            auth.UserAccountId?.ToString() ?? "-",
            auth.TenantName ?? "-",
            viewAs.IsActive ? $"{viewAs.Mode}:{viewAs.Rank}:{viewAs.PersonId}" : "own",
            oneClient?.ClientId?.ToString() ?? "-");

    /// <summary>A screen's key: its name and the values that make it another load.</summary>
    public static string Key(string name, params object?[] parts)
        => parts.Length == 0 ? name : name + "?" + string.Join('&', parts.Select(p => p?.ToString() ?? ""));

    /// <summary>Values too many for a key of their own, written out as one part.</summary>
    public static string Print(object? value) => JsonSerializer.Serialize(value);

    private string Full(string key) => _identity() + "#" + key;

    public bool TryGet<T>(string key, out T value)
    {
        lock (_gate)
        {
            if (_isolation is not { NoStore: true } && _kept.TryGetValue(Full(key), out var found) && found is T typed)
            {
                value = typed;
                return true;
            }
        }
        value = default!;
        return false;
    }

    public void Keep<T>(string key, T value)
    {
        if (_isolation is { NoStore: true } || value is null) return;
        lock (_gate) _kept[Full(key)] = value;
    }

    /// <summary>
    /// Drops every copy whose key names what was just written, so a screen does not show its
    /// copy from before the write.
    /// </summary>
    public void Invalidate(string written)
    {
        lock (_gate)
        {
            foreach (var key in _kept.Keys.Where(k => k.Contains(written, StringComparison.OrdinalIgnoreCase)).ToList())
                _kept.Remove(key);
        }
    }

    public void Clear()
    {
        lock (_gate) _kept.Clear();
    }
}
