namespace Raldalio.Client.Import;

/// <summary>
/// What the authorisation import reads from Raldalio: the clients an NHI names, the service types,
/// and a client's service lines and their documents.
/// </summary>
public interface IServiceAuthorisationLookup
{
    Task<IReadOnlyList<AuthorisationClient>> FindClientsByNhiAsync(string nhi, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<AuthorisationServiceType>> GetServiceTypesAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<Raldalio.Application.DTOs.Services.ServiceLineListDto>> GetServiceLinesAsync(int serviceClientId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<Raldalio.Application.DTOs.Services.ServiceDocumentListDto>> GetLineDocumentsAsync(int serviceLineId, CancellationToken cancellationToken = default);

    Task<int?> GetDocumentFileCountAsync(int serviceDocumentId, CancellationToken cancellationToken = default);
}
