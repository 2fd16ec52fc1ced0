/*
 * A Blazor component that edits an organisation's letterhead next to a live preview of a sample
 * email letter. Whenever a new Serial arrives, OnParametersSet copies Saved into a private draft.
 * Every input handler writes only to that draft, and Changed compares the draft with Saved field
 * by field. OnInitialized hands EditorRegistry a callback that returns "Letterhead" while those
 * edits are unsaved. A logo upload sends the bytes through the API, stores a data URI in the
 * shared Pictures dictionary and points the draft at the new file id. Saving posts the draft and
 * raises OnSaved, while the preview card renders straight from the draft.
 */
using Raldalio.Application.DTOs.Comms;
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

/// <summary>
/// The letterhead the organisation's letters carry.
/// </summary>
public class CommsLetterheadEditor : ComponentBase, IDisposable
{
    /// <summary>
    /// The stored letterhead. It is copied into the draft only when Serial changes, but Changed
    /// always compares against its current value.
    /// </summary>
    [Parameter, EditorRequired] public CommsLetterheadDto Saved { get; set; } = new();
    [Parameter, EditorRequired] public CommsLetterDto SampleLetter { get; set; } = new();
    [Parameter] public string Sender { get; set; } = "";
    /// <summary>
    /// Maps a file id to an image src for the logo and the preview. SetLogoAsync adds entries to
    /// this same dictionary instance, so the parent's dictionary sees each new logo.
    /// </summary>
    [Parameter, EditorRequired] public Dictionary<int, string> Pictures { get; set; } = new();
    /// <summary>
    /// The re-seed trigger: a value different from the last one bound replaces the draft with a
    /// fresh copy of Saved and discards unsaved edits.
    /// </summary>
    [Parameter] public int Serial { get; set; }
    /// <summary>
    /// Optional sample recipient; when it is null the preview gets no Person and no ToLine.
    /// </summary>
    [Parameter] public CommsPersonDto? Sample { get; set; }
    [Parameter] public CommsSignatureDto? Signature { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }
    [Parameter] public EventCallback OnSaved { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;
    /// <summary>
    /// Supplies the Closed value passed to Track; without a cascading WindowLifetime, default is
    /// passed instead.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// The working copy that all inputs, the preview and SaveAsync use; Saved itself is never
    /// written here.
    /// </summary>
    private CommsLetterheadDto _draft = new();
    /// <summary>
    /// Starts as null, so the first OnParametersSet always seeds the draft, even when Serial is 0.
    /// </summary>
    private int? _boundSerial;
    /// <summary>
    /// Handle returned by Editors.Track, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;
    /// <summary>
    /// _busy blocks a second save while one is awaited; _uploading disables the file drop, the file
    /// input and the save button during an upload.
    /// </summary>
    private bool _busy, _uploading;
    /// <summary>
    /// _problem is shown in the card footer and _uploadProblem under the logo field; both are
    /// cleared on re-seed.
    /// </summary>
    private string? _problem, _uploadProblem;

    /// <summary>
    /// True when any of the nine copied fields differs from Saved. Through Same, a field Saved as
    /// null and typed as "" counts as unchanged, so clearing an empty field marks nothing dirty.
    /// </summary>
    private bool Changed =>
        !Same(_draft.Layout, Saved.Layout) || !Same(_draft.Accent, Saved.Accent)
        || !Same(_draft.OrganisationName, Saved.OrganisationName) || !Same(_draft.Address, Saved.Address)
        || !Same(_draft.Phone, Saved.Phone) || !Same(_draft.Email, Saved.Email)
        || !Same(_draft.Website, Saved.Website) || !Same(_draft.Footer, Saved.Footer)
        || !Same(_draft.LogoFileId, Saved.LogoFileId);

    /// <summary>
    /// When either side is a string, both sides are compared ordinally with null read as empty:
    /// null against "" is equal, but "Abc" against "abc" is not. Other values, such as LogoFileId,
    /// go through object.Equals.
    /// </summary>
    private static bool Same(object? typed, object? saved) => typed is string || saved is string
        ? string.Equals(typed as string ?? string.Empty, saved as string ?? string.Empty, StringComparison.Ordinal)
        : Equals(typed, saved);

    protected override void OnInitialized()
    {
        // The lambda is stored, not run now, so Changed is evaluated afresh each time the registry
        // calls it.
        _tracked = Editors.Track(() => Changed ? "Letterhead" : null, Lifetime?.Closed ?? default);
    }

    /// <summary>
    /// The null-conditional covers disposal before OnInitialized has stored a handle.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>An image is a file like any other, so the logo is shown
    /// by its file identifier.</summary>
    private string? LogoSrc => _draft.LogoFileId is { } id && Pictures.TryGetValue(id, out var src)
        ? src : null;

    /// <summary>
    /// Used only to highlight the chosen swatch, and it ignores case: an Accent of "#0F5C63" lights
    /// the "#0f5c63" swatch. Changed still compares ordinally, so a case-only change counts as an
    /// edit.
    /// </summary>
    private bool Same(string swatch) =>
        string.Equals(_draft.Accent, swatch, StringComparison.OrdinalIgnoreCase);

    protected override void OnParametersSet()
    {
        // Parent re-renders that keep the same Serial return here, which keeps the user's edits.
        if (_boundSerial == Serial) return;
        _boundSerial = Serial;
        // A new object built field by field, so edits never alter the Saved instance the parent
        // holds.
        _draft = new CommsLetterheadDto
        {
            Layout = Saved.Layout,
            Accent = Saved.Accent,
            OrganisationName = Saved.OrganisationName,
            Address = Saved.Address,
            Phone = Saved.Phone,
            Email = Saved.Email,
            Website = Saved.Website,
            Footer = Saved.Footer,
            LogoFileId = Saved.LogoFileId,
        };
        _problem = _uploadProblem = null;
    }

    /// <summary>
    /// The logo is kept like a signature's picture, by its file
    /// identifier.
    /// </summary>
    private async Task SetLogoAsync(InputFileChangeEventArgs e)
    {
        // Clears the previous upload error before each attempt.
        _uploadProblem = null;
        // Checks the size the browser reports before any bytes are read; the limit is 10 × 1024 ×
        // 1024 = 10,485,760 bytes.
        if (e.File.Size > 10 * 1024 * 1024)
        {
            _uploadProblem = "A logo can be up to 10 MB.";
            return;
        }
        _uploading = true;
        try
        {
            using var buffer = new MemoryStream();
            // The same limit is passed as the stream's maximum allowed size, so a file that is
            // larger than reported makes OpenReadStream throw. The catch below then shows that
            // message.
            await using (var stream = e.File.OpenReadStream(10 * 1024 * 1024))
                await stream.CopyToAsync(buffer);
            // The bytes are kept because they feed both the upload and the local data URI.
            var bytes = buffer.ToArray();
            var result = await Api.UploadCommsFileAsync(CommsFileKind.Image, e.File.Name, e.File.ContentType, bytes);
            // An upload fails when a Problem comes back or when no File is returned; the fallback
            // text covers a missing file with no problem given.
            if (result.Problem is not null || result.File is not { } file)
            {
                _uploadProblem = result.Problem ?? "The logo was not added.";
                return;
            }
            // Builds a data URI from the returned content type and the local bytes, so the preview
            // shows the logo without fetching it again. For example, image/png gives
            // "data:image/png;base64,…". It is stored before the id is set, so LogoSrc resolves on
            // the next render.
            Pictures[file.Id] = $"data:{file.ContentType};base64,{Convert.ToBase64String(bytes)}";
            // Only the draft points at the new file; Saved keeps its old logo until SaveAsync
            // succeeds.
            _draft.LogoFileId = file.Id;
        }
        catch (Exception ex) { _uploadProblem = ex.Message; }
        finally { _uploading = false; }
    }

    private async Task SaveAsync()
    {
        // Returns early on a second click while a save is still awaited.
        if (_busy) return;
        _busy = true;
        _problem = null;
        try
        {
            // Sends the draft itself, not a copy.
            var result = await Api.SaveCommsLetterheadAsync(_draft);
            // On a reported problem, the message is shown and OnSaved is not raised.
            if (result.Problem is not null) { _problem = result.Problem; return; }
            // The draft is not re-seeded here; it is copied from Saved again only when the parent
            // supplies a new Serial.
            await OnSaved.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// A hand-written render tree with two cards, the editor and the preview, inside one wrapper
    /// div. Each call site has a fixed, unique sequence number that Blazor's diff relies on, and
    /// loops reuse the same numbers on every pass. New elements need new unique numbers at their
    /// own call sites.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "clt-ed");

        // The editing card.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "cml-card");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "cml-card-h");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "cml-btn");
        // The back button invokes OnCancel, just like Cancel in the footer; the component discards
        // nothing itself.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
        builder.AddMarkupContent(10, "‹ Letters");
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n            ");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "cml-card-tw");
        builder.AddMarkupContent(14, "<span class=\"cml-card-t\">Letterhead</span>\r\n                ");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "cml-k");
        builder.AddContent(17, "Every email letter with the letterhead switched on, for everyone at ");
        // Uses Saved rather than the draft, so the header names the stored organisation until a
        // save reaches the parent.
        builder.AddContent(18, Saved.OrganisationName ?? "your organisation");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n        ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "cml-card-b");

        // Logo
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "cml-field");
        builder.AddMarkupContent(24, "<span class=\"cml-lab\">Logo</span>\r\n                ");
        builder.OpenComponent<DsFileDrop>(25);
        builder.AddComponentParameter(26, "Class", "clt-files-row clt-droprow");
        // The drop area is turned off while an upload runs, as is the input inside it.
        builder.AddComponentParameter(27, "Enabled", !_uploading);
        // The child fragment gets its own builder, and its sequence numbers 29 to 48 stay distinct
        // from the outer ones.
        builder.AddAttribute(28, "ChildContent", (RenderFragment)(drop =>
        {
            // The image appears only when the id resolves in Pictures. If LogoFileId is set but
            // missing from Pictures, no image is drawn, yet "Replace logo" and Remove still show.
            if (LogoSrc is { } logo)
            {
                drop.OpenElement(29, "span");
                drop.AddAttribute(30, "class", "clt-logo");
                drop.OpenElement(31, "img");
                drop.AddAttribute(32, "src", logo);
                drop.AddAttribute(33, "alt", "Logo");
                drop.CloseElement();
                drop.CloseElement();
            }
            drop.OpenElement(34, "label");
            drop.AddAttribute(35, "class", "cml-file");
            drop.AddContent(36, _draft.LogoFileId is null ? "Upload logo" : "Replace logo");
            drop.AddMarkupContent(37, "\r\n                        ");
            drop.OpenComponent<InputFile>(38);
            drop.AddComponentParameter(39, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, SetLogoAsync));
            // Limits the file picker to PNG, JPEG and SVG; the size limit is enforced in
            // SetLogoAsync.
            drop.AddComponentParameter(40, "accept", "image/png,image/jpeg,image/svg+xml");
            drop.AddComponentParameter(41, "disabled", _uploading);
            drop.AddComponentParameter(42, "aria-label", "Choose a logo");
            drop.CloseComponent();
            drop.CloseElement();
            if (_draft.LogoFileId is not null)
            {
                drop.OpenElement(43, "button");
                drop.AddAttribute(44, "type", "button");
                drop.AddAttribute(45, "class", "cml-btn");
                // Remove clears only the draft's id; the Pictures entry stays, and Saved is
                // untouched until saving.
                drop.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _draft.LogoFileId = null; }));
                drop.AddContent(47, "Remove");
                drop.CloseElement();
            }
            drop.AddMarkupContent(48, "<span class=\"cml-k\">PNG, JPG or SVG, or drop it here</span>");
        }));
        builder.CloseComponent();
        // Upload errors appear under the drop area and are announced as alerts.
        if (_uploadProblem is { } uploadProblem)
        {
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "cml-problem");
            builder.AddAttribute(51, "role", "alert");
            builder.AddContent(52, uploadProblem);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(53, "\r\n\r\n            ");

        // Layout
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "cml-field");
        builder.AddMarkupContent(56, "<span class=\"cml-lab\" id=\"clh-layout\">Layout</span>\r\n                ");
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "clh-layouts");
        builder.AddAttribute(59, "role", "radiogroup");
        builder.AddAttribute(60, "aria-labelledby", "clh-layout");
        // Draws one radio-style button per layout entry; aria-checked and data-on mark the entry
        // equal to the draft's Layout.
        foreach (var (layout, label, hint) in CommsLetterRules.Layouts)
        {
            var on = _draft.Layout == layout;
            builder.OpenElement(61, "button");
            builder.AddAttribute(62, "type", "button");
            builder.AddAttribute(63, "class", "clh-layout");
            builder.AddAttribute(64, "role", "radio");
            builder.AddAttribute(65, "aria-checked", on ? "true" : "false");
            builder.AddAttribute(66, "data-on", on ? "1" : "0");
            // A foreach variable is fresh on each pass, so each button's closure sets its own
            // layout.
            builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _draft.Layout = layout; }));
            builder.OpenElement(68, "span");
            builder.AddAttribute(69, "class", "clh-layout-l");
            builder.AddContent(70, label);
            builder.CloseElement();
            builder.AddMarkupContent(71, "\r\n                            ");
            builder.OpenElement(72, "span");
            builder.AddAttribute(73, "class", "cml-k");
            builder.AddContent(74, hint);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(75, "\r\n\r\n            ");

        // Colour
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "cml-field");
        builder.AddMarkupContent(78, "<span class=\"cml-lab\" id=\"clh-colour\">Colour</span>\r\n                ");
        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "clt-files-row");
        builder.AddAttribute(81, "role", "group");
        builder.AddAttribute(82, "aria-labelledby", "clh-colour");
        foreach (var swatch in CommsRules.Swatches)
        {
            // Uses the case-insensitive overload, so a typed hex value in either case still lights
            // its swatch.
            var on = Same(swatch);
            builder.OpenElement(83, "button");
            builder.AddAttribute(84, "type", "button");
            builder.AddAttribute(85, "class", "clh-sw");
            builder.AddAttribute(86, "title", swatch);
            builder.AddAttribute(87, "aria-label", "Colour " + swatch);
            builder.AddAttribute(88, "aria-pressed", on ? "true" : "false");
            builder.AddAttribute(89, "data-on", on ? "1" : "0");
            // A swatch click writes the swatch string exactly as listed, replacing any typed
            // value.
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _draft.Accent = swatch; }));
            builder.OpenElement(91, "span");
            builder.AddAttribute(92, "style", "background:" + swatch);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(93, "input");
        builder.AddAttribute(94, "class", "cml-in clh-hex");
        builder.AddAttribute(95, "type", "text");
        builder.AddAttribute(96, "maxlength", "7");
        builder.AddAttribute(97, "aria-label", "Colour as a hex value");
        builder.AddAttribute(98, "value", _draft.Accent);
        // The typed value is trimmed and a null value becomes empty; maxlength 7 allows '#' plus
        // six characters.
        builder.AddAttribute(99, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => { _draft.Accent = e.Value?.ToString()?.Trim() ?? string.Empty; }));
        builder.CloseElement();
        builder.CloseElement();
        // The hint appears whenever IsHexColour rejects Accent, and the same test disables the
        // save button.
        if (!CommsRules.IsHexColour(_draft.Accent))
        {
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "cml-problem");
            builder.AddContent(102, "A colour is written as # and six characters, such as ");
            builder.AddContent(103, "#0f5c63");
            builder.AddContent(104, ".");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(105, "\r\n\r\n            ");

        // Organisation name
        builder.OpenElement(106, "label");
        builder.AddAttribute(107, "class", "cml-field");
        builder.AddMarkupContent(108, "<span class=\"cml-lab\">Organisation name</span>\r\n                ");
        builder.OpenElement(109, "input");
        builder.AddAttribute(110, "class", "cml-in");
        builder.AddAttribute(111, "type", "text");
        builder.AddAttribute(112, "maxlength", "200");
        builder.AddAttribute(113, "value", _draft.OrganisationName);
        // Text fields store the raw value without trimming, unlike Accent. An empty result still
        // matches a null saved value in Changed.
        builder.AddAttribute(114, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => { _draft.OrganisationName = e.Value?.ToString(); }));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(115, "\r\n            ");

        // Address
        builder.OpenElement(116, "label");
        builder.AddAttribute(117, "class", "cml-field");
        builder.AddMarkupContent(118, "<span class=\"cml-lab\">Address</span>\r\n                ");
        builder.OpenElement(119, "textarea");
        builder.AddAttribute(120, "class", "cml-area");
        builder.AddAttribute(121, "rows", "2");
        builder.AddAttribute(122, "maxlength", "500");
        builder.AddAttribute(123, "value", _draft.Address);
        builder.AddAttribute(124, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => { _draft.Address = e.Value?.ToString(); }));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(125, "\r\n            ");

        // Phone, email and website side by side
        builder.OpenElement(126, "div");
        builder.AddAttribute(127, "class", "clh-trio");

        builder.OpenElement(128, "label");
        builder.AddAttribute(129, "class", "cml-field");
        builder.AddMarkupContent(130, "<span class=\"cml-lab\">Phone</span>\r\n                    ");
        builder.OpenElement(131, "input");
        builder.AddAttribute(132, "class", "cml-in");
        builder.AddAttribute(133, "type", "text");
        builder.AddAttribute(134, "maxlength", "50");
        builder.AddAttribute(135, "value", _draft.Phone);
        builder.AddAttribute(136, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => { _draft.Phone = e.Value?.ToString(); }));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(137, "\r\n                ");

        builder.OpenElement(138, "label");
        builder.AddAttribute(139, "class", "cml-field");
        builder.AddMarkupContent(140, "<span class=\"cml-lab\">Email</span>\r\n                    ");
        builder.OpenElement(141, "input");
        builder.AddAttribute(142, "class", "cml-in");
        builder.AddAttribute(143, "type", "text");
        builder.AddAttribute(144, "maxlength", "255");
        builder.AddAttribute(145, "value", _draft.Email);
        builder.AddAttribute(146, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => { _draft.Email = e.Value?.ToString(); }));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(147, "\r\n                ");

        builder.OpenElement(148, "label");
        builder.AddAttribute(149, "class", "cml-field");
        builder.AddMarkupContent(150, "<span class=\"cml-lab\">Website</span>\r\n                    ");
        builder.OpenElement(151, "input");
        builder.AddAttribute(152, "class", "cml-in");
        builder.AddAttribute(153, "type", "text");
        builder.AddAttribute(154, "maxlength", "255");
        builder.AddAttribute(155, "value", _draft.Website);
        builder.AddAttribute(156, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => { _draft.Website = e.Value?.ToString(); }));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(157, "\r\n            ");

        // Footer
        builder.OpenElement(158, "label");
        builder.AddAttribute(159, "class", "cml-field");
        builder.AddMarkupContent(160, "<span class=\"cml-lab\">Footer</span>\r\n                ");
        builder.OpenElement(161, "input");
        builder.AddAttribute(162, "class", "cml-in");
        builder.AddAttribute(163, "type", "text");
        builder.AddAttribute(164, "maxlength", "300");
        builder.AddAttribute(165, "value", _draft.Footer);
        builder.AddAttribute(166, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => { _draft.Footer = e.Value?.ToString(); }));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(167, "\r\n        ");

        // Card footer with the actions
        builder.OpenElement(168, "div");
        builder.AddAttribute(169, "class", "cml-card-f");
        // Save errors appear in the footer ahead of the buttons.
        if (_problem is { } problem)
        {
            builder.OpenElement(170, "span");
            builder.AddAttribute(171, "class", "cml-problem");
            builder.AddAttribute(172, "role", "alert");
            builder.AddContent(173, problem);
            builder.CloseElement();
        }
        builder.OpenElement(174, "button");
        builder.AddAttribute(175, "type", "button");
        builder.AddAttribute(176, "class", "cml-btn");
        // Cancel leaves the draft as it is; it is replaced only on the next new Serial.
        builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
        builder.AddContent(178, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(179, "\r\n            ");
        builder.OpenComponent<DsButtonPrimary>(180);
        builder.AddComponentParameter(181, "Label", "Save letterhead");
        builder.AddComponentParameter(182, "Busy", _busy);
        // Saving is blocked while the colour is invalid or an upload is still running. Busy shows
        // progress during a save, and SaveAsync also checks _busy itself.
        builder.AddComponentParameter(183, "Disabled", !CommsRules.IsHexColour(_draft.Accent) || _uploading);
        builder.AddComponentParameter(184, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(185, "\r\n\r\n    ");

        // The preview card.
        builder.OpenElement(186, "div");
        builder.AddAttribute(187, "class", "cml-card");
        builder.AddMarkupContent(188, "<div class=\"cml-card-h\" data-s=\"sm\"><span class=\"cml-card-t\" data-s=\"sm\">Preview</span></div>\r\n        ");
        builder.OpenElement(189, "div");
        builder.AddAttribute(190, "class", "cml-paperwell");
        // The preview always renders the email channel with the letterhead on, whatever the sample
        // letter's own settings. Head receives the live draft, so edits show before saving.
        builder.OpenComponent<CommsLetterPaper>(191);
        builder.AddComponentParameter(192, "Channel", CommsChannel.Email);
        builder.AddComponentParameter(193, "Subject", SampleLetter.Subject);
        builder.AddComponentParameter(194, "Body", SampleLetter.Body);
        builder.AddComponentParameter(195, "Letterhead", true);
        builder.AddComponentParameter(196, "Signature", SampleLetter.Signature);
        builder.AddComponentParameter(197, "Attachments", SampleLetter.Attachments);
        // Person comes from the sample's Merge data and is null when there is no sample.
        builder.AddComponentParameter(198, "Person", Sample?.Merge);
        builder.AddComponentParameter(199, "Sender", Sender);
        builder.AddComponentParameter(200, "Head", _draft);
        builder.AddComponentParameter(201, "Sig", Signature);
        // Passes the same Pictures dictionary, so a logo uploaded here shows in the preview at
        // once.
        builder.AddComponentParameter(202, "Images", Pictures);
        // The recipient line is worked out only when a sample person is given.
        builder.AddComponentParameter(203, "ToLine",
            Sample is { } sample ? CommsLetterRules.ToLine(sample, CommsChannel.Email) : null);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
