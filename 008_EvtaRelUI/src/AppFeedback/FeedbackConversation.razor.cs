/*
 * Renders the notes on one feedback item as an ordered list, one entry per note: a header with who
 * wrote it, an optional stage badge and the date, then either the note's words or, for an edit,
 * what the item said before. Below that come the screen it was sent from, a picture button, and
 * the attached files with open and save buttons. Picture and file actions share `_opening`,
 * `_pictureProblem` and `_problemFor`. These allow one download at a time and hold one failure
 * message, tied to the id that failed. Each render reads them to disable buttons, show "Opening…"
 * and put the alert under the right note or file.
 */
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Diagnostics;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.AppFeedback;

/// <summary>
/// The whole talk about one item. A reply should read as an exchange, not a log: each note leans toward its
/// speaker, names who said it and when, shows the state change when there was one, and keeps what the item
/// said before the note changed it. Everything renders as text, so a sender who types markup gets it
/// printed back, not run.
/// </summary>
public class FeedbackConversation : ComponentBase
{
    /// <summary>
    /// An empty list renders only the `Empty` hint, with no list element.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<FeedbackNoteDto> Notes { get; set; } = Array.Empty<FeedbackNoteDto>();

    /// <summary>Named after who speaks here.</summary>
    [Parameter] public string Label { get; set; } = "Conversation";

    /// <summary>Shown when the talk is empty.</summary>
    [Parameter] public string Empty { get; set; } = "Nothing yet.";

    /// <summary>The kind the item carries now, named with what kind it had before a note moved it.</summary>
    [Parameter] public FeedbackKind Kind { get; set; }

    /// <summary>Whose side this is on, so a note reads as "You" rather than by name.</summary>
    [Parameter] public bool Sender { get; set; }

    /// <summary>Notes from the other side written after this are marked new. Null marks nothing.</summary>
    [Parameter] public DateTime? NewSince { get; set; }

