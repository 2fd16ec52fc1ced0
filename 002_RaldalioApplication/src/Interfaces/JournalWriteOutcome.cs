using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>Result of a journal append through the API service: the written row, or a
/// typed refusal (the sample <c>errorCode</c> protocol — no
/// locale-keyed strings in business flow).</summary>
public sealed record JournalWriteOutcome(
    JournalWriteResultDto? Result,
    JournalWriteRefusal? Refusal = null,
    string? Message = null)
{
    /// <summary>
    /// Success always carries a result with no refusal and no message.
    /// </summary>
    public static JournalWriteOutcome Ok(JournalWriteResultDto result) => new(result);

    /// <summary>
    /// A refusal always has a null Result, so callers test Result or Refusal, never both.
    /// </summary>
    public static JournalWriteOutcome Refused(JournalWriteRefusal refusal, string message) =>
        new(null, refusal, message);
}
