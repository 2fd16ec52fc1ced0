/*
 * Uploads, removes and opens the field's files. A pick is first read fully into memory and then
 * uploaded file by file through the API client, and each success is passed up through Uploaded.
 * Removing makes no API call here: it only sends a new value through Changed.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace EvtaRel.UI.Forms;

public partial class FormDocsField
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// 25 MiB: a larger file is skipped before it is read, and OpenReadStream is given the same
    /// cap.
    /// </summary>
    private const long MaxBytes = 25L * 1024 * 1024;
    private bool _busy;
    private string? _failure;

    private async Task PickedAsync(InputFileChangeEventArgs e)
    {
        _failure = null;
        try
        {
            var picked = new List<(IBrowserFile File, byte[] Bytes)>();
            // A pick of more than ten files throws here and ends in the catch below.
            foreach (var chosen in e.GetMultipleFiles(10))
            {
                if (chosen.Size > MaxBytes)
                {
                    _failure = chosen.Name + " is larger than 25 MB.";
                    // One oversized file sets the message, but the rest of the pick is still read
                    // and uploaded.
                    continue;
                }
                using var buffer = new MemoryStream();
                await using (var stream = chosen.OpenReadStream(MaxBytes))
                    await stream.CopyToAsync(buffer);
                picked.Add((chosen, buffer.ToArray()));
            }

            // Set only after every file has been read, then rendered at once so the drop zone
            // shows the busy text during the uploads.
            _busy = true;
            StateHasChanged();
            foreach (var (chosen, bytes) in picked)
            {
                var result = await Api.UploadFormDocumentAsync(RecordId, Field.Key, chosen.Name, chosen.ContentType, bytes);
                // Success needs Ok and a returned record. Anything else keeps the server's
                // message, or names the file when the server gives none.
                if (result is { Ok: true, Record: { } changed })
                    await Uploaded.InvokeAsync(changed);
                else
                    _failure = result.Message ?? chosen.Name + " was not added.";
            }
        }
        catch (Exception ex)
        {
            // An ApiException's text is shown as it is; any other error gets the generic
            // connection message.
            _failure = ex is ApiException api ? api.Message : "The file was not added. Check the connection and try again.";
        }
        finally
        {
            // Cleared on every path, so the drop zone comes back even after a failure.
            _busy = false;
        }
    }

    private Task RemoveAsync(Guid id)
    {
        // Drops every copy of the id and keeps the rest in their order.
        var remaining = (Value?.Documents ?? new List<Guid>()).Where(d => d != id).ToList();
        // Removing the last file keeps what else was written, and sends null only where nothing
        // is left.
        return Changed.InvokeAsync(Phone.PfValues.OrNull((Value ?? new FormValue()) with { Documents = remaining }));
    }

    private async Task OpenAsync(FormDocumentDto doc)
    {
        try
        {
            var (content, name, mime) = await Api.DownloadFormDocumentAsync(RecordId, doc.Id);
            // Nothing is rethrown: a failure in either the download or the open ends up as one
            // line under the list.
            await Files.OpenAsync(name, mime, content);
        }
        catch (Exception)
        {
            _failure = doc.Name + " could not be opened.";
        }
    }
}
