using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Services.Diagnostics;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Mail;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The start of a thread, opened where you are rather than on the separate Messages page.
/// <see cref="OnStarted"/> is for a host with somewhere else to send someone.
/// </summary>
public partial class MailNewDrawer : IAsyncDisposable
{
    [Parameter] public bool Open { get; set; } = true;
    [Parameter] public int Opening { get; set; }
    [Parameter] public IReadOnlyList<OpenRecord>? OnPage { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>When set, the host gets the sent thread instead of <see cref="OnStarted"/>; false keeps it
    /// here, held, to take back or send now.</summary>
    [Parameter] public Func<MailSentDto, Task<bool>>? Started { get; set; }
    [Parameter] public EventCallback<MailSentDto> OnStarted { get; set; }

    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private NotificationFeed Alerts { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private MailDrafts Drafts { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;

    private const string AskEveryoneId = "ml-new-ask-all";
    private const string ToSearchId = "ml-new-to";
    private const string SeenSearchId = "ml-new-seen";
    private const string SubjectId = "ml-new-subject";
    private const string BodyId = "ml-new-body";
    private const string AddLinkId = "ml-new-addlink";
    private const string LinkPanelId = "ml-new-linkpick";
    private const string LinkChipsId = "ml-new-links";
    private const string AttachId = "ml-new-attach";
    private const string FileRowsId = "ml-new-files";
    private const string OnPageId = "ml-new-onpage";
    private const string StartedId = "ml-new-started";

    private const string Everyone = "everyone";
    private const string MeOnly = "me";

    private MailDrafts.Start _draft = new();
    private readonly MailPlanPeople.Kept _planPeople = new();

    private bool _sending;
    private bool _tried;
    private bool _linking;
    private string? _focusId;
    private string? _failure;

    private IJSObjectReference? _module;
    private bool _wasOpen;
    private int _opening;

    // The records on screen, read when this opens, offered as links.
    private List<MailLinkDto>? _onPage;
    private int _pageReads;

    // What you wrote and where it went, while the thread is held.
    // Set when the host hands it back.
    private Begun? _begun;
    // The hold is over: it was sent now.
    private bool _sentNow;
    private bool _acting;
    private string? _actFailure;
    private bool _toLine;
    private bool _keepOnLine;      // the hold has run out, by this clock
    private CancellationTokenSource? _due;
    // What was said, for a screen reader: some of it happens inside the
    // drawer and must be spoken too.
    private string? _said;
    private int _saidAt;

    /// <summary>Whether the writer is a client. The choices below follow from the answer.</summary>
    private bool _writerIsClient;

    private MailWriteBox? _writer;
    /// <summary>Whether she may ask Raldalio to write part of it for her, read once when the
    /// drawer opens.</summary>
    private bool _mayAssist;
    private bool _assist;

    private void TickAsked(int userId, bool on) => _draft.Ask(userId, on);

    private void TickEveryone()
    {
        // If everyone is already asked, this un-asks all of them; otherwise it asks all.
        var allAsked = _draft.To.All(p => _draft.Asked.Contains(p.UserId));
        foreach (var p in _draft.To) _draft.Ask(p.UserId, !allAsked);
    }

    private void ToggleLinks() => _linking = !_linking;

    private void AddLink(MailLinkDto link)
    {
        _draft.AddLink(link);
        _failure = null;
    }

    private void RemoveLink(MailLinkDto link)
    {
        _draft.RemoveLink(link.Kind, link.RecordKey);
        _failure = null;
    }

    private void CloseLinks()
    {
        _linking = false;
        // When links are full the add button is disabled, so focus goes to the message instead.
        _focusId = _draft.LinksFull ? BodyId : AddLinkId;
    }

    private void FilesChanged() => _failure = null;

    /// <summary>
    /// Clear: throws away what you had begun, says nothing and goes nowhere.
    /// </summary>
    private void ClearAll()
    {
        // Removing the saved unsent copy is not awaited; clearing the screen does not wait on the
        // server.
        _ = MailDrafts.RemoveUnsentAsync(Api, Drafts.DropUnsentNew());
        _draft = Drafts.Starting();
        _linking = false;
        _tried = false;
        _failure = null;
    }

    private async Task SendAsync()
    {
        // Also blocks a second click while a send is in flight, and any send while a file is still
        // uploading, since it would be lost.
        if (_sending || Attaching) return;
        _tried = true;
        _failure = null;

        // Only the first fault is reported, and focus moves to its field after the next render.
        if (Fault() is { } fault)
        {
            _focusId = fault.Field;
            return;
        }

        _sending = true;
        try
        {
            var sent = await Api.StartMailThreadAsync(MailDrafts.Request(_draft));
            // Remembered before it leaves: it is what is shown if the host hands it back.
            var was = _draft;
            Drafts.ForgetNew();
            // The host may take it; if it says no, it is held here.
            if (Started is { } started)
            {
                // A host that returns false keeps the drawer open on the held thread; returning
                // true leaves the drawer's fields as they were.
                if (!await started(sent)) { Say(sent, was); return; }
            }
            else await OnStarted.InvokeAsync(sent);
        }
        catch (Exception e)
        {
            // When the request may have reached the server, the wording warns against sending
            // again, since a retry could make a second thread.
            _failure = e.MayHaveLanded()
                ? "The answer did not come back, so it may have been sent. Look at your threads before trying again."
                : $"That was not sent. {e.ToClause()}";
        }
        finally { _sending = false; }
    }

    private void Say(MailSentDto sent, MailDrafts.Start was)
    {
        _begun = new(sent, was);
        _linking = false;
        _toLine = true;
        WatchRelease(_begun);
    }

    /// <summary>
    /// The hold ends by what the clock says here; this says when the wait is over even if
    /// nothing else is done with the drawer, and a two-second grace covers a clock that is slow.
    /// </summary>
    private void WatchRelease(Begun begun)
    {
        StopWatching();
        // Waits until two seconds past the release time, and never less than two seconds. Example:
        // release 10 s away gives a 12 s wait; a release already passed still waits 2 s.
        var wait = begun.ReleaseAtUtc - DateTime.UtcNow + TimeSpan.FromSeconds(2);
        if (wait < TimeSpan.FromSeconds(2)) wait = TimeSpan.FromSeconds(2);
        _due = new CancellationTokenSource();
        _ = WhenReleasedAsync(begun, wait, _due.Token);
    }

    private async Task WhenReleasedAsync(Begun begun, TimeSpan wait, CancellationToken token)
    {
        try { await Task.Delay(wait, token); }
        catch (OperationCanceledException) { return; }

        // StateHasChanged is only safe on the renderer's own context.
        await InvokeAsync(() =>
        {
            // A take-back, send-now, reopen or dispose cancels the token or swaps _begun, so a
            // late timer must not mark a newer hold, or none at all, as over.
            if (token.IsCancellationRequested || !ReferenceEquals(_begun, begun)) return;
            _keepOnLine = true;
            StateHasChanged();
        });
    }

    private void StopWatching()
    {
        _due?.Cancel();
        _due?.Dispose();
        _due = null;
    }

    private async Task TakeBackAsync()
    {
        if (_acting || _begun is not { } begun || Released) return;
        _acting = true;
        _actFailure = null;
        try
        {
            var result = await Api.TakeMailBackAsync(begun.Sent.MessageId);
            // The drawer may have been reopened or the hold replaced while waiting; a stale answer
            // must not clear the newer state.
            if (!ReferenceEquals(_begun, begun)) return;
            if (result is null) { _actFailure = "It was not taken back."; return; }
            // A SendId means it was one of several separate sends; the draft is restored only when
            // PutBack reports something to put back. Otherwise it was a single thread and is
            // restored directly.
            if (result.SendId is not null)
            {
                if (Drafts.PutBack(result) is not MailDrafts.Returned.WriteToAll)
                    Drafts.StartFrom(begun.Was.To, begun.Was.Subject, result);
                if (result is { SendGone: true, SendId: { } gone })
                    _ = MailDrafts.RemoveUnsentAsync(Api, Drafts.DropUnsentSend(gone));
            }
            else
            {
                Drafts.StartFrom(begun.Was.To, begun.Was.Subject, result);
                if (result.ThreadGone) _ = MailDrafts.RemoveUnsentAsync(Api, Drafts.DropUnsent(result.ThreadId ?? 0));
            }
            // Stopped before _begun is cleared so the release timer cannot fire on a hold that is
            // gone.
            StopWatching();
            _begun = null;
            _draft = Drafts.Starting();
            _tried = false;
            _failure = null;
            _said = "Taken back. It is here to change or send again.";
            // Bumping the counter changes the @key, so a screen reader speaks the same sentence
            // again if it repeats.
            _saidAt++;
            _focusId = BodyId;
        }
        catch (Exception e)
        {
            if (ReferenceEquals(_begun, begun)) _actFailure = $"It was not taken back. {e.ToClause()}";
        }
        finally { _acting = false; }
    }

    private async Task SendNowAsync()
    {
        if (_acting || _begun is not { } begun || Released) return;
        _acting = true;
        _actFailure = null;
        try
        {
            var sent = await Api.SendMailNowAsync(begun.Sent.MessageId);
            // Same staleness check as taking back: only the hold this call began with may be
            // marked sent.
            if (!ReferenceEquals(_begun, begun)) return;
            if (sent is null) { _actFailure = "It was not sent."; return; }
            _sentNow = true;
            StopWatching();
            _toLine = true;
        }
        catch (Exception e)
        {
            if (ReferenceEquals(_begun, begun)) _actFailure = $"It was not sent. {e.ToClause()}";
        }
        finally { _acting = false; }
    }

    private void OpenInCentre()
    {
        if (_begun is not { } begun) return;
        var route = MailRules.ThreadRoute(begun.Sent.ThreadId);
        Alerts.Open(route);
        // The route is opened in the alerts feed as well as navigated to.
        Nav.NavigateTo(route);
    }

    private Task CloseAsync() => OnClose.InvokeAsync();

    public async ValueTask DisposeAsync()
    {
        StopWatching();
        try
        {
            // Disposal can run after the browser connection is gone; those JS failures are
            // expected and swallowed.
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (Exception e) when (e is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException)
        {
            // the circuit may already be gone
        }
    }

    // -------------------------------------------------------------------- view

    /// <summary>Whether something is on its way to being attached: it has to land first, or it
    /// is lost there and then.</summary>
    private bool Attaching => _draft.Attaching is not null;

    /// <summary>
    /// Whether the hold is over: sent now, or its time has come by this clock.
    /// </summary>
    private bool Released => _begun is { } b && (_sentNow || DateTime.UtcNow >= b.ReleaseAtUtc);

    /// <summary>
    /// What the screen has on it that the message does not carry yet: nothing
    /// once the links are full, and nothing before it has been read.
    /// </summary>
    private IReadOnlyList<MailLinkDto> Offered => _onPage is not null && !_draft.LinksFull
        ? [.._onPage.Where(l => !_draft.HasLink(l.Kind, l.RecordKey))]
        : [];

    protected override async Task OnParametersSetAsync()
    {
        // Closing resets the open flag, so the next open starts a new draft.
        if (!Open) { _wasOpen = false; return; }
        // Parameters are set again on every render of the host; only a closed-to-open change or a
        // new Opening value starts over, so typing survives other updates.
        if (_wasOpen && Opening == _opening) return;
        _wasOpen = true;
        _opening = Opening;

        Begin();
        // Asked again on each opening, because the writer may have changed since the first load;
        // Separate is forced off after it so a client's draft never splits.
        _writerIsClient = await MailReader.IsClientAsync(Api);
        // A client's thread is one thread.
        if (_writerIsClient) _draft.Separate = false;

        await ReadOnPageAsync();
    }

    private void Begin()
    {
        StopWatching();
        _draft = Drafts.Starting();
        _begun = null;
        _sentNow = _acting = _linking = _tried = false;
        _said = null;
        _failure = null;
        _actFailure = null;
        _onPage = null;
    }

    /// <summary>
    /// The screen you came from, read once when this opens, so its records can be offered as links.
    /// </summary>
    private async Task ReadOnPageAsync()
    {
        // Each read takes a number; a reply that comes back after a newer read began is dropped,
        // so a slow answer cannot replace offers for a later opening.
        var read = ++_pageReads;
        var asked = MailLinkRules.OnPage((OnPage ?? []).Select(r => (r.Kind, r.Id)));
        if (asked.Count == 0) return;
        List<MailLinkDto>? offered;
        try
        {
            offered = await Api.ReadMailLinksAsync([.. asked.Select(l => new MailLinkRequest { Kind = l.Kind, RecordKey = l.Key })]);
            // A newer read has taken over.
            if (read != _pageReads) return;
            // Kept in the order it was asked for, so what is on the screen reads down it.
            var open = (offered ?? []).Where(l => l.CanOpen && !string.IsNullOrWhiteSpace(l.Title)).ToList();
            // Matches answers back to the asked order: kind ignores case, the record key must
            // match exactly, both trimmed. Asked records with no openable, titled answer drop out,
            // links already on the draft are skipped, and at most four are offered.
            _onPage = [.. asked.Select(a => open.FirstOrDefault(l =>
                    string.Equals(l.Kind?.Trim(), a.Kind, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(l.RecordKey?.Trim(), a.Key, StringComparison.Ordinal)))
                .OfType<MailLinkDto>()
                .Where(l => !_draft.HasLink(l.Kind, l.RecordKey))
                .Take(4)];
        }
        catch (Exception) { return; }   // best effort: writing from scratch still works
    }

    protected override async Task OnInitializedAsync()
    {
        _writerIsClient = await MailReader.IsClientAsync(Api);
        _mayAssist = await MailReader.MayAssistAsync(Api);
    }

    /// <summary>Raldalio' words, put in her message where they were asked for.</summary>
    private void UseAssist(string body)
    {
        _assist = false;
        _draft.Body = body;
        _writer?.FocusEnd();   // so she can read it over and adjust it
    }

    private List<int> ClientsChosen =>
        [.. _draft.To.Where(p => p.IsClient).Select(p => p.UserId)];

    /// <summary>
    /// A thread holds one client, so with a client and anyone else each reads on their own thread.
    /// </summary>
    private bool OneClientHolds =>
        !_writerIsClient && MailRules.MustGoEachOnTheirOwn(ClientsChosen.Count, _draft.To.Count);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (string.IsNullOrEmpty(_focusId)) return;
        // The script module is loaded on the first focus request only and then reused; the focus
        // id is cleared so each request runs once.
        _module ??= await Js.InvokeAsync<IJSObjectReference>(
            "import", "./_content/EvtaRel.UI/mail.js");
        await _module.InvokeVoidAsync("focusOn", _focusId);
        _focusId = null;
    }

    /// <summary>The first thing wrong, as a sentence and the box holding it, or none.</summary>
    private (string Problem, string Field)? Fault()
    {
        // Checked first: with a client and anyone else a single thread is not allowed, so the
        // writer is sent to the recipient field to pick separate replies.
        if (!_draft.Separate && OneClientHolds)
            return ("A message to a client and anyone else goes to each person on their own. " +
                    "Choose to send it that way.", ToSearchId);
        string? problem;
        if (_draft.Separate)
        {
            var (ours, theirs) = _draft.SendPeople();
            problem = MailRules.SendRefusal(ours.Count, theirs.Count);
            if (problem is not null)
                return (problem, problem == MailRules.TooManyPeople ? SeenSearchId : ToSearchId);
        }
        else
        {
            // A single thread is checked as one sender and the recipients.
            problem = MailRules.PeopleRefusal(1, _draft.To.Count, true);
            if (problem is not null) return (problem, ToSearchId);
        }

        problem = MailRules.SubjectRefusal(_draft.Subject);
        if (problem is not null) return (problem, SubjectId);

        problem = MailRules.MessageRefusal(_draft.Body, _draft.Links.Count, _draft.Files.Count);
        if (problem is not null) return (problem, BodyId);

        // Who is asked only matters on a single thread; on separate threads each person is asked
        // on their own.
        if (!_draft.Separate && _draft.Asks)
        {
            problem = MailRules.AskRefusal(
                _draft.To.Select(p => p.UserId).ToList(),
                _draft.Asked);
            if (problem is not null) return (problem, AskEveryoneId);
        }

        return null;
    }

    private string? Problem() => Fault()?.Problem;

    /// <summary>Red only for the field holding the first thing wrong, once she has tried to send.</summary>
    private bool Bad(string fieldId) => _tried && Fault()?.Field == fieldId;

    private void Choose(List<MailPersonPickDto> chosen)
    {
        _draft.To = chosen;
        MailToGroup.Tidy(_draft.Groups, chosen);
        // Only when the writer is staff. With a client and anyone else,
        // the thread is split by person.
        if (!_writerIsClient) _draft.FollowSize();
        // Checked after FollowSize so the one-client rule always wins over it.
        if (OneClientHolds) _draft.Separate = true;
    }

    private void ChooseSeenBy(List<MailPersonPickDto> chosen) => _draft.SeenBy = chosen;

    /// <summary>
    /// Me only is forced while a client and anyone else are chosen, whichever option was clicked.
    /// </summary>
    private void PickReplies(string choice) => _draft.ChooseReplies(choice == MeOnly || OneClientHolds);

    private static readonly IReadOnlyList<DsSegment.Option> RepliesChoices =
    [
        new(Everyone, "Everyone on the thread",
            Title: "One thread. Everyone reads every reply."),
        new(MeOnly, "Me only",
            Title: "Each person gets their own thread with you. Nobody else reads their reply."),
    ];

    /// <summary>
    /// Same choices as RepliesChoices, but Everyone is locked while a thread can hold only one
    /// client.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> RepliesHeld =
    [
        new(Everyone, "Everyone on the thread", Title: "One thread. Everyone reads every reply.", Disabled: true),
        new(MeOnly, "Me only",
            Title: "Each person gets their own thread with you. Nobody else reads their reply."),
    ];

    /// <summary>
    /// What was written and where it went, kept while it is held.
    /// </summary>
    private sealed partial record Begun(MailSentDto Sent, MailDrafts.Start Was)
    {
        public string Subject => Was.Subject;

        /// <summary>Whether it went as one thread for each person.</summary>
        public bool Each => Was.Separate;

        /// <summary>
        /// When it goes, read as UTC so every machine makes the same decision about it; the
        /// server is what actually acts on it.
        /// </summary>
        public DateTime ReleaseAtUtc => DateTime.SpecifyKind(Sent.ReleaseAt, DateTimeKind.Utc);
    }
}
