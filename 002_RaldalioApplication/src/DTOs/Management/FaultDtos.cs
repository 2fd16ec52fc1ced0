using Raldalio.Application.DTOs.Common;

namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// Stamps client faults up to a given id, from the given sources, as reviewed.
/// </summary>
public sealed record FaultReviewAll(
    int UpToId,
    IReadOnlyList<string> Sources);

/// <summary>Deletes faults already stamped as reviewed.</summary>
public sealed record FaultDeleteReviewed(
    IReadOnlyList<string> Sources);

/// <summary>
/// Stamps a recurring problem, identified by its signature, as fixed in a version.
/// </summary>
public sealed record FaultIssueFix(
    string Signature,
    string Version,
    int UpToId,
    IReadOnlyList<string> Sources);
