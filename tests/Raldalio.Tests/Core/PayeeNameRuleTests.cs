namespace Raldalio.Tests.Core;

// The payment information form (job: a client's payees): a new reimbursement account has to name the person it is typed for.
public class PayeeNameRuleTests
{
    [Theory]
    [InlineData("MS ANA  SILVA", true)]
    [InlineData("a.silva & j.silva", false)]
    [InlineData("Ana Silvano", false)]
    [InlineData("Ben Tane", false)]
    [InlineData("", false)]
    public void An_account_names_the_person_by_a_whole_name_they_go_by(string accountName, bool names) =>
        Assert.Equal(names, Raldalio.Core.Funding.PayeeRouteRules.NameAppearsOnAccount(null, accountName, ["Ana Silva", ""]));

    [Fact]
    public void The_accounts_own_description_names_it_too() =>
        Assert.True(Raldalio.Core.Funding.PayeeRouteRules.NameAppearsOnAccount("Household", "Silva household", ["Ana Silva"]));
}
