/*
 * Declares the shapes for a document's detail, a download's answer and an upload request.
 */
namespace Raldalio.Application.DTOs.Documents;

public sealed class DocumentDetailDto
{
}

public sealed class DownloadDocumentResponse
{
}

public sealed class UploadDocumentRequest
{
}
