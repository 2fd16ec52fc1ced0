/*
 * Immutable record describing one funding payment row, with several nullable text fields.
 */
namespace EvtaRel.UI.Profile;

/// <summary>
/// The last four parameters have defaults, so callers may omit them.
/// </summary>
public sealed record FundingPaymentRow(
    int Id,
    string Payee,
    string? PayeeSub,
    string? AccountType,
    string Account,
    string? AccountSub,
    string? Purpose,
    string? Rate,
    string? RateSub,
    decimal RateSort,
    string Gst,
    string Direct,
    string State,
    string ToneKey,
    bool IsArchived = false,
    bool IsProvider = false,
    string? Phone = null,
    string? Email = null);
