/*
 * Checks that choosing a funding purpose other than the payee's usual one on a new claim raises a
 * question. Answering yes must save the new purpose on the payment arrangement. Every API call is
 * recorded with its arguments, so after the answer is awaited the test can check the exact method
 * and values sent.
 */
using EvtaRel.UI.Profile.Edit;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Profile;

/// <summary>The claim form's question whether a purpose becomes the payee's usual one.</summary>
public class ClaimUsualPurposeTests
{
    [Fact]
    public async Task A_claim_for_another_purpose_asks_to_make_it_the_payees_usual_one()
    {
        // Holds every call the editor makes, in order, with its arguments.
        var calls = new List<(string Name, object?[]? Args)>();
        var editor = new ProfileEditor(ApiStub.With((name, args) =>
        {
            calls.Add((name, args));
            // Only the default-purpose call is answered, with a completed task. Every other call
            // gets null.
            return name == "SetPaymentArrangementDefaultPurposeAsync" ? Task.CompletedTask : null;
        }));
        await editor.SetServiceContextAsync(41, [new ServiceLineListDto { Id = 3, ServiceTypeName = "Home support", AllowsClaims = true }]);
        editor.SetClaims(7, new ServiceDocumentClaimsDto
        {
            ServiceDocumentId = 7, ServiceLineId = 3, StartDate = DateTime.Today.AddDays(-30), EndDate = DateTime.Today.AddDays(60),
            Pots = new FundingPotsDto { SupportLeft = 100m },
        });
        // The arrangement's usual purpose is Cleaning, so choosing Transport below is what
        // differs.
        editor.SetPayments([new PaymentArrangementDto { Id = 5, Name = "Kiri Care", FundingPurpose = FundingPurpose.Cleaning }]);
        Assert.True(editor.Open(new UserDetailDto { Id = 41, FirstName = "Ana" }, "addclaim:7"));
        var fields = editor.Items.OfType<FieldRow>().Select(r => r.Left).OfType<SelectField>().ToList();
        fields.First(f => f.Label == "Paid to").Set("Kiri Care");
        fields.First(f => f.Label == "Funding purpose").Set(FundingPurposeText.Label(FundingPurpose.Transport));

        // Exactly one ask line carries text. Once answered, its text becomes null, as the last
        // assertion checks.
        var ask = editor.Items.OfType<AskLine>().Single(a => a.Text is not null);
        Assert.StartsWith($"Use {FundingPurposeText.Label(FundingPurpose.Transport)} as", ask.Text);
        await ask.YesAsync();

        var sent = Assert.Single(calls, c => c.Name == "SetPaymentArrangementDefaultPurposeAsync");
        // The arguments are the arrangement id first, then the purpose chosen on the claim.
        Assert.Equal([5, FundingPurpose.Transport], sent.Args!);
        Assert.Null(ask.Text);
    }
}
