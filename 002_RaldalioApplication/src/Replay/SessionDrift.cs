namespace Raldalio.Application.Replay;

/// <summary>
/// Whether the headers of a verify answer say the server lost track of the session the keys were
/// sent under.
/// </summary>
public static class SessionDrift
{
    /// <summary>
    /// Null when none of the drift, dropped and snapshot headers is given; otherwise the given ones
    /// as <c>name=value</c>, then the versions, joined by "; ". The versions alone are no drift.
    /// </summary>
    public static string? Evaluate(string? drift, string? dropped, string? snapshot, string? versions)
    {
        var said = new List<string>(4);
        if (!string.IsNullOrWhiteSpace(drift))
            said.Add($"drift={drift.Trim()}");
        if (!string.IsNullOrWhiteSpace(dropped))
            said.Add($"dropped={dropped.Trim()}");
        if (!string.IsNullOrWhiteSpace(snapshot))
            said.Add($"snapshot={snapshot.Trim()}");
        if (said.Count == 0)
            return null;
        if (!string.IsNullOrWhiteSpace(versions))
            said.Add(versions.Trim());
        return string.Join("; ", said);
    }
}
