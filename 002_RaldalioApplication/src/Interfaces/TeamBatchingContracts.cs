using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Application.Interfaces;

/// <summary>The outcome of validating and staging one upload into the pool.</summary>
public sealed record StageResult(StageOutcome Outcome, StagedUploadDto? Upload = null);

/// <summary>The outcome of claiming one pooled upload for a document.</summary>
public sealed record ClaimResult(ClaimOutcome Outcome, string? StoragePath = null,
    string? Sha256 = null, long Length = 0);
