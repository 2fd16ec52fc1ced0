using System.Collections.Concurrent;

namespace EvtaRel.UI.Services.Drafts;

/// <summary>Where the held drafts live. <see cref="MemoryDraftFile"/> below is for a
/// store with nothing to hold a value across.</summary>
public interface IDraftFile
{
    /// <summary>What was held last, or <c>null</c> when nothing is.</summary>
    string? Read(string key);

    /// <summary>Holds <paramref name="contents"/>; <c>true</c> only once they are kept
    /// (the store carries on in memory when <c>false</c>).</summary>
    bool Write(string key, string contents);

    /// <summary><see cref="Write"/>, with why the value is not kept when it is not —
    /// <c>null</c> exactly when it is.</summary>
    DraftWrite WriteKept(string key, string contents) =>
        Write(key, contents) ? DraftWrite.Kept : DraftWrite.NotKept(DraftNotKept.NotWritten);
}

/// <summary>What a write answers with: whether the value was kept and, when not, why.</summary>
public readonly record struct DraftWrite(bool IsKept, DraftNotKept? Why)
{
    public static DraftWrite NotKept(DraftNotKept why) => new(false, why);
    /// <summary>
    /// A single shared value, since a kept write carries no reason.
    /// </summary>
    public static DraftWrite Kept { get; } = new(true, null);
}

/// <summary>
/// Keeps values only for the life of this object, and every write is kept.
/// </summary>
public sealed class MemoryDraftFile : IDraftFile
{
    /// <summary>
    /// Not locked; the store calls it only while it holds its gate.
    /// </summary>
    private readonly Dictionary<string, string> held = new();
    public string? Read(string key) => held.TryGetValue(key, out var f) ? f : null;
    public bool Write(string key, string contents) { held[key] = contents; return true; }
}
