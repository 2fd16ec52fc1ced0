/*
 * Holds the sync reply as one immutable record; only the optional nonce expiry uses a custom
 * converter, the same one used for request open times.
 */
using System.Text.Json.Serialization;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Application.DTOs.Offline;

public sealed record CopySyncResponse(
    CopyGrant Grant,
    int Generation,
    bool ReplaceWhole,
    string CopyKey,
    IReadOnlyList<CopyPageDto> Pages,
    IReadOnlyList<string> Removals,
    string ResumeToken,
    bool Done,
    string AckToken,
    string NextNonce,
    [property: JsonConverter(typeof(CopyUtcConverter))] DateTime? NextNonceExpiresUtc);
