/*
 * Drives the payment form through ProfileEditor as a user would, filling only fields whose row is
 * currently shown. A reimbursement account is saved only when it carries the client's own name. A
 * new company payee is saved with its details once the lookup by number finds nobody.
 * PayeeLookupField must ignore a search answer that arrives after the typed number changed. Each
 * save is SaveAsync followed by ConfirmCheckAsync, and the outcome is read from Failure together
 * with whether the create call went out.
 */
using EvtaRel.UI.Profile.Edit;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Funding;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Profile;

/// <summary>The payment form: a new payee is saved through the fields the form shows.</summary>
public class PaymentFormTests
{
    // A new reimbursement account has to name the person it is for (PayeeRouteRules.NameAppearsOnAccount).
    [Theory]
    [InlineData("Ana Lee", true)]
    [InlineData("Ben Tane", false)]
    public async Task A_new_reimbursement_account_naming_the_person_is_saved_and_one_typed_for_someone_else_refused(string accountName, bool saved)
    {
        // Only call names are recorded. The create call answers with a new id of 9.
        var calls = new List<string>();
        var editor = new ProfileEditor(ApiStub.With((name, _) =>
        {
            calls.Add(name);
            return name == "CreatePaymentArrangementAsync" ? Task.FromResult(9) : null;
        })) { CanManageFunding = true };
        // The form is opened with no service lines at all.
        await editor.SetServiceContextAsync(41, []);
        editor.SetPayments([]);
        Assert.True(editor.Open(new UserDetailDto { Id = 41, FirstName = "Ana", LastName = "Lee" }, "addpayment"));
        // Only what the form shows is filled in, as a person would.
        IEnumerable<EditItem> Shown() => editor.Items.OfType<FieldRow>().Where(r => r.When?.Invoke() ?? true).SelectMany(r => new[] { r.Left, r.Right });
        // Rows whose When condition is false are skipped, and a row without one counts as shown.
        // So Field finds only a field a user could see, taking the first with that label.
        T Field<T>(string label) where T : EditField => Shown().OfType<T>().First(f => f.Label == label);

        // Choosing the route first brings up the account fields that route needs.
        Shown().OfType<PayeeLookupField>().Single().ChooseRoute(PayeeRoute.Reimbursement);
        // The first inline row uses the client's own first and last name. The second names someone
        // else and must be refused.
        Field<TextField>("Account name").Set(accountName);
        Field<BankAccountField>("Bank account").Set("12-3456-0123456-001");
        var purpose = Field<SelectField>("Funding purpose");
        // Any purpose will do, so the first option is taken.
        purpose.Set(purpose.Options[0]);
        await editor.SaveAsync();
        // The save is confirmed in a second step before the outcome is read.
        await editor.ConfirmCheckAsync();

        Assert.Equal(saved, editor.Failure is null);
        Assert.Equal(saved, calls.Contains("CreatePaymentArrangementAsync"));
    }

    // A new company is paid into a contractor account, not refused as the client's reimbursement.
    [Fact]
    public async Task A_new_company_payee_with_its_details_is_saved()
    {
        var calls = new List<string>();
        var editor = new ProfileEditor(ApiStub.With((name, _) =>
        {
            calls.Add(name);
            // The payee search answers with an empty list, so no existing contractor is found and
            // the lookup can offer to create one.
            return name switch
            {
                "CreatePaymentArrangementAsync" => Task.FromResult(9),
                "SearchPayeesAsync" => Task.FromResult(new List<PayeeSearchResultDto>()),
                _ => null,
            };
        })) { CanManageFunding = true, CanAddContractors = true };
        await editor.SetServiceContextAsync(41, []);
        editor.SetPayments([]);
        Assert.True(editor.Open(new UserDetailDto { Id = 41, FirstName = "Ana", LastName = "Lee" }, "addpayment"));
        IEnumerable<EditItem> Shown() => editor.Items.OfType<FieldRow>().Where(r => r.When?.Invoke() ?? true).SelectMany(r => new[] { r.Left, r.Right });
        T Field<T>(string label) where T : EditField => Shown().OfType<T>().First(f => f.Label == label);

        Shown().OfType<PayeeLookupField>().Single().ChooseRoute(PayeeRoute.Company);
        // The lookup is fetched again after the route is chosen, so the field used is the one now
        // shown.
        var lookup = Shown().OfType<PayeeLookupField>().Single();
        lookup.SetText("49-091-850");
        // The search runs in the background. This polls every 20 ms for about two seconds at most
        // until the lookup offers to create, and goes on regardless if it never does.
        for (var i = 0; i < 100 && !lookup.ShowCreate; i++) await Task.Delay(20);
        // Picking new brings up the company detail fields that are filled next.
        lookup.PickNew();
        Field<TextField>("Company name").Set("Kowhai Care Ltd");
        Field<TextField>("Contact person").Set("Mere Kowhai");
        Field<TextField>("Contact phone").Set("021 555 0101");
        Field<TextField>("Contact email").Set("mere@kowhai.example");
        Field<AddressField>("Address").Seed("12 Quay Street", "Auckland Central", "Auckland", "1010");
        // For a company, the account name is the company's own name rather than the client's.
        Field<TextField>("Account name").Set("Kowhai Care Ltd");
        Field<BankAccountField>("Bank account").Set("12-3456-0123456-001");
        var purpose = Field<SelectField>("Funding purpose");
        purpose.Set(purpose.Options[0]);
        await editor.SaveAsync();
        await editor.ConfirmCheckAsync();

        Assert.Null(editor.Failure);
        Assert.Contains("CreatePaymentArrangementAsync", calls);
    }

    // A lookup that answers after the number was changed does not show its payee for the new number.
    [Fact]
    public async Task A_lookup_answering_after_the_number_changed_finds_nobody()
    {
        // The search result is held back until the test releases it, so the number can change
        // while the search is still running.
        var answer = new TaskCompletionSource<IReadOnlyList<PayeeSearchResultDto>>();
        // The lookup is built directly with a search function that always returns the held task,
        // plus the client's id and name.
        var lookup = new PayeeLookupField(_ => answer.Task, 41, "Ana Lee");
        lookup.ChooseRoute(PayeeRoute.Company);
        lookup.SetText("49-091-850");
        // Waits until the search is under way before the number is changed.
        for (var i = 0; i < 100 && !lookup.IsSearching; i++) await Task.Delay(20);

        // Dropping one digit means the pending answer now belongs to a number no longer typed.
        lookup.SetText("49-091-85");
        // The released answer holds a contractor whose number matches the old text exactly.
        answer.SetResult([new PayeeSearchResultDto { ContractorId = 3, Name = "Kowhai Care Ltd", IRDNumber = "49-091-850" }]);
        // A late result gets about half a second to show before the test checks that none did.
        for (var i = 0; i < 25 && lookup.Found is null; i++) await Task.Delay(20);

        Assert.Null(lookup.Found);
    }
}
