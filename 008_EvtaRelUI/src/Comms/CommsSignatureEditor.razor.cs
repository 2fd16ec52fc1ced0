using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Comms;

public class CommsSignatureEditor : ComponentBase, IDisposable
{
    // The form is taken from Saved once per Serial; a later parameter refresh
    // for the same signature keeps the edits in progress.
    private int? _boundSerial;
    /// <summary>
    /// Holds the unsaved-edit registration made in OnInitialized. It is null until then.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes. The long literal keeps the product in long, the type of
    /// the file size it is compared with.
    /// </summary>
    private const long MaxImageBytes = 10L * 1024 * 1024;
    /// <summary>
    /// The preview always renders as an email letter, and the recipient line is built for the same
    /// channel.
    /// </summary>
    private const CommsChannel PreviewChannel = CommsChannel.Email;

    [Parameter]
    public int Serial { get; set; }

    /// <summary>
    /// The signature as last saved. The form edits a copy of it, and compares
    /// against it to tell whether anything is unsaved.
    /// </summary>
    [Parameter, EditorRequired]
    public CommsSignatureDto Saved { get; set; } = new();

    /// <summary>
    /// The person the preview is addressed to. Null leaves the preview without
    /// a recipient line.
    /// </summary>
    [Parameter]
    public CommsPersonDto? Sample { get; set; }

    /// <summary>
    /// The letter whose subject and body the preview shows above the signature.
    /// </summary>
    [Parameter, EditorRequired]
    public CommsLetterDto SampleLetter { get; set; } = new();

    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Fired once the signature is saved.
    /// </summary>
    [Parameter]
    public EventCallback OnSaved { get; set; }

    /// <summary>
    /// The sender's name, passed on to the preview.
    /// </summary>
    [Parameter]
    public string Sender { get; set; } = "";

    /// <summary>
    /// The session's pictures as data URIs, keyed by file id. A newly uploaded
    /// signature image is added here so the preview can show it at once.
    /// </summary>
    [Parameter, EditorRequired]
    public Dictionary<int, string> Pictures { get; set; } = [];

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>True while any of the fields differs from what was read.</summary>
    private bool Changed => !Same(_draft.SignOff, Saved.SignOff)
        || !Same(_draft.Name, Saved.Name)
        || !Same(_draft.Position, Saved.Position)
        || !Same(_draft.Phone, Saved.Phone)
        || !Same(_draft.Email, Saved.Email)
        || !Same(_draft.ImageFileId, Saved.ImageFileId);

    // A null and an empty string are the same value for a signature field, so
    // an untouched form does not count as changed.
    private static bool Same(object? typed, object? saved)
        => typed is not string && saved is not string
            ? Equals(typed, saved)
            : string.Equals(typed as string ?? string.Empty, saved as string ?? string.Empty, StringComparison.Ordinal);

    /// <summary>
    /// The tracker asks this callback for a label. A non-null label means there is an unsaved edit.
    /// Without a cascaded lifetime, default gives a token that never fires.
    /// </summary>
    protected override void OnInitialized()
        // The whole signature is tracked as one unsaved edit.
        => _tracked = Editors.Track(() => Changed ? "Your signature" : null, Lifetime?.Closed ?? default);

    /// <summary>
    /// Disposing drops the tracking entry, so a closed editor no longer reports unsaved edits.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>The drawn signature's data URI, or null when none is chosen or
    /// its picture is not loaded.</summary>
    private string? InkSrc => _draft.ImageFileId is int file && Pictures.TryGetValue(file, out var ink) ? ink : null;

