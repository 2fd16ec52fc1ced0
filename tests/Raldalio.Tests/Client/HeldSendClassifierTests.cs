/*
 * Checks how the answer to one held send becomes a verdict: Sent, Stop with a reason,
 * SpendAttempt, or NeedsYou. The answer is an HTTP status with an optional error code, or a lost
 * answer with only its ending. The online flag is passed in beside the answer and changes the
 * verdict for a server error.
 */
using Raldalio.Client.Offline.Items;

namespace Raldalio.Tests.Client;

/// <summary>What a held send's answer means: sent, stop (and why), spend an attempt, or the member's to read.</summary>
public class HeldSendClassifierTests
{
    /// <summary>
    /// A 500 spends an attempt when online but stops as NotOnline when offline. A 401 stops as
    /// SignedOut and a 429 as Later. A 408 and a 302 both leave the outcome unknown. A 422 is
    /// NeedsYou, the member's to read.
    /// </summary>
    [Theory]
    [InlineData(201, null, true, HeldSendVerdictKind.Sent, null)]
    [InlineData(409, "ALREADY_SENT", true, HeldSendVerdictKind.Sent, null)]          // the code wins over the status
    [InlineData(500, null, true, HeldSendVerdictKind.SpendAttempt, null)]
    [InlineData(500, null, false, HeldSendVerdictKind.Stop, HeldStopReason.NotOnline)]
    [InlineData(503, "MAINTENANCE", true, HeldSendVerdictKind.Stop, HeldStopReason.NotSent)]
    [InlineData(500, "MAINTENANCE", true, HeldSendVerdictKind.SpendAttempt, null)]   // maintenance only on a 503
    [InlineData(401, null, true, HeldSendVerdictKind.Stop, HeldStopReason.SignedOut)]
    [InlineData(429, null, true, HeldSendVerdictKind.Stop, HeldStopReason.Later)]
    [InlineData(408, null, true, HeldSendVerdictKind.Stop, HeldStopReason.OutcomeUnknown)]
    [InlineData(302, null, true, HeldSendVerdictKind.Stop, HeldStopReason.OutcomeUnknown)]
    [InlineData(422, null, true, HeldSendVerdictKind.NeedsYou, null)]
    public void Answer_is_judged_by_code_then_status(int status, string? code, bool online, HeldSendVerdictKind kind, HeldStopReason? reason)
    {
        var verdict = HeldSendClassifier.Classify(HeldSendAnswer.Answer(status, code), online);

        Assert.Equal(kind, verdict.Kind);
        // Reason is null for every kind except Stop, so the nullable reason is compared on every
        // row as well.
        Assert.Equal(reason, verdict.Reason);
    }

    [Fact]
    public void A_lost_answer_stops_without_reading_a_status()
    {
        // A lost answer has no status to read; its ending becomes the stop reason even while
        // online.
        var verdict = HeldSendClassifier.Classify(HeldSendAnswer.Lost(HeldSendEnding.OutcomeUnknown), online: true);

        Assert.Equal(HeldStopReason.OutcomeUnknown, verdict.Reason);
    }
}
