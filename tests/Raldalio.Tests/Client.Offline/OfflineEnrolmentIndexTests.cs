/*
 * Tests how OfflineEnrolmentIndexFormat.Read turns the bytes of the kept-accounts index file into
 * an outcome and a body.
 */
using System.Text;
using Raldalio.Client.Offline;

namespace Raldalio.Tests.Client.Offline;

/// <summary>The index of the accounts kept on this computer, as its file reads back.</summary>
public class OfflineEnrolmentIndexTests
{
    [Fact]
    public void An_entry_that_names_nothing_leaves_the_other_accounts_kept()
    {
        var kept = Guid.NewGuid();
        // The second entry has an empty tenant id. It is dropped, while the first account is kept,
        // and the outcome is still Found.
        var json = $$"""{"format":1,"accounts":[{"tenant":"{{kept}}","account":"{{kept}}"},{"tenant":"{{Guid.Empty}}","account":"{{kept}}"}]}""";
        var (outcome, body) = OfflineEnrolmentIndexFormat.Read(Encoding.UTF8.GetBytes(json));
        Assert.Equal(OfflineReadOutcome.Found, outcome);
        Assert.Equal(kept, Assert.Single(body!.Accounts).AccountId);
    }

    [Fact]
    public void A_file_that_is_not_json_reads_as_failed_not_as_no_account()
    {
        // Truncated JSON reads as Failed with a null body, which is kept apart from a readable
        // file that lists no accounts.
        var (outcome, body) = OfflineEnrolmentIndexFormat.Read(Encoding.UTF8.GetBytes("{\"format\":1,\"accounts\":["));
        Assert.Equal(OfflineReadOutcome.Failed, outcome);
        Assert.Null(body);
    }
}
