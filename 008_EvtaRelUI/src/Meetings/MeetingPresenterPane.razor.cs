/*
 * Drives the host's desk for a meeting as a hand-built Blazor render tree in three columns: the
 * room's screen and how to reach it, the current step with its controls and the programme, and the
 * floor questions, answer counts and table standings. Programme controls go through RunAsync,
 * which sets _busy, posts an action to the meetings API, replaces _desk with the state it returns
 * and stamps _readAt. ReadAsync fetches the desk on first load, on freshness callbacks, on each
 * live-feed change and on the beat of TickAsync. _readAt lets the question clock count down
 * locally between reads. Disposal cancels the one token that stops both the timer loop and the
 * feed.
 */
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// Runs the meeting from a desk: the screen as the room sees it, Next,
/// Back, Pause, Skip, Show item, and the counts and the standings as the
/// answers come in. Opening the room and ending the meeting are on this
/// page too.
/// </summary>
public class MeetingPresenterPane : ComponentBase, IAsyncDisposable
{
    /// <summary>The meeting being run.</summary>
    [Parameter, EditorRequired]
    public MeetingDetailDto Meeting { get; set; } = default!;

    /// <summary>The room was opened, ended or closed, so reload the list and the meeting.</summary>
    [Parameter]
    public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Used only to write the screen address to the browser clipboard in CopyAsync.
    /// </summary>
    [Inject]
    private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// Its BaseUrl is where the live feed connects once the room is live.
    /// </summary>
    [Inject]
    private ApiEndpoint Endpoint { get; set; } = default!;

    /// <summary>
    /// CanPopOut both greys out the Open the presenter button and guards OpenPresenter itself.
    /// </summary>
    [Inject]
    private IRecordPopout Popout { get; set; } = default!;

    /// <summary>
    /// Passed to every meetings API call on this page, whether it reads the desk, runs an action,
    /// saves minutes or hands Next over.
    /// </summary>
    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Null until the first read succeeds. While it stays null the page shows either the loading
    /// state or the load error. After that, a failed read keeps the last good desk on screen.
    /// </summary>
    private MeetingDeskStateDto? _desk;

    /// <summary>Who Next has been handed to, if anybody.</summary>
    private int? _handedTo;
    /// <summary>
    /// Set only when the first read fails and there is no desk to show. It drives the Try again
    /// view, and a later successful read clears it.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Error text from an action, a minutes save or a failed copy. It is shown under the controls
    /// in the middle column and is cleared when the next action starts.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// True while an action call is in flight. It disables every control that would send another
    /// one, so two presses cannot overlap.
    /// </summary>
    private bool _busy;

    /// <summary>Whether the confirmation to end the meeting is up.</summary>
    private bool _ending;
    /// <summary>
    /// Whether the confirmation to close the room is up, which puts the
    /// meeting back to before it was opened rather than over. After a
    /// test, not during a real one.
    /// </summary>
    private bool _closing;
    /// <summary>
    /// Guards ListenAsync so the feed is started and its Changed handler added at most once for the
    /// life of the page.
    /// </summary>
    private bool _listening;
    /// <summary>
    /// 0 or 1, swapped with Interlocked in ReadAsync. A read that starts while another is running
    /// returns at once instead of fetching twice.
    /// </summary>
    private int _reading;
    /// <summary>
    /// When _desk was last fetched. The question clock takes the time passed since this stamp off
    /// the screen state's seconds left, so it can count down between reads.
    /// </summary>
    private DateTime _readAt = DateTime.Now;
    /// <summary>
    /// Returned by the cascading FreshnessTracker when the reread callback is registered. It is
    /// told Loaded after each good read and is disposed with the page.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    private readonly MeetingLiveFeed _feed = new();
    /// <summary>
    /// Cancelled in DisposeAsync. Its token ends the TickAsync loop and is handed to the live feed
    /// when that starts.
    /// </summary>
    private readonly CancellationTokenSource _gone = new();

