using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Client.Offline.Items;

/// <summary>
/// The verifier for when there is no server to ask: it never waits and always answers
/// that nothing was answered.
/// </summary>
public sealed class NoReceiptVerifier : IReceiptVerifier
{
    /// <summary>
    /// This single shared instance is the only one; the private constructor stops any other being
    /// made.
    /// </summary>
    public static NoReceiptVerifier Instance { get; } = new();

    private NoReceiptVerifier()
    {
    }

    /// <summary>
    /// The keys, session and token are never looked at. The task is already complete, so nothing
    /// waits and cancellation has no effect. Every call gives NotAnswered.
    /// </summary>
    public Task<ReceiptsVerifyRead> VerifyReceiptsAsync(
        IReadOnlyList<string> keys, Guid sessionId, CancellationToken cancellationToken = default)
        => Task.FromResult(ReceiptsVerifyRead.None);
}

/// <summary>
/// The verify answer on the non-throwing path. A read that proved nothing returns
/// <see cref="None"/> rather than throwing; <see cref="Of"/> wraps a body that was answered.
/// </summary>
public sealed partial record ReceiptsVerifyRead(
    ReceiptsVerifyOutcome Outcome,
    ReceiptsVerifyResponse? Value)
{
    /// <summary>
    /// The shared NotAnswered read has a null Value; callers must check Outcome before Value.
    /// </summary>
    public static ReceiptsVerifyRead None { get; } = new(ReceiptsVerifyOutcome.NotAnswered, null);

    /// <summary>
    /// An Answered read always carries a body, because a null body throws here instead.
    /// </summary>
    public static ReceiptsVerifyRead Of(ReceiptsVerifyResponse value)
        => new(ReceiptsVerifyOutcome.Answered, value ?? throw new ArgumentNullException(nameof(value)));
}
