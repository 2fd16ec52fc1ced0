/*
 * Checks what ClaimPrefillRules.Read fills from an invoice given its fit. A fit for another client
 * gives Unreadable, and a fit to this client gives Partial, with the amount filled and the funding
 * purpose still missing. With no file the state is None.
 */
using Raldalio.Client.Import;

namespace Raldalio.Tests.Client.Rules;

/// <summary>What a dropped invoice fills on a claim form.</summary>
public class ClaimPrefillTests
{
    private static ClaimInvoicePdf Invoice(decimal? total = 120m) => new()
    {
        IsInvoice = true, HasText = true, Total = total, Reference = "INV-7",
        PeriodStart = new DateTime(2026, 3, 1), PeriodEnd = new DateTime(2026, 3, 31),
    };

    [Theory]
    [InlineData(ClaimFitOutcome.OtherClient, 120, PrefillState.Unreadable)]
    [InlineData(ClaimFitOutcome.Fits, 120, PrefillState.Partial)]
    public void An_invoice_fills_only_when_it_fits_the_client(ClaimFitOutcome outcome, int total, PrefillState state)
    {
        var read = ClaimPrefillRules.Read(Invoice(total), new ClaimInvoiceFit(outcome, MatchedPayeeIndex: 0), true, false);

        Assert.Equal(state, read.State);
        if (state == PrefillState.Partial)
        {
            Assert.Contains(ClaimPrefillRules.AmountAsInvoiced, read.Filled);
            Assert.Contains(ClaimPrefillRules.FundingPurpose, read.Missing);
        }
    }

    [Fact]
    public void A_payee_the_client_does_not_pay_is_named_and_nothing_is_read_without_a_file()
    {
        // The fit names a payee the client does not pay, and that payee comes back as an extra
        // line starting with the name and saying to ask for them.
        var read = ClaimPrefillRules.Read(Invoice(), new ClaimInvoiceFit(ClaimFitOutcome.Fits, UnmatchedPayeeName: "Kai Ltd"), false, false);

        Assert.Contains(read.ExtraLines, l => l.StartsWith("Kai Ltd") && l.Contains("ask for them"));
        // Both the invoice and the fit are null, so Read must settle on None without reading
        // either.
        Assert.Equal(PrefillState.None, ClaimPrefillRules.Read(null!, null!, true, false).State);
    }
}
