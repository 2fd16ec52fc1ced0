/*
 * Records a utility account at a site with provider, account number, phone, payment method, day
 * and amount. The read shape adds Id and IsActive and derives whether payment is automatic from
 * the method.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class SiteUtilityProviderDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public UtilityType UtilityType { get; set; }
    public string ProviderName { get; set; } = string.Empty;
    public string? AccountNumber { get; set; }
    public string? ContactPhone { get; set; }
    public ResidentialPaymentMethod PaymentMethod { get; set; }
    /// <summary>
    /// PaymentDay and Amount are nullable, so an account can exist without a payment day or figure.
    /// </summary>
    public int? PaymentDay { get; set; }
    public decimal? Amount { get; set; }
    public bool IsActive { get; set; }

    /// <summary>
    /// True only for DirectDebit and AutomaticPayment; any other method, including ones added
    /// later, counts as paid by hand.
    /// </summary>
    public bool IsAutoPaid => PaymentMethod is ResidentialPaymentMethod.DirectDebit
                                            or ResidentialPaymentMethod.AutomaticPayment;
}

/// <summary>
/// The save request has no IsActive, so a caller cannot change that flag through it.
/// </summary>
public class SaveSiteUtilityProviderRequest
{
    public int SiteId { get; set; }
    public UtilityType UtilityType { get; set; }
    public string ProviderName { get; set; } = string.Empty;
    public string? AccountNumber { get; set; }
    public string? ContactPhone { get; set; }
    public ResidentialPaymentMethod PaymentMethod { get; set; }
    public int? PaymentDay { get; set; }
    public decimal? Amount { get; set; }
}
