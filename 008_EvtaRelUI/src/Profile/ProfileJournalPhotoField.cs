namespace EvtaRel.UI.Profile;

using EvtaRel.UI;
using EvtaRel.UI.Components;

using Raldalio.Client;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Component = Raldalio.Client.JournalPhotoSend.Picked;

/// <summary>
/// The photos attached to a journal entry.
/// Stateless: the picked files, the existing photos and those marked for
/// removal arrive as parameters, and every change goes back through an
/// <see cref="EventCallback"/>, so the caller, which alone knows whether it is
/// creating a new entry or editing one, owns the list.
/// </summary>
public class ProfileJournalPhotoField : ComponentBase
{
    /// <summary>Reading stops at this many bytes rather than after the file is already here.</summary>
    private const long MaximumBytes = 10L * 1048576;

    /// <summary>
    /// Only busy and failure live here; everything else comes from the caller.
    /// </summary>
    private bool _busy;
    private string? _failure;

    /// <summary>
    /// The photos the caller is sending now: the journal has no staging area of
    /// its own, they ride the save with the entry.
    /// </summary>
    [Parameter] public IReadOnlyList<Component> Photos { get; set; } = [];

    /// <summary>Raised whenever picking or removing changes <see cref="Photos"/>.</summary>
    [Parameter] public EventCallback<IReadOnlyList<Component>> PhotosChanged { get; set; }

    /// <summary>
    /// The ones already on the entry, edit only; those are not editable, only
    /// removable, and removal is staged until the entry is saved.
    /// </summary>
    [Parameter] public IReadOnlyList<int> Existing { get; set; } = [];

    /// <summary>The existing photos marked to be taken off when the entry is saved.</summary>
    [Parameter] public IReadOnlyCollection<int> Removing { get; set; } = [];

    /// <summary>Raised whenever removing or putting back changes <see cref="Removing"/>.</summary>
    [Parameter] public EventCallback<IReadOnlyCollection<int>> RemovingChanged { get; set; }

    /// <summary>What the photos belong to, passed on to the photo strip.</summary>
    [Parameter] public string About { get; set; } = "this journal entry";

    /// <summary>
    /// Turns off adding and removing, including taking an existing photo off
    /// or putting it back.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>The ones the save keeps: what is left after the photos marked off.</summary>
    private int KeptCount => Existing.Count(id => !Removing.Contains(id));

