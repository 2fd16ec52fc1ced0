/*
 * Checks how connectivity failures are worded and what they say about whether a write may have
 * taken effect. It also checks how a computer sign-in refusal is sorted into an ending by its
 * error code.
 */
using Raldalio.Client;

namespace Raldalio.Tests.Client;

/// <summary>How the client words a failed call and reads a computer sign-in's refusal.</summary>
public class CallReadingTests
{
    /// <summary>
    /// A read that was not sent gives the short sentence, and a write adds "nothing was sent".
    /// OutcomeUnknown tells the user to check before trying again. A timed-out write says it may
    /// still go through.
    /// </summary>
    [Theory]
    [InlineData(ConnectivityKind.NotSent, true, false, "Raldalio could not be reached.")]
    [InlineData(ConnectivityKind.NotSent, false, false, "Raldalio could not be reached, so nothing was sent.")]
    [InlineData(ConnectivityKind.OutcomeUnknown, false, false, "Raldalio stopped answering part way through, so check whether it went through before you do it again.")]
    [InlineData(ConnectivityKind.NotSent, false, true, "Raldalio did not answer in time. It may still go through, so look again in a few minutes before you do it again.")]
    public void AFailedCallSaysWhetherAWriteMayHaveGone(ConnectivityKind kind, bool isRead, bool timedOut, string said)
    {
        var failure = new ConnectivityException(kind, isRead, timedOut: timedOut);

        Assert.Equal(said, failure.UserMessage);
        // MayStillLand is true only for a timed-out write. MayHaveLanded, read through the
        // Exception type, is true only for OutcomeUnknown, so the timed-out NotSent row gives one
        // true and one false.
        Assert.Equal(!isRead && timedOut, failure.MayStillLand);
        Assert.Equal(kind == ConnectivityKind.OutcomeUnknown, ((Exception)failure).MayHaveLanded());
    }

    [Fact]
    public void OtherWordsKeepTheFailureAsItWas()
    {
        // InWords replaces only the wording. The failure stays OutcomeUnknown, so MayHaveLanded is
        // still true.
        var failure = new ConnectivityException(ConnectivityKind.OutcomeUnknown).InWords("The note may have been saved.");

        Assert.Equal("The note may have been saved.", failure.ToUserMessage());
        Assert.Equal("The note may have been saved.", failure.ToClause());
        Assert.True(failure.MayHaveLanded());
    }

    [Theory]
    [InlineData("COMPUTER_SIGN_IN_UNKNOWN", PhoneCallEnding.Unknown)]
    [InlineData("COMPUTER_SIGN_IN_WITHDRAWN", PhoneCallEnding.Withdrawn)]
    [InlineData("SOMETHING_ELSE", PhoneCallEnding.Refused)]
    public void AComputerRefusalIsReadByItsCode(string code, PhoneCallEnding ending)
    {
        // A refused call with status 400 whose code is taken from the row.
        var refused = new PhoneCall<object>(PhoneCallEnding.Refused, 400, null, code, "No");

        // Two known codes map to their own endings. Any other code stays Refused.
        Assert.Equal(ending, ComputerCallReading.Read(refused).Ending);
    }
}
