using Raldalio.Application.DTOs.TenantSettings;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Funding;

/// <summary>
/// The organisation's own terms and calls as a claim form reaches them: how its administration
/// invoices are numbered, and the usual funding purpose of a payee.
/// </summary>
public sealed class TenantApi(IRaldalioApiClient api, Action? read = null)
{
    public AdminFeeTerms AdminFee { get; } = new(api, read);

    public PartnerApi Partner { get; } = new(api);
}

/// <summary>
/// The administration fee's terms, read from the organisation's settings the first time they are
/// asked for. Until the settings answer, and where they cannot be read, there are no hints.
/// </summary>
public sealed class AdminFeeTerms(IRaldalioApiClient api, Action? read)
{
    private TenantSettingsDto? _settings;
    private Task? _reading;

    /// <summary>The words an administration invoice's number carries.</summary>
    public IReadOnlyList<string> ReferenceHints
    {
        get
        {
            _reading ??= ReadAsync();
            return _settings?.AdministrationInvoiceHints ?? [];
        }
    }

    private async Task ReadAsync()
    {
        try { _settings = await api.GetTenantSettingsAsync(); }
        catch (Exception) { return; }
        // Whoever shows the terms is told once they are in, so it can draw them.
        if (_settings is not null) read?.Invoke();
    }
}

/// <summary>
/// The payees' arrangements as the organisation keeps them.
/// </summary>
public sealed class PartnerApi(IRaldalioApiClient api)
{
    /// <summary>
    /// Makes <paramref name="purpose"/> the arrangement's usual funding purpose, or, with
    /// <paramref name="usual"/> false, leaves it with none.
    /// </summary>
    public Task SetArrangementDefaultAsync(int arrangementId, FundingPurpose purpose, bool usual) =>
        api.SetPaymentArrangementDefaultPurposeAsync(arrangementId, usual ? purpose : FundingPurpose.None);
}