    /// <summary>How many more the entry may carry once the save has run.</summary>
    private int Room => Raldalio.Client.JournalPhotoSend.Room(KeptCount, Photos.Count);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsFileDrop>(0);
        builder.AddComponentParameter(1, "Class", "dfiles");
        // Same condition as the picker below, so dropping files is refused exactly when picking
        // is.
        builder.AddComponentParameter(2, "Enabled", !Disabled && Room > 0);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildFiles);
        builder.CloseComponent();
    }

    /// <summary>The group's heading, the existing and pending photos, the picker and the failure.</summary>
    private void BuildFiles(RenderTreeBuilder content)
    {
        content.OpenElement(4, "div");
        content.AddAttribute(5, "class", "dgroup");
        content.AddMarkupContent(6, "<span>Photos</span>");
        content.OpenElement(7, "span");
        // Counts the photos the save will leave on the entry: the kept existing ones plus the
        // pending ones.
        content.AddContent(8, Raldalio.Client.JournalPhotoSend.CountLine(KeptCount, Photos.Count));
        content.CloseElement();
        content.CloseElement();

        // The strip and the per-photo rows only appear when the entry already has photos. For a
        // new entry, Existing stays empty.
        if (Existing.Count > 0)
        {
            content.OpenComponent<JournalPhotos>(9);
            content.AddComponentParameter(10, "PhotoIds", Existing);
            content.AddComponentParameter(11, "Strip", true);
            content.AddComponentParameter(12, "About", About);
            content.CloseComponent();

            for (var index = 0; index < Existing.Count; index++)
            {
                // The id is copied out so each button's lambda holds this photo's id rather than
                // the shared loop index.
                var id = Existing[index];
                var number = index + 1;
                var removing = Removing.Contains(id);

                content.OpenElement(13, "div");
                content.AddAttribute(14, "class", "dfile");
                content.OpenElement(15, "span");
                content.AddAttribute(16, "class", "dfile-t");
                content.OpenElement(17, "span");
                content.AddAttribute(18, "class", "dfile-n");
                content.AddContent(19, $"Photo {number}");
                content.CloseElement();
                content.AddMarkupContent(20, "\n");
                content.OpenElement(21, "span");
                content.AddAttribute(22, "class", "dfile-s");
                // A photo marked for removal stays listed with a Put back button until the save,
                // so the choice can be undone.
                content.AddContent(23, removing ? "Taken off when you save" : "On the entry");
                content.CloseElement();
                content.CloseElement();

                if (!Disabled)
                {
                    if (removing)
                    {
                        content.OpenElement(24, "button");
                        content.AddAttribute(25, "type", "button");
                        content.AddAttribute(26, "class", "drm");
                        content.AddAttribute(27, "aria-label", $"Put back photo {number}");
                        content.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PutBackAsync(id)));
                        content.AddContent(29, "Put back");
                        content.CloseElement();
                    }
                    else
                    {
                        content.OpenElement(30, "button");
                        content.AddAttribute(31, "type", "button");
                        content.AddAttribute(32, "class", "drm");
                        content.AddAttribute(33, "aria-label", $"Remove photo {number} from this entry");
                        content.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveExistingAsync(id)));
                        content.AddContent(35, "Remove");
                        content.CloseElement();
                    }
                }

                content.CloseElement();
            }
        }

        foreach (var photo in Photos)
        {
            // Each Remove lambda captures this exact instance, which RemoveNewAsync matches by
            // reference.
            var pending = photo;
            content.OpenElement(36, "div");
            content.AddAttribute(37, "class", "dfile");
            content.AddAttribute(38, "data-pending", "1");
            content.OpenElement(39, "span");
            content.AddAttribute(40, "class", "dfile-t");
            content.OpenElement(41, "span");
            content.AddAttribute(42, "class", "dfile-n");
            content.AddAttribute(43, "title", pending.Name);
            content.AddContent(44, pending.Name);
            content.CloseElement();
            content.AddMarkupContent(45, "\n");
            content.OpenElement(46, "span");
            content.AddAttribute(47, "class", "dfile-s");
            content.AddContent(48, Raldalio.Client.JournalPhotoSend.SizeOf(pending.Size) + " · sends with the entry");
            content.CloseElement();
            content.CloseElement();

            if (!Disabled)
            {
                content.OpenElement(49, "button");
                content.AddAttribute(50, "type", "button");
                content.AddAttribute(51, "class", "drm");
                content.AddAttribute(52, "aria-label", "Remove " + pending.Name);
                content.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveNewAsync(pending)));
                content.AddContent(54, "Remove");
                content.CloseElement();
            }

            content.CloseElement();
        }

        if (_busy)
        {
            content.AddMarkupContent(55, "<span class=\"dhint\" role=\"status\">Adding the photo…</span>");
        }

        // At zero room the picker is left out entirely rather than disabled.
        if (!Disabled && Room > 0)
        {
            content.OpenElement(56, "label");
            content.AddAttribute(57, "class", "dadd dfile-add");
            content.AddAttribute(58, "hidden", _busy);
            content.AddMarkupContent(59, "\n＋ Add a photo\n");
            content.OpenComponent<InputFile>(60);
            content.AddComponentParameter(61, "accept", "image/*");
            content.AddComponentParameter(62, "multiple", true);
            content.AddComponentParameter(63, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, PickedAsync));
            content.AddComponentParameter(64, "aria-label", "Add photos to this journal entry");
            content.CloseComponent();
            content.CloseElement();
        }

        if (_failure is { } failure)
        {
            content.OpenElement(65, "span");
            content.AddAttribute(66, "class", "dbad");
            content.AddAttribute(67, "role", "alert");
            content.AddContent(68, failure);
            content.CloseElement();
        }
    }

    /// <summary>
    /// Reads each of the chosen photos into a <see cref="Component"/> and adds
    /// them: a photo from the camera can be well past the 10 MB cap once it is
    /// full size, so it is brought down to a manageable jpeg first where the
    /// browser can, and only then turned to base64, over what will
    /// actually be sent.
    /// </summary>
    private async Task PickedAsync(InputFileChangeEventArgs e)
    {
        // While busy, the label with the picker is hidden and a status line shows in its place.
        _busy = true;
        // Any earlier message is cleared at the start of each pick, so only this pick's problems
        // show.
        _failure = null;
        var added = new List<Component>();
        try
        {
            // Room is taken once, before any await, so files read during this pick do not shrink
            // it partway through. They only join Photos after the callback below.
            var room = Room;
            // FileCount is passed as the limit so a large pick is not refused for exceeding the
            // default maximum count. Max keeps the limit at least 1 when the event reports no
            // files.
            var files = e.GetMultipleFiles(Math.Max(1, e.FileCount));
            // Going over the room is not all-or-nothing. With room 2 and five files picked, the
            // first two are still read and added, and the message names the limit.
            if (files.Count > room)
            {
                _failure = Raldalio.Client.JournalPhotoSend.TooMany(room);
            }

            foreach (var file in files.Take(room))
            {
                // A non-image is skipped without ending the loop, so the other files are still
                // read.
                if (!Raldalio.Client.JournalPhotoSend.IsImage(file.ContentType))
                {
                    _failure = "Only photos can be added to a journal entry.";
                    continue;
                }
                var picked = await ReadAsync(file);
                if (picked is not null)
                {
                    added.Add(picked);
                }
            }
        }
        catch (Exception exception)
        {
            _failure = "The photo was not added: " + exception.ToClause();
        }
        finally
        {
            _busy = false;
        }

        // The picked ones are handed over after the finally block. A partial success still sends
        // what was read, while _failure keeps the reason the rest were left out.
        if (added.Count > 0)
        {
            // A new list is built from the current Photos, so the parameter instance is never
            // changed in place.
            await PhotosChanged.InvokeAsync([.. Photos, .. added]);
        }
    }

    /// <summary>
    /// A scaled-down jpeg where the browser can make one within the cap;
    /// otherwise the original, or null with the reason set when the original
    /// cannot be sent.
    /// </summary>
    private async Task<Component?> ReadAsync(IBrowserFile file)
    {
        try
        {
            var scaled = await file.RequestImageFileAsync("image/jpeg", 1600, 1600)
                .AsTask()
                .WaitAsync(Raldalio.Client.JournalPhotoSend.ShrinkWait);
            // A zero-length result counts as a failed scale. A scaled copy still over the cap also
            // falls back to the original, which then has to pass Problem on its own.
            if (scaled.Size > 0 && scaled.Size <= MaximumBytes)
            {
                var scaledBytes = await BytesAsync(scaled);
                // The name is rebuilt for jpeg because the bytes are now jpeg, whatever the
                // original type was.
                return new Component(
                    Raldalio.Client.JournalPhotoSend.NameOf(file.Name, "image/jpeg"), "image/jpeg",
                    Convert.ToBase64String(scaledBytes), scaledBytes.LongLength);
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // The scaled copy could not be made; the original is tried below.
        }

        var problem = Raldalio.Client.JournalPhotoSend.Problem(file.ContentType, file.Size);
        if (problem is not null)
        {
            _failure = problem;
            return null;
        }
        // The original is sent as it is, under its own content type, once Problem has nothing to
        // say about it.
        var bytes = await BytesAsync(file);
        return new Component(
            Raldalio.Client.JournalPhotoSend.NameOf(file.Name, file.ContentType), file.ContentType,
            Convert.ToBase64String(bytes), bytes.LongLength);
    }

    /// <summary>
    /// Reading stops at the cap instead of taking the whole file first.
    /// </summary>
    private static async Task<byte[]> BytesAsync(IBrowserFile file)
    {
        using var buffer = new MemoryStream();
        // A file larger than the cap makes the read throw rather than truncate. That exception
        // ends the whole loop in PickedAsync, so any later files in the same pick are not read.
        await using var stream = file.OpenReadStream(MaximumBytes);
        await stream.CopyToAsync(buffer);
        return buffer.ToArray();
    }

    /// <summary>Takes one of the chosen-but-unsent ones off, caller's side.</summary>
    private Task RemoveNewAsync(Component photo)
    {
        _failure = null;
        // Matching is by reference, so two picks with the same name and size stay separate and
        // only the clicked one goes.
        return PhotosChanged.InvokeAsync(Photos.Where(p => !ReferenceEquals(p, photo)).ToList());
    }

    /// <summary>
    /// Stages an existing photo for removal from the entry once it is saved, for
    /// as long as the caller leaves it staged.
    /// </summary>
    private Task RemoveExistingAsync(int id)
    {
        // Distinct keeps a repeated click from listing the same id twice.
        return RemovingChanged.InvokeAsync(Removing.Append(id).Distinct().ToList());
    }

    /// <summary>Takes an existing photo marked off back off that list again.</summary>
    private Task PutBackAsync(int id)
    {
        _failure = null;
        // Every entry for the id is dropped, so the photo counts as kept again.
        return RemovingChanged.InvokeAsync(Removing.Where(r => r != id).ToList());
    }
}
