/*
 * Keeps a caller-owned list of picked files, drawn inside a `DsFileDrop` with a Remove button for
 * each file and an `InputFile` chooser. A pick goes to `PickedAsync`, where
 * `FeedbackNoteFiles.PickRefusal` checks names and sizes against the list before any bytes are
 * read. Each file is then read whole into memory and added only once every file has read. The list
 * is changed in place and `OnChanged` tells the parent, while `_seen` lets a list cleared by the
 * parent also clear the shown problem. `_reading` locks the drop and the chooser while files are
 * being read.
 */
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Diagnostics;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.AppFeedback;

/// <summary>
/// Up to five files on one item, dragged in or chosen. Each is read whole, up to 10 MB, and kept with its
/// name; a pick the list cannot take is refused before anything is read.
/// </summary>
public class FeedbackFilePicker : ComponentBase
{
    /// <summary>
    /// The parent owns this list. `AddRange` and `Remove` change it in place rather than replacing
    /// it, so the parent sees the result through the same instance.
    /// </summary>
    [Parameter, EditorRequired] public List<FeedbackFilePick> Files { get; set; } = new();
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public bool Disabled { get; set; }

    private bool _reading;
    private string? _problem;

    /// <summary>How many files the list held last time it was seen: when it is emptied from outside, the old
    /// problem goes with it.</summary>
    private int _seen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsFileDrop>(0);
        builder.AddComponentParameter(1, "Class", "idrop fbk-pick");
        // Drops are turned off while files are being read as well as when the parent disables the
        // picker.
        builder.AddComponentParameter(2, "Enabled", !_reading && !Disabled);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(drop =>
        {
            drop.AddMarkupContent(4, "<span class=\"idrop-t\">Files</span>\n    ");
            drop.AddMarkupContent(5, "<span class=\"idrop-p\">Drag them here or choose them: a copy of an invoice, a document, or a picture of a screen.</span>");
            if (Files.Count > 0)
            {
                drop.OpenElement(6, "div");
                drop.AddAttribute(7, "class", "dfiles");
                foreach (var file in Files)
                {
                    drop.OpenElement(8, "div");
                    drop.AddAttribute(9, "class", "dfile");
                    drop.OpenElement(10, "span");
                    drop.AddAttribute(11, "class", "dfile-t");
                    drop.OpenElement(12, "span");
                    drop.AddAttribute(13, "class", "dfile-n");
                    drop.AddAttribute(14, "title", file.Name);
                    drop.AddContent(15, file.Name);
                    drop.CloseElement();
                    drop.AddMarkupContent(16, " ");
                    drop.OpenElement(17, "span");
                    drop.AddAttribute(18, "class", "dfile-s");
                    drop.AddContent(19, file.SizeLine);
                    drop.CloseElement();
                    drop.CloseElement();
                    drop.AddMarkupContent(20, " ");
                    drop.OpenElement(21, "button");
                    drop.AddAttribute(22, "type", "button");
                    drop.AddAttribute(23, "class", "ilink");
                    drop.AddAttribute(24, "disabled", Disabled);
                    drop.AddAttribute(25, "aria-label", $"Remove {file.Name}");
                    drop.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(file)));
                    drop.AddContent(27, "Remove");
                    drop.CloseElement();
                    drop.CloseElement();
                }
                drop.CloseElement();
            }

            drop.OpenElement(28, "span");
            drop.AddAttribute(29, "class", "idrop-a");
            drop.OpenElement(30, "label");
            drop.AddAttribute(31, "class", "ibtn");
            drop.AddContent(32, "Choose files");
            drop.OpenComponent<InputFile>(33);
            drop.AddComponentParameter(34, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, PickedAsync));
            drop.AddComponentParameter(35, "multiple", true);
            drop.AddComponentParameter(36, "accept", FeedbackFiles.Accept);
            // The chooser turns off once the list holds 5 files, the same limit named in the
            // over-count message.
            drop.AddComponentParameter(37, "disabled", _reading || Disabled || Files.Count >= 5);
            drop.CloseComponent();
            drop.CloseElement();
            drop.AddMarkupContent(38, " ");
            drop.OpenElement(39, "span");
            drop.AddAttribute(40, "class", "idrop-h");
            drop.AddContent(41, _reading ? "Reading…" : FeedbackFiles.Hint);
            drop.CloseElement();
            drop.CloseElement();

            if (_problem is string problem)
            {
                drop.OpenElement(42, "div");
                drop.AddAttribute(43, "class", "derr");
                drop.AddAttribute(44, "role", "alert");
                drop.AddMarkupContent(45, "<span aria-hidden=\"true\">▲</span>");
                drop.OpenElement(46, "span");
                drop.AddContent(47, problem);
                drop.CloseElement();
                drop.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // If the parent empties a list that held files, for example 2 files after sending, `_seen`
        // is 2 and the count is 0, so the problem is dropped. A list that was already empty keeps
        // its message.
        if (_seen > 0 && Files.Count == 0) _problem = null;
        _seen = Files.Count;
    }

    private async Task PickedAsync(InputFileChangeEventArgs e)
    {
        _problem = null;
        IReadOnlyList<IBrowserFile> picked;
        // `GetMultipleFiles(6)` throws when more than 6 files are chosen at once. Picks of 6 or
        // fewer pass on to `PickRefusal` together with the files already held.
        try { picked = e.GetMultipleFiles(6); }
        catch (InvalidOperationException) { _problem = "Attach up to 5 files."; return; }

        // A non-null result is the message to show. Nothing has been read at this point.
        var refusal = FeedbackNoteFiles.PickRefusal(Files, picked.Select(p => (p.Name, p.Size)).ToList());
        if (refusal is not null) { _problem = refusal; return; }

        _reading = true;
        try
        {
            // Files are collected in a separate list, so a failure part way through leaves `Files`
            // unchanged.
            var read = new List<FeedbackFilePick>();
            foreach (var file in picked)
            {
                // `OpenReadStream` is capped at 10 × 1024 × 1024 = 10,485,760 bytes. A larger file
                // throws while it is read, which sends the whole pick to the catch below.
                await using var source = file.OpenReadStream(10L * 1024 * 1024);
                using var buffer = new MemoryStream();
                await source.CopyToAsync(buffer);
                read.Add(FeedbackNoteFiles.Pick(file.Name, buffer.ToArray()));
            }
            Files.AddRange(read);
            // Keeping `_seen` in step means a later clear from outside is still detected by
            // `OnParametersSet`.
            _seen = Files.Count;
        }
        catch
        {
            _problem = "A file could not be read. Nothing was added. Try choosing it again.";
        }
        finally { _reading = false; }

        // The parent is told after a failed read as well as after a successful one.
        await OnChanged.InvokeAsync();
    }

    private async Task RemoveAsync(FeedbackFilePick file)
    {
        // Removing a file also clears any message and tells the parent, so the list and the
        // problem line stay in step.
        Files.Remove(file);
        _seen = Files.Count;
        _problem = null;
        await OnChanged.InvokeAsync();
    }
}
