using System;
using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Services;

/// <summary>
/// One current service link, as the editor will show it.
/// </summary>
public sealed record ClientEndLine(
    int LineId,
    string Label,
    ServiceLineStatus Status,
    bool ExitPending,
    ReasonForExit? ExitReason,
    DateTime? LastDay,
    DateTime? ProcessedOn);

/// <summary>
/// Everything the client end-of-service page shows, and the answer to whether it may be done yet.
/// </summary>
public sealed record ClientEndAssessment(
    bool IsOffered,
    bool CanEnd,
    string? RefusalCode,
    string? Refusal,
    DateTime? LastDay,
    DateTime? AvailableFrom,
    ReasonForExit? Reason,
    IReadOnlyList<ClientEndLine> Lines,
    IReadOnlyList<ClientEndLine> Outstanding);
