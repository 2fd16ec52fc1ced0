using System.Net.Http.Headers;
using Raldalio.Application.DTOs.Documents;

namespace Raldalio.Client;

public partial class RaldalioApiClient
{
    /// <summary>
    /// Everything attached to one thing. <paramref name="entityType"/> is the wire name ("order", "person"); <paramref name="entityId"/>
    /// is the same text the row's screen already uses, so it never has to parse a key.
    /// </summary>
    public async Task<List<DocumentListDto>> GetDocumentsForEntityAsync(string entityType, string entityId)
    {
        // Both parts are escaped, so an id holding a slash or a question mark stays one path
        // segment and never turns into a new route or a query.
        var request = CreateAuthenticatedRequest(
            HttpMethod.Get,
            $"api/documents/entity/{Uri.EscapeDataString(entityType)}/{Uri.EscapeDataString(entityId)}");
        var response = await _httpClient.SendAsync(request);
        // A missing list comes back empty rather than null, so callers can enumerate the result
        // without a check.
        return await UnwrapApiResponseAsync<List<DocumentListDto>>(response, "Failed to list the attached files")
               ?? new List<DocumentListDto>();
    }

    /// <summary>
    /// There is no result to hand back: success returns nothing, and a failure is raised by the
    /// validation call.
    /// </summary>
    public async Task MarkDocumentVerifiedAsync(Guid documentId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/documents/{documentId}/verify");
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "The file was not marked verified");
    }

    /// <summary>
    /// Sends the bytes as-is: nothing here re-encodes or renames. <paramref name="contentType"/> is the picker's guess;
    /// an empty one is sent as application/octet-stream.
    /// </summary>
    public async Task<Guid> UploadDocumentAsync(string entityType, string entityId, string category,
        string fileName, string contentType, byte[] bytes)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/documents/upload");

        // The form field names EntityType, EntityId, Category and File are the names the server
        // binds, so renaming any of them breaks the upload.
        var form = new MultipartFormDataContent();
        form.Add(new StringContent(entityType), "EntityType");
        form.Add(new StringContent(entityId), "EntityId");
        form.Add(new StringContent(category), "Category");

        var content = new ByteArrayContent(bytes);
        // A null, empty or whitespace type falls back to application/octet-stream, because an
        // empty media type would make the header constructor throw.
        content.Headers.ContentType = new MediaTypeHeaderValue(
            string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);
        // The file name travels in the part's Content-Disposition exactly as the caller gives it.
        form.Add(content, "File", fileName);
        request.Content = form;
        // A large file can outlive the default timeout, and a retry here could store the file twice.
        request.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        request.Options.Set(HttpConfig.NoRetryOption, true);

        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<Guid>(response, "Failed to attach the file");
    }

    /// <summary>
    /// A picture of the window behind a report. Uploaded rather than sent whole, for the same reason a file is: the image
    /// can be large, and one report is far too small to carry it.
    /// </summary>
    public async Task<Guid> UploadFeedbackScreenAsync(int reportId, byte[] png)
    {
        // The report id goes into both the route and the file name, so the picture is tied to the
        // report on the server.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.AppFeedback.Screen(reportId));

        var form = new MultipartFormDataContent();
        var content = new ByteArrayContent(png);
        content.Headers.ContentType = new MediaTypeHeaderValue("image/png");
        // The image is always sent as a PNG named screen-{reportId}.png, for example
        // screen-42.png.
        form.Add(content, MailFileField, $"screen-{reportId}.png");
        request.Content = form;
        // Like a file upload, this gets a 300-second timeout and no retry, so a slow send cannot
        // store the picture twice.
        request.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        request.Options.Set(HttpConfig.NoRetryOption, true);

        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<Guid>(response, "The picture was not added");
    }

    public async Task DeleteDocumentAsync(Guid documentId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/documents/{documentId}");
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Failed to remove the file");
    }
}
