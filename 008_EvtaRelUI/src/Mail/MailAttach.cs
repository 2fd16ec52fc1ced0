using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Mail;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Mail;

/// <summary>The attachments of a message being written, and the way they are added. The picker is a single file input:
/// every file the user chose is checked, read and uploaded one after another, and each one the draft takes is kept. A
/// file that is too large, of a refused kind, beyond the room left, or that could not be read or uploaded is named with
/// the reason.</summary>
public class MailAttach : ComponentBase, IAsyncDisposable
{
    /// <summary>The most that is read of one picked file.</summary>
    private const long MaxBytes = 10L * 1024 * 1024;

    [Parameter, EditorRequired] public string Id { get; set; } = string.Empty;

    /// <summary>The draft whose attachments these are.</summary>
    [Parameter, EditorRequired] public MailDrafts.Draft Draft { get; set; } = null!;

    /// <summary>Renders the attachment list and the refusals instead of the picker.</summary>
    [Parameter] public bool Rows { get; set; }

    /// <summary>The id of the control that adds files, handed to the script that moves the keyboard after a removal.</summary>
    [Parameter] public string? AddId { get; set; }

    /// <summary>Marks the list of files for the across layout.</summary>
    [Parameter] public bool Across { get; set; }

    /// <summary>Whether adding is switched off.</summary>
    [Parameter] public bool Disabled { get; set; }

    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>What the picker offers, or nothing where no list is given.</summary>
    private static string? Accept => MailFileRules.PickerAccept is var a && a.Length > 0 ? a : null;

    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>Off while adding is switched off or an upload is still going.</summary>
    private bool Off => Disabled || Draft.Attaching != null;

    /// <summary>The draft still being followed, so it can be let go of separately from the one the parameter now gives.</summary>
    private MailDrafts.Draft? _heard;

    /// <summary>The words of what was last added or removed, spoken through the status region. See <see cref="Say"/>.</summary>
    private string? _said;

    /// <summary>Counts what was said, so each thing said is put in as a new element and spoken again.</summary>
    private int _saidAt;

    /// <summary>Where the keyboard is taken after the next render, following a removal: <c>null</c> while nothing is to move.</summary>
    private int? _focusAt;

    /// <summary>The script module that moves the keyboard, loaded when first needed.</summary>
    private IJSObjectReference? _module;

    protected override void OnParametersSet()
    {
        // This only re-subscribes when a different draft instance arrives. Without the check,
        // every parameter pass would add another handler and each change would render once more
        // for each pass.
        if (ReferenceEquals(_heard, Draft))
        {
            return;
        }
        if (_heard != null)
        {
            _heard.FilesChanged -= OnFilesChanged;
        }
        _heard = Draft;
        _heard.FilesChanged += OnFilesChanged;
        // Words spoken about the old draft are not carried over to the new one.
        _said = null;
    }

    /// <summary>Renders again when the draft's files change, and tells the page so where this is the picker.</summary>
    private void OnFilesChanged() => InvokeAsync(async () =>
    {
        StateHasChanged();
        if (!Rows)
        {
            await OnChanged.InvokeAsync();
        }
    });

