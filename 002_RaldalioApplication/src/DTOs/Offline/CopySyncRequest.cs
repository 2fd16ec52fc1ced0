/*
 * Describes the decoded sync request as immutable records; custom converters shape how picks,
 * names and open times are read from JSON.
 */
using System.Text.Json.Serialization;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Application.DTOs.Offline;

/// <summary>
/// The whole <c>CopySync</c> request, decoded.
/// </summary>
public sealed record CopySyncRequest(
    int CopyFormat,
    int CopySchema,
    int CommittedGeneration,
    string PinKeyId,
    string NamingKeyId,
    int PendingWraps,
    string Mode,
    IReadOnlyList<CopyManifestEntry> Manifest,
    [property: JsonConverter(typeof(CopyNameListConverter))]
    IReadOnlyList<string> Picks,
    IReadOnlyList<CopyRecentOpen> Recent,
    string ResumeToken);

/// <summary>
/// One manifest line. Kind is a string on the wire too.
/// </summary>
public sealed record CopyManifestEntry(string Kind, string Name, string ContentHash, string AccessHash)
{
    /// <summary>
    /// ToLine and From copy the same four fields in the same order, so converting one way and then
    /// back keeps every value.
    /// </summary>
    public CopyManifestLine ToLine() => new(Kind, Name, ContentHash, AccessHash);
    public static CopyManifestEntry From(CopyManifestLine line) =>
        new(line.Kind, line.Name, line.ContentHash, line.AccessHash);
}

/// <summary>
/// The property: target puts each converter on the generated property, which is where the JSON
/// serializer looks for it.
/// </summary>
public sealed record CopyRecentOpen(
    [property: JsonConverter(typeof(CopyNameConverter))] string Name,
    [property: JsonConverter(typeof(CopyUtcConverter))] DateTime OpenedAtUtc);
