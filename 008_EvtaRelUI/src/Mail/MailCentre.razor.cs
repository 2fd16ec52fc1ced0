using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net;

namespace EvtaRel.UI.Mail;

/// <summary>Skywire: threads between people who each sign in, and sends that start several threads at once.
/// The list sits on the left and the open thread or send on the right, both kept up to date.</summary>
[Layout(typeof(AppLayout))]
[Route("/mail")]
[Route("/mail/{Id:int}")]
public class MailCentre : ComponentBase, IDisposable
{
    private const int PageSize = 50;

    private string _view = "all";
    private string _search = "";
    private List<MailThreadRowDto>? _rows;
    private MailCountsDto? _counts;
    private int _total;
    private string? _listFailure;
    private bool _loadingMore;
    private bool _started;
    private bool _notSwitchedOn;
    private int _loads;
    private CancellationTokenSource? _typing;
    private FreshnessSource? _freshnessSource;
    private int? _routeId = -1;
    private int? _routeSend;

    // Open: either a thread or a send.
    private int? _openId;
    private int? _openSendId;

    // Whether the thread was opened by a press, so its pane takes the keyboard.
    private bool _fromPress;

    // Where Back from a send leads, and whether the send is shown after a message was taken back.
    private int? _backFrom;
    private bool _atBox;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private MailUnread Unread { get; set; } = default!;
    [Inject] private MailDrafts Drafts { get; set; } = default!;
    [Inject] private ViewAsState ViewAs { get; set; } = default!;
    [Inject] private NotificationFeed Alerts { get; set; } = default!;
    [Inject] private MailStartPanel StartPanel { get; set; } = default!;
    private MailThreadPane? _pane;
    private MailSendPane? _sendPane;

    /// <summary>Hears sends that were started from the start panel.</summary>
    private IDisposable? _hearing;

    // Add people
    private MailThreadDto? _peopleFor;

    // Leave this thread
    private MailThreadDto? _leaving;
    private bool _leaveBusy;
    private string? _leaveFailure;

    protected override void OnInitialized()
    {
        Unread.Changed += OnUnreadChanged;
        ViewAs.Changed += OnViewAsChanged;
        Alerts.Opened += OnAlertOpened;

        _hearing = StartPanel.Hear(StartedHereAsync);
    }

    [Parameter] public int? Id { get; set; }

    [SupplyParameterFromQuery(Name = "send")]
    public int? SendQuery { get; set; }

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private bool _youAreAClient;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Skywire")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "centre dhost");

        builder.OpenComponent<DsCentreHeader>(5);
        builder.AddComponentParameter(6, "Icon", "mail");
        builder.AddComponentParameter(7, "Title", "Skywire");
        builder.AddComponentParameter(8, "Meta", Off ? null : MailWords.Meta(_counts));
        builder.AddComponentParameter(9, "About", AboutPoints);
        builder.AddComponentParameter(10, "AboutTitle", "Skywire");
        builder.AddAttribute(11, "Actions", (RenderFragment)(actions =>
        {
            if (Off) return;

            actions.OpenComponent<DsButtonPrimary>(12);
            actions.AddComponentParameter(13, "Label", "New thread");
            actions.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, OpenNew));
            actions.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "centre-body");

