/*
 * Drives ProfileEditor's money and consent forms without rendering them. Each test sets the
 * editor's permissions and loaded data, opens a form by key for one client, sets fields found by
 * label, and calls SaveAsync. It then checks Failure and which calls the stub recorded. The
 * constructor's stub logs each call's name and arguments in _calls and gives canned answers,
 * including an upload that fails and a claim delete that times out with an unknown outcome.
 */
using EvtaRel.UI.Profile.Edit;
using Raldalio.Application.DTOs.Consents;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Funding;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Profile;

/// <summary>The editor's money and consent forms: what they refuse before a save, and what they send.</summary>
public class ProfileMoneyFormsTests
{
    private readonly List<(string Name, object?[]? Args)> _calls = [];
    private readonly ProfileEditor _editor;
    private readonly UserDetailDto _client = new() { Id = 41, FirstName = "Ana", LastName = "Lee" };

    public ProfileMoneyFormsTests()
    {
        _editor = new ProfileEditor(ApiStub.With((name, args) =>
        {
            _calls.Add((name, args));
            return name switch
            {
                "AddClientConsentAsync" => Task.FromResult(new ClientConsentDto()),
                "RefundDepositAsync" => Task.FromResult<string>(null!),
                "UpdateUserAlertsAsync" => Task.FromResult(new List<UserAlertDto>()),
                "GetServiceLineTypesAsync" => Task.FromResult(new List<ServiceTypeDto>
                {
                    new() { Id = 20, Name = "Home support", Code = "HS", IsActive = true },
                    new() { Id = 21, Name = "Respite", Code = "RS", IsActive = true },
                }),
                "CreditClaimAsync" => Task.FromResult(77),
                "CreateClaimAsync" => Task.FromResult(12),
                "UploadDocumentAsync" => Task.FromException<Guid>(new InvalidOperationException("The store is full.")),
                "DeleteClaimAsync" => Task.FromException(new Raldalio.Client.ConnectivityException(Raldalio.Client.ConnectivityKind.OutcomeUnknown, timedOut: true)),
                "GetServiceLineNascsAsync" => Task.FromResult(new List<NascOptionDto>()),
                _ => null,
            };
        }));
    }

    /// <summary>
    /// Looks through both halves of every FieldRow for the first field of type T with exactly that
    /// label. First throws if none matches, so a renamed label fails the test at lookup.
    /// </summary>
    private T Field<T>(string label) where T : EditField =>
        _editor.Items.OfType<FieldRow>().SelectMany(r => new[] { r.Left, r.Right }).OfType<T>().First(f => f.Label == label);

    [Fact]
    public async Task A_consent_from_someone_else_names_them_before_it_is_sent()
    {
        _editor.CanEditRecords = true;
        _editor.SetConsents(new ClientConsentsDto { ClientId = 41 });
        Assert.True(_editor.Open(_client, "addconsent"));
        // Choosing a parent or guardian makes a name required, so the first save is refused before
        // any call is made.
        Field<SelectField>("Kind").Set("A parent or guardian");

        await _editor.SaveAsync();
        Assert.Equal("Give the person's name, or the organisation's.", _editor.Failure);
        Assert.DoesNotContain(_calls, c => c.Name == "AddClientConsentAsync");

        Field<TextField>("Name").Set("Mere Lee");
        await _editor.SaveAsync();
        var sent = Assert.Single(_calls, c => c.Name == "AddClientConsentAsync");
        // The client id 41 goes as the first argument, and the consent request with the typed name
        // as the second.
        Assert.Equal(41, sent.Args![0]);
        Assert.Equal("Mere Lee", ((SaveClientConsentRequest)sent.Args[1]!).Name);
    }

    [Theory]
    [InlineData("250.00", "A refund cannot be for more than the unspent balance — $200.00 is held.", false)]
    [InlineData("150.00", null, true)]
    public async Task A_refund_stays_within_what_is_unspent(string amount, string? refusal, bool sent)
    {
        _editor.CanManageDeposits = true;
        // The figures hold 200 with none spent. A refund of 250 is refused with a sentence naming
        // $200.00, while 150 is sent.
        _editor.DepositLoaded(new ClientDepositDto(), new DepositFigures(200m, 200m, 0m));
        Assert.True(_editor.Open(_client, "depositrefund"));
        Field<TextField>("Amount to refund").Set(amount);
        Field<AreaField>("Why").Set("Returned at the family's request, agreed with the coordinator.");

        await _editor.SaveAsync();

        Assert.Equal(refusal, _editor.Failure);
        Assert.Equal(sent, _calls.Any(c => c.Name == "RefundDepositAsync"));
    }

    [Theory]
    [InlineData("150.00", "A claim for more than this service authorisation has left is refused — $100.00 is left.")]
    [InlineData("80.00", ProfileEditor.ClaimFileRequired)]
    public async Task A_new_claim_is_refused_past_what_is_left_and_then_without_its_invoice(string amount, string refusal)
    {
        // At 150 the claim exceeds the 100 left and is refused for its amount. At 80 it passes
        // that check and is refused for the missing invoice, so the amount check comes first.
        await FillNewClaimAsync(amount);

        await _editor.SaveAsync();

        Assert.Equal(refusal, _editor.Failure);
        Assert.DoesNotContain(_calls, c => c.Name == "CreateClaimAsync");
    }

