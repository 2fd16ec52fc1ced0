using Raldalio.Application.DTOs.TenantSettings;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Funding;

/// <summary>
/// The organisation's own terms and calls as a claim form reaches them: how its administration
/// invoices are numbered, and the usual funding purpose of a payee.
/// </summary>
public sealed class TenantApi(IRaldalioApiClient api, Action? read = null, Action<int, FundingPurpose>? set = null)
{
    public AdminFeeTerms AdminFee { get; } = new(api, read);

    public PartnerApi Partner { get; } = new(api, set);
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
/// The payees' arrangements as the organisation keeps them; whoever holds them is told of a usual
/// purpose once it is set.
/// </summary>
public sealed class PartnerApi(IRaldalioApiClient api, Action<int, FundingPurpose>? set)
{
    /// <summary>
    /// Makes <paramref name="purpose"/> the arrangement's usual funding purpose, or, with
    /// <paramref name="usual"/> false, leaves it with none.
    /// </summary>
    public async Task SetArrangementDefaultAsync(int arrangementId, FundingPurpose purpose, bool usual)
    {
        var now = usual ? purpose : FundingPurpose.None;
        await api.SetPaymentArrangementDefaultPurposeAsync(arrangementId, now);
        set?.Invoke(arrangementId, now);
    }
}
