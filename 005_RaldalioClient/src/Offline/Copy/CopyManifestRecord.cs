using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// A copy's page manifest as kept at its host. It names every page the copy holds: the page's
/// kind and name, the hash of its content, its access hash, the key reference its envelope opens
/// on, the generation the page first lay in, and the envelope's size.
/// </summary>
public sealed record CopyManifestRecord
{
    /// <summary>The record's schema version.</summary>
    public const int Schema = 1;

    /// <summary>The record's file at a user's host for the given generation.</summary>
    public static OfflineHostRecordFile FileFor(int generation) => new(
        CopyPaths.Manifest(generation), "copy.manifest", Schema);

    /// <summary>The generation the copy stands at.</summary>
    public int Generation { get; init; }

    /// <summary>Every page the copy holds: its kind and name, content hash, access hash, key reference, the generation it first lay in, its envelope's size.</summary>
    public IReadOnlyList<CopyManifestRecordEntry> Entries { get; init; } = Array.Empty<CopyManifestRecordEntry>();

    /// <summary>The entries as they ride the wire.</summary>
    public IReadOnlyList<CopyManifestEntry> ToWire() => Entries.Select(entry => entry.ToWire()).ToList();

    /// <summary>
    /// The manifest's hash over its generation and its entries' lines.
    /// </summary>
    public string Hash() => CopyHashes.Manifest(Generation, Entries.Select(entry => entry.ToLine()));

    /// <summary>
    /// True when the manifest's internals agree and so can be used: a positive generation, and
    /// each entry a well-formed line, under a key reference that parses, laid in within the
    /// generation, of no negative size, and naming no page twice.
    /// </summary>
    public bool IsWhole()
    {
        // A generation below one or a missing entry list makes the manifest unusable, so no entry
        // is read at all.
        if (Generation < 1 || Entries is null)
        {
            return false;
        }

        // Kind and name together address a page, so the same name under two kinds is allowed while
        // a repeat of the pair fails.
        var seen = new HashSet<(string Kind, string Name)>();
        foreach (var entry in Entries)
        {
            // An entry may not lie in a later generation than the manifest's own: with generation
            // 3, LiesIn of 1 to 3 passes and 4 fails.
            if (entry is null
                || !CopyHashes.IsManifestLine(entry.ToLine())
                || !Raldalio.Core.Offline.Sealing.SealKeyId.TryParse(entry.KeyId, out _)
                || entry.LiesIn < 1
                || entry.LiesIn > Generation
                || entry.Bytes < 0
                || !seen.Add((entry.Kind, entry.Name)))
            {
                // The first bad entry ends the check; no partial manifest is ever reported whole.
                return false;
            }
        }

        // An empty entry list with a positive generation counts as whole.
        return true;
    }

    // Entries are addressed by their kind and name.

    /// <summary>The entry naming a page, if one does.</summary>
    public CopyManifestRecordEntry? Find(string kind, string name) =>
        Entries.FirstOrDefault(entry => entry.Kind == kind && entry.Name == name);

    /// <summary>The entries in the manifest's wire order: kind's order first, then name, ordinal.</summary>
    public static IReadOnlyList<CopyManifestRecordEntry> Ordered(IEnumerable<CopyManifestRecordEntry> entries) =>
        entries.OrderBy(entry => KindOrder(entry.Kind))
            .ThenBy(entry => entry.Name, StringComparer.Ordinal)
            .ToList();

    /// <summary>
    /// A kind's order is its index in CopyPageKinds.All, so reordering that list changes the wire
    /// order and the manifest's hash.
    /// </summary>
    private static int KindOrder(string kind)
    {
        for (var index = 0; index < CopyPageKinds.All.Count; index++)
        {
            if (CopyPageKinds.All[index] == kind)
            {
                return index;
            }
        }

        // Unknown kinds sort after every known kind, then by name among themselves.
        return int.MaxValue;
    }
}

/// <summary>One page the manifest holds: its kind and name, its content and access hashes, the key reference its envelope opens on, the generation it first lay in, and its envelope's size.</summary>
public sealed record CopyManifestRecordEntry(
    string Kind,
    string Name,
    string ContentHash,
    string AccessHash,
    string KeyId,
    int LiesIn,
    long Bytes)
{
    /// <summary>The entry's page path.</summary>
    public string Path => CopyPaths.PagePath(LiesIn, Kind, Name)
        ?? throw new InvalidOperationException("A manifest entry names no page path.");

    /// <summary>The entry as the digest procedure reads it.</summary>
    public CopyManifestLine ToLine() => new(Kind, Name, ContentHash, AccessHash);

    /// <summary>The entry as it rides the wire.</summary>
    public CopyManifestEntry ToWire() => new(Kind, Name, ContentHash, AccessHash);
}