    /// <summary>
    /// Picks one of three states: loading while there is no desk and no error, the error with a
    /// retry when only the error is set, or the three columns once a desk is held. Sequence numbers
    /// are fixed per call site, as the renderer's diff needs, and repeating them inside loops is
    /// allowed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-desk");
        // A desk that loaded once is kept even if a later read sets an error, so the error view
        // appears only before the first success.
        if (_desk is null && _failure is null)
        {
            builder.OpenComponent<DsStateLoading>(2);
            builder.AddComponentParameter(3, "Label", "Reading the room");
            builder.CloseComponent();
        }
        else if (_failure is { } failure && _desk is null)
        {
            builder.OpenComponent<DsStateInlineError>(4);
            builder.AddComponentParameter(5, "Title", "The desk did not load");
            builder.AddComponentParameter(6, "Message", failure);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(8, "button");
                retry.AddAttribute(9, "class", "pctl");
                retry.AddAttribute(10, "type", "button");
                // Retry calls ReadAsync directly. The Interlocked guard there stops it from
                // overlapping a timer-driven read.
                retry.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReadAsync));
                retry.AddContent(12, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_desk is { } desk)
        {
            var screen = desk.Screen;
            RenderLeft(builder, desk, screen);
            RenderMiddle(builder, desk, screen);
            RenderRight(builder, desk, screen);
        }
        builder.CloseElement();
        // The confirm dialogs sit outside the desk div and are rendered in every state. Their Open
        // flags decide whether they show.
        builder.AddMarkupContent(313, "\n\n");
        RenderConfirms(builder);
    }

    /// <summary>
    /// Left column: a compact copy of the room's screen, the room code and the feed status, then
    /// either the opening help or the ways to put the screen on a projector.
    /// </summary>
    private void RenderLeft(RenderTreeBuilder builder, MeetingDeskStateDto desk, MeetingScreenStateDto screen)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "mt-desk-left");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "mt-preview");
        builder.AddAttribute(17, "aria-label", "What the room sees");
        builder.OpenComponent<MeetingStage>(18);
        builder.AddComponentParameter(19, "State", screen);
        // The stage gets _readAt so its own countdown starts from the same moment as the desk's
        // clock.
        builder.AddComponentParameter(20, "ReadAt", _readAt);
        builder.AddComponentParameter(21, "Compact", true);
        builder.AddComponentParameter(22, "JoinAddress", desk.JoinAddress);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "mt-desk-room");
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "mt-desk-code");
        builder.AddMarkupContent(28, "<span>Room code</span>");
        builder.OpenElement(29, "b");
        builder.AddAttribute(30, "class", "mt-mono");
        builder.AddContent(31, screen.RoomCodeShown);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\n");
        builder.OpenElement(33, "span");
        builder.AddAttribute(34, "class", "mt-live");
        // A null attribute value leaves data-on off the element entirely, so the style can key on
        // the attribute simply being there.
        builder.AddAttribute(35, "data-on", _feed.Connected ? "1" : null);
        builder.AddContent(36, _feed.Connected ? "Live" : "Checking every few seconds");
        builder.CloseElement();
        builder.CloseElement();

        // A scheduled meeting offers only Open the room. Once it has been opened, in any later
        // status, the presenter and address actions replace it.
        if (screen.Status == MeetingStatus.Scheduled)
        {
            builder.OpenComponent<DsAbout>(37);
            builder.AddComponentParameter(38, "Kicker", "Before you start");
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(about =>
                about.AddMarkupContent(40, "<p>Open the room when people arrive. The code goes on the screen, staff press <b>Join the meeting</b> on their phone, and the lobby shows who is in. Nothing on the programme runs until you press Next.</p>")));
            builder.CloseComponent();
            builder.AddMarkupContent(41, "\n");
            builder.OpenComponent<DsButtonPrimary>(42);
            builder.AddComponentParameter(43, "Label", "Open the room");
            builder.AddComponentParameter(44, "Busy", _busy);
            builder.AddComponentParameter(45, "Disabled", _busy);
            builder.AddComponentParameter(46, "FullWidth", true);
            // "open" is one of the actions RunAsync follows with OnChanged and ListenAsync, so the
            // parent rereads and the feed starts once the returned desk is live.
            builder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create(this, () => RunAsync("open")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "mt-acts");
            builder.OpenComponent<DsButtonPrimary>(50);
            builder.AddComponentParameter(51, "Label", "Open the presenter");
            builder.AddComponentParameter(52, "Disabled", !Popout.CanPopOut);
            builder.AddComponentParameter(53, "Title", "The screen in its own window: drag it to the projector and press F");
            builder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create(this, OpenPresenter));
            builder.CloseComponent();
            builder.AddMarkupContent(55, "\n");
            builder.OpenComponent<DsButtonControl>(56);
            builder.AddComponentParameter(57, "Label", "Copy the screen address");
            builder.AddComponentParameter(58, "Title", desk.ScreenAddress);
            // The address is taken from the desk being rendered. If the copy fails, CopyAsync
            // shows the address in the error text instead.
            builder.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create(this, () => CopyAsync(desk.ScreenAddress)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(60, "\n");

            builder.OpenElement(61, "p");
            builder.AddAttribute(62, "class", "dhint");
            builder.AddContent(63, "A projector PC without Raldalio opens ");
            builder.OpenElement(64, "span");
            builder.AddAttribute(65, "class", "mt-mono");
            builder.AddContent(66, desk.ScreenAddress);
            builder.CloseElement();
            builder.AddContent(67, ". Guests join at ");
            builder.OpenElement(68, "span");
            builder.AddAttribute(69, "class", "mt-mono");
            builder.AddContent(70, desk.JoinAddress);
            builder.CloseElement();
            builder.AddContent(71, ".");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Middle column. The current step, notes, hand-off, minutes and controls appear only once the
    /// room has been opened. The programme list is always there.
    /// </summary>
    private void RenderMiddle(RenderTreeBuilder builder, MeetingDeskStateDto desk, MeetingScreenStateDto screen)
    {
        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "mt-desk-mid");
        if (screen.Status != MeetingStatus.Scheduled)
        {
            RenderNow(builder, screen);
            RenderNotes(builder, desk, screen);
            RenderHand(builder, screen);
            RenderMinutes(builder, screen);
            RenderControls(builder, screen);
            // Action errors appear here, under the controls. Load errors have their own view in
            // BuildRenderTree.
            if (_problem is { } problem)
            {
                builder.OpenComponent<DsStateInlineError>(211);
                builder.AddComponentParameter(212, "Title", "That did not work");
                builder.AddComponentParameter(213, "Message", problem);
                builder.CloseComponent();
            }
        }

        builder.OpenElement(214, "div");
        builder.AddAttribute(215, "class", "mt-card");
        builder.AddMarkupContent(216, "<h3>Programme</h3>\n");
        builder.OpenElement(217, "ol");
        builder.AddAttribute(218, "class", "mt-items mt-items-desk");
        // Pairs each item with its zero-based position, so the list can number items from 1. The
        // third item shows 3.
        foreach (var (item, index) in desk.Items.Select((it, i) => (it, i)))
        {
            builder.OpenElement(219, "li");
            // Marks the row whose Id matches the item now on the screen. When nothing is shown,
            // screen.Item is null and no row is marked.
            builder.AddAttribute(220, "data-on", screen.Item?.Id == item.Id ? "1" : null);
            builder.AddAttribute(221, "data-done", item.EndedAt is not null ? "1" : null);
            builder.OpenElement(222, "button");
            builder.AddAttribute(223, "type", "button");
            builder.AddAttribute(224, "class", "mt-item");
            // A false bool drops the disabled attribute. Items can be jumped to only while the
            // meeting is Live and no call is in flight.
            builder.AddAttribute(225, "disabled", screen.Status != MeetingStatus.Live || _busy);
            builder.AddAttribute(226, "title", "Show this item now");
            builder.AddAttribute(227, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowItemAsync(item.Id)));
            builder.OpenElement(228, "span");
            builder.AddAttribute(229, "class", "mt-item-n");
            builder.AddContent(230, index + 1);
            builder.CloseElement();
            builder.AddMarkupContent(231, "\n");
            builder.OpenElement(232, "span");
            builder.AddAttribute(233, "class", "mt-item-t");
            builder.OpenElement(234, "b");
            builder.AddContent(235, item.Title);
            builder.CloseElement();
            builder.OpenElement(236, "span");
            builder.AddContent(237, MeetingsCentreRules.ItemKindWord(item.Kind));
            builder.AddMarkupContent(238, " · ");
            builder.AddContent(239, MeetingsCentreRules.GameLine(item));
            // Ended wins over started, so an item with both stamps reads "done". An item with
            // neither gets no suffix.
            builder.AddContent(240, item.EndedAt is not null ? " · done" : item.StartedAt is not null ? " · on now" : "");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The current step: the word for the phase, the question text or else the item title, and the
    /// clocks or tallies for that phase.
    /// </summary>
    private void RenderNow(RenderTreeBuilder builder, MeetingScreenStateDto screen)
    {
        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "mt-now");
        builder.OpenElement(76, "span");
        builder.AddAttribute(77, "class", "mt-now-k");
        builder.AddContent(78, MeetingsCentreRules.NowWord(screen));
        builder.CloseElement();
        if (screen.Question is { } question)
        {
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "mt-now-t");
            builder.AddContent(81, question.Text);
            builder.CloseElement();
        }
        else if (screen.Item is { } shown)
        {
            builder.OpenElement(82, "span");
            builder.AddAttribute(83, "class", "mt-now-t");
            builder.AddContent(84, shown.Title);
            builder.CloseElement();
        }
        // The build line shows only in the Item phase and only when it has text. The pattern binds
        // the words to build and skips the span when they are null or empty.
        if (screen.Phase == MeetingPhase.Item
            && MeetingsCentreRules.BuildWords(screen) is { Length: > 0 } build)
        {
            builder.OpenElement(85, "span");
            builder.AddAttribute(86, "class", "mt-now-clock");
            builder.AddContent(87, build);
            builder.CloseElement();
        }
        if (screen.Phase == MeetingPhase.Item && screen.Item?.Kind == MeetingItemKind.Goal)
        {
            builder.OpenElement(88, "span");
            builder.AddAttribute(89, "class", "mt-now-clock");
            builder.AddContent(90, MeetingsCentreRules.ReachedWords(screen));
            builder.CloseElement();
        }
        if (screen.Phase == MeetingPhase.Question)
        {
            // Paused takes precedence over Closed. Otherwise the remaining seconds are rounded up,
            // so 4.2 seconds left shows "5 s" and nothing shows zero while time is still left.
            var clock = screen.Paused ? "Paused"
                : screen.Closed ? "Time is up"
                : $"{Math.Ceiling(MeetingsCentreRules.SecondsLeft(screen, DateTime.Now, _readAt)):0} s";
            builder.OpenElement(91, "span");
            builder.AddAttribute(92, "class", "mt-now-clock");
            builder.AddContent(93, clock);
            builder.AddMarkupContent(94, " · ");
            builder.AddContent(95, screen.AnsweredCount);
            builder.AddContent(96, " of ");
            builder.AddContent(97, screen.JoinedCount);
            builder.AddContent(98, " answered");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Static because it reads only its arguments. Notes are skipped when empty or null, and in the
    /// lobby and on the podium.
    /// </summary>
    private static void RenderNotes(RenderTreeBuilder builder, MeetingDeskStateDto desk, MeetingScreenStateDto screen)
    {
        if (desk.Notes is not { Length: > 0 } notes
            || screen.Phase is MeetingPhase.Lobby or MeetingPhase.Podium)
            return;
        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "class", "mt-notes");
        builder.AddAttribute(101, "aria-label", "Your notes");
        builder.AddMarkupContent(102, "<span class=\"mt-now-k\">Your notes</span>\n");
        builder.OpenElement(103, "p");
        builder.AddContent(104, notes);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Who owns the item on the screen, and the link that hands Next to
    /// them or takes it back.
    /// </summary>
    private void RenderHand(RenderTreeBuilder builder, MeetingScreenStateDto screen)
    {
        // Shown only while Live with an item on the screen. The owner comes from the Meeting
        // parameter's item list, not the desk, and an item without both an owner id and a name
        // shows nothing.
        if (screen.Status != MeetingStatus.Live || screen.Item is not { } onItem)
            return;
        if (Meeting.Items.FirstOrDefault(i => i.Id == onItem.Id) is not { OwnerUserId: int owner, OwnerName: { } ownerName })
            return;
        // _handedTo is local. It is set after a successful HandAsync and reset from
        // Meeting.NextHandedTo each time parameters are set.
        var handed = _handedTo == owner;
        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "mt-desk-hand");
        builder.OpenElement(107, "span");
        builder.AddAttribute(108, "class", "mt-cap");
        builder.AddContent(109, handed ? ownerName + " has Next for their item." : "This is " + ownerName + "'s item.");
        builder.CloseElement();
        if (handed)
        {
            builder.OpenElement(110, "button");
            builder.AddAttribute(111, "type", "button");
            builder.AddAttribute(112, "class", "ds-lnk");
            builder.AddAttribute(113, "disabled", _busy);
            builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandAsync(null)));
            builder.AddContent(115, "Take Next back");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(116, "button");
            builder.AddAttribute(117, "type", "button");
            builder.AddAttribute(118, "class", "ds-lnk");
            builder.AddAttribute(119, "disabled", _busy);
            builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandAsync(owner)));
            builder.AddContent(121, "Hand Next to ");
            builder.AddContent(122, ownerName);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Minutes for the item on the screen, shown only when the meeting allows minutes and has them
    /// on. The fields bind to the Meeting parameter's copy of the item, which MinutesAsync updates
    /// after each save.
    /// </summary>
    private void RenderMinutes(RenderTreeBuilder builder, MeetingScreenStateDto screen)
    {
        if (!Meeting.MayMinute || !Meeting.MinutesOn || screen.Item is not { } minItem)
            return;
        if (Meeting.Items.FirstOrDefault(i => i.Id == minItem.Id) is not { } mi)
            return;
        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "mt-desk-min");
        builder.AddAttribute(125, "aria-label", "Minutes for the item on the screen");
        builder.OpenElement(126, "span");
        builder.AddAttribute(127, "class", "mt-now-k");
        builder.AddMarkupContent(128, "Minutes · ");
        builder.AddContent(129, mi.Title);
        builder.CloseElement();
        builder.AddMarkupContent(130, "\n");

        builder.OpenElement(131, "textarea");
        builder.AddAttribute(132, "rows", "2");
        builder.AddAttribute(133, "maxlength", "2000");
        builder.AddAttribute(134, "aria-label", "Discussed");
        builder.AddAttribute(135, "placeholder", "Discussed");
        builder.AddAttribute(136, "value", mi.Discussion);
        // onchange fires when the field loses focus after an edit. The other field's current value
        // is sent along, so saving the discussion does not blank the decision.
        builder.AddAttribute(137, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => MinutesAsync(mi, e.Value?.ToString(), mi.Decision)));
        builder.CloseElement();
        builder.AddMarkupContent(138, "\n");
        builder.OpenComponent<DsGrammar>(139);
        builder.AddComponentParameter(140, "Value", mi.Discussion);
        builder.AddComponentParameter(141, "Label", "What was discussed");
        builder.CloseComponent();
        builder.AddMarkupContent(142, "\n");

        builder.OpenElement(143, "textarea");
        builder.AddAttribute(144, "rows", "2");
        builder.AddAttribute(145, "maxlength", "2000");
        builder.AddAttribute(146, "aria-label", "Decided");
        builder.AddAttribute(147, "placeholder", "Decided");
        builder.AddAttribute(148, "value", mi.Decision);
        builder.AddAttribute(149, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => MinutesAsync(mi, mi.Discussion, e.Value?.ToString())));
        builder.CloseElement();
        builder.AddMarkupContent(150, "\n");
        builder.OpenComponent<DsGrammar>(151);
        builder.AddComponentParameter(152, "Value", mi.Decision);
        builder.AddComponentParameter(153, "Label", "What was decided");
        builder.CloseComponent();
        builder.AddMarkupContent(154, "\n");
        builder.AddMarkupContent(155, "<span class=\"mt-cap\">Actions, and every item's minutes, are on the Minutes tab.</span>");
        builder.CloseElement();
    }

    private void RenderControls(RenderTreeBuilder builder, MeetingScreenStateDto screen)
    {
        // Any status that is neither Live nor Scheduled reaches here, because RenderMiddle skips
        // the whole block for Scheduled. Only the ended note is shown.
        if (screen.Status != MeetingStatus.Live)
        {
            builder.AddMarkupContent(210, "<p class=\"mt-ended\">This meeting has ended. Its Results tab has the standings, the refresher list and who was there.</p>");
            return;
        }

        builder.OpenComponent<DsButtonPrimary>(156);
        builder.AddComponentParameter(157, "Label", MeetingsCentreRules.NextLabel(screen));
        builder.AddComponentParameter(158, "Busy", _busy);
        // Next is off at the podium, and in the lobby when the programme has no items, because
        // there is nothing to step to.
        builder.AddComponentParameter(159, "Disabled", _busy || screen.Phase == MeetingPhase.Podium
            || (screen.Phase == MeetingPhase.Lobby && screen.ItemCount == 0));
        builder.AddComponentParameter(160, "FullWidth", true);
        builder.AddComponentParameter(161, "Size", "band");
        builder.AddComponentParameter(162, "OnClick", EventCallback.Factory.Create(this, () => RunAsync("next")));
        builder.CloseComponent();
        builder.AddMarkupContent(163, "\n");

        builder.OpenElement(164, "div");
        builder.AddAttribute(165, "class", "mt-ctl");
        builder.OpenComponent<DsButtonControl>(166);
        builder.AddComponentParameter(167, "Label", "Back");
        builder.AddComponentParameter(168, "Disabled", _busy || screen.Phase == MeetingPhase.Lobby);
        builder.AddComponentParameter(169, "OnClick", EventCallback.Factory.Create(this, () => RunAsync("back")));
        builder.CloseComponent();

        // Pause, More time and Skip make sense only while a question's clock can still run, so a
        // closed question hides them.
        if (screen.Phase == MeetingPhase.Question && !screen.Closed)
        {
            builder.OpenComponent<DsButtonControl>(170);
            builder.AddComponentParameter(171, "Label", screen.Paused ? "Resume" : "Pause");
            builder.AddComponentParameter(172, "Disabled", _busy);
            builder.AddComponentParameter(173, "OnClick", EventCallback.Factory.Create(this, () => RunAsync(screen.Paused ? "resume" : "pause")));
            builder.CloseComponent();
            builder.AddMarkupContent(174, "\n");
            builder.OpenComponent<DsButtonControl>(175);
            builder.AddComponentParameter(176, "Label", "More time");
            builder.AddComponentParameter(177, "Title", "Ten more seconds for everyone");
            builder.AddComponentParameter(178, "Disabled", _busy);
            builder.AddComponentParameter(179, "OnClick", EventCallback.Factory.Create(this, () => RunAsync("more-time")));
            builder.CloseComponent();
            builder.AddMarkupContent(180, "\n");
            builder.OpenComponent<DsButtonControl>(181);
            builder.AddComponentParameter(182, "Label", "Skip");
            builder.AddComponentParameter(183, "Title", "Drop this question, nobody scores");
            builder.AddComponentParameter(184, "Disabled", _busy);
            builder.AddComponentParameter(185, "OnClick", EventCallback.Factory.Create(this, () => RunAsync("skip")));
            builder.CloseComponent();
        }

        // The is-pattern binds before &&, so this reads: question or reveal, and closed. The extra
        // button is skipped when Next already leads to the scores, so the same step never appears
        // on two buttons.
        if (screen.Phase is MeetingPhase.Question or MeetingPhase.Reveal && screen.Closed
            && MeetingsCentreRules.NextLabel(screen) != "The scores")
        {
            builder.OpenComponent<DsButtonControl>(186);
            builder.AddComponentParameter(187, "Label", "The scores");
            builder.AddComponentParameter(188, "Disabled", _busy);
            builder.AddComponentParameter(189, "OnClick", EventCallback.Factory.Create(this, () => RunAsync("scores")));
            builder.CloseComponent();
        }

        if (screen.Phase is not (MeetingPhase.Lobby or MeetingPhase.Podium))
        {
            builder.OpenComponent<DsButtonControl>(190);
            builder.AddComponentParameter(191, "Label", "Back to the lobby");
            builder.AddComponentParameter(192, "Disabled", _busy);
            builder.AddComponentParameter(193, "OnClick", EventCallback.Factory.Create(this, () => RunAsync("lobby")));
            builder.CloseComponent();
        }

        builder.OpenComponent<DsButtonControl>(194);
        builder.AddComponentParameter(195, "Label", "The podium");
        builder.AddComponentParameter(196, "Title", "Straight to the final standings");
        builder.AddComponentParameter(197, "Disabled", _busy || screen.Phase == MeetingPhase.Podium);
        builder.AddComponentParameter(198, "OnClick", EventCallback.Factory.Create(this, () => RunAsync("podium")));
        builder.CloseComponent();
        builder.AddMarkupContent(199, "\n<span class=\"mt-sp\"></span>\n");

        builder.OpenComponent<DsButtonControl>(200);
        builder.AddComponentParameter(201, "Label", "Close the room");
        builder.AddComponentParameter(202, "Title", "After a test: back to before the room was opened");
        builder.AddComponentParameter(203, "Disabled", _busy);
        // Close and End only raise their confirm dialogs here. The actions run from RenderConfirms
        // once confirmed.
        builder.AddComponentParameter(204, "OnClick", EventCallback.Factory.Create(this, () => { _closing = true; }));
        builder.CloseComponent();
        builder.AddMarkupContent(205, "\n");
        builder.OpenComponent<DsButtonControl>(206);
        builder.AddComponentParameter(207, "Label", "End the meeting");
        builder.AddComponentParameter(208, "Disabled", _busy);
        builder.AddComponentParameter(209, "OnClick", EventCallback.Factory.Create(this, () => { _ending = true; }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Right column: floor questions when there are any, who is in and who leads, live answer
    /// counts during a choice question, and table standings.
    /// </summary>
    private void RenderRight(RenderTreeBuilder builder, MeetingDeskStateDto desk, MeetingScreenStateDto screen)
    {
        builder.OpenElement(241, "div");
        builder.AddAttribute(242, "class", "mt-desk-right");

        if (desk.Asks.Count > 0)
        {
            builder.OpenElement(243, "div");
            builder.AddAttribute(244, "class", "mt-card");
            builder.OpenElement(245, "div");
            builder.AddAttribute(246, "class", "mt-card-head");
            builder.AddMarkupContent(247, "<h3>From the floor</h3>");
            builder.OpenElement(248, "span");
            builder.AddAttribute(249, "class", "mt-card-sub");
            builder.AddContent(250, desk.OpenAskCount > 0 ? $"{desk.OpenAskCount} to take" : "all taken");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(251, "\n");
            builder.OpenElement(252, "ol");
            builder.AddAttribute(253, "class", "mt-asks");
            foreach (var ask in desk.Asks)
            {
                builder.OpenElement(254, "li");
                builder.AddAttribute(255, "data-taken", ask.Taken ? "1" : null);
                builder.OpenElement(256, "span");
                builder.AddAttribute(257, "class", "mt-ask-t");
                builder.AddContent(258, ask.Text);
                builder.CloseElement();
                builder.AddMarkupContent(259, "\n");
                builder.OpenElement(260, "span");
                builder.AddAttribute(261, "class", "mt-ask-w");
                builder.AddContent(262, ask.Who);
                // The table part is added only when the ask has one, giving "Name · 4" or just
                // "Name".
                builder.AddContent(263, ask.Table is { } table ? " · " + table : "");
                builder.AddMarkupContent(264, " · ");
                // Uses the current culture's designators, lowered. Under an English culture, 2:05
                // in the afternoon reads "2:05pm".
                builder.AddContent(265, ask.AskedAt.ToString("h:mmtt").ToLowerInvariant());
                builder.CloseElement();
                builder.AddMarkupContent(266, "\n");
                builder.OpenElement(267, "button");
                builder.AddAttribute(268, "type", "button");
                builder.AddAttribute(269, "class", "pctl mt-ask-take");
                builder.AddAttribute(270, "disabled", _busy);
                builder.AddAttribute(271, "title", ask.Taken ? "Put it back among the open questions" : "Answered");
                // The same call serves both directions. The button text and title follow
                // ask.Taken, and the returned desk replaces the local one.
                builder.AddAttribute(272, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TakeAskAsync(ask.Id)));
                builder.AddContent(273, ask.Taken ? "Taken" : "Took it");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(274, "div");
        builder.AddAttribute(275, "class", "mt-card");
        builder.AddMarkupContent(276, "<h3>In the room</h3>\n");
        builder.OpenElement(277, "dl");
        builder.AddAttribute(278, "class", "mt-facts mt-facts-tight");
        builder.AddMarkupContent(279, "<dt>Joined</dt>");
        builder.OpenElement(280, "dd");
        builder.AddContent(281, screen.JoinedCount);
        // With an invited count known this reads "12 of 20". Without one it reads just the joined
        // count.
        builder.AddContent(282, screen.InvitedCount is int invited ? $" of {invited}" : "");
        builder.CloseElement();
        if (desk.NotJoinedCount > 0)
        {
            builder.AddMarkupContent(283, "<dt>Not yet</dt>");
            builder.OpenElement(284, "dd");
            builder.AddContent(285, desk.NotJoinedCount);
            builder.CloseElement();
        }
        if (desk.Leader is { } leader)
        {
            builder.AddMarkupContent(286, "<dt>Leading</dt>");
            builder.OpenElement(287, "dd");
            builder.AddContent(288, leader);
            // The margin is shown only when it is above zero, formatted with group separators, as
            // in ", by 1,200".
            builder.AddContent(289, desk.Lead is int lead && lead > 0 ? $", by {lead:N0}" : "");
            builder.CloseElement();
        }
        builder.CloseElement();

        // Counts are shown only while a question with fixed options is up. Free-text answers have
        // no options to count.
        if (screen.Phase == MeetingPhase.Question
            && screen.Question is { } question && question.Kind != MeetingQuestionKind.FreeText)
        {
            builder.AddMarkupContent(290, "<p class=\"dhint\">Answers so far, which the room does not see:</p>\n");
            builder.OpenElement(291, "ol");
            builder.AddAttribute(292, "class", "mt-counts");
            for (var option = 0; option < question.Options.Count; option++)
            {
                // The count list can be shorter than the options. Missing entries count as 0.
                var count = option < desk.CountByOption.Count ? desk.CountByOption[option] : 0;
                // Each bar's width is that option's share of the answers so far. With 3 of 7
                // answers it is 42.857, written "43" by the invariant format. With no answers
                // every bar is 0 instead of a division by zero.
                var share = screen.AnsweredCount > 0 ? 100d * count / screen.AnsweredCount : 0d;
                builder.OpenElement(293, "li");
                builder.OpenElement(294, "span");
                builder.AddAttribute(295, "class", "mt-opt-l");
                builder.AddContent(296, MeetingsCentreRules.Letter(option));
                builder.CloseElement();
                builder.OpenElement(297, "span");
                builder.AddAttribute(298, "class", "mt-opt-bar");
                builder.OpenElement(299, "i");
                builder.AddAttribute(300, "style", "width:" + share.ToString("0", CultureInfo.InvariantCulture) + "%");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(301, "b");
                builder.AddContent(302, count);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (screen.Tables.Count > 0)
        {
            builder.OpenElement(303, "ol");
            builder.AddAttribute(304, "class", "mt-tally");
            // Highest score first, with ties in table-number order. Scores 30 at table 4, 30 at
            // table 2 and 20 at table 1 list as table 2, table 4, table 1.
            foreach (var table in screen.Tables.OrderByDescending(t => t.Score).ThenBy(t => t.Number))
            {
                builder.OpenElement(305, "li");
                builder.OpenElement(306, "span");
                builder.AddContent(307, MeetingStage.TableWord(table));
                builder.CloseElement();
                builder.OpenElement(308, "span");
                builder.AddAttribute(309, "class", "mt-tally-j");
                builder.AddContent(310, table.JoinedCount);
                builder.CloseElement();
                builder.OpenElement(311, "b");
                builder.AddContent(312, table.Score.ToString("N0"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Both dialogs are always in the tree, and the _ending and _closing flags open them. Cancel
    /// clears the flag, and confirm calls EndAsync or CloseAsync, which clear it before the action
    /// runs.
    /// </summary>
    private void RenderConfirms(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsConfirm>(314);
        builder.AddComponentParameter(315, "Open", _ending);
        builder.AddComponentParameter(316, "Title", "End the meeting?");
        builder.AddComponentParameter(317, "ConfirmLabel", "End it");
        builder.AddComponentParameter(318, "Body", "The phones say it has ended and the room closes. The results stay. A meeting that has ended cannot be opened again, and a Meeting shift whose person did not scan in is marked as not gone ahead. After a test, use Close the room instead.");
        builder.AddComponentParameter(319, "OnConfirm", EventCallback.Factory.Create(this, EndAsync));
        builder.AddComponentParameter(320, "OnCancel", EventCallback.Factory.Create(this, () => { _ending = false; }));
        builder.CloseComponent();
        builder.AddMarkupContent(321, "\n");
        builder.OpenComponent<DsConfirm>(322);
        builder.AddComponentParameter(323, "Open", _closing);
        builder.AddComponentParameter(324, "Title", "Close the room and start again?");
        builder.AddComponentParameter(325, "ConfirmLabel", "Close the room");
        builder.AddComponentParameter(326, "Danger", true);
        // The close wording depends on how many people have joined, so it is rebuilt each render.
        builder.AddComponentParameter(327, "Body", CloseWords);
        builder.AddComponentParameter(328, "OnConfirm", EventCallback.Factory.Create(this, CloseAsync));
        builder.AddComponentParameter(329, "OnCancel", EventCallback.Factory.Create(this, () => { _closing = false; }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs on every parameter update, so a fresh Meeting from the parent overwrites any hand-off
    /// made locally since the last update.
    /// </summary>
    protected override void OnParametersSet()
    {
        _handedTo = Meeting.NextHandedTo;
    }

    /// <summary>
    /// Hand Next for the item to its owner, or back to the host.
    /// </summary>
    private async Task HandAsync(int? to)
    {
        _busy = true;
        _problem = null;
        try
        {
            // _handedTo changes only after the call succeeds. On failure the link keeps its old
            // state and the error shows under the controls.
            await MeetingsProperApi.HandMeetingNextAsync(Api, Meeting.Id, to);
            _handedTo = to;
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Not guarded by _busy, so a save can run beside another action. The item's fields are updated
    /// only after the API accepts the cleaned values.
    /// </summary>
    private async Task MinutesAsync(MeetingItemDto item, string? discussion, string? decision)
    {
        try
        {
            await MeetingsProperApi.SaveMeetingMinutesAsync(Api, Meeting.Id, item.Id,
                Clean(discussion), Clean(decision));
            item.Discussion = Clean(discussion);
            item.Decision = Clean(decision);
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Turns blank or whitespace-only text into null and trims the rest. "  agreed  " becomes
    /// "agreed", and "   " becomes null.
    /// </summary>
    internal static string? Clean(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// What closing the room does, said for how many have joined.
    /// </summary>
    private string CloseWords
    {
        get
        {
            // Reads the count from the held desk, or 0 before it loads. 0 picks the plain reset
            // wording, 1 the singular, and 5 gives "The 5 people who have joined".
            var joined = _desk?.Screen.JoinedCount ?? 0;
            return joined switch
            {
                0 => "The meeting goes back to before the room was opened: the programme starts from the top and the room takes no code until you open it again. The programme, the people it is for and the roster are not changed.",
                1 => "The 1 person who has joined is taken out, and their scans, answers and questions for the host are cleared. The meeting goes back to before the room was opened. Do this after a test, never during the real meeting.",
                _ => $"The {joined} people who have joined are taken out, and their scans, answers and questions for the host are cleared. The meeting goes back to before the room was opened. Do this after a test, never during the real meeting.",
            };
        }
    }

    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // Registers only once. The callback rereads and then re-renders through InvokeAsync,
        // because it may run outside the renderer's dispatcher.
        if (_freshnessSource is null)
            _freshnessSource = Freshness?.Register(async () =>
            {
                await ReadAsync();
                await InvokeAsync(StateHasChanged);
            });
        // The first read is awaited, so the loading view gives way to the desk or the error before
        // the timer starts.
        await ReadAsync();
        // One timer for the whole page, started once.
        _ = TickAsync();
    }

    private async Task ReadAsync()
    {
        // Exchange writes 1 and returns the old value. A 1 means another read is running, so this
        // call returns without fetching or rendering.
        if (Interlocked.Exchange(ref _reading, 1) == 1) return;
        try
        {
            // On success the desk and its read time are replaced together, so the local clock
            // counts from the state just fetched.
            _desk = await MeetingsApi.GetMeetingDeskAsync(Api, Meeting.Id);
            _readAt = DateTime.Now;
            _failure = null;
            _freshnessSource?.Loaded();
            // Starts the live feed the first time a read finds the room Live. Later reads skip it.
            await ListenAsync();
        }
        catch (Exception ex)
        {
            // A failed reread keeps the last good desk and shows no error. Only a failure before
            // anything has loaded switches to the error view.
            if (_desk is null) _failure = ex.ToUserMessage();
        }
        finally
        {
            // Released in finally so a thrown read cannot leave the guard set and block every
            // later read.
            Interlocked.Exchange(ref _reading, 0);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Once the room is live, listens for its changes and reads the desk
    /// again on each.
    /// </summary>
    private Task ListenAsync()
    {
        // Starts only once and only for a Live room, because the feed is keyed by the room code,
        // which the room carries only once opened.
        if (!_listening && _desk?.Screen is { Status: MeetingStatus.Live } live)
        {
            _listening = true;
            // Each change notice queues a full desk read on the dispatcher. The version it carries
            // is not used.
            _feed.Changed += version => _ = InvokeAsync(ReadAsync);
            return _feed.StartAsync(Endpoint.BaseUrl, live.RoomCode, _gone.Token);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Counts a running question's clock down between reads, and reads
    /// the room again on a slow beat, or every second once the clock has
    /// run out.
    /// </summary>
    private async Task TickAsync()
    {
        // Counts 250 ms beats. The read interval and the one-per-second overdue check are both
        // measured in beats.
        var beat = 0;
        try
        {
            while (!_gone.IsCancellationRequested)
            {
                await Task.Delay(250, _gone.Token);
                beat++;
                // The clock counts only for an open, unpaused question. Otherwise beats between
                // reads render nothing.
                var counting = _desk?.Screen is { Phase: MeetingPhase.Question, Closed: false } l
                    && !l.Paused;
                // With the feed connected, changes arrive on their own, so the slow read comes
                // every 40 beats (10 s). Without it, every 12 beats (3 s).
                var every = _feed.Connected ? 40 : 12;
                // Once the local clock reaches zero, the room is reread every 4th beat (once a
                // second) until the read state shows the question closed.
                var overdue = counting && _desk is not null
                    && MeetingsCentreRules.SecondsLeft(_desk.Screen, DateTime.Now, _readAt) <= 0
                    && beat % 4 == 0;
                // A due read renders through ReadAsync. A counting beat that is not due only
                // re-renders, to move the clock.
                if (beat % every == 0 || overdue)
                    await InvokeAsync(ReadAsync);
                else if (counting)
                    await InvokeAsync(StateHasChanged);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Posts one named action, with an item id for show-item, and takes the returned desk as the
    /// new state. The event callback that invoked it re-renders when it completes.
    /// </summary>
    private async Task RunAsync(string action, int? itemId = null)
    {
        _busy = true;
        _problem = null;
        try
        {
            var desk = await MeetingsApi.RunMeetingAsync(Api, Meeting.Id, action, itemId);
            _desk = desk;
            _readAt = DateTime.Now;
            switch (action)
            {
                // These three change the meeting's status, so the parent is told to reload the
                // list and the meeting. The other actions change only the room's screen.
                case "open":
                case "end":
                case "close":
                    // The room's state has changed, so the list and this
                    // page need rereading.
                    await OnChanged.InvokeAsync();
                    break;
            }
            // After open, the returned desk is Live, so this is where listening starts without
            // waiting for the next read.
            await ListenAsync();
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    private Task ShowItemAsync(int itemId) => RunAsync("show-item", itemId);

    private async Task TakeAskAsync(int askId)
    {
        _busy = true;
        _problem = null;
        try
        {
            _desk = await MeetingsApi.TakeMeetingAskAsync(Api, Meeting.Id, askId);
            _readAt = DateTime.Now;
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// The flag is cleared first, so the dialog closes while the action runs and stays closed if it
    /// fails. The error then shows under the controls.
    /// </summary>
    private async Task CloseAsync()
    {
        _closing = false;
        await RunAsync("close");
    }

    private async Task EndAsync()
    {
        _ending = false;
        await RunAsync("end");
    }

    /// <summary>
    /// Opens the screen in its own window.
    /// </summary>
    private void OpenPresenter()
    {
        // Checked here as well as on the button, since the method can be reached however its
        // callback is raised.
        if (!Popout.CanPopOut) return;
        Popout.OpenPage(MeetingsCentreRules.ScreenRoute(Meeting.Id),
            Meeting.Title + " · screen");
    }

    private async Task CopyAsync(string text)
    {
        try
        {
            // Calls the browser Clipboard API through JS interop. Any result it returns is
            // discarded.
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", text);
        }
        catch (Exception ex) when (ex is JSException or InvalidOperationException or JSDisconnectedException)
        {
            _problem = "The address could not be copied. It is " + text;
        }
    }

    /// <summary>
    /// The freshness source is disposed first so it can no longer queue reads. Cancelling _gone
    /// then ends the timer loop before the feed is disposed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _freshnessSource?.Dispose();
        _gone.Cancel();
        await _feed.DisposeAsync();
    }
}
