/*
 * Checks BulkClaimRules. Classify sorts an imported claim by how many clients and authorisations
 * matched, whether the payee checks out and whether the claim was already made. Opens says which
 * screen a row of a given status leads to.
 */
using Raldalio.Client.Import;

namespace Raldalio.Tests.UI.People;

public class BulkClaimRulesTests
{
    /// The import page's row button switches on Match, Choose, Client and Form, and the queue names statuses its own way: each must be what the rules give.
    [Theory]
    [InlineData(BulkClaimStatus.TwoPossiblePeople, BulkClaimOpens.Match)]
    [InlineData(BulkClaimStatus.NoAuthorisation, BulkClaimOpens.Client)]
    [InlineData(BulkClaimStatus.UnmatchedClient, BulkClaimOpens.Match)]
    [InlineData(BulkClaimStatus.NeedsChoice, BulkClaimOpens.Choose)]
    public void The_page_opens_what_the_rules_say(BulkClaimStatus status, BulkClaimOpens opens)
    {
        // Every field but Status is the same across the cases, so the cases differ only by status.
        var row = new BulkClaimRow { FileName = "a.pdf", Note = "", Status = status, ClientId = 7 };
        Assert.Equal(opens, BulkClaimRules.Opens(row));
    }

    /// <summary>
    /// Zero or two clients and no authorisation each stop a claim. Two authorisations ask for a
    /// choice even when the claim is already made, while a single claimed authorisation gives
    /// AlreadyClaimed. A payee that fails gives CheckPayee, and only one client with one
    /// authorisation and neither problem gives Ready.
    /// </summary>
    [Theory]
    [InlineData(0, 1, true, false, BulkClaimStatus.NoClient)]
    [InlineData(2, 1, true, false, BulkClaimStatus.TwoPossiblePeople)]
    [InlineData(1, 0, true, false, BulkClaimStatus.NoAuthorisation)]
    [InlineData(1, 2, true, true, BulkClaimStatus.ChooseAuthorisation)]
    [InlineData(1, 1, true, true, BulkClaimStatus.AlreadyClaimed)]
    [InlineData(1, 1, false, false, BulkClaimStatus.CheckPayee)]
    [InlineData(1, 1, true, false, BulkClaimStatus.Ready)]
    public void Only_one_client_and_one_authorisation_go_on_to_the_form(int clients, int authorisations, bool payee, bool claimed, BulkClaimStatus status)
    {
        Assert.Equal(status, BulkClaimRules.Classify(clients, authorisations, payee, claimed));
    }
}
