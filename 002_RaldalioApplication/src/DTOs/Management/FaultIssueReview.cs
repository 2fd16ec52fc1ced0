namespace Raldalio.Application.DTOs.Management;

using System.Collections.Generic;

/// <summary>
/// A human's reading of one issue, held against the signature rather than an id.
/// </summary>
public sealed record FaultIssueReview(string Signature, int UpToId, IReadOnlyList<string> Sources);
