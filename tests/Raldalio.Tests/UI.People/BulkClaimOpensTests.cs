using Raldalio.Client.Import;

namespace Raldalio.Tests.UI.People;

/// The import page's row button switches on Match, Choose, Client and Form, and the queue names statuses its own way: each must be what the rules give.
public class BulkClaimOpensTests
{
    [Theory]
    [InlineData(BulkClaimStatus.TwoPossiblePeople, BulkClaimOpens.Match)]
    [InlineData(BulkClaimStatus.NoAuthorisation, BulkClaimOpens.Client)]
    [InlineData(BulkClaimStatus.UnmatchedClient, BulkClaimOpens.Match)]
    [InlineData(BulkClaimStatus.NeedsChoice, BulkClaimOpens.Choose)]
    public void The_page_opens_what_the_rules_say(BulkClaimStatus status, BulkClaimOpens opens)
    {
        var row = new BulkClaimRow { FileName = "a.pdf", Note = "", Status = status, ClientId = 7 };
        Assert.Equal(opens, BulkClaimRules.Opens(row));
    }
}
