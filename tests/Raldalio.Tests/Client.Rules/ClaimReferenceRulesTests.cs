using Raldalio.Client.Funding;

namespace Raldalio.Tests.Client.Rules;

/// <summary>What a claim's invoice number may hold: a bare reference, not the claim's other facts.</summary>
public class ClaimReferenceRulesTests
{
    [Theory]
    [InlineData("INV-0042", null)]
    [InlineData("INV 0042", null)]
    [InlineData("", null)]
    [InlineData("Smith 24987", "The client's name is already")]
    [InlineData("Kiwi Transport 123", "The payee is already")]
    [InlineData("Smithson 24987", null)]  // a name inside a longer word is not the name
    [InlineData("ABC", "That does not look like an invoice number. Enter only")]                 // no digit
    [InlineData("paid on 12 May", "That does not look like an invoice number. Enter only")]      // a phrase
    public void An_invoice_number_is_a_bare_reference(string typed, string? startsWith)
    {
        var finding = ClaimReferenceRules.Finding(typed, "Ana", "Smith", "Kiwi Transport Ltd", "Respite care");
        if (startsWith is null) Assert.Null(finding);
        else Assert.Contains(startsWith, finding);
    }
}
