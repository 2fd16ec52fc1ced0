/*
 * New remittance email, accounts phone and invoice reference template for a provider's record.
 */
namespace Raldalio.Application.DTOs.Funding;

public class UpdateProviderContactRequest
{
    public string RemittanceEmail { get; set; } = string.Empty;
    public string? AccountsPhone { get; set; }
    public string? InvoiceReferenceTemplate { get; set; }
}