    /// <summary>
    /// `Downloads` saves copies, `Files` hands bytes to the computer's viewer, and `Api` fetches
    /// the bytes that both of them need.
    /// </summary>
    [Inject] private IDownloadSaver Downloads { get; set; } = default!;
    [Inject] private IFileOpener Files { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The picture or file being opened or saved; one at a time.</summary>
    private Guid? _opening;
    /// <summary>
    /// One message serves pictures and files alike. `_problemFor` holds the id it belongs to, so
    /// only the note or file with that id shows it. Starting any new open clears it.
    /// </summary>
    private string? _pictureProblem;
    private Guid? _problemFor;

    /// <summary>
    /// Each sequence number is a fixed literal at its call site, and Blazor's diffing matches
    /// elements by them. A new element needs its own unique number, not a reused or computed one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The hint is rendered and the method returns before the list opens.
        if (Notes.Count == 0)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "ihint");
            builder.AddContent(2, Empty);
            builder.CloseElement();
            return;
        }

        builder.OpenElement(3, "ol");
        builder.AddAttribute(4, "class", "fbk-th");
        builder.AddAttribute(5, "aria-label", Label);
        // `FeedbackText.Conversation` yields each note paired with whether its stage badge should
        // be drawn. The component does not decide that itself.
        foreach (var (note, showStage) in FeedbackText.Conversation(Notes, default(FeedbackStage)))
        {
            var bySender = FeedbackText.BySender(note);
            builder.OpenElement(6, "li");
            builder.AddAttribute(7, "class", "fbk-th-i");
            // The side is written as a data attribute, so styling can lean the note towards its
            // speaker.
            builder.AddAttribute(8, "data-side", bySender ? "sender" : "team");
            // A note is new only if it is strictly later than `NewSince` and comes from the other
            // side. For example, viewed by the sender (`Sender` true), a team note at 10:05 with
            // `NewSince` at 10:00 is new. The sender's own note at that time is not. With
            // `NewSince` null the pattern fails and nothing is new.
            var isNew = NewSince is DateTime since && note.At > since && (Sender ? !bySender : bySender);
            // Passing null leaves the attribute out entirely rather than rendering it empty.
            builder.AddAttribute(9, "data-new", isNew ? "1" : null);

            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "fbk-th-who");
            builder.OpenElement(12, "span");
            builder.AddContent(13, FeedbackText.NoteWho(note, Sender));
            builder.CloseElement();
            // The badge needs both the pair's flag and a stage on the note. A flagged note with no
            // stage shows none.
            if (showStage && note.Stage is FeedbackStage stage)
            {
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "ds-status");
                builder.AddAttribute(16, "data-tone", FeedbackText.StageTone(stage));
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "ds-status-word");
                // The label is built from the item's current `Kind` together with the note's
                // version and duplicate id.
                builder.AddContent(19, FeedbackText.StageLabel(stage, Kind, note.DoneInVersion, note.DuplicateOfId));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "fbk-th-when");
            // The time is converted with `NzClock.ToNz` before formatting. The format keeps only
            // the day, month and year.
            builder.AddContent(22, NzStamp.ToStamp(NzClock.ToNz(note.At), "d MMM yyyy"));
            builder.CloseElement();
            builder.CloseElement();

            // For an edited note, `Heading`, `Words` and `PreviousKind` hold the item's earlier
            // content. They are shown collapsed under a summary.
            if (note.Kind == FeedbackNoteKind.Edited)
            {
                builder.OpenElement(23, "details");
                builder.AddAttribute(24, "class", "fbk-th-before");
                // This fixed summary is the only markup written as markup. Every note field goes
                // through `AddContent`.
                builder.AddMarkupContent(25, "<summary>What it said before</summary>");
                // The earlier kind is shown only if it differs from the current `Kind`. An edit
                // that kept the kind shows just the old heading and words.
                if (note.PreviousKind is FeedbackKind before && before != Kind)
                {
                    builder.OpenElement(26, "span");
                    builder.AddAttribute(27, "class", "fbk-th-facts");
                    builder.AddContent(28, FeedbackText.KindLabel(before));
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(note.Heading))
                {
                    builder.OpenElement(29, "p");
                    builder.AddAttribute(30, "class", "fbk-th-h");
                    builder.AddContent(31, note.Heading);
                    builder.CloseElement();
                }
                builder.OpenElement(32, "p");
                builder.AddAttribute(33, "class", "fbk-th-w");
                builder.AddContent(34, note.Words);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Other notes render whatever `NoteWords` returns. When that is null or empty, no
                // paragraph is drawn.
                var words = FeedbackText.NoteWords(note);
                if (!string.IsNullOrEmpty(words))
                {
                    builder.OpenElement(35, "p");
                    builder.AddAttribute(36, "class", "fbk-th-w");
                    builder.AddContent(37, words);
                    builder.CloseElement();
                }
            }

            // The facts row appears when there is a screen name or a picture. Its alert sits
            // outside the row but still inside this note.
            if (!string.IsNullOrEmpty(note.Screen) || note.PictureId is not null)
            {
                builder.OpenElement(38, "span");
                builder.AddAttribute(39, "class", "fbk-th-facts");
                if (!string.IsNullOrEmpty(note.Screen))
                {
                    builder.OpenElement(40, "span");
                    builder.AddContent(41, "From ");
                    builder.AddContent(42, note.Screen);
                    builder.CloseElement();
                }
                if (note.PictureId is Guid picture)
                {
                    // Only the button whose download is running is disabled. Other buttons stay
                    // clickable, but their handlers return at once while `_opening` is set.
                    var opening = _opening == picture;
                    builder.OpenElement(43, "button");
                    builder.AddAttribute(44, "type", "button");
                    builder.AddAttribute(45, "class", "ds-btn-text");
                    builder.AddAttribute(46, "disabled", opening);
                    builder.AddAttribute(47, "title", "Open the picture sent with this in the computer's picture viewer");
                    // The lambda captures this note's picture id, so each button opens its own
                    // picture.
                    builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPictureAsync(picture)));
                    builder.AddContent(49, opening ? "Opening…" : "Open the picture");
                    builder.CloseElement();
                }
                builder.CloseElement();
                // The shared message is drawn here only when it was recorded for this note's
                // picture id.
                if (_pictureProblem is string problem && _problemFor == note.PictureId)
                {
                    builder.OpenElement(50, "span");
                    builder.AddAttribute(51, "class", "dbad");
                    builder.AddAttribute(52, "role", "alert");
                    builder.AddContent(53, problem);
                    builder.CloseElement();
                }
            }

            // Files are listed in the order the note holds them. Each row has an open button, its
            // size and, on the team side, a save button.
            if (note.Files.Count > 0)
            {
                builder.OpenElement(54, "ul");
                builder.AddAttribute(55, "class", "fbk-th-files");
                builder.AddAttribute(56, "aria-label", Sender ? "Files you attached" : "Files they attached");
                foreach (var file in note.Files)
                {
                    var opening = _opening == file.Id;
                    builder.OpenElement(57, "li");
                    builder.AddAttribute(58, "class", "fbk-th-file");
                    builder.OpenElement(59, "button");
                    builder.AddAttribute(60, "type", "button");
                    builder.AddAttribute(61, "class", "ds-btn-text");
                    builder.AddAttribute(62, "disabled", opening);
                    builder.AddAttribute(63, "title", FeedbackText.FileOpenTitle(file));
                    builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenFileAsync(file)));
                    builder.AddContent(65, opening ? $"Opening {file.Name}…" : file.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(66, " ");
                    builder.OpenElement(67, "span");
                    builder.AddContent(68, FeedbackText.SizeWords(file.Bytes));
                    builder.CloseElement();
                    // The save button is rendered only when `Sender` is false.
                    if (!Sender)
                    {
                        builder.OpenElement(69, "button");
                        builder.AddAttribute(70, "type", "button");
                        builder.AddAttribute(71, "class", "ds-btn-text");
                        builder.AddAttribute(72, "disabled", opening);
                        builder.AddAttribute(73, "title", $"Save {file.Name} to a folder you choose");
                        builder.AddAttribute(74, "aria-label", $"Save {file.Name}");
                        builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveFileAsync(file)));
                        builder.AddContent(76, "Save");
                        builder.CloseElement();
                    }
                    // A failed open or save of this file shows its message inside the file's own
                    // row.
                    if (_pictureProblem is string fileProblem && _problemFor == file.Id)
                    {
                        builder.OpenElement(77, "span");
                        builder.AddAttribute(78, "class", "dbad");
                        builder.AddAttribute(79, "role", "alert");
                        builder.AddContent(80, fileProblem);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Opening a picture follows the same steps as `WithFileAsync`, but with fixed fallbacks. There
    /// is no file record to take a name or type from, so a blank name becomes "Feedback
    /// picture.png" and a blank type becomes "image/png".
    /// </summary>
    private async Task OpenPictureAsync(Guid id)
    {
        // A click made while another open or save is running is dropped without a message.
        if (_opening is not null) return;
        // Setting `_opening` before the first await lets the render after the click show the
        // button disabled and reading "Opening…".
        _opening = id; _pictureProblem = null;
        try
        {
            var (bytes, name, type) = await Api.DownloadDocumentAsync(id);
            await Files.OpenAsync(
                string.IsNullOrWhiteSpace(name) ? "Feedback picture.png" : name,
                string.IsNullOrWhiteSpace(type) ? "image/png" : type,
                bytes);
        }
        catch (Exception ex) { _pictureProblem = $"The picture did not open. {ex.ToUserMessage()}"; _problemFor = id; }
        finally { _opening = null; }
    }

    /// <summary>Hands an attached file to the computer's viewer; a deleted or inaccessible file says so where it was asked for.</summary>
    private Task OpenFileAsync(FeedbackFileDto file) => WithFileAsync(
        file, "did not open",
        async (bytes, name, type) => await Files.OpenAsync(name, type, bytes));

    /// <summary>Asks where to put a copy of an attached file.</summary>
    private Task SaveFileAsync(FeedbackFileDto file) => WithFileAsync(
        file, "was not saved",
        async (bytes, name, _) =>
        {
            // Choosing not to save is swallowed, so it leaves no message. Any other failure
            // reaches the catch in `WithFileAsync`.
            try { await Downloads.SaveAsync([(name, bytes)]); }
            catch (SaveCancelledException) { /* He chose not to put a copy on this computer. */ }
        });

    /// <summary>The one read every attached file is opened or saved through: one open at a time, every problem named with its file.</summary>
    private async Task WithFileAsync(FeedbackFileDto file, string failed, Func<byte[], string, string, Task> then)
    {
        // Returning here while `_opening` is set is what limits the component to one download at a
        // time, across pictures and files.
        if (_opening is not null) return;
        _opening = file.Id; _pictureProblem = null;
        try
        {
            // The server's name and type are used when present. Otherwise the file record's `Name`
            // and `ContentType` stand in, so `then` never receives a blank.
            var (bytes, name, type) = await Api.DownloadDocumentAsync(file.Id);
            await then(bytes,
                string.IsNullOrWhiteSpace(name) ? file.Name : name,
                string.IsNullOrWhiteSpace(type) ? file.ContentType : type);
        }
        catch (Exception ex) { _pictureProblem = $"{file.Name} {failed}. {ex.ToUserMessage()}"; _problemFor = file.Id; }
        finally { _opening = null; }
    }
}
