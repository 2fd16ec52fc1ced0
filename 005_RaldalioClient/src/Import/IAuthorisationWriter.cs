using Raldalio.Application.DTOs.Services;

namespace Raldalio.Client.Import;

/// <summary>
/// What the authorisation import writes to Raldalio: a service document, its file, and the
/// document taken away again when the file does not go.
/// </summary>
public interface IAuthorisationWriter
{
    Task<int> CreateServiceDocumentAsync(CreateServiceDocumentRequest request, CancellationToken cancellationToken = default);

    Task AttachFileAsync(int serviceDocumentId, string fileName, byte[] bytes, CancellationToken cancellationToken = default);

    Task DeleteServiceDocumentAsync(int serviceDocumentId, CancellationToken cancellationToken = default);
}
