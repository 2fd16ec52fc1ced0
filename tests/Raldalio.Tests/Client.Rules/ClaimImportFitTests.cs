/*
 * Checks ClaimImportFit.Decide against one claim's client name, NHI number and two funding
 * purposes. A page that is not an invoice is not usable, and a page carrying another NHI is
 * WrongClient, naming that client and number. A page that names neither the client nor the NHI
 * still fits but asks a question.
 */
using Raldalio.Client.Import;

namespace Raldalio.Tests.Client.Rules;

/// <summary>Whether an invoice read off a PDF fits the claim it is imported into (job 48).</summary>
public class ClaimImportFitTests
{
    private static ClaimInvoicePdf Invoice(string? nhi, string? clientName, params string[] lines) => new()
    {
        IsInvoice = true,
        HasText = true,
        NhiNumber = nhi!,
        ClientName = clientName!,
        TextLines = [.. lines],
    };

    private static ClaimInvoiceFit Decide(ClaimInvoicePdf pdf) =>
        ClaimImportFit.Decide(pdf, ["Ana Smith"], "ABC1234", [], ["Respite", "Home help"]);

    [Fact]
    public void A_page_that_is_no_invoice_is_not_usable() =>
        Assert.Equal(ClaimFitOutcome.NotUsable, Decide(new ClaimInvoicePdf { IsInvoice = false }).Outcome);

    [Fact]
    public void Another_clients_nhi_names_that_client()
    {
        var fit = Decide(Invoice("XYZ 9876", "Bo Jones", "Bo Jones XYZ9876"));
        Assert.Equal(ClaimFitOutcome.WrongClient, fit.Outcome);
        Assert.Equal("Bo Jones", fit.OtherClientName);
        Assert.Equal("XYZ 9876", fit.OtherClientNhi);
    }

    [Theory]
    [InlineData("Client: Ana Smith", false)]
    [InlineData("Client ABC-1234", false)]
    [InlineData("Nobody named here", true)]
    public void A_page_that_does_not_name_the_client_fits_with_a_question(string line, bool asks)
    {
        // The second row shows the NHI is recognised with its hyphen, and Respite is picked from
        // the purpose list because the text line begins with that word.
        var fit = Decide(Invoice(null, null, line, "Respite care, March"));
        Assert.Equal(ClaimFitOutcome.Fits, fit.Outcome);
        Assert.Equal(asks, fit.NeedsAnswer);
        Assert.Equal("Respite", fit.MatchedPurpose);
    }
}
