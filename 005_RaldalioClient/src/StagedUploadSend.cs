using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Client;

/// <summary>How sending one staged upload came out: the upload the server returned, or the code,
/// status and wait that came back instead.</summary>
public sealed record StagedUploadSend(
    StagedUploadSendOutcome Outcome,
    StagedUploadDto? Upload = null,
    string? Code = null,
    int? Status = null,
    TimeSpan? RetryAfter = null);
