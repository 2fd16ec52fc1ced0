/*
 * New legal details for a provider's record; only the legal name is non-nullable, defaulting to
 * empty.
 */
namespace Raldalio.Application.DTOs.Funding;

public class UpdateProviderLegalRequest
{
    public string LegalName { get; set; } = string.Empty;
    public string? TradingName { get; set; }
    public string? Nzbn { get; set; }
    public string? IrdNumber { get; set; }
    public bool GstRegistered { get; set; }
    public string? RegisteredAddress { get; set; }
}