    private void Say(string words)
    {
        _said = words;
        // A changing key makes the renderer put in a new element each time, so a screen reader
        // speaks the status again even when the words are the same as before.
        _saidAt++;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Rows)
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "ds-sr");
            __builder.AddAttribute(2, "role", "status");
            if (_said is { } said)
            {
                __builder.OpenElement(3, "span");
                // The key comes from the count, so repeated words are still inserted fresh.
                __builder.SetKey(_saidAt);
                __builder.AddContent(4, said);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // The list of attached files, and every file refused.
            if (Draft.Files.Count > 0 || Draft.NotAttached.Count > 0)
            {
                // One moment is taken for the whole list, so every file is judged lapsed or not
                // against the same time.
                var now = DateTime.UtcNow;
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "ml-attached");
                __builder.AddAttribute(7, "id", Id);
                if (Draft.Files.Count > 0)
                {
                    __builder.OpenElement(8, "div");
                    __builder.AddAttribute(9, "class", "dfiles");
                    __builder.AddAttribute(10, "data-across", Across ? "1" : null);
                    __builder.AddAttribute(11, "role", "list");
                    __builder.AddAttribute(12, "aria-label", "Files to send");
                    foreach (var file in Draft.Files)
                    {
                        // This gives the removal handler the file of this row.
                        var done = file;
                        var lapsed = MailDrafts.Draft.Lapsed(file, now);
                        __builder.OpenElement(13, "div");
                        __builder.AddAttribute(14, "class", "dfile");
                        __builder.AddAttribute(15, "role", "listitem");
                        __builder.AddAttribute(16, "data-pending", "1");
                        // Keying on the id keeps each row, and its button, tied to its own file
                        // when files are removed from the middle of the list.
                        __builder.SetKey(file.Id);
                        __builder.OpenElement(17, "span");
                        __builder.AddAttribute(18, "class", "dfile-t");
                        __builder.OpenElement(19, "span");
                        __builder.AddAttribute(20, "class", "dfile-n");
                        __builder.AddAttribute(21, "title", file.FileName);
                        __builder.AddContent(22, file.FileName);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(23, " ");
                        __builder.OpenElement(24, "span");
                        __builder.AddAttribute(25, "class", "dfile-s");
                        __builder.AddContent(26, lapsed
                            ? "Removed, as it was not sent within a day. Attach it again."
                            : MailWords.SendsWith(JournalPhotoSend.SizeOf(file.Bytes)));
                        __builder.CloseElement();
                        if (!lapsed && MailFileRules.IsOther(file.ContentType))
                        {
                            __builder.OpenElement(27, "span");
                            __builder.AddAttribute(28, "class", "dfile-s");
                            __builder.AddContent(29, "This kind of file cannot be opened on a phone. A PDF can.");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.AddMarkupContent(30, " ");
                        __builder.OpenElement(31, "button");
                        __builder.AddAttribute(32, "type", "button");
                        __builder.AddAttribute(33, "class", "drm");
                        __builder.AddAttribute(34, "aria-label", MailWords.Remove(file.FileName));
                        __builder.AddAttribute(35, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(done)));
                        __builder.AddContent(36, "Remove");
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                foreach (var refused in Draft.NotAttached)
                {
                    __builder.OpenElement(37, "span");
                    __builder.AddAttribute(38, "class", "ml-k");
                    __builder.AddAttribute(39, "data-bad", "1");
                    __builder.AddAttribute(40, "role", "alert");
                    __builder.AddContent(41, refused);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
        }
        else
        {
            __builder.OpenElement(42, "label");
            __builder.AddAttribute(43, "class", "ds-btn-control dfile-add");
            __builder.AddAttribute(44, "title", MailWords.AttachHintPc);
            // Default actions are stopped only while Off is true, so clicking the label cannot
            // open the file dialog during an upload or while adding is switched off.
            __builder.AddEventPreventDefaultAttribute(45, "onclick", Off);
            __builder.OpenElement(46, "span");
            __builder.AddAttribute(47, "class", "ds-btn-control-glyph");
            __builder.OpenComponent<DsStrokeIcon>(48);
            __builder.AddComponentParameter(49, "Kind", "paperclip");
            __builder.AddComponentParameter(50, "Size", "14");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(51, " ");
            __builder.OpenElement(52, "span");
            __builder.AddContent(53, "Attach a file");
            __builder.CloseElement();
            __builder.AddMarkupContent(54, " ");
            __builder.OpenComponent<InputFile>(55);
            __builder.AddComponentParameter(56, "id", Id);
            __builder.AddComponentParameter(57, "multiple", true);
            __builder.AddComponentParameter(58, "accept", Accept);
            __builder.AddComponentParameter(59, "OnChange",
                EventCallback.Factory.Create<InputFileChangeEventArgs>(this, PickedAsync));
            __builder.AddComponentParameter(60, "title", MailWords.AttachHintPc);
            __builder.AddComponentParameter(61, "aria-disabled", Off ? "true" : (string?)null);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(62, " ");
            __builder.OpenElement(63, "span");
            __builder.AddAttribute(64, "class", Draft.Attaching == null ? "ds-sr" : "ml-k");
            __builder.AddAttribute(65, "role", "status");
            if (Draft.Attaching is { } which)
            {
                __builder.OpenElement(66, "span");
                // A fixed key keeps one element in place while the name changes, so progress
                // updates replace the text inside it.
                __builder.SetKey("going");
                __builder.AddContent(67, MailWords.Attaching(which));
                __builder.CloseElement();
            }
            else if (_said is { } said)
            {
                __builder.OpenElement(68, "span");
                __builder.SetKey(_saidAt);
                __builder.AddContent(69, said);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }

    private async Task PickedAsync(InputFileChangeEventArgs e)
    {
        // The draft is held in a local so that every step of this pick keeps working on the draft
        // it began with, even if the parameter is given a new one during an await.
        var draft = Draft;
        // A second pick while an upload is still going is dropped whole rather than queued,
        // because Attaching is not null until the finally below has run.
        if (Disabled || draft.Attaching != null || e.FileCount == 0)
        {
            return;
        }
        _said = null;
        draft.ClearRefused();

        // The room is read once, before anything is added. Files past it are refused in the order
        // they were picked: with room 2 and four acceptable files, the first two go ahead and the
        // last two are named as beyond the room left.
        var room = draft.FileRoom;
        var chosen = new List<IBrowserFile>();
        foreach (var file in e.GetMultipleFiles(e.FileCount))
        {
            var refusal = MailFileRules.PickRefusal(file.Name, file.Size);
            if (refusal != null)
            {
                draft.Refuse(MailWords.Refused(file.Name, refusal));
            }
            else if (chosen.Count >= room)
            {
                draft.Refuse(MailWords.NotAttached(file.Name, MailFileRules.FilesFull));
            }
            else
            {
                chosen.Add(file);
            }
        }

        if (chosen.Count == 0)
        {
            return;
        }

        // The first is named while the files are read; each is named again as it is uploaded.
        draft.Attach(chosen[0].Name);
        try
        {
            // Every file is read before any upload begins. A file that fails to read is refused
            // and left out, and the rest still go ahead.
            var read = new List<(string Name, string ContentType, byte[] Bytes)>(chosen.Count);
            foreach (var file in chosen)
            {
                try
                {
                    read.Add((file.Name, file.ContentType, await BytesAsync(file)));
                }
                catch (Exception)
                {
                    draft.Refuse(MailWords.NotAttached(file.Name, "It could not be read."));
                }
            }
            foreach (var (name, contentType, bytes) in read)
            {
                draft.Attach(name);
                try
                {
                    var added = await Api.AttachMailFileAsync(name, contentType, bytes);
                    // The draft can still turn down an upload the server has already taken, for
                    // example once it is full or has been changed meanwhile. Only a taken file is
                    // announced.
                    if (draft.AddFile(added))
                    {
                        Say(MailWords.Attached(added.FileName, JournalPhotoSend.SizeOf(added.Bytes)));
                        continue;
                    }
                    // Not taken by the draft: the upload is let go of on the server without waiting.
                    _ = MailDrafts.RemoveUnsentAsync(Api, new[] { added.Id });
                }
                catch (Exception ex)
                {
                    // A refusal carries its own message to the user; any other failure is
                    // shortened to a clause.
                    draft.Refuse(MailWords.Refused(name, ex.IsRefusal() ? ex.Message : ex.ToClause()));
                }
            }
        }
        finally
        {
            // Clearing the name in finally makes sure the picker is switched back on even when a
            // read or an upload throws.
            draft.Attach(null);
        }
    }

    /// <summary>The whole file read into what an attachment posts.</summary>
    private static async Task<byte[]> BytesAsync(IBrowserFile file)
    {
        // The stream refuses to give more than MaxBytes, so a file larger than that fails here and
        // the caller names it as one that could not be read.
        await using var read = file.OpenReadStream(maxAllowedSize: MaxBytes);
        // The capacity is only a first guess taken from the reported size, capped at MaxBytes so
        // that a large or wrong size cannot reserve more than one file may hold; a negative size
        // becomes 0. A 3 MB file starts with 3 MB of room, and a 50 MB report starts with 10 MB.
        using var to = new MemoryStream((int)Math.Clamp(file.Size, 0, MaxBytes));
        await read.CopyToAsync(to);
        return to.ToArray();
    }

    private async Task RemoveAsync(MailFileDto file)
    {
        // The index is found before the removal, because afterwards the file is no longer in the
        // list. It is -1 where the id is not found.
        var at = Draft.Files.FindIndex(f => f.Id == file.Id);
        if (!Draft.RemoveFile(file.Id))
        {
            return;
        }
        Say("File removed.");
        // Where the one that was there now is, which is what follows it up.
        _focusAt = Math.Max(0, at);

        // The keyboard move is set up before this await, so the render that follows the click uses
        // it without waiting on the server.
        await MailDrafts.RemoveUnsentAsync(Api, new[] { file.Id });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_focusAt is not { } at)
        {
            return;
        }
        // The target is cleared before any await, so a render that happens meanwhile does not move
        // the keyboard a second time.
        _focusAt = null;
        try
        {
            if (_module == null)
            {
                _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/mail.js");
            }
            if (_module != null)
            {
                await _module.InvokeVoidAsync("toFileRemove", Id, at, AddId);
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException
                or TaskCanceledException or JSDisconnectedException)
        {
            // No script yet, or one cut off by navigating away: the move is left undone.
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Unhooking the handler stops the draft from keeping this component alive and calling into
        // it after disposal.
        if (_heard != null)
        {
            _heard.FilesChanged -= OnFilesChanged;
        }
        try
        {
            if (_module != null)
            {
                await _module.DisposeAsync();
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException
                or TaskCanceledException or JSDisconnectedException)
        {
        }
    }
}