    // A new claim on a service authorisation with $100.00 left, filled in but for its invoice file.
    private async Task FillNewClaimAsync(string amount)
    {
        // The client gets one line that allows claims, and SetClaims attaches document 7 to it
        // with 100 left in support.
        await _editor.SetServiceContextAsync(41, [new ServiceLineListDto { Id = 3, ServiceTypeName = "Home support", AllowsClaims = true }]);
        _editor.SetClaims(7, new ServiceDocumentClaimsDto
        {
            ServiceDocumentId = 7, ServiceLineId = 3, StartDate = DateTime.Today.AddDays(-30), EndDate = DateTime.Today.AddDays(60),
            Pots = new FundingPotsDto { SupportLeft = 100m },
        });
        _editor.SetPayments([new PaymentArrangementDto { Id = 5, Name = "Kiri Care", ReviewStatus = PaymentReviewStatus.Approved }]);
        // The key addclaim:7 opens the new-claim form on document 7, set just above.
        Assert.True(_editor.Open(_client, "addclaim:7"));
        Field<SelectField>("Paid to").Set("Kiri Care");
        // SelectedIndex 0 picks the first option without naming it.
        Field<SelectField>("Funding purpose").SelectedIndex = 0;
        Field<DateField>("From").Set(DateTime.Today.AddDays(-14).ToString("yyyy-MM-dd"));
        Field<DateField>("To").Set(DateTime.Today.AddDays(-7).ToString("yyyy-MM-dd"));
        Field<TextField>("Amount as invoiced").Set(amount);
        Field<SelectField>("Addressed to").SelectedIndex = 0;
        Field<TextField>("Invoice number").Set("INV-204");
    }

    // A new claim whose invoice failed, and whose delete timed out and may still land, is not said to be on the record.
    [Fact]
    public async Task A_new_claims_delete_that_may_still_land_leaves_the_claim_said_maybe_on_the_record()
    {
        await FillNewClaimAsync("80.00");
        // With an invoice attached, the save gets past its checks. The stub then creates claim 12,
        // and the upload throws. The delete that follows times out with an unknown outcome, so
        // Failure must say the claim may still be on the record.
        _editor.Items.OfType<FilesField>().First(f => f.Heading == "Invoices").Add(new PendingFile("invoice.pdf", "application/pdf", [1]));

        await _editor.SaveAsync();
        await _editor.ConfirmCheckAsync();

        Assert.Contains(_calls, c => c.Name == "DeleteClaimAsync");
        Assert.Contains("the claim may still be on the record", _editor.Failure);
    }

    [Fact]
    public async Task An_edited_alert_is_sent_changed_among_the_others()
    {
        // Both alerts are set on the client before alert:8 opens the form for the alert with id 8.
        _client.ServiceClientDetails = new ServiceClientDetailsDto
        {
            Alerts = [new UserAlertDto(8, AlertType.Allergy, "Peanuts", true, 0, null), new UserAlertDto(9, AlertType.Risk, "Stairs", true, 1, null)],
        };
        Assert.True(_editor.Open(_client, "alert:8"));
        Field<AreaField>("Headline").Set("Peanuts and tree nuts");

        await _editor.SaveAsync();

        var sent = (UpdateUserAlertsRequest)Assert.Single(_calls, c => c.Name == "UpdateUserAlertsAsync").Args![1]!;
        // The request carries both alerts, with only alert 8's note changed. They are sorted by id
        // here because the order sent is not checked.
        Assert.Equal(["Peanuts and tree nuts", "Stairs"], sent.Alerts.OrderBy(a => a.Id).Select(a => a.Note));
    }

    [Theory]
    [InlineData("120.00", "A credit cannot be for more than the claim it reverses — $115.00 was paid.", false)]
    [InlineData("115.00", null, true)]
    public async Task A_credit_takes_back_no_more_than_was_paid(string amount, string? refusal, bool sent)
    {
        _editor.CanCredit = true;
        // The paid claim 12 is 100 plus 15 GST, so a credit may take back at most 115. A credit of
        // 120 is refused, and 115 goes out as CreditClaimAsync with claim 12 as its first
        // argument.
        _editor.SetClaims(7, new ServiceDocumentClaimsDto
        {
            ServiceDocumentId = 7, ServiceLineId = 3,
            SupportClaims = [new ServiceClaimListDto { Id = 12, ServiceDocumentId = 7, Status = ServiceClaimStatus.Paid, AmountExcludingGst = 100m, Gst = 15m, PaymentInformationId = 5 }],
        });
        Assert.True(_editor.Open(_client, "addcredit:12"));
        Field<TextField>("Amount to credit").Set(amount);
        Field<AreaField>("Administration note").Set("Invoice 204 was billed twice.");

        await _editor.SaveAsync();

        Assert.Equal(refusal, _editor.Failure);
        Assert.Equal(sent, _calls.Any(c => c.Name == "CreditClaimAsync" && (int)c.Args![0]! == 12));
    }

    [Fact]
    public async Task A_new_authorisation_goes_onto_a_line_held_or_a_new_line_of_a_type_not_held()
    {
        _editor.CanAddAuthorisation = true;
        _editor.CanManageServices = true;
        // The client holds a line of type 20, so of the stub's two active types, type 20 appears
        // as the held line and only type 21 is offered as a new line.
        await _editor.SetServiceContextAsync(41, [new ServiceLineListDto { Id = 3, ServiceTypeId = 20, ServiceTypeName = "Home support", ServiceTypeCode = "HS" }]);

        Assert.True(_editor.Open(_client, "addauthorisation"));

        // Each option reads as name · code, with a new line prefixed by New line.
        Assert.Equal(["Home support · HS", "New line — Respite · RS"], Field<SelectField>("Service line").Options);
    }
}