    // Parameters arrive before render, and more than once (the shell refreshes
    // the panel's data) — so the take is keyed on WHICH signature this window
    // is editing, not its first value. Without the key every refresh would
    // discard the unsaved edits.
    protected override void OnParametersSet()
    {
        // _boundSerial starts null, so the first parameter set always takes the form from Saved,
        // whatever Serial is.
        if (_boundSerial == Serial) return;
        _boundSerial = Serial;
        // A copy, so the edits stay apart from the saved value until Save.
        _draft = new CommsSignatureDto
        {
            SignOff = Saved.SignOff,
            Name = Saved.Name,
            Position = Saved.Position,
            Phone = Saved.Phone,
            Email = Saved.Email,
            ImageFileId = Saved.ImageFileId,
            Saved = Saved.Saved,
        };
        // Problems belong to the signature they came from, so opening another signature clears
        // both banners.
        _problem = _uploadProblem = null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "clt-ed");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "cml-card");
        RenderHeader(builder, 4);
        RenderFields(builder, 5);
        RenderFooter(builder, 6);
        builder.CloseElement();

        RenderPreview(builder, 7);

        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder, int sequence)
    {
        // Each part opens its own region, so its sequence numbers restart at 0 and can be chosen
        // without regard to the other parts.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cml-card-h");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "cml-btn");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
        builder.AddMarkupContent(6, "‹ Letters");
        builder.CloseElement();

        builder.AddMarkupContent(7,
            "<span class=\"cml-card-tw\"><span class=\"cml-card-t\">My signature</span> "
            + "<span class=\"cml-k\">Ends every letter you send with the signature switched on</span></span>");

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderFields(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cml-card-b");

        RenderTextField(builder, 2, "Sign-off", "100", "Ngā mihi,", _draft.SignOff, v => _draft.SignOff = v);
        RenderSignatureImage(builder, 3);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "clh-pair");
        RenderTextField(builder, 6, "Name", "200", null, _draft.Name, v => _draft.Name = v);
        RenderTextField(builder, 7, "Position", "200", null, _draft.Position, v => _draft.Position = v);
        RenderTextField(builder, 8, "Phone", "50", null, _draft.Phone, v => _draft.Phone = v);
        RenderTextField(builder, 9, "Email", "255", null, _draft.Email, v => _draft.Email = v);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderTextField(RenderTreeBuilder builder, int sequence, string label, string maxLength,
        string? placeholder, string? value, Action<string?> set)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "cml-field");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "cml-lab");
        builder.AddContent(4, label);
        builder.CloseElement();

        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "class", "cml-in");
        builder.AddAttribute(7, "type", "text");
        builder.AddAttribute(8, "maxlength", maxLength);
        builder.AddAttribute(9, "placeholder", placeholder);
        builder.AddAttribute(10, "value", value);
        // Every keystroke writes to the draft, so Changed and the preview follow the typing
        // without a separate apply step.
        builder.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(e.Value?.ToString())));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderSignatureImage(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cml-field");
        builder.AddMarkupContent(2, "<span class=\"cml-lab\">Handwritten signature</span>");

        builder.OpenComponent<DsFileDrop>(3);
        builder.AddComponentParameter(4, "Class", "clt-files-row clt-droprow");
        builder.AddComponentParameter(5, "Enabled", !_uploading);
        // The drop area's content is this component's own render method, so it redraws with the
        // draft's current image and buttons.
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)RenderDropContent);
        builder.CloseComponent();

        if (_uploadProblem is { } problem)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "cml-problem");
            builder.AddAttribute(9, "role", "alert");
            builder.AddContent(10, problem);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderDropContent(RenderTreeBuilder builder)
    {
        // InkSrc is null both when no image is chosen and when its picture is not in Pictures. In
        // the second case no image shows, yet Replace and Remove still appear because an id is
        // set.
        if (InkSrc is { } ink)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "clt-logo");
            builder.AddAttribute(2, "data-k", "sig");
            builder.OpenElement(3, "img");
            builder.AddAttribute(4, "src", ink);
            builder.AddAttribute(5, "alt", "Signature");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(6, "label");
        builder.AddAttribute(7, "class", "cml-file");
        // The label reads Replace whenever an id is set, even if its picture is not loaded.
        builder.AddContent(8, _draft.ImageFileId is null ? "Upload signature" : "Replace");
        builder.OpenComponent<InputFile>(9);
        builder.AddComponentParameter(10, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, SetImageAsync));
        builder.AddComponentParameter(11, "accept", "image/png,image/jpeg");
        builder.AddComponentParameter(12, "disabled", _uploading);
        builder.AddComponentParameter(13, "aria-label", "Choose an image of your signature");
        builder.CloseComponent();
        builder.CloseElement();

        if (_draft.ImageFileId is not null)
        {
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "cml-btn");
            // Remove only clears the id on the draft. The picture stays in Pictures, and Changed
            // compares with Saved, so removing and then re-uploading the same saved image reads as
            // unchanged again.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _draft.ImageFileId = null; }));
            builder.AddContent(18, "Remove");
            builder.CloseElement();
        }

        builder.AddMarkupContent(19, "<span class=\"cml-k\">A photo or scan of your signature, or drop it here</span>");
    }

    private void RenderFooter(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cml-card-f");

        if (_problem is { } problem)
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "cml-problem");
            builder.AddAttribute(4, "role", "alert");
            builder.AddContent(5, problem);
            builder.CloseElement();
        }

        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "cml-btn");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
        builder.AddContent(10, "Cancel");
        builder.CloseElement();

        builder.OpenComponent<DsButtonPrimary>(11);
        builder.AddComponentParameter(12, "Label", "Save signature");
        builder.AddComponentParameter(13, "Busy", _busy);
        // Save waits for an upload in progress, so the saved signature cannot miss the image being
        // uploaded.
        builder.AddComponentParameter(14, "Disabled", _uploading);
        builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderPreview(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "cml-card");
        builder.AddMarkupContent(2,
            "<div class=\"cml-card-h\" data-s=\"sm\"><span class=\"cml-card-t\" data-s=\"sm\">Preview</span></div>");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "cml-paperwell");

        builder.OpenComponent<CommsLetterPaper>(5);
        builder.AddComponentParameter(6, "Channel", PreviewChannel);
        builder.AddComponentParameter(7, "Subject", SampleLetter.Subject);
        builder.AddComponentParameter(8, "Body", SampleLetter.Body);
        builder.AddComponentParameter(9, "Letterhead", false);
        builder.AddComponentParameter(10, "Signature", true);
        builder.AddComponentParameter(11, "Person", Sample?.Merge);
        builder.AddComponentParameter(12, "Sender", Sender);
        builder.AddComponentParameter(13, "Sig", _draft);
        // The cast passes Pictures under the read-only type the preview takes, and it is the same
        // dictionary, so images added on upload appear there.
        builder.AddComponentParameter(14, "Images", (IReadOnlyDictionary<int, string>)Pictures);
        // A recipient line is built only when there is a sample person. Otherwise the preview goes
        // without one.
        builder.AddComponentParameter(15, "ToLine", Sample is null ? null : CommsLetterRules.ToLine(Sample, PreviewChannel));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uploads the chosen file and points the signature at it.
    /// </summary>
    private async Task SetImageAsync(InputFileChangeEventArgs e)
    {
        // A new choice clears the last upload message before checking the file.
        _uploadProblem = null;
        // The size is checked before reading so an oversized file gets a plain message.
        // OpenReadStream is given the same cap as a second stop while reading.
        if (e.File.Size > MaxImageBytes)
        {
            _uploadProblem = "A signature image can be up to 10 MB.";
            return;
        }
        _uploading = true;
        try
        {
            using var buffer = new MemoryStream();
            // The file is read whole into memory because the bytes are needed twice: once for the
            // upload and once for the preview's data URI.
            await using (var source = e.File.OpenReadStream(MaxImageBytes))
                await source.CopyToAsync(buffer);
            var bytes = buffer.ToArray();
            var uploaded = await Api.UploadCommsFileAsync(CommsFileKind.SignatureImage, e.File.Name, e.File.ContentType, bytes);
            // A reply with no problem but also no file still counts as a failed upload, so the
            // draft never points at an id it did not get.
            if (uploaded.Problem is not null || uploaded.File is not { } file)
            {
                _uploadProblem = uploaded.Problem ?? "The signature image was not added.";
                return;
            }
            // The preview's image, without fetching it again.
            Pictures[file.Id] = "data:" + file.ContentType + ";base64," + Convert.ToBase64String(bytes);
            // This is set after the picture is added to Pictures, so the next render's InkSrc
            // finds the image for the new id.
            _draft.ImageFileId = file.Id;
        }
        catch (Exception ex)
        {
            // Any exception during reading or upload is shown under the image field, and the draft
            // keeps its previous image.
            _uploadProblem = ex.Message;
        }
        finally
        {
            // This runs on every path, including the size-free early returns inside try, so the
            // drop area and Save are always re-enabled.
            _uploading = false;
        }
    }

    private async Task SaveAsync()
    {
        // A second click while the first Save is still awaiting would POST the
        // same signature twice.
        if (_busy) return;
        // The flag is set before the first await, so a click arriving during the request finds it
        // set.
        _busy = true;
        _problem = null;
        try
        {
            var result = await Api.SaveCommsSignatureAsync(_draft);
            if (result.Problem is not null)
            {
                _problem = result.Problem;
                return;
            }
            // OnSaved fires only when the save returned no problem. _busy is still true while it
            // runs and is cleared afterwards.
            await OnSaved.InvokeAsync();
        }
        catch (Exception ex)
        {
            // A failed save shows its message in the form's banner.
            _problem = ex.Message;
        }
        finally
        {
            _busy = false;
        }
    }

    private bool _busy;
    private bool _uploading;
    private string? _problem;
    private string? _uploadProblem;
    private CommsSignatureDto _draft = new();
}
