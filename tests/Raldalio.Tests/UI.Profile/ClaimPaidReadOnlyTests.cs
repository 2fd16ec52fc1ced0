/*
 * Checks that a paid claim opens read-only. The editor gets a service line that allows claims, one
 * service document holding a paid claim, and that claim's payment arrangement, which is now
 * archived and returned. It is then opened on the claim's key. The "Paid to" field must still name
 * the arrangement as a locked field, and no editable field may appear anywhere on the form.
 */
using EvtaRel.UI.Profile.Edit;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Profile;

/// <summary>A paid claim opened from the client's claims: read, never edited.</summary>
public class ClaimPaidReadOnlyTests
{
    [Fact]
    public async Task A_paid_claim_shows_the_payee_it_paid_locked_though_no_longer_offered()
    {
        var editor = new ProfileEditor(ApiStub.With((_, _) => null));
        await editor.SetServiceContextAsync(41, [new ServiceLineListDto { Id = 3, ServiceTypeName = "Home support", AllowsClaims = true }]);
        editor.SetClaims(7, new ServiceDocumentClaimsDto
        {
            ServiceDocumentId = 7, ServiceLineId = 3, StartDate = DateTime.Today.AddDays(-30), EndDate = DateTime.Today.AddDays(60),
            Pots = new FundingPotsDto { SupportLeft = 100m },
            SupportClaims =
            [
                new ServiceClaimListDto { Id = 90, ServiceDocumentId = 7, Status = ServiceClaimStatus.Paid, PaymentInformationId = 5,
                    PayeeName = "Kiri Care", Reference = "INV-204", AmountExcludingGst = 115m, GstUnsplit = true },
            ],
        });
        // Being archived and returned, this arrangement would not be offered for a new claim. The
        // locked field must still find it, because the claim's PaymentInformationId is 5.
        editor.SetPayments([new PaymentArrangementDto { Id = 5, Name = "Kiri Care", ReviewStatus = PaymentReviewStatus.Returned, IsArchived = true }]);

        // The key names the claim by its Id. Open returns whether the key resolved to something it
        // could show.
        Assert.True(editor.Open(new UserDetailDto { Id = 41, FirstName = "Ana" }, "claim:90"));

        // Both halves of every row are gathered, so an editable field on the right side cannot
        // slip past the check below.
        var shown = editor.Items.OfType<FieldRow>().SelectMany(r => new[] { r.Left, r.Right }).ToList();
        Assert.Equal("Kiri Care", shown.OfType<LockedField>().Single(f => f.Label == "Paid to").Value);
        Assert.DoesNotContain(shown, f => f is EditField);
    }
}
