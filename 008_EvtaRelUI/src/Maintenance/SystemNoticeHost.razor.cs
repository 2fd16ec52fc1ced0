/*
 * Picks, on each render, the one notice this instance draws, from the maintenance monitor's latest
 * notice held in a field and from state read straight off the injected session lock, held-work,
 * outage and planned-outage services. An instance with Lockout set draws only the lock window. Any
 * other instance draws the outage band and then the first that applies of: the countdown, the
 * session lock band, the held-work band, the maintenance band, the returned-session band, the
 * held-work notice, or else the slow-server band. The monitor pushes notices through NoticeChanged
 * and the other services raise Changed, and each handler redraws through InvokeAsync. Every
 * subscription made in OnInitialized is removed in Dispose, and the buttons call back into the
 * monitor, the lock monitor or the shell's OnSignOut.
 */
using System;
using System.Threading.Tasks;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Session;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Maintenance;

/// <summary>
/// The system says when it will be back, and when you could not carry on.
///
/// One host draws the notices. These are the planned outage's band, a countdown before
/// maintenance starts, and a window over the screen once the system is locked. Below those come
/// the session's bands, the held work, the maintenance band and the slow server's band. Only one
/// of them shows at a time.
/// </summary>
public class SystemNoticeHost : ComponentBase, IDisposable
{
    /// <summary>
    /// The monitor's latest notice, or null when there is none. It is read in OnInitialized,
    /// replaced only by OnNoticeChanged, and its Kind and IsBand decide which branch
    /// BuildRenderTree takes.
    /// </summary>
    private SystemNotice? _notice;
    /// <summary>
    /// Opened by BandAction for any notice that is not BackUp. It is closed by the scrim, by the
    /// Close button, or when a new notice is null, a countdown or a lock.
    /// </summary>
    private bool _detailOpen;
    /// <summary>
    /// True only while RecheckAsync awaits the monitor. It disables the lock window's button and
    /// swaps its label to "Checking…".
    /// </summary>
    private bool _rechecking;
    /// <summary>
    /// Starts at the moment the component is created, so the lock window shows a time before any
    /// recheck has run.
    /// </summary>
    private DateTime _lastChecked = DateTime.Now;

    /// <summary>
    /// Ends the session where it stands. This is the shell's own sign-out, not a second one.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback OnSignOut { get; set; }

    /// <summary>
    /// True for the host that draws only the lockout window. The other hosts draw the outage
    /// band, the countdown and the bands, and they draw nothing while the system is locked.
    /// </summary>
    [Parameter]
    public bool Lockout { get; set; }

    /// <summary>While the planned outage steps the lockout aside, a locked notice gives way to
    /// the other notices.</summary>
    private bool PlannedNow => Planned.StepsLockoutAside;

    /// <summary>
    /// Hour without a leading zero, minutes, then the culture's AM/PM designator, lowercased. Under
    /// a culture whose designators are AM and PM, 14:05 becomes "2:05pm".
    /// </summary>
    private string LastCheckedClock => _lastChecked.ToString("h:mmtt").ToLowerInvariant();

    /// <summary>Whether Drafts keeps part-written work on this computer. If Drafts cannot say,
    /// the answer is no.</summary>
    private bool HoldingWork
    {
        get
        {
            // Evaluated on every render, not cached. Any exception counts as no, so the windows
            // fall back to the wording that promises nothing about Drafts.
            try { return Drafts.KeepsWork(); }
            catch { return false; }
        }
    }

