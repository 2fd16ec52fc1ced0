/*
 * Checks that saving the taxi account form after a card is removed sends two calls in order: first
 * the removed card as returned, then the account with the cards left. The API delegate records
 * each call's name and arguments so their order and payloads can be compared.
 */
using EvtaRel.UI.Profile.Edit;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Profile;

/// <summary>The taxi account form: a card taken out of it is archived before the account is saved.</summary>
public class TaxiAccountFormTests
{
    [Fact]
    public async Task A_card_taken_out_is_archived_before_the_account_is_saved()
    {
        var calls = new List<(string Name, object?[]? Args)>();
        // Only the two update calls return a task; every other call returns null.
        var editor = new ProfileEditor(ApiStub.With((name, args) =>
        {
            calls.Add((name, args));
            return name switch
            {
                "UpdateTaxiAccountCardsAsync" => Task.CompletedTask,
                "UpdateTaxiAccountAsync" => Task.FromResult(new TaxiAccountDto()),
                _ => null,
            };
        })) { CanChangeTaxiAccounts = true };
        var account = new TaxiAccountDto
        {
            Id = 6, ClientId = 41, CompanyId = 2, CompanyName = "Blue Cabs", Reference = "CC-12",
            Cards = [new() { CardNumber = "A100" }, new() { CardNumber = "B200", State = TaxiVoucherCardState.Lost }],
        };
        editor.SetTaxis(new ClientTaxisDto { ClientId = 41, Accounts = [account] }, [new TaxiCompanyDto { Id = 2, Name = "Blue Cabs", IsActive = true }]);
        Assert.True(editor.Open(new UserDetailDto { Id = 41, FirstName = "Ana", LastName = "Lee" }, "taxiaccount:6"));

        // Runs the Remove action on the first card's group head, which leaves only the lost card
        // on the form.
        editor.Items.OfType<GroupHead>().First(h => h.Label == "Card 1").Remove!();
        await editor.SaveAsync();

        Assert.Null(editor.Failure);
        Assert.Equal(["UpdateTaxiAccountCardsAsync", "UpdateTaxiAccountAsync"], calls.Select(c => c.Name));
        // The third argument of the first call is the list to archive: exactly one card, marked
        // Returned and carrying the account's company id 2.
        var archived = Assert.Single((List<TaxiVoucherCardRequest>)calls[0].Args![2]!);
        Assert.Equal(("A100", TaxiVoucherCardState.Returned, 2), (archived.CardNumber, archived.State, archived.CompanyId));
        // The account save that follows carries only the card that stayed.
        Assert.Equal(["B200"], ((SaveTaxiAccountRequest)calls[1].Args![2]!).Cards.Select(c => c.CardNumber));
    }
}
