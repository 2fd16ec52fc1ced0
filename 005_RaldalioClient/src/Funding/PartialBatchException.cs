namespace Raldalio.Client.Funding;

/// <summary>
/// A batch that stopped partway through, having already made some of its changes.
///
/// <para>
/// "Nothing was changed" described only what the whole batch had left undone, and Decline on
/// request enables on any amount, so ticking ten out of eleven declined and queued the ten: a
/// clean false statement on the confirmation that says nothing was decided. The operation becomes
/// this, and the page names what was done and what was not.
/// </para>
///
/// <para>
/// Carries how many were done so the gap is narrowed rather than the question merely relabelled:
/// a closed browser arrives here as the stream ending, and only a declared count names the genuine
/// window. The two cases then read differently and ask differently - a proven stop names the number
/// and does not ask whether to reload at all - which separates what happened from what is in doubt.
/// </para>
/// </summary>
public sealed class PartialBatchException : Exception
{
    /// <summary>
    /// The message and inner exception pass straight to the base, so the original failure stays
    /// reachable. No check is made that done lies between zero and total: a decline on request can
    /// carry a done count with a zero total.
    /// </summary>
    public PartialBatchException(int done, int total, string message, Exception? inner)
        : base(message, inner)
    {
        Done = done;
        Total = total;
    }

    /// <summary>Claims actually changed before the stop. Zero where the stop predates the first.</summary>
    public int Done { get; }

    /// <summary>Claims the batch was meant to change. Zero where one does not apply, as decline on request.</summary>
    public int Total { get; }
}