    /// <summary>
    /// Planned, Outage, Held and Lock are read during rendering; their Changed events only trigger
    /// a redraw, so the render always sees their current state.
    /// </summary>
    [Inject] private PlannedOutage Planned { get; set; } = default!;
    [Inject] private OutageBanner Outage { get; set; } = default!;
    [Inject] private HeldWorkWatch Held { get; set; } = default!;
    [Inject] private IDraftInventory Drafts { get; set; } = default!;
    [Inject] private SessionLockMonitor Lock { get; set; } = default!;
    [Inject] private MaintenanceMonitor Monitor { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A Locked notice counts only while the planned outage is not stepping the lockout aside.
        // With PlannedNow true, a Locked notice falls through to the later checks like any other
        // notice.
        var locked = _notice is { Kind: SystemNoticeKind.Locked } && !PlannedNow;

        // The outage band sits above the notices below it and stays away while the lockout is up.
        if (!Lockout && !locked && Outage.Sentence is not null)
        {
            // Each frame carries a fixed sequence number that Blazor uses to match frames between
            // renders. Numbers are unique within each method, and reusing one at another position
            // would confuse that diff.
            builder.OpenComponent<OutageBand>(0);
            builder.CloseComponent();
        }

        if (locked)
        {
            // While locked, a non-Lockout instance returns here having drawn nothing at all, and
            // the outage band is skipped too.
            if (Lockout) LockWindow(builder, _notice!);
            return;
        }
        // With no active lock, the Lockout instance stays empty; everything below belongs to the
        // other hosts.
        if (Lockout) return;

        // The countdown outranks every band, so nothing else shows while maintenance is about to
        // start.
        if (_notice is { Kind: SystemNoticeKind.Countdown } countdown)
        {
            CountdownWindow(builder, countdown);
            return;
        }

        // The session lock's band outranks the bands below it.
        if (Lock.Band is { } look)
        {
            // SessionBandMarkup returns a RenderFragment, and AddContent renders it in place as a
            // nested fragment.
            builder.AddContent(1, SessionBandMarkup(look));
            return;
        }

        // The held work's band.
        if (Held.BandSentence is { } heldSentence)
        {
            builder.OpenComponent<HeldWorkBand>(2);
            builder.AddComponentParameter(3, "Sentence", heldSentence);
            builder.CloseComponent();
            return;
        }

        // Reached only when neither the session lock band nor the held-work band applies. Any
        // notice marked as a band lands here, whatever its Kind.
        if (_notice is { IsBand: true } band)
        {
            NoticeBand(builder, band);
            return;
        }

        // The session's returned band.
        if (Lock.Returned is { } returned)
        {
            builder.AddContent(4, SessionBandMarkup(returned));
            return;
        }

        // The held work's sentence.
        if (Held.Notice is { } heldNotice)
        {
            builder.OpenComponent<HeldWorkNotice>(5);
            builder.AddComponentParameter(6, "Sentence", heldNotice);
            builder.CloseComponent();
            return;
        }

        // The slow server's band, with the environment strip inside it.
        builder.OpenComponent<SlowServerBand>(7);
        // The cast turns the method group into the RenderFragment delegate that SlowServerBand's
        // ChildContent expects.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)EnvironmentStrip);
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it reads no state of this host.
    /// </summary>
    private static void EnvironmentStrip(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EnvironmentBand>(0);
        builder.CloseComponent();
    }

    /// <summary>The window over the screen while the system is down for maintenance.</summary>
    private void LockWindow(RenderTreeBuilder builder, SystemNotice locked)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "mx-lock");
        builder.AddAttribute(12, "role", "alertdialog");
        builder.AddAttribute(13, "aria-modal", "true");
        builder.AddAttribute(14, "aria-labelledby", "mx-lock-title");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "mx-lock-card");
        // AddMarkupContent inserts raw HTML, used here only for fixed text. The notice's own
        // strings go through AddContent, which renders them as text.
        builder.AddMarkupContent(17, """<h2 class="mx-lock-title" id="mx-lock-title">Raldalio is down for maintenance</h2>""");
        builder.OpenElement(18, "p");
        builder.AddAttribute(19, "class", "mx-lock-lede");
        builder.AddContent(20, locked.Lead);
        builder.AddContent(21, " ");
        builder.AddContent(22, locked.Verb);
        builder.CloseElement();

        builder.OpenElement(23, "dl");
        builder.AddAttribute(24, "class", "mx-lock-sections");
        // The Why row is drawn only when the notice gives a non-blank Detail.
        if (!string.IsNullOrWhiteSpace(locked.Detail))
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "mx-lock-section");
            builder.AddMarkupContent(27, "<dt>Why</dt>");
            builder.OpenElement(28, "dd");
            builder.AddContent(29, locked.Detail);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "mx-lock-section");
        builder.AddMarkupContent(32, "<dt>Your work</dt>");
        builder.OpenElement(33, "dd");
        // The wording depends on HoldingWork at render time. If Drafts throws, the second sentence
        // is used.
        builder.AddContent(34, HoldingWork
            ? "Anything you had part-written was kept and is in Drafts. Anything you had already saved is on the server and is unaffected."
            : "Nothing was being held on this computer when the window started. Anything you had already saved is on the server and is unaffected.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "mx-act");
        builder.OpenElement(37, "p");
        builder.AddAttribute(38, "class", "mx-act-say");
        builder.AddContent(39, "Last checked ");
        builder.AddContent(40, LastCheckedClock);
        builder.AddContent(41, ". If you need help before it is back, phone your coordinator — the mobile app keeps working offline.");
        builder.CloseElement();
        builder.OpenElement(42, "button");
        builder.AddAttribute(43, "type", "button");
        builder.AddAttribute(44, "class", "pctl");
        // Blazor omits a boolean attribute whose value is false, so the button is enabled except
        // while a recheck runs.
        builder.AddAttribute(45, "disabled", _rechecking);
        // Because the callback's receiver is this component, Blazor redraws at the handler's first
        // await, which shows "Checking…", and again once it completes, which shows the new time.
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RecheckAsync));
        builder.AddContent(47, _rechecking ? "Checking…" : "Check again");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>The count towards the start of maintenance, with the way to sign out now.</summary>
    private void CountdownWindow(RenderTreeBuilder builder, SystemNotice countdown)
    {
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "mx-count");
        builder.AddAttribute(52, "role", "alertdialog");
        builder.AddAttribute(53, "aria-modal", "true");
        builder.AddAttribute(54, "aria-labelledby", "mx-count-title");
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "mx-count-card");
        builder.OpenElement(57, "h2");
        builder.AddAttribute(58, "class", "mx-count-title");
        builder.AddAttribute(59, "id", "mx-count-title");
        builder.AddContent(60, "Maintenance starts in ");
        builder.OpenElement(61, "span");
        builder.AddAttribute(62, "class", "mx-count-clock");
        // The notice's Lead is placed right after "Maintenance starts in " in its own clock span;
        // Verb follows in the next paragraph.
        builder.AddContent(63, countdown.Lead);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(64, "p");
        builder.AddAttribute(65, "class", "mx-count-verb");
        builder.AddContent(66, countdown.Verb);
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(countdown.Detail))
        {
            builder.OpenElement(67, "p");
            builder.AddAttribute(68, "class", "mx-count-reason");
            builder.AddContent(69, countdown.Detail);
            builder.CloseElement();
        }
        builder.OpenElement(70, "p");
        builder.AddAttribute(71, "class", "mx-count-drafts");
        // Same HoldingWork rule as the lock window: a failing Drafts query selects the sentence
        // that says all unsaved typing ends with the session.
        builder.AddContent(72, HoldingWork
            ? "What you have part-written in Drafts is kept on this computer. Anything else typed and not saved ends with the session, so save what you can before the count runs out."
            : "Anything typed and not saved will end with the session. Save what you can before the count runs out.");
        builder.CloseElement();

        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "mx-act");
        builder.AddMarkupContent(75, """<p class="mx-act-say">You cannot postpone this window. Signing out now ends the session the same way.</p>""");
        builder.OpenElement(76, "button");
        builder.AddAttribute(77, "type", "button");
        builder.AddAttribute(78, "class", "pctl");
        // Leads straight to the shell's sign-out through OnSignOut. This host does no sign-out
        // work of its own.
        builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignOutNowAsync));
        builder.AddContent(80, "Sign out now");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>The maintenance band, and its detail when the band's action opened it.</summary>
    private void NoticeBand(RenderTreeBuilder builder, SystemNotice band)
    {
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "mx-band");
        // The band's enum tone becomes a data-tone string through Tone below.
        builder.AddAttribute(92, "data-tone", Tone(band.Tone));
        builder.AddAttribute(93, "role", "status");
        builder.AddMarkupContent(94, """<span class="mx-band-bar" aria-hidden="true"></span>""");
        builder.AddContent(95, " ");
        builder.OpenElement(96, "span");
        builder.AddAttribute(97, "class", "mx-band-word");
        builder.AddContent(98, band.Word);
        builder.CloseElement();
        builder.AddContent(99, " ");
        builder.OpenElement(100, "span");
        builder.AddAttribute(101, "class", "mx-band-lead");
        builder.AddContent(102, band.Lead);
        builder.CloseElement();
        builder.AddContent(103, " ");
        builder.OpenElement(104, "span");
        builder.AddAttribute(105, "class", "mx-band-verb");
        builder.AddContent(106, band.Verb);
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(band.Detail))
        {
            builder.OpenElement(107, "span");
            builder.AddAttribute(108, "class", "mx-band-detail");
            builder.AddContent(109, band.Detail);
            builder.CloseElement();
        }
        builder.AddMarkupContent(110, """<span class="mx-band-gap"></span>""");
        // The pattern matches only non-null, non-empty action text, so a band with "" or null
        // draws no button.
        if (band.ActionText is { Length: > 0 } actionText)
        {
            builder.OpenElement(111, "button");
            builder.AddAttribute(112, "type", "button");
            builder.AddAttribute(113, "class", "mx-band-action");
            // The lambda captures the band drawn in this render, so a click acts on that notice
            // even if _notice has changed since.
            builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BandAction(band)));
            builder.AddContent(115, actionText);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The detail dialog is drawn as a sibling after the band, with a scrim that closes it on
        // click.
        if (!_detailOpen) return;

        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "mx-detail-scrim");
        builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _detailOpen = false));
        builder.CloseElement();
        builder.OpenElement(119, "div");
        builder.AddAttribute(120, "class", "mx-detail");
        builder.AddAttribute(121, "role", "dialog");
        builder.AddAttribute(122, "aria-modal", "true");
        builder.AddAttribute(123, "aria-labelledby", "mx-detail-title");
        builder.OpenElement(124, "h2");
        builder.AddAttribute(125, "class", "mx-detail-title");
        builder.AddAttribute(126, "id", "mx-detail-title");
        builder.AddContent(127, band.Word);
        builder.CloseElement();
        builder.OpenElement(128, "p");
        builder.AddAttribute(129, "class", "mx-detail-body");
        builder.AddContent(130, band.Lead);
        builder.AddContent(131, " ");
        builder.AddContent(132, band.Verb);
        builder.CloseElement();
        builder.OpenElement(133, "p");
        builder.AddAttribute(134, "class", "mx-detail-reason");
        // Unlike the band, the dialog always shows a reason row, with a fixed sentence when Detail
        // is blank.
        builder.AddContent(135, string.IsNullOrWhiteSpace(band.Detail)
            ? "No reason was given for this window."
            : band.Detail);
        builder.CloseElement();
        builder.AddMarkupContent(136, """<p class="mx-detail-foot">Maintenance windows are set by Raldalio. A tenant cannot postpone, shorten or opt out of one.</p>""");
        builder.OpenElement(137, "button");
        builder.AddAttribute(138, "type", "button");
        builder.AddAttribute(139, "class", "pctl");
        builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _detailOpen = false));
        builder.AddContent(141, "Close");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>One markup for both session bands. A band without an action draws no
    /// button.</summary>
    private RenderFragment SessionBandMarkup(SessionBand b) => builder =>
    {
        builder.OpenElement(150, "div");
        builder.AddAttribute(151, "class", "mx-band");
        // Session bands pass their tone through as a string, not through the Tone mapping.
        builder.AddAttribute(152, "data-tone", b.Tone);
        builder.AddAttribute(153, "role", "status");
        // The band's AutomationName becomes its accessible name.
        builder.AddAttribute(154, "aria-label", b.AutomationName);

        builder.AddMarkupContent(155, """<span class="mx-band-bar" aria-hidden="true"></span>""");
        builder.AddContent(156, " ");
        builder.OpenElement(157, "span");
        builder.AddAttribute(158, "class", "mx-band-word");
        builder.AddContent(159, b.Word);
        builder.CloseElement();
        builder.AddContent(160, " ");
        builder.OpenElement(161, "span");
        builder.AddAttribute(162, "class", "mx-band-lead");
        builder.AddContent(163, b.Lead);
        builder.CloseElement();
        builder.AddContent(164, " ");
        builder.OpenElement(165, "span");
        builder.AddAttribute(166, "class", "mx-band-verb");
        builder.AddContent(167, b.Verb);
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(b.Detail))
        {
            builder.OpenElement(168, "span");
            builder.AddAttribute(169, "class", "mx-band-detail");
            builder.AddContent(170, b.Detail);
            builder.CloseElement();
        }
        builder.AddMarkupContent(171, """<span class="mx-band-gap"></span>""");

        // The button is drawn whenever action text is present, whether or not the band is
        // dismissible.
        if (b.ActionText is { Length: > 0 })
        {
            builder.OpenElement(172, "button");
            builder.AddAttribute(173, "type", "button");
            builder.AddAttribute(174, "class", "mx-band-action");
            builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SessionAction(b)));
            builder.AddContent(176, b.ActionText);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Only a dismissible band acts, by dismissing the returned-session state. A click on a
    /// non-dismissible band's button does nothing here.
    /// </summary>
    private void SessionAction(SessionBand b)
    {
        if (b.Dismissible) Lock.DismissReturned();
    }

    protected override void OnInitialized()
    {
        // Subscribing before Monitor.Notice is read and Start is called means every change raised
        // from then on reaches OnNoticeChanged, while the read picks up a notice that was already
        // set.
        Monitor.NoticeChanged += OnNoticeChanged;
        Lock.Changed += OnLockChanged;
        // Held, Outage and Planned reuse OnLockChanged because each needs only a redraw; their
        // state is read directly during render.
        Held.Changed += OnLockChanged;
        Outage.Changed += OnLockChanged;
        Planned.Changed += OnLockChanged;
        _notice = Monitor.Notice;
        Monitor.Start();
    }

    public void Dispose()
    {
        // Removes the same five handlers added in OnInitialized. Leaving one attached would keep
        // this host reachable from the service and redrawing after disposal.
        Monitor.NoticeChanged -= OnNoticeChanged;
        Lock.Changed -= OnLockChanged;
        Held.Changed -= OnLockChanged;
        Outage.Changed -= OnLockChanged;
        Planned.Changed -= OnLockChanged;
    }

    /// <summary>
    /// InvokeAsync moves the redraw onto the renderer's context, since the services may raise
    /// Changed from elsewhere.
    /// </summary>
    private void OnLockChanged() => InvokeAsync(StateHasChanged);

    /// <summary>A new notice replaces the old one. The detail closes when there is no notice
    /// left or when the notice turns into the countdown or the lock.</summary>
    private void OnNoticeChanged(SystemNotice? notice) => InvokeAsync(() =>
    {
        _notice = notice;
        // Closes the detail for a null notice, a countdown or a lock. A band replaced by another
        // band keeps it open, and the dialog then shows the new band's text.
        if (_detailOpen && notice?.Kind is null or SystemNoticeKind.Countdown or SystemNoticeKind.Locked)
            _detailOpen = false;
        StateHasChanged();
    });

    private void BandAction(SystemNotice band)
    {
        // A BackUp band's action dismisses the notice through the monitor. Any other kind opens
        // the detail dialog instead.
        if (band.Kind == SystemNoticeKind.BackUp)
        {
            Monitor.DismissNotice();
            return;
        }
        _detailOpen = true;
    }

    private async Task RecheckAsync()
    {
        _rechecking = true;
        // The finally re-enables the button and stamps the time even when the check throws. The
        // exception still propagates to the event callback.
        try
        {
            await Monitor.CheckNowAsync();
        }
        finally
        {
            _rechecking = false;
            // This records the time of the last attempt, whether or not the check succeeded.
            _lastChecked = DateTime.Now;
        }
    }

    private Task SignOutNowAsync() => OnSignOut.InvokeAsync();

    /// <summary>
    /// Any tone not listed, including the default value, maps to "info".
    /// </summary>
    private static string Tone(NoticeTone tone) => tone switch
    {
        NoticeTone.Success => "success",
        NoticeTone.Warning => "warning",
        NoticeTone.Error   => "error",
        _                  => "info",
    };
}
