/*
 * Fetches a policy resource file by DocumentId and decodes its Base64 content. When Inline is set,
 * it shows the file in an iframe through an object URL made by a JavaScript module that is
 * imported lazily. OnParametersSetAsync starts LoadAsync only when DocumentId differs from the
 * last one loaded; LoadAsync clears state, revokes any earlier URL, and then HoldAsync builds the
 * new one. Both compare the DocumentId captured before each await with the current one and drop
 * stale results. The open button hands the decoded bytes to IFileOpener, and DisposeAsync revokes
 * the URL and releases the module.
 */
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Policies;

/// <summary>
/// The bytes of a file that is attached to a policy the member reads.
///
/// This is the SAME resource a position requires - not a copy. Asking is
/// therefore asking the server, and a file that is not on any policy the
/// caller may read is not sent at all, so it is refused here too. Inline
/// it is viewed in place; the button opens it as every other file is
/// opened, through <c>IFileOpener</c>.
/// </summary>
public class PolicyResourceFile : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Id of the last load started; it begins at 0, so the first load runs for any other
    /// DocumentId.
    /// </summary>
    private int _loadedFor;
    private GovFileContentDto? _file;
    /// <summary>
    /// Decoded content, kept after loading so the open button reuses it without decoding again.
    /// </summary>
    private byte[]? _bytes;
    private string? _failure;
    /// <summary>
    /// Object URL for the iframe; ReleaseAsync revokes it before it is replaced and on disposal.
    /// </summary>
    private string? _url;
    /// <summary>
    /// Imported on the first inline load and reused for every later URL and revoke call.
    /// </summary>
    private IJSObjectReference? _module;

    [Parameter, EditorRequired]
    public int DocumentId { get; set; }

    [Parameter]
    public string Title { get; set; } = "Resource";

    [Parameter]
    public bool Inline { get; set; } = true;

    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "po-resource");
        if (_failure != null)
        {
            __builder.OpenComponent<DsStateInlineError>(2);
            __builder.AddComponentParameter(3, "Title", "The resource did not open");
            __builder.AddComponentParameter(4, "Message", _failure);
            __builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(6, "button");
                content.AddAttribute(7, "class", "pctl");
                content.AddAttribute(8, "type", "button");
                // Try again reruns LoadAsync for the current DocumentId, which clears this failure
                // first.
                content.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(10, "Try again");
                content.CloseElement();
            }));
            __builder.CloseComponent();
        }
        else if (_file == null)
        {
            __builder.OpenComponent<DsStateLoading>(11);
            __builder.AddComponentParameter(12, "Label", "Reading the resource");
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenElement(13, "span");
            __builder.AddAttribute(14, "class", "po-resource-bar");
            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "class", "gv-k");
            __builder.AddContent(17, _file.FileName);
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\r\n            ");
            __builder.OpenElement(19, "button");
            __builder.AddAttribute(20, "type", "button");
            __builder.AddAttribute(21, "class", "tm-btn");
            __builder.AddAttribute(22, "data-t", "accent");
            __builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
            __builder.OpenComponent<DsStrokeIcon>(24);
            __builder.AddComponentParameter(25, "Kind", "popout");
            __builder.AddComponentParameter(26, "Size", "13px");
            __builder.CloseComponent();
            __builder.AddContent(27, "Open the file");
            __builder.CloseElement();
            __builder.CloseElement();
            // If no object URL could be made, the file name and open button still show; only the
            // frame is left out.
            if (Inline && _url != null)
            {
                __builder.OpenElement(28, "iframe");
                __builder.AddAttribute(29, "class", "po-resource-frame");
                __builder.AddAttribute(30, "src", _url);
                __builder.AddAttribute(31, "title", Title);
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Parameters set again with the same DocumentId keep the loaded file and URL, so a change
        // to Title or Inline alone does not reload.
        if (_loadedFor == DocumentId)
        {
            return;
        }

        _loadedFor = DocumentId;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Clearing _file puts the view back into its loading state while the request runs.
        _failure = null;
        _file = null;
        _bytes = null;
        await ReleaseAsync();

        // The DocumentId at call time: if it changes from 4 to 5 while the request for 4 is out,
        // the answer for 4 is dropped and its failures are ignored.
        var id = DocumentId;
        try
        {
            var file = await Api.GetPolicyResourceFileAsync(id);
            // A newer DocumentId has started its own load, so this answer no longer applies.
            if (id != DocumentId)
            {
                return;
            }
            // A null answer is the server's refusal and becomes a message instead of an empty
            // view.
            if (file is null)
            {
                _failure = "This policy is not one you can read. It may have been changed, or it is not for your position.";
                return;
            }

            // Malformed Base64 throws here and reaches the catch, which shows it as a user
            // message.
            _bytes = Convert.FromBase64String(file.Base64);
            _file = file;
            if (Inline)
            {
                await HoldAsync();
            }
        }
        catch (Exception ex)
        {
            if (id == DocumentId)
            {
                _failure = ex.ToUserMessage();
            }
        }
    }

    private async Task HoldAsync()
    {
        var id = DocumentId;
        try
        {
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/docview.js");
            // The bytes are labelled application/pdf for the frame whatever ContentType the file
            // carries.
            var url = await _module.InvokeAsync<string>("toObjectUrl", _bytes, "application/pdf");
            if (id != DocumentId)
            {
                // The document changed meanwhile; this URL is not shown, so it is revoked at once.
                await _module.InvokeVoidAsync("revoke", url);
                return;
            }

            _url = url;
        }
        catch
        {
            if (id == DocumentId)
            {
                _url = null;
            }
        }
    }

    private async Task OpenAsync()
    {
        if (_file is null || _bytes is null)
        {
            return;
        }

        try
        {
            // A blank ContentType falls back to application/pdf.
            await Files.OpenAsync(
                _file.FileName,
                string.IsNullOrWhiteSpace(_file.ContentType) ? "application/pdf" : _file.ContentType,
                _bytes);
        }
        catch (Exception ex)
        {
            // A failure to open replaces the whole view with the error and its Try again button.
            _failure = ex.ToUserMessage();
        }
    }

    private async Task ReleaseAsync()
    {
        // Without both a URL and a module there is nothing to revoke, but _url is still cleared.
        if (_url is null || _module is null)
        {
            _url = null;
            return;
        }

        try
        {
            // Revoke errors are ignored so that the URL is still cleared and the following load or
            // disposal goes on.
            await _module.InvokeVoidAsync("revoke", _url);
        }
        catch
        {
        }

        _url = null;
    }

    public async ValueTask DisposeAsync()
    {
        await ReleaseAsync();
        if (_module is not null)
        {
            try
            {
                // Errors from disposing the module are ignored.
                await _module.DisposeAsync();
            }
            catch
            {
            }
        }
    }
}
