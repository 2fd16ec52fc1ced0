/*
 * Drives a pane that cancels a whole shift or one client on it. The user's choices live in fields,
 * Ask turns them into one ApptSetOutcomeRequest, and that request goes first to the preview
 * endpoint and, on save, to the set-outcome endpoint. Each change of choice or reason goes through
 * Later, which waits 250 ms before previewing, and a sequence counter lets only the newest preview
 * land. The applied preview fills the "after the change" section and supplies the notice outcome
 * the save sends. The first parameter set seeds the choices; a later Detail instance keeps them
 * where still valid and previews again.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>
/// Cancelling a shift: a whole shift, or one of its clients.
///
/// Three doubts the page asks, each shown while it is taken:
///
///   · notice — on time or short, as the server's preview suggests it, and
///     printed as one line (<seealso cref="ShiftStageRules.NoticeLine"/>);
///   · who — the client or family, or the organisation;
///   · what happens to the time — one client out: it is given to the others,
///     the shift ends earlier, or the time is kept, not claimed.
///
/// Every change is previewed again, and a save the server calls stale hands
/// the card back to the page.
/// </summary>
public class ShiftCancelForm : ComponentBase, IDisposable
{
    /// Who asked for the cancellation; the organisation is the default.
    private static readonly DsSegment.Option[] WhoOptions =
    [
        new("Client", "The client or family"),
        new("Organisation", "The organisation"),
    ];

    /// <summary>
    /// Matters only when one client is cancelled; Ask sends ClientTime as null for a whole shift.
    /// </summary>
    private ApptClientTime _time = ApptClientTime.GoToOthers;
    /// <summary>
    /// Ids of the clients the cancelled client's time goes to. ResetGiveTo fills it with every
    /// other live client, so the give-to picker starts with all of them ticked.
    /// </summary>
    private HashSet<int> _to = [];
    private ApptCancelledBy _who = ApptCancelledBy.Organisation;
    /// <summary>
    /// Ask trims it before sending, and a blank reason keeps HoldsTyping false.
    /// </summary>
    private string _reason = "";

    /// <summary>The window's lifetime; tracking of the typed reason ends when
    /// it closes.</summary>
    [CascadingParameter]
    public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Compared by reference in OnParametersSetAsync: a new instance, even with equal content,
    /// re-checks the choices and previews again; the same instance changes nothing.
    /// </summary>
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = default!;

    /// One client's id cancels that client; null is the whole shift.
    [Parameter] public int? ClientId { get; set; }

    /// <summary>
    /// Receives the shift the save returned, or the current Detail when the response carries none.
    /// </summary>
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }

    /// The card was changed elsewhere: the page picks the flow up again.
    [Parameter] public EventCallback OnStale { get; set; }

    /// The centre's settings, passed on to the notify note.
    [Parameter] public ApptCentreDto? Centre { get; set; }

    /// The drawer's head, rendered above the form.
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// The editor tracking set up in OnInitialized reads this, so clearing _reason after a good
    /// save releases it, and a running save pauses it.
    /// </summary>
    private bool HoldsTyping => _reason.Trim().Length > 0 && !_busy;

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Null until the first preview comes back; until then the loading state shows and Notice falls
    /// back to plain notice.
    /// </summary>
    private ApptOutcomePreviewDto? _preview;
    /// <summary>
    /// Belongs to the pending delayed preview; Later cancels and replaces it, so only the last
    /// change in a burst reaches the server.
    /// </summary>
    private CancellationTokenSource? _wait;
    /// <summary>
    /// The client being cancelled, or null for the whole shift; after seeding it changes only
    /// through PickClient or KeepChoices.
    /// </summary>
    private int? _client;
    private IDisposable? _tracked;
    /// <summary>
    /// Shown as an alert in the footer; set by a failed preview or save and cleared by every Later
    /// and at the start of each save.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// _busy stops a second save and Back while a save runs; _seeded marks that the first
    /// parameters were handled.
    /// </summary>
    private bool _busy, _seeded;
    private ElementReference _foot;
    /// <summary>
    /// Created the first time a save fails, and reused after that.
    /// </summary>
    private KeyboardLanding? _landing;
    /// <summary>
    /// Counts previews started; a result applies only if its number is still the newest. With
    /// previews 3 and 4 both in flight, a late reply to 3 is dropped.
    /// </summary>
    private int _seq;
    /// <summary>
    /// The Detail instance last handled, for the reference check in OnParametersSetAsync.
    /// </summary>
    private ApptShiftDetailDto? _seen;

    /// The live clients — the radio's options and the give-to picker's, and
    /// the only ones a cancel means anything to.
    private IReadOnlyList<ApptVisitLineDto> Live =>
        Detail.Card.Clients.Where(v => !DrawerShift.NotGoing(v.Outcome)).ToList();

    /// The outcome the preview suggests; plain notice until one arrives.
    private VisitOutcome Notice => _preview?.Suggested ?? VisitOutcome.Notice;

    /// Giving the time to someone stays blocked until one is picked.
    private bool Blocked => _client is int && _time == ApptClientTime.GoToOthers && _to.Count == 0;

    /// The command names who is losing the work — a shift, until there is a
    /// name to put there.
    private string CommitWord
    {
        // Checked in order: a blocked give-to names the missing step before any name does.
        get
        {
            if (Blocked) return "Pick who gets the time";
            if (_client is not int id) return "Cancel the shift";
            // A client id not found on the card passes a null name to DrawerSearch.First.
            return "Cancel " + DrawerSearch.First(Detail.Card.Clients.FirstOrDefault(v => v.ClientId == id)?.ClientName);
        }
    }

    /// How many clients remain once the change is made — the word beside the
    /// heading above the lines.
    private string AfterCount
    {
        get
        {
            var p = _preview;
            // Empty while loading or when the preview reports a problem; that problem is shown in
            // the section instead.
            if (p == null || p.Problem != null) return "";
            // A line with no outcome counts as staying. With three lines, one of them not going,
            // this reads "2 of 3 clients".
            var left = p.Clients.Count(c => c.Outcome is not VisitOutcome o || !DrawerShift.NotGoing(o));
            return left + " of " + p.Clients.Count + " clients";
        }
    }

    /// <summary>
    /// The tracker gets a label only while HoldsTyping. Without a cascaded Lifetime the default
    /// token never fires, so tracking then lasts until Dispose.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(() => HoldsTyping
            ? _client is not null ? "Cancel one client" : "Cancel the shift"
            : null, Lifetime?.Closed ?? default);

    protected override async Task OnParametersSetAsync()
    {
        // One fresh page, one seeding. A replaced Detail is an offer of the
        // same card back: what was picked is kept while it still means
        // something, and recounted against whatever came with it.
        if (!_seeded)
        {
            _seeded = true;
            _seen = Detail;
            // ClientId is read only here; a later change to it alone is not applied, since an
            // unchanged Detail returns early below.
            _client = ClientId;
            ResetGiveTo();
            // While this await is pending the component renders with _preview null, which shows
            // the loading state.
            await PreviewNowAsync();
            return;
        }
        // The same Detail instance back again means nothing changed, so no new preview is asked
        // for.
        if (ReferenceEquals(Detail, _seen)) return;
        _seen = Detail;
        KeepChoices();
        await PreviewNowAsync();
    }

    private void KeepChoices()
    {
        var live = Live.Select(v => v.ClientId).ToList();
        // The picked client is no longer live but others are: the first live client takes its
        // place and the give-to set starts over. With live now [4, 9] and 7 picked, _client
        // becomes 4 and _to becomes {9}.
        if (_client is int c && !live.Contains(c) && live.Count > 0)
        {
            _client = live[0];
            ResetGiveTo();
            return;
        }
        // Otherwise only ids that can no longer take time are dropped: the picked client and any
        // not live. With no live clients at all this empties the set and leaves _client as it was.
        _to.RemoveWhere(id => id == _client || !live.Contains(id));
    }

    /// <summary>What the picked client's time may become, and what each choice
    /// leaves the shift as.</summary>
    private IEnumerable<(ApptClientTime, string, string)> Times(int clientId)
    {
        // Minutes of the whole card; slice is the picked client's own minutes, or 0 if not on the
        // card. A 240-minute shift with a 60-minute client shows 180 for ending earlier; Math.Max
        // keeps a longer slice from going negative.
        var span = (int)(Detail.Card.End - Detail.Card.Start).TotalMinutes;
        var slice = Detail.Card.Clients.FirstOrDefault(v => v.ClientId == clientId) is { } v
            ? (int)(v.End - v.Start).TotalMinutes
            : 0;
        // Used only in the note for keeping the time.
        var worker = Detail.Card.WorkerName ?? "The support worker";
        yield return (ApptClientTime.GoToOthers, "Give it to the others",
            "The shift stays " + BookingRules.Length(span) + ".");
        yield return (ApptClientTime.MoveForward, "End the shift earlier",
            "The shift becomes " + BookingRules.Length(Math.Max(0, span - slice)) + ".");
        yield return (ApptClientTime.Ground, "Keep the time, not claimed",
            worker + " stays " + BookingRules.Length(span) + ".");
    }

    /// Everyone who stays is ticked before anyone looks.
    private void ResetGiveTo() => _to =
        Live.Where(v => v.ClientId != _client).Select(v => v.ClientId).ToHashSet();

    private void PickClient(int id)
    {
        // Clicking the client already picked keeps the give-to ticks and sends no new preview.
        if (_client == id) return;
        _client = id;
        ResetGiveTo();
        Later();
    }

    private void PickTime(ApptClientTime time)
    {
        _time = time;
        Later();
    }

    private void PickTo(int id)
    {
        // Toggle: a tick that was there is removed, one that was not is added.
        if (!_to.Remove(id)) _to.Add(id);
        Later();
    }

    /// The picker renders the set it was given as ticked; whichever value it
    /// hands back is the one that moved.
    private void ToToggled(IReadOnlySet<string> picked)
    {
        // The picker hands back its whole set, so the one id that moved is found as the symmetric
        // difference. With _to {4, 9} and {4} handed back, "9" moved and is removed.
        var mine = _to.Select(id => id.ToString()).ToHashSet();
        var moved = picked.Except(mine).Concat(mine.Except(picked)).FirstOrDefault();
        // No difference means no toggle and no preview.
        if (moved != null) PickTo(int.Parse(moved));
    }

    private void PickWho(ApptCancelledBy who)
    {
        _who = who;
        Later();
    }

    /// <summary>
    /// Outcome is whatever the applied preview suggested, so each preview also feeds the next one.
    /// GiveTo is empty when all other live clients are ticked: with others {4, 9}, _to {4, 9} sends
    /// [] while _to {4} sends [4].
    /// </summary>
    private ApptSetOutcomeRequest Ask() => new()
    {
        Key = Detail.Card.Key,
        Version = Detail.Card.Version,
        ClientId = _client,
        Outcome = Notice,
        CancelledBy = _who,
        Reason = _reason.Trim(),
        ClientTime = _client is not null ? _time : null,
        GiveTo = _client is int
            && _time == ApptClientTime.GoToOthers
            && !_to.SetEquals(Live.Where(v => v.ClientId != _client).Select(v => v.ClientId))
            ? _to.ToList()
            : [],
    };

    /// Previews after a short pause rather than on every keystroke.
    private void Later()
    {
        // A new change hides the last error until the next preview or save reports one.
        _problem = null;
        // Cancelling the earlier wait makes its PreviewLaterAsync return without calling the
        // server.
        _wait?.Cancel();
        _wait?.Dispose();
        var wait = _wait = new CancellationTokenSource();
        // Not awaited; the handler returns at once and the preview arrives on its own.
        _ = PreviewLaterAsync(wait.Token);
    }

    private async Task PreviewLaterAsync(CancellationToken token)
    {
        // Each keystroke restarts this 250 ms wait, so typing sends one preview once it pauses.
        try { await Task.Delay(250, token); } catch (TaskCanceledException) { return; }
        // Runs on the renderer's context; StateHasChanged is needed because the result arrives
        // after the event handler's own render.
        await InvokeAsync(async () => { await PreviewNowAsync(); StateHasChanged(); });
    }

    private async Task PreviewNowAsync()
    {
        var seq = ++_seq;
        try
        {
            // A thrown call leaves the last good preview in place and shows the error only if this
            // is still the newest request.
            var preview = await Api.PreviewVisitOutcomeAsync(Ask());
            if (seq == _seq) _preview = preview;
        }
        catch (Exception ex) { if (seq == _seq) _problem = ex.ToUserMessage(); }
    }

    private async Task SaveAsync()
    {
        // Blocked matches the disabled save button; _busy covers clicks that reach the handler
        // while aria-disabled.
        if (Blocked || _busy) return;
        _busy = true;
        _problem = null;
        try
        {
            // The same request as the last preview, including its suggested outcome.
            var saved = await Api.SetVisitOutcomeAsync(Ask());
            if (saved.Problem is { } problem)
            {
                _problem = problem;
                // A stale card hands control back to the page; the problem stays shown here as
                // well.
                if (DetailWrites.IsStale(problem)) await OnStale.InvokeAsync();
            }
            else
            {
                // Clearing the reason ends HoldsTyping, so the editor tracker stops holding the
                // window.
                _reason = "";
                await OnChanged.InvokeAsync(saved.Shift ?? Detail);
            }
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally
        {
            _busy = false;
            // After any failure the landing is armed with the save and back buttons, and the next
            // render carries it out against the footer.
            if (_problem != null) (_landing ??= new(Js)).On(".dsave", ".dcancel");
        }
    }

    /// <summary>
    /// Back does nothing while a save runs.
    /// </summary>
    private Task BackAsync() => _busy ? Task.CompletedTask : OnBack.InvokeAsync();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only when a failed save armed the landing; _foot is captured by then.
        if (_landing is { Waiting: true }) await _landing.LandAsync(_foot);
    }

    /// The pane: what the change leaves the shift as, the choices that make
    /// it, and the footer with its commands.
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals, as the renderer's diffing needs, including inside
        // loops.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dbody ash");
        builder.AddContent(2, ChildContent);

        builder.OpenElement(3, "section");
        builder.AddAttribute(4, "class", "ash-sec");
        builder.AddAttribute(5, "aria-labelledby", "ash-after");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "ash-sh");
        builder.AddMarkupContent(8, "<h3 class=\"ash-st\" id=\"ash-after\">After the change</h3>");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "ash-k");
        builder.AddContent(11, AfterCount);
        builder.CloseElement();
        builder.CloseElement();
        // A preview problem replaces the lines and pay rows, and also disables the save button.
        if (_preview?.Problem is { } problem)
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "dnote");
            builder.AddAttribute(14, "data-tone", "bad");
            builder.AddAttribute(15, "role", "status");
            builder.AddContent(16, problem);
            builder.CloseElement();
        }
        else if (_preview is { } preview)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "ash-gl");
            foreach (var line in preview.Clients)
            {
                // Lines whose outcome is not going are marked and show a dash instead of a length.
                var x = line.Outcome is { } o && DrawerShift.NotGoing(o);
                // The preview's own note wins; otherwise the service type from the card's matching
                // client.
                var service = line.Note ?? Detail.Card.Clients.FirstOrDefault(v => v.ClientId == line.ClientId)?.ServiceType;
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "ash-gr");
                builder.AddAttribute(21, "data-x", x ? "1" : "0");
                // Marks lines the preview moved, but never one that is not going.
                builder.AddAttribute(22, "data-on", line.Moved && !x ? "1" : "0");
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "ash-gt");
                builder.AddContent(25, SeriesRules.Span(line.Start, line.End));
                builder.CloseElement();
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "ash-gn");
                builder.OpenElement(28, "b");
                builder.AddContent(29, line.Name);
                builder.CloseElement();
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "ash-k");
                builder.AddContent(32, service);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "ash-gk");
                // Length in whole minutes from the line's own start and end.
                builder.AddContent(35, x ? "–" : BookingRules.Length((int)(line.End - line.Start).TotalMinutes));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "ash-rows");
            builder.OpenElement(38, "span");
            builder.AddMarkupContent(39, "<span class=\"ash-k\">Pay</span>");
            builder.OpenElement(40, "b");
            builder.AddContent(41, preview.Pay);
            builder.CloseElement();
            builder.CloseElement();
            // Charge and Km rows appear only when non-empty; Pay always does.
            if (preview.Charge is { Length: > 0 } charge)
            {
                builder.OpenElement(42, "span");
                builder.AddMarkupContent(43, "<span class=\"ash-k\">Charge</span>");
                builder.OpenElement(44, "b");
                builder.AddContent(45, charge);
                builder.CloseElement();
                builder.CloseElement();
            }
            if (preview.Km is { Length: > 0 } km)
            {
                builder.OpenElement(46, "span");
                builder.AddMarkupContent(47, "<span class=\"ash-k\">Km</span>");
                builder.OpenElement(48, "b");
                builder.AddContent(49, km);
                builder.CloseElement();
                builder.CloseElement();
            }
            // One row per linked note the preview returns.
            foreach (var note in preview.Linked)
            {
                builder.OpenElement(50, "span");
                builder.AddMarkupContent(51, "<span class=\"ash-k\">Linked</span>");
                builder.OpenElement(52, "b");
                builder.AddContent(53, note);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            // Shown while no preview has arrived yet.
            builder.OpenComponent<DsStateLoading>(54);
            builder.AddComponentParameter(55, "Label", "Working out the change");
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(56, "section");
        builder.AddAttribute(57, "class", "ash-sec");
        builder.AddAttribute(58, "aria-labelledby", "ash-cancel");
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "ash-sh");
        builder.OpenElement(61, "h3");
        builder.AddAttribute(62, "class", "ash-st");
        builder.AddAttribute(63, "id", "ash-cancel");
        // Fixed by whether a client was picked; this form gives no way to switch between the two
        // modes.
        builder.AddContent(64, _client is null ? "Cancel the whole shift" : "Cancel one client");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "ash-gf");
        // The client, time and give-to controls exist only when cancelling one client.
        if (_client is int picked)
        {
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "ash-fr");
            builder.AddMarkupContent(69, "<span class=\"ash-k\" id=\"ash-who-c\">Client</span>");
            builder.OpenComponent<DsSegment>(70);
            // Only live clients can be picked, matching what KeepChoices falls back to.
            builder.AddComponentParameter(71, "Options", Live.Select(v => new DsSegment.Option(v.ClientId.ToString(), v.ClientName)).ToList());
            builder.AddComponentParameter(72, "Value", picked.ToString());
            builder.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<string>(this, v => PickClient(int.Parse(v))));
            builder.AddComponentParameter(74, "Wrap", true);
            builder.AddComponentParameter(75, "LabelledBy", "ash-who-c");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "ash-fr");
            builder.AddMarkupContent(78, "<span class=\"ash-k\" id=\"ash-time\">Their time</span>");
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "ash-ops");
            builder.AddAttribute(81, "role", "radiogroup");
            builder.AddAttribute(82, "aria-labelledby", "ash-time");
            // Times yields three choices in a fixed order; the one matching _time is checked.
            foreach (var (time, label, note) in Times(picked))
            {
                var on = time == _time;
                builder.OpenElement(83, "button");
                builder.AddAttribute(84, "type", "button");
                builder.AddAttribute(85, "class", "ash-op");
                builder.AddAttribute(86, "role", "radio");
                builder.AddAttribute(87, "aria-checked", on ? "true" : "false");
                builder.AddAttribute(88, "data-on", on ? "1" : "0");
                builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickTime(time)));
                builder.OpenElement(90, "b");
                builder.AddContent(91, label);
                builder.CloseElement();
                builder.OpenElement(92, "span");
                builder.AddAttribute(93, "class", "ash-k");
                builder.AddContent(94, note);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The give-to picker shows only for giving the time to the others.
            if (_time == ApptClientTime.GoToOthers)
            {
                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "ash-fr");
                builder.AddMarkupContent(97, "<span class=\"ash-k\" id=\"ash-to\">Give to</span>");
                builder.OpenComponent<DsSegment>(98);
                builder.AddComponentParameter(99, "Multi", true);
                builder.AddComponentParameter(100, "Wrap", true);
                builder.AddComponentParameter(101, "Options", Live.Where(v => v.ClientId != picked).Select(v => new DsSegment.Option(v.ClientId.ToString(), v.ClientName)).ToList());
                // Given the current set as ticked; ToToggled works out which tick moved from the
                // set it hands back.
                builder.AddComponentParameter(102, "Values", _to.Select(id => id.ToString()).ToHashSet());
                builder.AddComponentParameter(103, "ValuesChanged", EventCallback.Factory.Create<IReadOnlySet<string>>(this, ToToggled));
                builder.AddComponentParameter(104, "LabelledBy", "ash-to");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "ash-fr");
        builder.AddMarkupContent(107, "<span class=\"ash-k\" id=\"ash-asked\">Who asked</span>");
        builder.OpenComponent<DsSegment>(108);
        builder.AddComponentParameter(109, "Options", WhoOptions);
        builder.AddComponentParameter(110, "Value", _who.ToString());
        // Option values are the enum member names, so Enum.Parse round-trips what _who.ToString()
        // shows.
        builder.AddComponentParameter(111, "ValueChanged", EventCallback.Factory.Create<string>(this, v => PickWho(Enum.Parse<ApptCancelledBy>(v))));
        builder.AddComponentParameter(112, "Wrap", true);
        builder.AddComponentParameter(113, "LabelledBy", "ash-asked");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "ash-fr");
        builder.AddMarkupContent(116, "<span class=\"ash-k\">Notice</span>");
        builder.OpenElement(117, "span");
        // Blank until a preview arrives; whether the client asked is passed on to the notice line.
        builder.AddContent(118, _preview is { } shown
            ? ShiftStageRules.NoticeLine(Notice, shown.NoticeHours, shown.BookedInside, shown.BeforeTap, _who == ApptCancelledBy.Client, shown.NoticeBy)
            : "");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(119, "label");
        builder.AddAttribute(120, "class", "ash-fr");
        builder.AddMarkupContent(121, "<span class=\"ash-k\">Reason</span>");
        builder.OpenElement(122, "input");
        builder.AddAttribute(123, "class", "ash-in");
        builder.AddAttribute(124, "maxlength", "500");
        // The hint follows who asked.
        builder.AddAttribute(125, "placeholder", DetailCancel.ReasonHint(_who == ApptCancelledBy.Client));
        builder.AddAttribute(126, "value", BindConverter.FormatValue(_reason));
        // Each keystroke updates _reason and restarts the delayed preview.
        builder.AddAttribute(127, "oninput", EventCallback.Factory.CreateBinder(this, value => { _reason = value ?? ""; Later(); }, _reason));
        // Lets the renderer keep the input's live value in step with _reason.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(128, "div");
        builder.AddAttribute(129, "class", "dfoot");
        // Captured for the keyboard landing after a failed save.
        builder.AddElementReferenceCapture(130, element => _foot = element);
        if (_problem is { } failed)
        {
            builder.OpenElement(131, "p");
            builder.AddAttribute(132, "class", "dnote");
            builder.AddAttribute(133, "data-tone", "bad");
            builder.AddAttribute(134, "role", "alert");
            builder.AddContent(135, failed);
            builder.CloseElement();
        }
        builder.OpenComponent<NotifyNote>(136);
        builder.AddComponentParameter(137, "Centre", Centre);
        builder.CloseComponent();
        builder.OpenElement(138, "div");
        builder.AddAttribute(139, "class", "dfoot-row");
        builder.AddMarkupContent(140, "<span class=\"dstat\"></span>");
        builder.OpenElement(141, "button");
        builder.AddAttribute(142, "type", "button");
        builder.AddAttribute(143, "class", "dcancel");
        // aria-disabled rather than disabled keeps the button focusable during a save; BackAsync
        // ignores the click.
        builder.AddAttribute(144, "aria-disabled", _busy ? "true" : null);
        builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
        builder.AddContent(146, "Back");
        builder.CloseElement();
        builder.OpenElement(147, "button");
        builder.AddAttribute(148, "type", "button");
        builder.AddAttribute(149, "class", "dsave");
        builder.AddAttribute(150, "data-danger", "1");
        // Disabled while give-to is blocked or the preview reports a problem; while busy it only
        // reads as disabled and SaveAsync returns early.
        builder.AddAttribute(151, "disabled", Blocked || _preview?.Problem != null);
        builder.AddAttribute(152, "aria-disabled", _busy ? "true" : null);
        builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddContent(154, CommitWord);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// Stops a waiting preview and lets go of the tracking and the keyboard
    /// landing.
    public void Dispose()
    {
        // Cancelling the wait stops a pending preview from calling back into a disposed component.
        _wait?.Cancel(); _wait?.Dispose(); _tracked?.Dispose();
        // The landing's async disposal is started and not awaited.
        _ = _landing?.DisposeAsync().AsTask();
    }
}
