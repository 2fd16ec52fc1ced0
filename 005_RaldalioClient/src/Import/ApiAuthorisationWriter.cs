/*
 * Passes the import's three writes straight to the API client. Creating a service document returns
 * its id. Attaching uploads the file as a PDF under that id. Deleting takes a created document
 * back out.
 */
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Services;

namespace Raldalio.Client.Import;

/// <summary>
/// The live write.
///
/// <para>One authorisation in, one service document and one copy of the file out.</para>
/// </summary>
public class ApiAuthorisationWriter : IAuthorisationWriter
{
    /// <summary>
    /// Together with Category, these tell the upload endpoint which kind of record the file belongs
    /// to.
    /// </summary>
    private const string Entity = "ServiceDocument";
    private const string Category = "ServiceAuthorisation";

    private readonly IRaldalioApiClient _api;

    public ApiAuthorisationWriter(IRaldalioApiClient api) => _api = api;

    public Task<int> CreateServiceDocumentAsync(CreateServiceDocumentRequest request, CancellationToken cancellationToken = default)
        => _api.CreateServiceDocumentAsync(request);

    /// <summary>
    /// serviceDocumentId is normally an id returned by CreateServiceDocumentAsync, and it is sent
    /// to the upload as a string.
    /// </summary>
    public Task AttachFileAsync(int serviceDocumentId, string fileName, byte[] bytes, CancellationToken cancellationToken = default)
        => _api.UploadDocumentAsync(
            Entity,
            serviceDocumentId.ToString(),
            Category,
            fileName,
            "application/pdf",
            bytes);

    public Task DeleteServiceDocumentAsync(int serviceDocumentId, CancellationToken cancellationToken = default)
        => _api.DeleteServiceDocumentAsync(serviceDocumentId);
}
