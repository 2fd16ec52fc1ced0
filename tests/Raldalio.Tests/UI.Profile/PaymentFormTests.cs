using EvtaRel.UI.Profile.Edit;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Funding;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Profile;

/// <summary>The payment form: a new payee is saved through the fields the form shows (issue 35).</summary>
public class PaymentFormTests
{
    // A new reimbursement account has to name the person it is for (PayeeRouteRules.NameAppearsOnAccount).
    [Theory]
    [InlineData("Ana Lee", true)]
    [InlineData("Ben Tane", false)]
    public async Task A_new_reimbursement_account_naming_the_person_is_saved_and_one_typed_for_someone_else_refused(string accountName, bool saved)
    {
        var calls = new List<string>();
        var editor = new ProfileEditor(ApiStub.With((name, _) =>
        {
            calls.Add(name);
            return name == "CreatePaymentArrangementAsync" ? Task.FromResult(9) : null;
        })) { CanManageFunding = true };
        await editor.SetServiceContextAsync(41, []);
        editor.SetPayments([]);
        Assert.True(editor.Open(new UserDetailDto { Id = 41, FirstName = "Ana", LastName = "Lee" }, "addpayment"));
        // Only what the form shows is filled in, as a person would.
        IEnumerable<EditItem> Shown() => editor.Items.OfType<FieldRow>().Where(r => r.When?.Invoke() ?? true).SelectMany(r => new[] { r.Left, r.Right });
        T Field<T>(string label) where T : EditField => Shown().OfType<T>().First(f => f.Label == label);

        Shown().OfType<PayeeLookupField>().Single().ChooseRoute(PayeeRoute.Reimbursement);
        Field<TextField>("Account name").Set(accountName);
        Field<BankAccountField>("Bank account").Set("12-3456-0123456-001");
        var purpose = Field<SelectField>("Funding purpose");
        purpose.Set(purpose.Options[0]);
        await editor.SaveAsync();
        await editor.ConfirmCheckAsync();

        Assert.Equal(saved, editor.Failure is null);
        Assert.Equal(saved, calls.Contains("CreatePaymentArrangementAsync"));
    }
}
