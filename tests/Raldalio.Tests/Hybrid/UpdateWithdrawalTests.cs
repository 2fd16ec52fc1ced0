using EvtaRel.Hybrid;
using Velopack;

namespace Raldalio.Tests.Hybrid;

public class UpdateWithdrawalTests
{
    [Theory]
    [InlineData("1.9.0", true)]   // the feed went back below the download
    [InlineData("2.0.0", false)]  // the download is still the newest
    [InlineData("2.1.0", null)]   // something newer than the download is offered
    [InlineData(null, true)]      // the feed offers nothing
    public void Judges_the_download_against_the_feed(string? newest, bool? withdrawn)
        => Assert.Equal(withdrawn, UpdateWithdrawal.Judge(
            SemanticVersion.Parse("2.0.0"), newest is null ? null : SemanticVersion.Parse(newest)));
}
