using System;
using System.Net;
using Raldalio.Application.Interfaces;
using Raldalio.Client.Offline.Reading;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// One read the sitting could not reach, for the kept transport to turn into
/// the HTTP the browser spoke.
/// </summary>
/// <remarks>
/// <para><b>Two shapes, one exception.</b> A failure
/// <see cref="CopyReadFailures.IsPassing"/> is <i>true</i> for is worth asking
/// again: the same request may get the file whole. Everything else is the copy
/// as it stands and says so.
/// </para>
/// <para><c>ApiException.ErrorCode</c> is what the caller switches on.
/// </para>
/// </remarks>
public sealed class CopyUnreadableException : ApiException
{
    /// <summary>
    /// What is said when trying again may give the reading back; the only
    /// place this sentence is written.
    /// </summary>
    public const string TryAgainSentence = "The offline copy could not be read just now. Try again.";

    /// <summary>
    /// What is said when the copy as it stands cannot give the answer, and for
    /// a store that is down; the only place this sentence is written.
    /// </summary>
    public const string UnreadableSentence = "This could not be read from the offline copy.";

    /// <summary>
    /// The failure name behind <see cref="TryAgainSentence"/>; the only place
    /// it is written, so the sentence and its name cannot drift apart.
    /// </summary>
    public const string TryAgainCode = "COPY_TRY_AGAIN";

    /// <summary>
    /// The failure name behind <see cref="UnreadableSentence"/>.
    /// </summary>
    public const string UnreadableCode = "COPY_UNREADABLE";

    /// <summary>
    /// The failure name behind a store that is down; it never says
    /// <see cref="UnreadableCode"/>.
    /// </summary>
    public const string FaultCode = "COPY_FAULT";

    /// <summary>
    /// A copy that cannot pass its gate.
    /// </summary>
    /// <param name="failure">
    /// Why it would not pass. Null where no failure was named; asking again
    /// may give the reading back.
    /// </param>
    /// <param name="innerException">
    /// The seal's refusal under this one, where it has one.
    /// </param>
    public CopyUnreadableException(SealFailure? failure, Exception? innerException = null)
        : this(failure, CopyReadFailures.IsPassing(failure), null, innerException)
    {
    }

    /// <summary>
    /// The payload every constructor funnels into. Without a sentence the
    /// message follows <paramref name="tryAgain"/>; without a code, so does
    /// the code.
    /// </summary>
    private CopyUnreadableException(
        SealFailure? failure, bool tryAgain, string? code, Exception? innerException, string? sentence = null)
        : base(
            sentence ?? (tryAgain ? TryAgainSentence : UnreadableSentence),
            statusCode: HttpStatusCode.ServiceUnavailable,
            isRefusal: false,
            errorCode: code ?? (tryAgain ? TryAgainCode : UnreadableCode),
            innerException: innerException)
    {
        Failure = failure;
        TryAgain = tryAgain;
    }

    /// <summary>The failure, where one was named.</summary>
    public SealFailure? Failure { get; }

    /// <summary>
    /// Whether asking again will give the reading back; the transport's
    /// <c>Retry-After</c> reads it.
    /// </summary>
    public bool TryAgain { get; }

    /// <summary>
    /// The sentence this exception carries - never the object's generic
    /// <see cref="ToString"/>.
    /// </summary>
    public override string UserMessage => Message;

    /// <summary>
    /// This failure in other words <i>as the same failure</i>: the message is
    /// the caller's, and <see cref="Failure"/>, <see cref="TryAgain"/> and
    /// <see cref="ApiException.ErrorCode"/> are this exception's own. A
    /// new-shape overload because <see cref="ApiException.InWords"/> is
    /// non-virtual.
    /// </summary>
    /// <param name="sentence">The sentence the transport sends.</param>
    /// <returns>The same kind, its shape intact.</returns>
    public new CopyUnreadableException InWords(string sentence)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sentence);

        // The original exception becomes the inner one, and its code is kept so a fault stays
        // COPY_FAULT after rewording; the fallback only applies where no code is set.
        return new CopyUnreadableException(
            Failure, TryAgain, ErrorCode ?? (TryAgain ? TryAgainCode : UnreadableCode), this, sentence);
    }

    /// <summary>
    /// Where opening the copy gave nothing back: the read did not finish.
    /// </summary>
    /// <param name="innerException">What ran over, where known.</param>
    /// <returns>An unreadable for a read that could not finish.</returns>
    public static CopyUnreadableException TimedOut(Exception? innerException = null)
    {
        // The read did not finish in time; asking again may give the reading
        // back.
        return new CopyUnreadableException(null, true, TryAgainCode, innerException);
    }

    /// <summary>
    /// A store that is down.
    /// </summary>
    /// <param name="innerException">What prevented the reading.</param>
    /// <returns>A fault, not the copy's word - never <c>COPY_UNREADABLE</c>.</returns>
    public static CopyUnreadableException Fault(Exception innerException)
    {
        ArgumentNullException.ThrowIfNull(innerException);

        // TryAgain is false but the code is COPY_FAULT, so callers that switch on the code can
        // tell a down store from a copy that refused.
        return new CopyUnreadableException(null, false, FaultCode, innerException);
    }
}