        if (Closed)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "ml-quiet");
            builder.AddAttribute(19, "role", "status");
            builder.OpenElement(20, "b");
            builder.AddContent(21, "Threads are not shown while you are viewing as someone else.");
            builder.CloseElement();
            builder.OpenElement(22, "span");
            builder.AddContent(23, "They are each person's own. Stop viewing as to read yours.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_notSwitchedOn)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "ml-quiet");
            builder.AddAttribute(26, "role", "status");
            builder.OpenElement(27, "span");
            builder.AddContent(28, "Skywire is not switched on for you.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            var now = NzClock.Now;

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "ml");

            builder.OpenComponent<DsKindStrip>(31);
            builder.AddComponentParameter(32, "Segments", Views);
            builder.AddComponentParameter(33, "Value", _view);
            builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, PickView));
            builder.AddComponentParameter(35, "AriaLabel", "Show");
            builder.CloseComponent();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "ml-split");
            builder.AddAttribute(38, "data-open", _openId is not null || _openSendId is not null ? "1" : "0");

            // The list
            builder.OpenElement(39, "section");
            builder.AddAttribute(40, "class", "ml-pane ml-list");
            builder.AddAttribute(41, "aria-label", "Your threads");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "ml-bar");
            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "dsg-srch");
            builder.OpenElement(46, "span");
            builder.OpenComponent<DsStrokeIcon>(47);
            builder.AddComponentParameter(48, "Kind", "search");
            builder.AddComponentParameter(49, "Size", "13");
            builder.AddComponentParameter(50, "StrokeWidth", 1.6);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(51, "input");
            builder.AddAttribute(52, "type", "search");
            builder.AddAttribute(53, "placeholder", "Search your threads: subject, person or words");
            builder.AddAttribute(54, "aria-label", "Search your threads: subject, person or words");
            builder.AddAttribute(55, "autocomplete", "off");
            builder.AddAttribute(56, "value", _search);
            builder.AddAttribute(57, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SearchAsync));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (_listFailure is { } failure)
            {
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "ml-state");
                builder.OpenComponent<DsStateInlineError>(60);
                builder.AddComponentParameter(61, "Title", "Your threads did not load");
                builder.AddComponentParameter(62, "Message", failure);
                builder.AddAttribute(63, "ChildContent", (RenderFragment)(retry =>
                {
                    retry.OpenElement(64, "button");
                    retry.AddAttribute(65, "class", "pctl");
                    retry.AddAttribute(66, "type", "button");
                    retry.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(quiet: false)));
                    retry.AddContent(68, "Try again");
                    retry.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (_rows is not { } rows)
            {
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "ml-state");
                builder.OpenComponent<DsStateLoading>(71);
                builder.AddComponentParameter(72, "Label", "Loading your threads");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (rows.Count == 0)
            {
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "ml-quiet");
                builder.AddAttribute(75, "role", "status");

                // The welcome shows only when nothing has ever been sent or put away and no search
                // is typed; otherwise the empty state names the view or search.
                if (!Searching && _counts is { All: 0, Away: 0 })
                {
                    builder.OpenElement(76, "b");
                    builder.AddContent(77, "No threads yet");
                    builder.CloseElement();
                    builder.OpenElement(78, "span");
                    builder.AddContent(79, "Press New thread to start one. Each thread is about one subject.");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(80, "span");
                    builder.AddContent(81, MailWords.Empty(_view, _search));
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                // Rows from today come first; the rest go under one "Earlier" heading.
                var todayFirst = rows.Count > 0 && NzClock.ToNz(rows[0].Activity).Date == now.Date;
                var earlierShown = false;

                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "ml-rows");

                foreach (var row in rows)
                {
                    // The heading goes in once, before the first row that is not from today.
                    if (todayFirst && !earlierShown && NzClock.ToNz(row.Activity).Date != now.Date)
                    {
                        earlierShown = true;
                        builder.OpenElement(84, "div");
                        builder.AddAttribute(85, "class", "ml-group");
                        // The heading's key keeps it apart from row keys so rows keep their
                        // components as the heading moves.
                        builder.SetKey("earlier");
                        builder.AddContent(86, "Earlier");
                        builder.CloseElement();
                    }

                    builder.OpenComponent<MailRow>(87);
                    builder.AddComponentParameter(88, "Row", row);
                    builder.AddComponentParameter(89, "Now", now);
                    builder.AddComponentParameter(90, "Current", IsOpen(row));
                    builder.AddComponentParameter(91, "OnOpen", EventCallback.Factory.Create(this, () => OpenRow(row)));
                    // Keying rows by RowKey keeps each row's component with its thread as rows
                    // reorder or pages are appended.
                    builder.SetKey(RowKey(row));
                    builder.CloseComponent();
                }

                if (rows.Count < _total)
                {
                    builder.OpenElement(92, "div");
                    builder.AddAttribute(93, "class", "ml-more");
                    builder.OpenElement(94, "button");
                    builder.AddAttribute(95, "class", "pctl");
                    builder.AddAttribute(96, "type", "button");
                    builder.AddAttribute(97, "disabled", _loadingMore);
                    builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowMoreAsync));
                    builder.AddContent(99, "Show more");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "ml-foot");
            // The count is shown only with a loaded list that did not fail, so it never
            // contradicts the state shown above it.
            if (_rows is not null && _listFailure is null)
            {
                builder.OpenElement(102, "span");
                builder.OpenElement(103, "b");
                builder.AddContent(104, MailWords.Foot(_total, Searching));
                builder.CloseElement();
                builder.AddMarkupContent(105, " · ");
                builder.AddContent(106, "newest activity first");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // The open thread or send
            builder.OpenElement(107, "section");
            builder.AddAttribute(108, "class", "ml-pane ml-thread");
            builder.AddAttribute(109, "aria-label", _openId is null && _openSendId is not null ? "The threads sent together" : "The open thread");

            if (_openId is { } threadId)
            {
                builder.OpenComponent<MailThreadPane>(110);
                builder.AddComponentParameter(111, "ThreadId", threadId);
                builder.AddComponentParameter(112, "OnChanged", EventCallback.Factory.Create(this, OnPaneChanged));
                builder.AddComponentParameter(113, "OnGone", EventCallback.Factory.Create(this, OnPaneGone));
                builder.AddComponentParameter(114, "OnAddPeople", EventCallback.Factory.Create<MailThreadDto>(this, OpenPeopleDrawer));
                builder.AddComponentParameter(115, "OnLeave", EventCallback.Factory.Create<MailThreadDto>(this, OpenLeaveQuestion));
                builder.AddComponentParameter(116, "OnEnded", EventCallback.Factory.Create<(MailThreadDto, MailTakenBackDto)>(this, OnEnded));
                builder.AddComponentParameter(117, "OnBack", EventCallback.Factory.Create(this, BackToList));
                builder.AddComponentParameter(118, "OnRead", EventCallback.Factory.Create<MailThreadDto>(this, OnThreadRead));
                builder.AddComponentParameter(119, "OnOpenSend", EventCallback.Factory.Create<int>(this, OpenSend));
                builder.AddComponentParameter(120, "OnSendTakenBack", EventCallback.Factory.Create<(MailTakenBackDto, MailDrafts.Returned)>(this, OnSendTakenBack));
                builder.AddComponentParameter(121, "OnOpenThread", EventCallback.Factory.Create<int>(this, OpenLinked));
                builder.AddComponentParameter(122, "TakesKeyboard", _fromPress);
                builder.AddComponentReferenceCapture(123, pane => _pane = (MailThreadPane)pane);
                builder.CloseComponent();
            }
            else if (_openSendId is { } sendId)
            {
                builder.OpenComponent<MailSendPane>(124);
                builder.AddComponentParameter(125, "SendId", sendId);
                builder.AddComponentParameter(126, "OnChanged", EventCallback.Factory.Create(this, OnPaneChanged));
                builder.AddComponentParameter(127, "OnGone", EventCallback.Factory.Create(this, OnSendGone));
                builder.AddComponentParameter(128, "OnOpenCopy", EventCallback.Factory.Create<int>(this, OpenCopy));
                builder.AddComponentParameter(129, "OnTakenBack", EventCallback.Factory.Create<(MailTakenBackDto, MailDrafts.Returned)>(this, OnSendTakenBack));
                builder.AddComponentParameter(130, "OnOpenThread", EventCallback.Factory.Create<int>(this, OpenLinked));
                builder.AddComponentParameter(131, "OnBack", EventCallback.Factory.Create(this, BackToList));
                builder.AddComponentParameter(132, "ReturnTo", _backFrom);
                builder.AddComponentParameter(133, "AtBox", _atBox);
                builder.AddComponentReferenceCapture(134, pane => _sendPane = (MailSendPane)pane);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(135, "div");
                builder.AddAttribute(136, "class", "ml-quiet");
                builder.OpenElement(137, "span");
                builder.AddContent(138, "Choose a thread to read it.");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // The drawer is built only while switched on, so a change of mode cannot leave it over a
        // closed page.
        if (_peopleFor is { } peopleFor && !Off)
        {
            builder.OpenComponent<MailAddPeopleDrawer>(139);
            builder.AddComponentParameter(140, "Thread", peopleFor);
            builder.AddComponentParameter(141, "OnClose", EventCallback.Factory.Create(this, () => { _peopleFor = null; }));
            builder.AddComponentParameter(142, "OnDone", EventCallback.Factory.Create<MailThreadDto>(this, PeopleJoined));
            builder.CloseComponent();
        }

        builder.OpenComponent<DsConfirm>(143);
        builder.AddComponentParameter(144, "Open", _leaving is not null);
        builder.AddComponentParameter(145, "Title", "Leave this thread?");
        builder.AddComponentParameter(146, "Body", _leaving?.YouAreTheClient == true
            ? "You will not be able to read it again, and nobody can add you back. The others will see that you left."
            : "You will not be able to read it again unless someone on it adds you back. The others will see that you left.");
        builder.AddComponentParameter(147, "ConfirmLabel", "Leave");
        builder.AddComponentParameter(148, "CancelLabel", "Stay");
        builder.AddComponentParameter(149, "ConfirmDisabled", _leaveBusy);
        builder.AddComponentParameter(150, "OnConfirm", EventCallback.Factory.Create(this, LeaveAsync));
        builder.AddComponentParameter(151, "OnCancel", EventCallback.Factory.Create(this, CloseLeaveQuestion));
        builder.AddAttribute(152, "ChildContent", (RenderFragment)(note =>
        {
            if (_leaveFailure is not { } leaveFailure) return;

            note.OpenElement(153, "p");
            note.AddAttribute(154, "class", "dnote");
            note.AddAttribute(155, "data-tone", "bad");
            note.AddAttribute(156, "role", "alert");
            note.AddContent(157, leaveFailure);
            note.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registered once; the registration is disposed with the page.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // Two shapes of the address: a thread, and a send named in the query. Each opens only when it changes.
        if (Id != _routeId)
        {
            _routeId = Id;
            if (Id is { } id) Open(id);
        }

        if (SendQuery != _routeSend)
        {
            _routeSend = SendQuery;
            if (SendQuery is { } sendId) OpenSend(sendId);
        }

        // The first load waits until viewing as a person has ended; OnViewAsChanged then resets
        // _started.
        if (_started || Closed) return;
        _started = true;
        // Whether this person is a client decides the About wording and must be known before the
        // header first shows it.
        _youAreAClient = await MailReader.IsClientAsync(Api);
        await LoadAsync(quiet: false);
    }

    /// <summary>
    /// Each event handler added in OnInitialized is removed here, or the shared services would keep
    /// calling into a disposed page.
    /// </summary>
    public void Dispose()
    {
        Unread.Changed -= OnUnreadChanged;
        ViewAs.Changed -= OnViewAsChanged;
        Alerts.Opened -= OnAlertOpened;

        _hearing?.Dispose();
        _freshnessSource?.Dispose();
        // Cancelling the pending search wait stops a load starting after the page is gone.
        _typing?.Cancel();
        _typing?.Dispose();
    }

    /// <summary>One GetMailList call for the counts, the rows, and the total, so the header can never say
    /// one thing while the list says another. quiet = keep the rows on screen and fetch again.</summary>
    private async Task LoadAsync(bool quiet)
    {
        if (Off) return;

        // Every load, quiet or not, bumps the counter, so a Show more or an older load still
        // awaiting its answer will see it changed and drop that answer.
        var load = ++_loads;
        // Only a loud load blanks the list to show the loading state; a quiet one leaves the rows
        // in place until the answer lands.
        if (!quiet) { _rows = null; _listFailure = null; }

        try
        {
            // Asked back for what is already on screen, so a refresh keeps every row that was showing.
            var take = Math.Clamp(_rows?.Count ?? PageSize, PageSize, 100);

            var list = await Api.GetMailListAsync(new MailListRequest { View = _view, Search = _search.Trim(), Skip = 0, Take = take, GathersSends = true });
            if (load != _loads) return;

            _rows = list.Rows;
            _total = list.Total;
            _counts = list.Counts;
            _listFailure = null;
            _freshnessSource?.Loaded();

            // The unread count elsewhere takes this answer rather than asking again.
            Unread.Set(list.Counts.Unread);
        }
        catch (ApiException e) when (e.StatusCode == HttpStatusCode.Forbidden)
        {
            // Switched off for them: say so rather than saying the server is gone.
            _notSwitchedOn = true;
            _openId = _openSendId = null;
            StartPanel.Close();
            _peopleFor = _leaving = null;
            Unread.Clear();
        }
        catch (Exception e)
        {
            if (load != _loads) return;

            // A read that is refreshed quietly and fails quietly leaves the rows that are already there.
            if (!quiet || _rows is null) _listFailure = e.ToUserMessage();
        }
    }

    /// <summary>Appends the next page. It is a button the person presses rather than something that happens to
    /// them; going away and back asks again from the top.</summary>
    private async Task ShowMoreAsync()
    {
        if (_loadingMore || _rows is not { } rows) return;

        _loadingMore = true;
        // Takes the counter without bumping it, so a full reload started meanwhile wins and this
        // page is discarded.
        var load = _loads;

        try
        {
            var list = await Api.GetMailListAsync(new MailListRequest { View = _view, Search = _search.Trim(), Skip = rows.Count, Take = PageSize, GathersSends = true });
            if (load != _loads) return;

            // Skip is what the server paged by, so new threads at the top can push rows already shown onto
            // this page: each row is kept once.
            var have = rows.Select(RowKey).ToHashSet();
            // HashSet.Add returns false for a key already present, so the filter keeps each new
            // row once and also drops repeats within the new page itself.
            rows.AddRange(list.Rows.Where(r => have.Add(RowKey(r))));
            // The total is taken from the newer answer while the counts stay as the last full load
            // left them.
            _total = list.Total;
        }
        catch (Exception e)
        {
            // A failed Show more shows the failure in place of the list, as long as no newer load
            // has begun.
            if (load == _loads) _listFailure = e.ToUserMessage();
        }
        finally
        {
            _loadingMore = false;
        }
    }

    private async Task PickView(string view)
    {
        if (view == _view) return;
        _view = view;
        await LoadAsync(quiet: false);
    }

    private async Task SearchAsync(ChangeEventArgs e)
    {
        _search = e.Value?.ToString() ?? "";
        // Each keystroke cancels the previous wait, so only the last keystroke after 300 ms of
        // quiet reaches the server.
        _typing?.Cancel();
        _typing?.Dispose();
        _typing = new CancellationTokenSource();
        var token = _typing.Token;

        // Not on every keystroke: a round trip each letter is a blank list flashed fifty times.
        try { await Task.Delay(300, token); }
        catch (OperationCanceledException) { return; }

        // Searching keeps the rows on screen once they have loaded, so the list does not blank
        // while typing.
        await LoadAsync(quiet: _rows is not null);
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync(quiet: _rows is not null);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The unread count moved elsewhere: reload the list quietly, and refresh the open pane so it
    /// shows what came in.</summary>
    private void OnUnreadChanged()
    {
        _ = InvokeAsync(async () =>
        {
            // Nothing to do before the list has loaded, or when the count already matches it.
            if (Off || !_started || Unread.Count is not { } count || count == _counts?.Unread) return;

            await LoadAsync(quiet: true);

            // The open thread reads again only when its row is unread.
            if (_openId is { } open)
            {
                // A send's row is matched by _openSendId, which OnThreadRead sets when the open
                // thread belongs to a send not for this person; otherwise by thread number.
                if (_pane is { } pane
                    && _rows?.FirstOrDefault(r => r.Send is { } send ? send.SendId == _openSendId : r.Id == open) is { Unread: true })
                    await pane.RefreshQuietlyAsync();
            }

            // An open send asks again for where its messages stand.
            else if (_openSendId is not null && _sendPane is { } sendPane)
                await sendPane.RefreshAsync();

            StateHasChanged();
        });
    }

    /// <summary>The mode changed underneath the list: hold none of what was showing and ask again.
    /// The open thread is closed rather than re-fetched, because what was on the right was still one person's
    /// correspondence the moment after they became someone else.</summary>
    private void OnViewAsChanged()
    {
        _ = InvokeAsync(async () =>
        {
            _rows = null;
            _counts = null;
            _total = 0;
            _openId = _openSendId = null;
            StartPanel.Close();
            _notSwitchedOn = false;
            _peopleFor = _leaving = null;

            // Coming back out again must ask again: OnParametersSetAsync alone would leave the list blank.
            _started = !Closed;

            // Loaded loudly, because every row was cleared and there is nothing to keep on screen.
            if (!Closed) await LoadAsync(quiet: false);
            StateHasChanged();
        });
    }

    /// <summary>The top notice was clicked: open the thread its address names, when it names one that is not
    /// already open.</summary>
    private void OnAlertOpened(string route)
    {
        _ = InvokeAsync(() =>
        {
            if (Off || Raldalio.Core.Mail.MailRules.ThreadOfRoute(route) is not { } id || id == _openId) return;

            Open(id);
            StateHasChanged();
        });
    }

    private void Open(int id)
    {
        _openId = id;
        _openSendId = null;
        _fromPress = false;
    }

    private void OpenSend(int sendId)
    {
        // Back from the send returns to the thread that was open, or to the list when none was.
        var from = _openId;
        _backFrom = from;
        _atBox = false;
        _openId = null;
        _openSendId = sendId;
    }

    /// <summary>
    /// Leaves _openSendId set, so the send's row stays marked while one of its copies is open.
    /// </summary>
    private void OpenCopy(int threadId)
    {
        _openId = threadId;
        _fromPress = true;
    }

    /// <summary>Another thread the link named, opened unless it is the one already open.</summary>
    private void OpenLinked(int threadId)
    {
        if (threadId != _openId)
        {
            _openId = threadId;
            _fromPress = true;
        }
    }

    private void OpenRow(MailThreadRowDto row)
    {
        if (row.Send is { } send) OpenSend(send.SendId);
        else Open(row.Id);
    }

    /// <summary>A send's own row and a lone thread can have the same number, so the key says which of the two
    /// this is, and two rows are never the same row.</summary>
    private static (int? SendId, int ThreadId) RowKey(MailThreadRowDto row) =>
        row.Send is { } send ? (send.SendId, 0) : (null, row.Id);

    private bool IsOpen(MailThreadRowDto row) => row.Send is { } send ? send.SendId == _openSendId : row.Id == _openId;

    private void BackToList() { _openId = _openSendId = null; }

    private Task OnPaneChanged() => LoadAsync(quiet: true);

    /// <summary>The open thread has been read: when it came as part of a send that is not for this person,
    /// that send is noted so its row in the list reads as open.</summary>
    private void OnThreadRead(MailThreadDto thread)
    {
        // Only the thread still open is noted, so a late report from a thread already left changes
        // nothing.
        if (thread.Id == _openId)
            _openSendId = thread.Send is { YouAreFor: false } send ? send.SendId : null;
    }

    /// <summary>The open thread is gone: close the pane and reload the list.</summary>
    private async Task OnPaneGone()
    {
        _openId = null;
        await LoadAsync(quiet: true);
    }

    /// <summary>The open send is gone: close the pane and reload the list.</summary>
    private async Task OnSendGone()
    {
        _openSendId = null;
        await LoadAsync(quiet: true);
    }

    /// <summary>A message was taken back. When it went back to a draft, the start panel opens and whatever is
    /// gone closes. Otherwise its send is opened, shown as taken back, with no thread for Back to lead to.</summary>
    private async Task OnSendTakenBack((MailTakenBackDto Taken, MailDrafts.Returned Went) taken)
    {
        if (taken.Went == MailDrafts.Returned.StartAThread)
        {
            StartPanel.Open();

            // Only what the server reports gone is closed; a surviving send or thread stays open
            // behind the start panel.
            if (taken.Taken.SendGone) _openSendId = null;
            if (taken.Taken.SendGone || taken.Taken.ThreadGone) _openId = null;
        }
        else if (taken.Taken.SendId is { } sendId)
        {
            OpenSend(sendId);
            // Shown as taken back, Back leads to the list rather than to a thread.
            _backFrom = null;
            _atBox = true;
        }

        await LoadAsync(quiet: true);
    }

    private void OpenNew() => StartPanel.Open();

    /// <summary>Something went out from here: the list returns to all threads with no search, so the new one
    /// is there to find, and it is the thing open.</summary>
    private Task StartedHereAsync(MailSentDto sent) => InvokeAsync(async () =>
    {
        await OnStarted(sent);
        StateHasChanged();
    });

    private async Task OnStarted(MailSentDto sent)
    {
        // The view and search are reset before loading so the new thread or send is in the list
        // that comes back.
        _view = "all";
        _search = "";

        // To the send, or to the thread it began.
        if (sent.SendId is { } sendId) OpenSend(sendId);
        else Open(sent.ThreadId);

        // Quiet, so the rows stay on screen while the new thread is fetched.
        await LoadAsync(quiet: true);
    }

    /// <summary>The thread was ended: its text comes back as a new draft to the others who were on it, the
    /// thread is no longer open, and the start panel opens.</summary>
    private async Task OnEnded((MailThreadDto Ended, MailTakenBackDto Taken) ended)
    {
        // Everyone on the thread but this person is carried into the new draft, with the same
        // subject and the text taken back.
        Drafts.StartFrom(
            ended.Ended.People.Where(p => !p.IsYou).Select(p => new MailPersonPickDto
            {
                UserId = p.UserId, Name = p.Name, FirstName = p.FirstName, Position = p.Position
            }),
            ended.Ended.Subject, ended.Item2);

        _openId = _openSendId = null;
        StartPanel.Open();
        await LoadAsync(quiet: true);
    }

    private void OpenPeopleDrawer(MailThreadDto thread) => _peopleFor = thread;

    /// <summary>People were added: the pane shows the thread as it now is, and the list reloads.</summary>
    private async Task PeopleJoined(MailThreadDto after)
    {
        _peopleFor = null;
        _pane?.Show(after);
        await LoadAsync(quiet: true);
    }

    private void OpenLeaveQuestion(MailThreadDto thread)
    {
        _leaveFailure = null;
        _leaving = thread;
    }

    /// <summary>
    /// While a leave is in flight the question cannot be dismissed, so its outcome stays visible.
    /// </summary>
    private void CloseLeaveQuestion() { if (!_leaveBusy) _leaving = null; }

    private async Task LeaveAsync()
    {
        if (_leaveBusy || _leaving is not { } thread) return;

        _leaveBusy = true;
        _leaveFailure = null;

        try
        {
            await Api.LeaveMailThreadAsync(thread.Id);
            // The unsent draft for that thread is dropped here and removed on the server without
            // waiting; a failure there does not keep the person on the thread.
            _ = MailDrafts.RemoveUnsentAsync(Api, Drafts.DropUnsent(thread.Id));

            _leaving = null;
            // The pane closes only if it still shows the thread that was left.
            if (_openId == thread.Id) _openId = null;
            await LoadAsync(quiet: true);
        }
        catch (Exception e)
        {
            // Reaching here means the leave call or what followed it threw, so the question stays
            // open with the reason.
            _leaveFailure = "You are still on the thread. " + e.ToClause();
        }
        finally
        {
            _leaveBusy = false;
        }
    }

    /// <summary>
    /// Only viewing as a specific person hides threads; other view-as modes still show the person's
    /// own.
    /// </summary>
    private bool Closed => ViewAs.IsActive && ViewAs.Mode == ViewAsMode.Person;
    private bool Off => Closed || _notSwitchedOn;
    private bool Searching => _search.Trim().Length > 0;

    /// <summary>What the page is about, with the client's wording for a client, followed by the key to the marks
    /// on a thread.</summary>
    private RenderFragment? AboutPoints => Off ? null : builder =>
    {
        foreach (var (lead, text) in _youAreAClient ? MailWords.ClientAbout : MailWords.About)
        {
            builder.OpenElement(158, "p");
            builder.AddAttribute(159, "class", "dnote");
            builder.OpenElement(160, "b");
            builder.AddAttribute(161, "class", "ds-about-h");
            builder.AddContent(162, lead);
            builder.CloseElement();
            builder.AddContent(163, text);
            builder.CloseElement();
        }

        builder.OpenElement(164, "p");
        builder.AddAttribute(165, "class", "dnote");
        builder.OpenElement(166, "b");
        builder.AddAttribute(167, "class", "ds-about-h");
        builder.AddContent(168, "The marks on a thread");
        builder.CloseElement();
        builder.AddContent(169, "A line runs down a thread through a circle with the initials of whoever wrote each message.");
        builder.CloseElement();

        builder.OpenElement(170, "ul");
        builder.AddAttribute(171, "class", "ml-key");
        foreach (var (key, lead, text) in MailWords.Marks)
        {
            builder.OpenElement(172, "li");
            builder.OpenComponent<MailMark>(173);
            builder.AddComponentParameter(174, "Key", key);
            builder.CloseComponent();
            builder.OpenElement(175, "span");
            builder.OpenElement(176, "b");
            builder.AddContent(177, lead);
            builder.CloseElement();
            builder.AddContent(178, text);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private IReadOnlyList<DsSegmentScope.Segment> Views =>
        [
            new("all", "All", _counts?.All),
            new("unread", "Unread", _counts?.Unread),
            new("asks", "Asks you for a reply", _counts?.AsksYou),
            new("asked", "You asked for a reply", _counts?.YouAsked),
            new("away", "Put away", _counts?.Away),
        ];
}
