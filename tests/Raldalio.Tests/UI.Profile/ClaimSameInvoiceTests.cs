/*
 * Checks the new-claim form's duplicate-invoice warning. A fake text reader hands the editor an
 * invoice's lines as page rows. The editor is opened to add a claim on service document 7, reads
 * that invoice, and compares what it reads with the claims already on the document. When an
 * existing claim has the same invoice number, amount and date, a live note must say so and name
 * who entered that claim.
 */
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Import;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Profile;

/// <summary>The new claim's check for the same invoice already claimed on its service period.</summary>
public class ClaimSameInvoiceTests
{
    /// <summary>An invoice read off a scan: each line one row.</summary>
    private sealed class Scan(params string[] lines) : IDocumentTextReader
    {
        /// <summary>
        /// Plain text is never offered, so the editor has to read the invoice through its page
        /// rows.
        /// </summary>
        public Task<string?> ReadAsync(string fileName, byte[] bytes) => Task.FromResult<string?>(null);

        /// <summary>
        /// Each line becomes its own row on page 1, 20 units below the one before. The same single
        /// cell at x 10 fills both cell lists, so the third line, for example, sits at y 40.
        /// </summary>
        public Task<List<PdfRow>?> ReadPageRowsAsync(string fileName, byte[] bytes)
            => Task.FromResult<List<PdfRow>?>(lines
                .Select((l, i) => new PdfRow(1, 20 * i, [new PdfCell(10, l)], [new PdfCell(10, l)])).ToList());
    }

    [Fact]
    public async Task An_invoice_already_claimed_for_the_same_amount_and_date_names_who_raised_it()
    {
        // The existing claim repeats the scan's invoice number and total, with a one-day claim
        // period on the invoice's date, and records who entered it.
        var doc = new ServiceDocumentClaimsDto
        {
            ServiceDocumentId = 7, ServiceLineId = 3, StartDate = DateTime.Today.AddDays(-30), EndDate = DateTime.Today.AddDays(60),
            Pots = new FundingPotsDto { SupportLeft = 500m },
            SupportClaims =
            [
                new ServiceClaimListDto { Id = 90, ServiceDocumentId = 7, Reference = "INV-204", AmountExcludingGst = 115m, GstUnsplit = true,
                    ClaimStartDate = new DateTime(2026, 3, 3), ClaimEndDate = new DateTime(2026, 3, 3), EnteredByName = "Mere Tane" },
            ],
        };
        // The stub also returns this document when claims for a document are fetched, so any
        // reload during the read still finds the existing claim.
        var editor = new ProfileEditor(ApiStub.With((name, _) => name == "GetClaimsForDocumentAsync" ? Task.FromResult(doc) : null),
            textReader: new Scan("Tax Invoice", "Invoice number: INV-204", "Invoice date: 03/03/2026", "Client: Ana Rewi", "Total: $115.00"));
        await editor.SetServiceContextAsync(41, [new ServiceLineListDto { Id = 3, ServiceTypeName = "Home support", AllowsClaims = true }]);
        editor.SetClaims(7, doc);
        editor.SetPayments([new PaymentArrangementDto { Id = 5, Name = "Kiri Care" }]);
        // The client's first and last names match the client line on the scan.
        Assert.True(editor.Open(new UserDetailDto { Id = 41, FirstName = "Ana", LastName = "Rewi" }, "addclaim:7"));

        // The bytes are never read: the fake reader answers from its lines alone.
        await editor.ReadClaimInvoiceAsync("invoice.png", [1]);

        Assert.Contains(editor.Items.OfType<LiveNote>().Select(n => n.Text),
            t => t == "A claim for the same amount on the same date with this invoice number is already on this service period, raised by Mere Tane.");
    }
}
