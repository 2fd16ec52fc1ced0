using Raldalio.Core.Houses;

namespace Raldalio.Core.Entities.Tenant.Houses;

/// <summary>Electricity, water, gas, internet - who supplies this one for this house.</summary>
public class ResidentialUtility : HouseRecord
{
    public int HouseId { get; set; }
    public int UtilityTypeId { get; set; }
    public string ProviderName { get; set; } = "";
    public string? AccountNumber { get; set; }
    public string? ContactPhone { get; set; }
    /// <summary>
    /// DirectDebit by default, so a new row needs no method picked.
    /// </summary>
    public UtilityPaymentMethod PaymentMethod { get; set; } = UtilityPaymentMethod.DirectDebit;

    /// <summary>Day of the month the account comes out. Null is "not recorded".</summary>
    public byte? PaymentDay { get; set; }
    /// <summary>
    /// Null is "not recorded", kept apart from a zero amount.
    /// </summary>
    public decimal? Amount { get; set; }
    public string? Notes { get; set; }
}
