using Raldalio.Application.DTOs.Funding;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Edits to a tenant's OWN provider details -- the Settings → Provider screen and the
/// client provider-field edit path. A tenant edits its own provider
/// record only; another tenant's provider is another database.
/// </summary>
public interface IProviderService
{
    /// <summary>The tenant's provider record; null if none has been seeded yet.</summary>
    Task<ProviderRecordDto> GetAsync();

    /// <summary>
    /// Legal, bank and contact details each save on their own, so one section can change without
    /// resending the others.
    /// </summary>
    Task UpdateLegalAsync(UpdateProviderLegalRequest request);

    Task UpdateBankAsync(UpdateProviderBankRequest request);

    Task UpdateContactAsync(UpdateProviderContactRequest request);

    /// <summary>
    /// Create the provider that owns a client's deliveries when it isn't there yet
    /// (the Whittled dual-home staging) -- shares the service client's name and ABN.
    /// Null until landed. Idempotent; never creates against this tenant's own
    /// provider id.
    /// </summary>
    Task<int?> EnsureClientProviderRowAsync(int serviceClientId);
}
