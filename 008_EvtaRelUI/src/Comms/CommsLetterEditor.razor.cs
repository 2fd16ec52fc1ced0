using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Comms
{
    /// <summary>
    /// One letter: its name, its channel, who can use it, its subject and its message. An email also
    /// carries a letterhead, a signature, pictures inside the message and attachments; a letter sent
    /// as a text carries only its text.
    /// </summary>
    public partial class CommsLetterEditor : ComponentBase, IAsyncDisposable
    {
        /// <summary>The letter being changed; null to write a new one.</summary>
        [Parameter]
        public CommsLetterDto? Source { get; set; }

        /// <summary>
        /// A fresh number for every editing session, which is what makes the form reset from a letter
        /// the viewer opened afresh rather than from the one left behind when someone backs out.
        /// </summary>
        [Parameter]
        public int Serial { get; set; }

        /// <summary>
        /// The letterhead the letter renders through, for the preview of the page it will be on; null when
        /// there is none to show.
        /// </summary>
        [Parameter]
        public CommsLetterheadDto? Head { get; set; }

        /// <summary>The signature, for the preview of the end; null when there is none to show.</summary>
        [Parameter]
        public CommsSignatureDto? Signature { get; set; }

        /// <summary>Backs out without a decision.</summary>
        [Parameter]
        public EventCallback OnCancel { get; set; }

        /// <summary>Whether backing out returns to the merge.</summary>
        [Parameter]
        public bool BackToMerge { get; set; }

        /// <summary>
        /// The thumbnails, an entry for every attachment that is a picture: the room's own render for one
        /// already uploaded, a local one for one just picked, so choosing a file does not wait on getting
        /// it back from the server.
        /// </summary>
        [Parameter, EditorRequired]
        public Dictionary<int, string> Pictures { get; set; } = new();

        /// <summary>The viewer's name and rights; <see cref="CommsViewerDto"/> for the contract.</summary>
        [Parameter, EditorRequired]
        public CommsViewerDto Viewer { get; set; } = new();

        /// <summary>Everyone the viewer can send to, from which the preview picks its samples.</summary>
        [Parameter]
        public IReadOnlyList<CommsPersonDto> People { get; set; } = Array.Empty<CommsPersonDto>();

        /// <summary>The saved letter's id, and whether to go on to use it.</summary>
        [Parameter]
        public EventCallback<(int Id, bool Use)> OnSaved { get; set; }

        /// <summary>Tells the page the letter was removed.</summary>
        [Parameter]
        public EventCallback OnRemoved { get; set; }

        [Inject] private EditorRegistry Editors { get; set; } = default!;
        [Inject] private IJSRuntime Js { get; set; } = default!;
        [Inject] private IRaldalioApiClient Api { get; set; } = default!;

        private string _name = string.Empty;
        private string _subject = string.Empty;
        private string _body = string.Empty;
        private CommsChannel _channel = CommsChannel.Email;
        private bool _letterhead = true;
        private bool _signatureOn = true;
        private Field _focus = Field.Body;
        private List<CommsFileDto> _attachments = new();
        private readonly Dictionary<int, CommsFileDto> _images = new();

        /// <summary>The person the preview shows the letter for.</summary>
        private string? _sampleKey;

        private bool _confirmRemove, _busy, _uploading, _shared;
        private string? _problem, _uploadProblem;

        /// <summary>The fields the caret and format scripts work on.</summary>
        private ElementReference _subjectField;
        private ElementReference _bodyField;
        private IJSObjectReference? _caret;
        private IJSObjectReference? _format;
        private bool _formatBound;

        /// <summary>Which assist panel is open, if any.</summary>
        private CommsAssistMode? _assist;
        /// <summary>
        /// This many people at most are offered as preview samples.
        /// </summary>
        private const int SampleCount = 14;
        private const int MaxFilesAtOnce = 20;
        private CommsLetterAssist? _assistPanel;

        /// <summary>
        /// What the message held before Raldalio changed it, while that is still what it holds; the cue
        /// shows only while it does, because an undo that quietly did nothing would be no help at all,
        /// and a change the viewer has typed over since is theirs now, not Raldalio's.
        /// </summary>
        private (string Subject, string Body)? _undo;

        /// <summary>What Raldalio wrote, so that typing after it is seen for what it is.</summary>
        private string? _assistBody;

        /// <summary>What the viewer wrote last in the instruction box, the part that types rather than chooses a prompt.</summary>
        private (string Instruction, string Direction) _assistAsked = ("", "");

        /// <summary>A save held open on an instruction that was typed but not used, the one place it is decided.</summary>
        private bool? _unusedAsk;

        /// <summary>
        /// A new letter always counts as the viewer's own. It has no owner to copy from.
        /// </summary>
        private bool Own => Source == null || CommsLetterRules.Own(Source);

        /// <summary>Whether this letter goes as an email.</summary>
        private bool IsEmail => _channel == CommsChannel.Email;
        private bool CanSave => CommsLetterRules.CanSave(_name, _subject, _body, _channel);

        /// <summary>The people the preview can show the letter for.</summary>
        private IReadOnlyList<CommsPersonDto> Samples => CommsLetterRules.PreviewChoices(People, SampleCount);

        /// <summary>The person the preview shows, the first one when none was chosen.</summary>
        private CommsPersonDto? Sample =>
            Samples.FirstOrDefault(p => p.Key == _sampleKey) ?? Samples.FirstOrDefault();

        /// <summary>The size of the pictures in the message and of the attachments together.</summary>
        private long Bytes =>
            MergeFields.ImagesIn(_body).Sum(id => _images.TryGetValue(id, out var a) ? a.Bytes : 0L)
            + _attachments.Sum(a => a.Bytes);

        /// <summary>The window's lifetime, which ends the tracking of unsaved changes.</summary>
        [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

        /// <summary>Which of the fields the viewer chose; only telling them apart for inserting where the viewer last was.</summary>
        private enum Field { Subject, Body }

        /// <summary>Where a picture the viewer adds may go, which depends on what they asked to add.</summary>
        private enum Into { Message, Attachments, Either }

        private static readonly IReadOnlyList<DsSegment.Option> ChannelOptions = new[]
        {
            new DsSegment.Option(CommsChannel.Email.ToString(), CommsLetterRules.ChannelWord(CommsChannel.Email)),
            new DsSegment.Option(CommsChannel.Letter.ToString(), CommsLetterRules.ChannelWord(CommsChannel.Letter)),
        };

        private static readonly IReadOnlyList<DsSegment.Option> OwnOptions = new[]
        {
            new DsSegment.Option("me", "Only me"),
            new DsSegment.Option("everyone", "Everyone"),
        };

        /// <remarks>
        /// The form is restored when this page serves a fresh editing session (its Serial changes),
        /// not whenever the parent re-sends its parameters, so an edit in progress is not discarded.
        /// </remarks>
        private int? _boundSerial;
        protected override void OnParametersSet()
        {
            // Parameters are re-sent on every parent render, so the form resets only when Serial
            // differs from the last one bound. Resetting each time would throw away whatever the
            // viewer is typing.
            if (_boundSerial == Serial)
            {
                return;
            }
            _boundSerial = Serial;

            _confirmRemove = false;

            _name = Source?.Name ?? string.Empty;
            _channel = Source?.Channel ?? CommsChannel.Email;
            _subject = Source?.Subject ?? string.Empty;
            _body = Source?.Body ?? CommsLetterRules.NewBody;
            _letterhead = Source?.Letterhead ?? true;
            _signatureOn = Source?.Signature ?? true;
            _shared = Source is { } o && CommsLetterRules.Own(o) && o.IsShared;
            _attachments = Source?.Attachments.ToList() ?? new();
            _images.Clear();
            foreach (var image in Source?.Images ?? new())
            {
                _images[image.Id] = image;
            }
            _problem = _uploadProblem = null;
            _focus = Field.Body;
            _assist = null;
            _assistAsked = ("", "");
            _undo = null;
            _assistBody = null;
            // This snapshot is the baseline for Changed. Anything typed after this point counts as
            // unsaved until a save or removal takes a new snapshot.
            _bound = Typing();
        }

        /// <summary>
        /// Everything the viewer has typed, so the shell can say what is unsaved before it shuts the
        /// window.
        /// </summary>
        private readonly record struct LetterTyping(
            string Name,
            CommsChannel Channel,
            string Subject,
            string Body,
            bool Letterhead,
            bool Signature,
            string Attachments,
            bool Shared);

        private LetterTyping _bound;

        private LetterTyping Typing() => new(
            _name,
            _channel,
            _subject,
            _body,
            _letterhead,
            _signatureOn,
            string.Join(',', _attachments.Select(a => a.Id)),
            _shared);

        /// <summary>
        /// The record struct compares field by field. Attachments are compared as their joined ids,
        /// so the same files in a different order also count as a change.
        /// </summary>
        private bool Changed => Typing() != _bound;

        /// <summary>
        /// The tracker gets a name only while something differs from the baseline. A null means
        /// there is nothing to ask about when the window closes.
        /// </summary>
        protected override void OnInitialized() =>
            _tracked = Editors.Track(
                () => Changed ? EditorRegistry.Name(Source == null ? "New letter" : "Letter", _name) : null,
                Lifetime?.Closed ?? CancellationToken.None);

        private IDisposable? _tracked;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The format script is bound to the body once per component. If the circuit drops
            // first, _formatBound stays false and the next render tries again.
            if (_formatBound)
            {
                return;
            }
            try
            {
                _format ??= await Js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/EvtaRel.UI/letter-format.js");
                await _format.InvokeVoidAsync("bind", _bodyField);
                _formatBound = true;
            }
            catch (JSDisconnectedException) { }
        }

        /// <summary>
        /// Keeps the message in the form as the viewer types, and lets a later save know whether the text
        /// is still what Raldalio wrote.
        /// </summary>
        private void BodyInput(ChangeEventArgs e)
        {
            _body = e.Value?.ToString() ?? string.Empty;
            // The undo cue lasts only while the body still equals Raldalio's text. The first
            // keystroke that makes it differ drops both the undo and the remembered text.
            if (_undo.HasValue && _body != _assistBody)
            {
                _undo = null;
                _assistBody = null;
            }
        }

        private async Task FormatAsync(string how, string what)
        {
            _format ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/letter-format.js");
            await _format.InvokeVoidAsync(how, _bodyField, what);
        }

        /// <summary>
        /// Opens the assist panel at a task, or puts it away when asking for the one already showing,
        /// keeping what was typed for when it opens again.
        /// </summary>
        private void OpenAssist(CommsAssistMode mode)
        {
            // Picking a different task switches the panel. Only asking again for the task already
            // open closes it, and what was typed is saved before it closes.
            if (_assist != mode)
            {
                _assist = mode;
                return;
            }
            if (_assistPanel is { } panel)
            {
                _assistAsked = panel.Typed;
            }
            _assist = null;
        }

        /// <summary>The writer stepping aside, with what was typed kept for when it opens again.</summary>
        private void CloseAssist((string Instruction, string Direction) asked)
        {
            _assistAsked = asked;
            _assist = null;
        }

        /// <summary>
        /// Puts the proposal in the letter. The subject is taken only for an email and only where one is
        /// proposed.
        /// </summary>
        private async Task UseAssistAsync(CommsLetterAssistResultDto proposal)
        {
            // The subject and body are captured before anything changes, so undo can restore both
            // exactly.
            var before = (_subject, _body);
            if (IsEmail && !string.IsNullOrEmpty(proposal.Subject))
            {
                _subject = proposal.Subject;
            }
            _format ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/letter-format.js");
            if (!await _format.InvokeAsync<bool>("apply", _bodyField, proposal.Body))
            {
                _body = proposal.Body;
            }
            _body = proposal.Body;
            // Undo holds the text from before the change, and _assistBody holds the proposal.
            // BodyInput compares against _assistBody to decide when the change has become the
            // viewer's own.
            _undo = before;
            _assistBody = proposal.Body;
            _assist = null;
        }

        /// <summary>Puts the letter back the way it was before Raldalio changed it, and forgets that it did.</summary>
        private async Task UndoAssistAsync()
        {
            if (_undo is not { } before)
            {
                return;
            }
            // Both fields are cleared first, so the BodyInput that follows the script rewrite
            // cannot see a stale proposal.
            _undo = null;
            _assistBody = null;

            _subject = before.Subject;
            _format ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/letter-format.js");
            if (!await _format.InvokeAsync<bool>("apply", _bodyField, before.Body))
            {
                _body = before.Body;
            }
            _body = before.Body;
        }

        /// <summary>
        /// Sends the message to be proofread and turns the answer, in the house style, into a proposal
        /// against the text as it was.
        /// </summary>
        private async Task<EvtaRel.UI.Components.DsGrammarProposal?> CheckLetterAsync(string text, string label)
        {
            var answer = await Api.AssistCommsLetterAsync(new CommsLetterAssistRequest
            {
                Mode = CommsAssistMode.Proofread,
                Channel = _channel,
                Body = text,
                Signature = IsEmail && _signatureOn,
            });
            if (answer.Problem is { } lost)
            {
                throw new InvalidOperationException(lost);
            }
            return EvtaRel.UI.Components.DsGrammarProposal.From(
                text,
                Raldalio.Client.Profile.PlanGrammar.HouseStyle(answer.Body));
        }

        /// <summary>
        /// Puts the token at the caret in the field the viewer last worked on; a picture always goes
        /// into the message, on a line of its own.
        /// </summary>
        private async Task InsertAsync(string token)
        {
            // A token is treated as a picture only when it starts with "[[img:", and the match is
            // case-sensitive.
            var picture = token.StartsWith("[[img:", StringComparison.Ordinal);
            // The subject field exists only for an email, and pictures never go there. Everything
            // else goes to whichever field had focus last.
            var intoSubject = IsEmail && _focus == Field.Subject && !picture;
            _caret ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/caret.js");
            await _caret.InvokeVoidAsync("insertAtCaret", intoSubject ? _subjectField : _bodyField,
                picture ? "\n" + token + "\n" : token);
        }

        /// <summary>
        /// Reads a picked file in one piece, keeping what it is, or names the fault and takes nothing
        /// when the file or the letter would be too big.
        /// </summary>
        private async Task<(byte[] Body, string ContentType)?> ReadAsync(IBrowserFile file, long pending)
        {
            // Each file is capped at 10 MB on its own. The letter's running total is also checked:
            // pictures already in the body, plus attachments, plus this batch's pending pictures,
            // plus this file.
            if (file.Size > 10L * 1024 * 1024
                || CommsLetterRules.TooBig(Bytes + pending + file.Size))
            {
                _uploadProblem =
                    "An email can carry up to 10 MB of pictures and files. Remove one to add this.";
                return null;
            }

            using var buffer = new MemoryStream();
            await using var stream =
                file.OpenReadStream(10L * 1024 * 1024, cancellationToken: CancellationToken.None);
            await stream.CopyToAsync(buffer);

            // A browser may report no type at all. The generic binary type keeps the upload
            // request well formed.
            var type = string.IsNullOrWhiteSpace(file.ContentType) ? "application/octet-stream" : file.ContentType;
            return (buffer.ToArray(), type);
        }

        /// <summary>The Insert image control: each picture straight into the message, where the caret is.</summary>
        private Task AddImageAsync(InputFileChangeEventArgs e) => AddAsync(e, Into.Message);

        /// <summary>
        /// The Attach files control: pictures, a spreadsheet, or a PDF, every email carries, but never
        /// into the message.
        /// </summary>
        private Task AddFilesAsync(InputFileChangeEventArgs e) => AddAsync(e, Into.Attachments);

        /// <summary>The drop zone: a picture goes into the message and any other file rides as an attachment.</summary>
        private Task DroppedAsync(InputFileChangeEventArgs e) => AddAsync(e, Into.Either);

        /// <summary>
        /// Uploads picked files, putting pictures into the message or adding files as attachments.
        /// </summary>
        private async Task AddAsync(InputFileChangeEventArgs e, Into into)
        {
            _uploadProblem = null;
            // The count is checked before anything is read. GetMultipleFiles throws when a
            // selection exceeds its limit, and this check names the limit to the viewer instead.
            if (e.FileCount > MaxFilesAtOnce)
            {
                _uploadProblem = $"Add up to {MaxFilesAtOnce} files at a time.";
                return;
            }

            _uploading = true;
            var placed = new List<CommsFileDto>();
            try
            {
                foreach (var picked in e.GetMultipleFiles(MaxFilesAtOnce))
                {
                    var picture = CommsLetterRules.IsPicture(picked.ContentType);
                    // Stopping here leaves earlier files in the batch uploaded and placed. Only
                    // this file and the ones after it are dropped.
                    if (into == Into.Message && !picture)
                    {
                        _uploadProblem = $"{picked.Name} is not a picture. Use Attach files to send it "
                            + "with the email.";
                        return;
                    }

                    // Into.Either sends pictures to the message and other files to attachments.
                    // Into.Attachments always attaches, even a picture.
                    var kind = picture && into != Into.Attachments ? CommsFileKind.Image : CommsFileKind.Attachment;

                    // Pictures from this batch that the message does not show yet count towards the total too.
                    var inBox = MergeFields.ImagesIn(_body);
                    // Pictures inserted through the caret script may not be in _body yet. Until
                    // they show up, their bytes are added here so the batch cannot pass the cap
                    // one file at a time.
                    var pending = placed.Where(f => !inBox.Contains(f.Id)).Sum(f => f.Bytes);
                    var read = await ReadAsync(picked, pending);
                    if (read is not { } file)
                    {
                        return;
                    }

                    var result = await Api.UploadCommsFileAsync(kind, picked.Name, file.ContentType, file.Body);
                    if (result.Problem != null || result.File is not { } stored)
                    {
                        _uploadProblem = result.Problem ?? $"{picked.Name} was not added.";
                        return;
                    }

                    if (kind == CommsFileKind.Image)
                    {
                        placed.Add(stored);
                        _images[stored.Id] = stored;
                        // The thumbnail is built from the bytes already in hand, so the preview
                        // shows the picture without a round trip to fetch it.
                        Pictures[stored.Id] = "data:" + stored.ContentType + ";base64,"
                            + Convert.ToBase64String(file.Body);
                        // The token goes in at the caret, so the order of pictures in a batch
                        // follows the order the files were picked.
                        await InsertAsync(MergeFields.ImageToken(stored.Id));
                    }
                    else
                    {
                        _attachments.Add(stored);
                    }
                }
            }
            catch (Exception error)
            {
                // Any failure, including a read over the stream limit, is shown as the upload
                // problem. Files placed before it stay in the letter.
                _uploadProblem = error.Message;
            }
            finally
            {
                _uploading = false;
            }
        }

        private Task SaveAsync(bool use)
        {
            // This guard repeats in SaveNowAsync, because the two answers to the ask reach that
            // method without passing through here.
            if (_busy || !CanSave)
            {
                return Task.CompletedTask;
            }

            // An instruction typed into the assist panel but not used is not part of the letter, so the
            // save asks before it goes. Use it writes it into the message and so into the letter; Keep it
            // saves the letter as it is.
            if (_assistPanel is { Waiting: true })
            {
                // The choice of whether to go on and use the letter is kept until the viewer
                // answers. Null means no save is waiting.
                _unusedAsk = use;
                return Task.CompletedTask;
            }
            return SaveNowAsync(use);
        }

        /// <summary>Use it, on the ask a save paused to make: the instruction goes in before the save resumes.</summary>
        private async Task UnusedUseAsync()
        {
            if (_unusedAsk is not { } use)
            {
                return;
            }
            _unusedAsk = null;
            // The panel may have stopped waiting while the question was open. In that case the
            // save goes ahead with nothing to insert.
            if (_assistPanel is { Waiting: true })
            {
                await _assistPanel.UseWaitingAsync();
            }
            await SaveNowAsync(use);
        }

        /// <summary>Keep it, on the ask: saves the letter without the instruction the panel holds.</summary>
        private Task UnusedKeepAsync()
        {
            if (_unusedAsk is not { } use)
            {
                return Task.CompletedTask;
            }
            _unusedAsk = null;
            return SaveNowAsync(use);
        }

        /// <summary>
        /// The save itself, once the viewer has answered for any instruction they had typed;
        /// <see cref="SaveAsync"/> asks first and only a save the viewer has chosen about comes here.
        /// </summary>
        private async Task SaveNowAsync(bool use)
        {
            if (_busy || !CanSave)
            {
                return;
            }

            // An email over the limit is refused here with the limit named; the viewer takes one away
            // and saves again.
            if (IsEmail && CommsLetterRules.TooBig(Bytes))
            {
                _problem = "An email can carry up to 10 MB of pictures and files. Remove one to add this.";
                return;
            }

            _busy = true;
            _problem = null;
            try
            {
                // One request for every part the editor shows; a letter the viewer does not own is saved
                // as a copy of it.
                var result = await Api.SaveCommsLetterAsync(new SaveCommsLetterRequest
                {
                    Id = Own ? Source?.Id : null,
                    CopyOf = Own ? null : Source?.Id,
                    IsShared = Own && _shared,
                    Name = _name.Trim(),
                    Channel = _channel,
                    Subject = IsEmail ? _subject.Trim() : null,
                    Body = _body,
                    Letterhead = IsEmail && _letterhead,
                    Signature = IsEmail && _signatureOn,
                    AttachmentIds = IsEmail ? _attachments.Select(a => a.Id).ToList() : new(),
                });
                if (result.Problem != null)
                {
                    _problem = result.Problem;
                }
                else
                {
                    // What has gone to the server reads as saved, so the shell asks nothing about it.
                    _bound = Typing();
                    // A save that returns no id falls back to the letter's own id. That fallback
                    // applies only when the letter was edited in place, not copied.
                    var saved = result.Id ?? (Own ? Source?.Id : null);
                    if (saved is { } id)
                    {
                        // Going on to use the letter also needs the viewer's merge right. Without
                        // it, the save still reports the id but with Use set to false.
                        await OnSaved.InvokeAsync((id, use && Viewer.CanMerge));
                    }
                }
            }
            catch (Exception e)
            {
                _problem = e.Message;
            }
            finally
            {
                _busy = false;
            }
        }

        private async Task RemoveAsync(CommsLetterDto letter)
        {
            if (_busy)
            {
                return;
            }

            _busy = true;
            _problem = null;
            try
            {
                var result = await Api.RemoveCommsLetterAsync(letter.Id);
                if (result.Problem != null)
                {
                    _problem = result.Problem;
                    // The confirmation closes on a refusal, so the problem is shown in place of a
                    // second attempt.
                    _confirmRemove = false;
                }
                else
                {
                    // Gone there, so the shell is not asked to save a letter that is no more.
                    _bound = Typing();
                    await OnRemoved.InvokeAsync();
                }
            }
            catch (Exception e)
            {
                _problem = e.Message;
            }
            finally
            {
                _busy = false;
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Tracking ends first, so the shell stops asking about this editor even if a script
            // cannot be released.
            _tracked?.Dispose();
            foreach (var module in new IJSObjectReference?[] { _caret, _format })
            {
                if (module is null)
                {
                    continue;
                }
                // A module on a circuit that is already gone cannot be released. Disposing goes on
                // with the others.
                try { await module.DisposeAsync(); }
                catch (Exception e) when (e is JSDisconnectedException or JSException) { }
            }
        }
    }
}
