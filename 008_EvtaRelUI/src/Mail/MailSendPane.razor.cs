using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Mail;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Mail;

/// <summary>
/// One message sent to many people, opened with everyone it reached: what was sent, then one
/// thread a person, and a reply that goes to all of them.
/// </summary>
public partial class MailSendPane : ComponentBase, IAsyncDisposable
{
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private Services.Connectivity.IConnectionState Connection { get; set; } = default!;
    [Inject] private MailDrafts Drafts { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;

    private MailDrafts.ToAll _draft = new();

    /// <summary>Freshness for the open send.</summary>
    private Services.FreshnessSource? _freshnessSource;

    /// <summary>The send to open.</summary>
    [Parameter, EditorRequired] public int SendId { get; set; }

    /// <summary>Raised when this sent message's own state has changed. The list beside this one reads again.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>Raised when this message is gone, whether filed out of sight or taken back by its sender.</summary>
    [Parameter] public EventCallback OnGone { get; set; }

    /// <summary>Opens the thread another person holds a copy of.</summary>
    [Parameter] public EventCallback<int> OnOpenCopy { get; set; }

    /// <summary>Opens a thread named by a link.</summary>
    [Parameter] public EventCallback<int> OnOpenThread { get; set; }

    /// <summary>
    /// Raised when this message has been taken back, with where its draft was put back.
    /// </summary>
    [Parameter] public EventCallback<(MailTakenBackDto Back, MailDrafts.Returned To)> OnTakenBack { get; set; }

    /// <summary>Back to where this was opened from.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>Where it was opened from, so back comes to that person's door and not the thread's head.</summary>
    [Parameter] public int? ReturnTo { get; set; }

    /// <summary>Where this was opened from is the box, so the link out is not offered on the box itself.</summary>
    [Parameter] public bool AtBox { get; set; }

    /// <summary>A window is answered by putting the window away. There is nothing before it to go back to.</summary>
    [Parameter] public bool InSlideout { get; set; }

    [CascadingParameter] public Services.FreshnessTracker? Freshness { get; set; }

    /// <summary>The heading over the threads, one a person.</summary>
    private const string RowsLabelId = "ml-sd-rows-k";

    /// <summary>The button that opens the link picker.</summary>
    private const string AddLinkId = "ml-sd-addlink";

    /// <summary>The choice of what a link is to, drawn beneath the message it speaks in.</summary>
    private const string LinkPanelId = "ml-sd-linkpick";

    /// <summary>The links to go with this message.</summary>
    private const string LinkChipsId = "ml-sd-links";

    /// <summary>The control that attaches a file. Named, so the row it opens can come back to it under the message box.</summary>
    private const string AttachId = "ml-sd-attach";

    /// <summary>The row of files under the message box, the same row the sheet has.</summary>
    private const string FileRowsId = "ml-sd-files";

    private MailFilePreviews? _previews;

    private MailSendDto? _send;

    /// <summary>Which send is on screen, so a late answer never paints over another.</summary>
    private int _shownId;

    private string? _failure;
    private string? _headFailure;

    /// <summary>Why the reply just written could not be sent, for every person it goes to.</summary>
    private string? _sendFailure;

    /// <summary>Why this one message could not be sent, taken back or stopped, but the rest could.</summary>
    private (int MessageId, string Message)? _messageFailure;

    private bool _sending;
    private bool _filing;
    private bool _marking;
    private bool _stopping;

    /// <summary>The message whose Take back or Send now is in flight.</summary>
    private int _busyMessage;

    /// <summary>The links panel showing.</summary>
    private bool _linking;

    /// <summary>Focus back on the Add a link button once the link picker has closed.</summary>
    private bool _toAddLink;

    /// <summary>The message area, to settle on a message or a person's line in.</summary>
    private ElementReference _area;

    private MailWriteBox? _writer;

    /// <summary>The script behind moving to a message, to someone's line and to a control.</summary>
    private IJSObjectReference? _module;

    private int? _settleTo;
    private int? _toMessage;
    private bool _caretToEnd;

    /// <summary>After Mark all as read, to the heading over the people.</summary>
    private bool _toRows;

    /// <summary>
    /// Onto one person's line, once they are drawn. What was sent to them is opened by naming a
    /// person, so coming back from reading them lands on that same person's line, not the top of
    /// the list.
    /// </summary>
    private int? _toRow;

    /// <summary>What is due now can be picked up without waiting for somebody to press a button.</summary>
    private CancellationTokenSource? _due;
    private (int Send, int Moment) _dueFor;

    private CancellationTokenSource? _minute;

    /// <summary>The writer panel is open.</summary>
    private bool _writing;

    /// <summary>
    /// Whether the writer opens with the assistant, whether the assistant may be offered, and whether
    /// that has been asked yet.
    /// </summary>
    private bool _writerAssist;
    private bool _mayAssist;
    private bool _assistAsked;

    protected override async Task OnParametersSetAsync()
    {
        // A pane showing a failure counts as fresh as well. A parameter set with the same SendId
        // then retries the read instead of staying on the error.
        var fresh = SendId != (_send?.SendId) || _failure is not null;

        if (fresh)
        {
            _shownId = SendId;
            // The draft is kept per send, so switching sends brings back whatever was being
            // written to that one.
            _draft = Drafts.OnSend(SendId);
            _linking = false;
            _sendFailure = null;
            _headFailure = null;
            _messageFailure = null;
            _failure = null;
            _send = null;

            await LoadAsync();
        }
    }

    /// <summary>
    /// Reads the send, and only keeps what came back if the same send is still open. A failure only
    /// replaces the pane when nothing was shown yet.
    /// </summary>
    private async Task LoadAsync()
    {
        var id = SendId;

        try
        {
            var read = await Api.GetMailSendAsync(id);

            // SendId may have changed while the read was out. Keeping this answer would paint one
            // send's messages under another's id.
            if (id != SendId)
            {
                return;
            }

            // No send returned means it no longer exists. Its unsent draft is dropped, and the
            // parent is told to close the pane.
            if (read is null)
            {
                DropMessage(id);

                await OnGone.InvokeAsync();

                return;
            }

            Take(read);
            _failure = null;

            // Only a load that worked counts as the last read.
            _freshnessSource?.Loaded();
            WatchForSending(read);
        }
        catch (Exception ex)
        {
            // Once a send is on screen, a failed reread keeps the old picture and does not blank
            // it out with an error.
            if (id == SendId && _send is null)
            {
                _failure = ex.ToUserMessage();
            }
        }
    }

    private void Take(MailSendDto read)
    {
        _send = read;

        // Only the files that are pictures get a preview.
        _previews?.Show(read.Messages
            .SelectMany(m => m.Files ?? new List<MailFileDto>())
            .Where(f => MailFileRules.IsPicture(f.ContentType))
            .Select(f => f.Id));
    }

    private void DropMessage(int sendId)
    {
        // Removing the unsent draft is not awaited. Leaving the pane does not wait on it, and it
        // does not hold up OnGone.
        _ = MailDrafts.RemoveUnsentAsync(
            Api,
            Drafts.DropUnsentSend(sendId));
    }

    /// <summary>
    /// A message held back does not turn up here by itself. So if there is one, the send is read
    /// again once the earliest of them is due to go out.
    /// </summary>
    private void WatchForSending(MailSendDto send)
    {
        // There is only ever one pending wait. The earlier one is cancelled before a new one is
        // set up, so a read that comes back does not pile up timers.
        _due?.Cancel();
        _due?.Dispose();
        _due = null;

        var next = send.Messages
            .Where(m => m is not null && m.Pending && m.ReleaseAt is not null)
            .OrderBy(m => m!.ReleaseAt)
            .FirstOrDefault();

        if (next is null)
        {
            _dueFor = default;

            return;
        }

        // The first wait runs to the moment it is due, at most the hold. If the same message is
        // still pending after that, it is read again every twenty seconds.
        var tried = _dueFor.Send == next.MessageId ? _dueFor.Moment + 1 : 0;
        // This counter is what tells the first wait, aimed at the release moment, apart from the
        // later twenty-second retries. A different earliest pending message starts again at 0.
        _dueFor = (next.MessageId, tried);

        // The first wait is the time left until release plus two seconds of slack. A message
        // releasing 40 s from now waits 42 s; one already past release gives a negative span,
        // which the floor below raises to 2 s.
        var wait = tried == 0
            ? DateTime.SpecifyKind(next.ReleaseAt!.Value, DateTimeKind.Utc) - DateTime.UtcNow + TimeSpan.FromSeconds(2)
            : TimeSpan.FromSeconds(20);

        // The floor keeps a release time already gone by, or a moment away, from setting off a
        // read that runs straight into the one just made.
        if (wait < TimeSpan.FromSeconds(2))
        {
            wait = TimeSpan.FromSeconds(2);
        }

        // This cap applies only to the first wait. It keeps a release time far in the future, or a
        // clock that disagrees with the server's, from leaving the pane unread for longer than one
        // hold plus the slack.
        if (tried == 0 && wait > MailRules.Hold + TimeSpan.FromSeconds(2))
        {
            wait = MailRules.Hold + TimeSpan.FromSeconds(2);
        }

        _due = new CancellationTokenSource();

        _ = WhenDueAsync(wait, _due.Token);
    }

    private async Task WhenDueAsync(TimeSpan wait, CancellationToken token)
    {
        try
        {
            await Task.Delay(wait, token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        await InvokeAsync(async () =>
        {
            // Cancellation can arrive between the delay ending and this callback getting the
            // renderer. So it is checked again here, where the pane's state is touched.
            if (token.IsCancellationRequested)
            {
                return;
            }

            await LoadAsync();
            await OnChanged.InvokeAsync();
            StateHasChanged();
        });
    }

    private void Typed(string text)
    {
        _draft.Text = text;
        _sendFailure = null;
    }

    /// <summary>Both open the same panel, one with the assistant and one with the keys.</summary>
    private void OpenWriter(bool assist)
    {
        _writerAssist = assist;
        _writing = true;
    }

    /// <summary>
    /// Sends a reply that was written in the writer, and puts the writer away once it has gone out. A
    /// reply that could not be sent leaves it open.
    /// </summary>
    private async Task SendFromWriterAsync()
    {
        // A send that went out replaces the draft, so only then is the writer closed.
        var before = _draft;

        await SendAsync();

        // SendAsync puts a new draft object in place only after the server accepted the reply. So
        // the same reference afterward means it was refused, failed or skipped, and the writer
        // stays open with the text.
        if (!ReferenceEquals(before, _draft))
        {
            _writing = false;
        }
    }

    /// <summary>Asked when somebody first opens this, and the answer is kept.</summary>
    private async Task KnowAssistAsync()
    {
        if (_assistAsked)
        {
            return;
        }

        _assistAsked = true;
        _mayAssist = await MailReader.MayAssistAsync(Api);
    }

    private void SetAsks(bool on)
    {
        _draft.Asks = on;
        _sendFailure = null;
    }

    /// <summary>Taken or put back, so what could not be sent is no longer wrong about an item that has already gone.</summary>
    private void FilesChanged() => _sendFailure = null;

    private void ToggleLinks()
    {
        _linking = !_linking;
    }

    private void AddLink(MailLinkDto link)
    {
        _draft.AddLink(link);
        _sendFailure = null;
    }

    private void RemoveLink(MailLinkDto link)
    {
        _draft.RemoveLink(link.Kind, link.RecordKey);
        _sendFailure = null;
    }

    private void CloseLinks()
    {
        _linking = false;

        // Back to the Add a link button, or to the message when no more links can be added.
        if (_draft.LinksFull)
        {
            _caretToEnd = true;
        }
        else
        {
            _toAddLink = true;
        }
    }

    private async Task SendAsync()
    {
        if (_sending || _send is null || _draft.Attaching is not null)
        {
            return;
        }

        var refusal = MailRules.MessageRefusal(_draft.Text, _draft.Links.Count, _draft.Files.Count);

        if (refusal is not null)
        {
            // An empty message is not shown as a failure, since the send button already says what
            // is missing. Any other refusal is shown, and the caret goes back to the text.
            _sendFailure = refusal == "Write the message first." ? null : refusal;
            _caretToEnd = _sendFailure is not null;

            return;
        }

        _sending = true;
        _sendFailure = null;

        var id = SendId;
        // The draft is captured so the request always carries what was written when Send was
        // pressed, even if the pane moves on.
        var draft = _draft;

        try
        {
            var sent = await Api.WriteToMailSendAsync(id, MailDrafts.Request(draft));

            // A null answer means the send is gone on the server, so the reply has nowhere to go.
            if (sent is null)
            {
                DropMessage(id);

                await OnGone.InvokeAsync();

                return;
            }

            // Sent, so the draft row is gone either way. See Drafts.ForgetSend.
            Drafts.ForgetSend(id);

            // The draft is forgotten whatever is open now. The new empty draft and the reload only
            // belong on screen if this same send is still showing.
            if (id == SendId)
            {
                _draft = Drafts.OnSend(id);
                _linking = false;

                await LoadAsync();

                // Settle on the last of your own messages still pending, the one just sent.
                _settleTo = _send?.Messages.LastOrDefault(m => m is not null && m.IsYours && m.Pending)?.MessageId;
                _caretToEnd = true;
            }

            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            // A failure for a send that is no longer open has no place to be shown.
            if (id != SendId)
            {
                return;
            }

            if (ex.IsRefusal())
            {
                // Refused: the honest reason, and reloading so that the picture says so.
                _sendFailure = ex.Message;

                // A refusal usually means the send changed under us, such as everyone leaving. The
                // reread shows why.
                await LoadAsync();
            }
            else if (ex.MayHaveLanded())
            {
                // The answer never came back, so it may have been sent. Sending again could write
                // it to the same people twice.
                _sendFailure = "The answer did not come back, so it may have been sent."
                    + " Look at the messages above before trying again.";
            }
            else
            {
                _sendFailure = "That was not sent. "
                    + ex.ToClause();
            }

            _caretToEnd = true;
        }
        finally
        {
            _sending = false;
        }
    }

    private async Task TakeBackAsync(int messageId)
    {
        // Take back and Send now share one in-flight slot, where 0 means none. So only one held
        // message is acted on at a time, and a message id of 0 could not be told apart from none.
        if (_busyMessage != 0)
        {
            return;
        }

        _busyMessage = messageId;
        _messageFailure = null;

        var id = SendId;

        try
        {
            var back = await Api.TakeMailBackAsync(messageId);

            // With no answer, nothing is put back here. The reread shows whatever state the server
            // holds.
            if (back is null)
            {
                await LoadAsync();

                return;
            }

            // The send it came back out of.
            back.SendId ??= id;

            var to = Drafts.PutBack(back);

            // Put back as something to write to all, so it opens here again for writing.
            if (to == MailDrafts.Returned.WriteToAll && id == SendId)
            {
                _draft = Drafts.OnSend(id);
                _caretToEnd = true;
            }

            // The whole send is gone with it.
            if (back.SendGone)
            {
                // A send that is gone cannot be read again. Its leftover unsent draft is cleared
                // instead.
                DropMessage(id);
            }

            // Otherwise read it again.
            if (!back.SendGone)
            {
                await LoadAsync();
            }

            await OnTakenBack.InvokeAsync((back, to));
        }
        catch (Exception ex)
        {
            if (id == SendId)
            {
                _messageFailure = (messageId, "It was not taken back. " + ex.ToClause());
            }

            // Even a failed take-back rereads the send, since the message may have gone out while
            // the request was under way.
            await LoadAsync();
        }
        finally
        {
            _busyMessage = 0;
        }
    }

    private async Task SendNowAsync(int messageId)
    {
        if (_busyMessage != 0)
        {
            return;
        }

        _busyMessage = messageId;
        _messageFailure = null;

        var id = SendId;

        try
        {
            // When the call returns without throwing, the message is taken as released. It stays
            // on screen, and the reread shows it sent.
            await Api.SendMailNowAsync(messageId);

            if (id != SendId)
            {
                return;
            }

            // Stay and settle on the message, now sent.
            _toMessage = messageId;

            await LoadAsync();
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            if (id == SendId)
            {
                _messageFailure = (messageId, "It was not sent. " + ex.ToClause());
            }
        }
        finally
        {
            _busyMessage = 0;
        }
    }

    private async Task StopAskingAsync(int messageId)
    {
        if (_stopping)
        {
            return;
        }

        _stopping = true;
        _messageFailure = null;

        var id = SendId;

        try
        {
            // Stops asking for a reply on every person's thread of this send.
            var fresh = await Api.StopMailSendAsksAsync(id);

            if (id != SendId)
            {
                return;
            }

            // No send returned means it is gone, so the pane is closed through the parent.
            if (fresh is null)
            {
                await OnGone.InvokeAsync();

                return;
            }

            Take(fresh);
            // The fresh send can change which held messages are still pending, so the wait for
            // release is worked out again.
            WatchForSending(fresh);

            // Settle on the message the asking was stopped on.
            _toMessage = messageId;

            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            if (id == SendId)
            {
                _messageFailure = (messageId, ex.IsRefusal()
                    ? ex.Message
                    : "It did not stop. Try again.");
            }
        }
        finally
        {
            _stopping = false;
        }
    }

    private async Task MarkAllReadAsync()
    {
        if (_marking)
        {
            return;
        }

        _marking = true;
        _headFailure = null;

        var id = SendId;

        try
        {
            await Api.MarkMailSendReadAsync(id);

            if (id != SendId)
            {
                return;
            }

            // Focus moves to the people heading because Mark all as read takes away its own button
            // once nothing is unread.
            _toRows = true;

            await LoadAsync();
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            if (id == SendId)
            {
                _headFailure = "They were not marked as read. " + ex.ToClause();
            }
        }
        finally
        {
            _marking = false;
        }
    }

    private async Task FileAsync(bool away)
    {
        if (_filing)
        {
            return;
        }

        _filing = true;
        _headFailure = null;

        var id = SendId;

        try
        {
            var done = away
                ? await Api.PutMailSendAwayAsync(id)
                : await Api.BringMailSendBackAsync(id);

            if (id != SendId)
            {
                return;
            }

            // False from the server means there is no send to file, so the pane is closed.
            if (!done)
            {
                await OnGone.InvokeAsync();
                return;
            }

            await LoadAsync();
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            if (id == SendId)
            {
                _headFailure = ex.ToUserMessage();
            }
        }
        finally
        {
            _filing = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Moves are only tried once a send has been drawn. Until then the elements they aim at are
        // not there.
        if (_send is not null
            && (_settleTo is not null || _toMessage is not null || _toRow is not null ||
                _caretToEnd || _toRows || _toAddLink))
        {
            var settle = _settleTo;
            var to = _toMessage;
            var row = _toRow;
            var caret = _caretToEnd;
            var rows = _toRows;
            var addLink = _toAddLink;

            // The requests are cleared before any await. A render that happens during the script
            // calls then does not carry them out a second time.
            _settleTo = null;
            _toMessage = null;
            _toRow = null;
            _caretToEnd = false;
            _toRows = false;
            _toAddLink = false;

            try
            {
                // The script is imported on first use and kept for the life of the pane.
                _module ??= await Js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/EvtaRel.UI/mail.js");

                if (settle is not null)
                {
                    await _module.InvokeVoidAsync("settle", _area, settle.Value);
                }

                if (to is not null)
                {
                    await _module.InvokeVoidAsync("toMessage", _area, to.Value, false);
                }

                if (row is not null)
                {
                    await _module.InvokeVoidAsync("toRow", _area, row.Value);
                }

                if (rows)
                {
                    await _module.InvokeVoidAsync("focusOn", RowsLabelId);
                }

                if (addLink)
                {
                    await _module.InvokeVoidAsync("focusOn", AddLinkId);
                }

                // The caret move comes last, so when both are asked for, the message box ends up
                // with focus.
                if (caret)
                {
                    _writer?.FocusEnd();
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException
                                           or JSDisconnectedException)
            {
                // Where it would have been left is where it is; this only lands nowhere.
            }
        }
    }

    /// <summary>
    /// Reads the send again every minute while the server can be reached. Only one timer at a time,
    /// and it is stopped at dispose.
    /// </summary>
    private void StartMinute()
    {
        // A second start while a timer runs is ignored, so there is never more than one.
        if (_minute is not null)
        {
            return;
        }

        _minute = new CancellationTokenSource();
        var token = _minute.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                using var timer = new PeriodicTimer(TimeSpan.FromMinutes(1));
                // The loop ends when the token is cancelled, at dispose.
                while (!token.IsCancellationRequested && await timer.WaitForNextTickAsync(token).ConfigureAwait(false))
                {
                    // Each tick goes through InvokeAsync because the reread touches component
                    // state off the timer's thread. It only reads when the connection says the
                    // server can be reached.
                    await InvokeAsync(() => Services.Connectivity.PollTurns.WhenReachableAsync(Connection, RefreshAsync));
                }
            }
            catch (OperationCanceledException)
            {
            }
            // The component is gone and took its timer with it.
            catch (ObjectDisposedException)
            {
            }
        }, token);
    }

    /// <summary>
    /// Reads the send again and redraws, so the age under a sent message and its timer show what
    /// it is now.
    /// </summary>
    public async Task RefreshAsync()
    {
        await LoadAsync();
        // Goes through InvokeAsync so a caller on another thread can redraw.
        await InvokeAsync(StateHasChanged);
    }

    public async ValueTask DisposeAsync()
    {
        // Both timers are cancelled before anything else is released, so no late tick or due read
        // runs against a disposed pane.
        _due?.Cancel();
        _due?.Dispose();

        _minute?.Cancel();
        _minute?.Dispose();

        _freshnessSource?.Dispose();

        _previews?.Clear();

        try
        {
            // The script may already be unreachable when the circuit is gone. Its release is
            // tried, and it is not required to succeed.
            if (_module is not null)
            {
                await _module.DisposeAsync();
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException
                                       or JSDisconnectedException)
        {
        }
    }
}
