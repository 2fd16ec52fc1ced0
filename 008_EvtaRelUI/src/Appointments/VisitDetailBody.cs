/*
 * Renders the full detail of one shift as a hand-built Blazor tree: a fixed stack of section
 * components, at most one action form chosen by _form, and the foot of actions, which shows only
 * while no form is open. OnParametersSet checks each incoming detail against the last card and a
 * state key. A different shift clears the open form, and a changed state resets the note and the
 * review prefill; OpenOn is applied once, on the first detail. Sections report back through shared
 * callbacks: fresh detail goes through WrittenAsync to OnChanged, a stale write to OnReread, a
 * departed shift to GoneAsync, and lost focus to LandAsync. JavaScript modules for moving focus
 * are imported lazily and released on Dispose.
 */
using EvtaRel.UI.Appointments.Detail;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Appointments.Drawer;
using EvtaRel.UI.Appointments.Supervision;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The full detail of one shift: its sections, the form opened from the foot or from <see cref="OpenOn" />,
/// and the foot of actions. Every write gate is set by the server.
/// </summary>
public class VisitDetailBody : ComponentBase, IDisposable
{
    /// <summary>Controls the tab stop can reach, in markup order. The focus lands on the first.</summary>
    private const string FirstControl =
        "button:not([disabled]), [href], input:not([disabled]):not([type=\"hidden\"]), select:not([disabled]), textarea:not([disabled]), [tabindex]:not([tabindex=\"-1\"])";

    /// <summary>
    /// Review state shared by VisitDecision and the foot. It is built with a reader of _note rather
    /// than its value, so it always sees the note as currently typed.
    /// </summary>
    private readonly VisitReviewState _review;
    /// <summary>
    /// One saving object is handed to both VisitMileage placements and to the foot, so all three
    /// see the same instance.
    /// </summary>
    private readonly DetailKmSaving _kmSaving = new();

    /// <summary>
    /// Bound to the note input and cleared whenever the state key in OnParametersSet changes. Null
    /// or whitespace counts as no note for editor tracking.
    /// </summary>
    private string _note;
    /// <summary>
    /// The last key built from the card's Key, State, AwaitsReview and the detail's CanDecide; a
    /// different key triggers the note and review reset.
    /// </summary>
    private string _seen;
    /// <summary>
    /// The card of the last detail, compared through DetailWords.SameVisit to tell whether a new
    /// detail is a different shift.
    /// </summary>
    private ApptShiftCardDto _card;
    /// <summary>
    /// The open form. VisitMyAttendance and the foot render only while this equals the enum's
    /// default value; Cancel, Attendance and RecordTimes render higher in the body than the others.
    /// </summary>
    private VisitStart _form;
    /// <summary>
    /// The foot action matching the opened form, passed to the foot as FocusOn. Only TakeOpenOn and
    /// OpenForm set it, and nothing here clears it.
    /// </summary>
    private DetailFootAct? _focusOn;
    /// <summary>
    /// Drives the pool car section's Open parameter; it opens from OpenOn and closes on a new
    /// shift, a write, or a form being opened.
    /// </summary>
    private bool _carOpen;
    /// <summary>
    /// Passed to VisitExpenses as StartNow. Only OpenOn sets it, and a new shift or any write
    /// clears it.
    /// </summary>
    private bool _expenseNow;
    /// <summary>
    /// Ensures OpenOn is applied only once, on the first parameter set carrying a Detail. Later
    /// changes to OpenOn are ignored.
    /// </summary>
    private bool _openOnTaken;
    /// <summary>
    /// Mirrors the review choosing no mileage, and hides both VisitMileage placements while true.
    /// </summary>
    private bool _noKm;
    /// <summary>
    /// The registration from Editors.Track, disposed with the component.
    /// </summary>
    private IDisposable _tracked;
    /// <summary>
    /// "avd" plus the first eight hex characters of a new GUID. HeadId adds "-att" or "-oc", so two
    /// bodies on one page get distinct anchor ids.
    /// </summary>
    private readonly string _uid = "avd" + Guid.NewGuid().ToString("N")[..8];
    private ElementReference _root; // the body; focusFirst looks for the first control under it
    private IJSObjectReference _shellJs; // shell.js: focusById
    private IJSObjectReference _drawerJs; // roster-drawer.js: one way to find focusable descendants

    /// <summary>
    /// The review exists before any parameter arrives. Its note reader is a lambda over the field,
    /// so it works once the note is set.
    /// </summary>
    public VisitDetailBody()
    {
        _review = new VisitReviewState(() => _note);
        _review.Changed += ReviewChanged;
    }

    /// <summary>The mileage sections are hidden while the review chooses no mileage.</summary>
    private void ReviewChanged()
    {
        // Only a change in the derived flag triggers a rerender. Changed events that leave it as
        // it was are ignored.
        var no = _review.Choice == DetailChoice.NoMileage;
        if (no == _noKm)
            return;

        _noKm = no;
        // InvokeAsync runs StateHasChanged on the component's dispatcher, whichever thread raised
        // Changed.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A typed note counts as an unsaved edit for as long as the window lives.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(() => string.IsNullOrWhiteSpace(_note) ? null : "Shift check (note for payroll)", Lifetime?.Closed ?? default);

    /// <summary>
    /// Used only to import the two JavaScript modules through ModuleAsync.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; }
    [Inject] private EditorRegistry Editors { get; set; }

    /// <summary>
    /// Any file name other than "shell.js" yields roster-drawer.js. Each import is cached in its
    /// field through ??=, so later calls reuse the module.
    /// </summary>
    private async Task<IJSObjectReference> ModuleAsync(string file) =>
        file == "shell.js"
            ? _shellJs ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js")
            : _drawerJs ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-drawer.js");

    /// <summary>
    /// Release is not awaited, so Dispose returns before the modules finish disposing. Their JS
    /// errors are swallowed inside Release.
    /// </summary>
    public void Dispose()
    {
        _review.Changed -= ReviewChanged;
        _tracked?.Dispose();
        Release(_shellJs);
        Release(_drawerJs);
    }

    /// <summary>
    /// Skips a null module. A broken connection or a JS error during disposal is caught so disposal
    /// never throws.
    /// </summary>
    private static async Task Release(IJSObjectReference module)
    {
        try { if (module is not null) await module.DisposeAsync(); }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    /// <summary>The note field the foot places beside its review.</summary>
    private RenderFragment NoteField =>
        builder =>
        {
            // The payroll note input that the foot places beside its review.
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", "avd-fin avd-note");
            builder.AddAttribute(2, "placeholder", "Note for payroll, optional");
            builder.AddAttribute(3, "aria-label", "Note for payroll, optional");
            // The browser stops typing at 500 characters; nothing else here checks the length.
            builder.AddAttribute(4, "maxlength", "500");
            builder.AddAttribute(5, "value", BindConverter.FormatValue(_note));
            // Each keystroke writes the typed text into _note, which the review reads and which
            // the editor tracking checks.
            builder.AddAttribute(6, "oninput", EventCallback.Factory.CreateBinder(this, value => _note = value, _note));
            // Marks value as set by the browser, so the renderer keeps the input's current text in
            // step with _note.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        };

    /// <summary>
    /// Renders nothing until Detail is set. Sequence numbers are fixed per source position and must
    /// stay unique, including inside each branch.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Detail is not { } d) return;

        // The callbacks are built once per render and shared by every section, so all writes,
        // stale replies and lost focus take the same paths.
        var written = EventCallback.Factory.Create<ApptShiftDetailDto>(this, WrittenAsync);
        var stale = EventCallback.Factory.Create(this, StaleAsync);
        var back = EventCallback.Factory.Create(this, CloseForm);
        var land = EventCallback.Factory.Create(this, LandAsync);
        var start = EventCallback.Factory.Create<VisitStart>(this, OpenForm);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "avd");
        // Keeps the outer element for LandAsync's focusFirst call.
        builder.AddElementReferenceCapture(2, element => _root = element);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "avd-bd");

        // Client alerts are hidden only when the viewer is a client. A null Centre compares as not
        // true, so the alerts still show.
        if (Centre?.Viewer.IsClient != true)
        {
            builder.OpenComponent<RosterClientAlerts>(5);
            builder.AddComponentParameter(6, "ClientIds", (IReadOnlyList<int>)d.Card.Clients.Select(v => v.ClientId).ToList());
            builder.CloseComponent();
        }

        builder.OpenComponent<VisitHold>(7);
        builder.AddComponentParameter(8, "Detail", d);
        builder.AddComponentParameter(9, "Centre", Centre);
        builder.AddComponentParameter(10, "OnReview", OnReview);
        builder.CloseComponent();

        builder.OpenComponent<VisitReplaced>(12);
        builder.AddComponentParameter(13, "Detail", d);
        builder.AddComponentParameter(14, "OnSlide", OnSlide);
        builder.CloseComponent();

        builder.OpenComponent<VisitSupervisionLink>(16);
        builder.AddComponentParameter(17, "Detail", d);
        builder.CloseComponent();

        // The cancel section renders already open, and only while Cancel is chosen. Its
        // OpenChanged(false) closes the form.
        if (_form == VisitStart.Cancel)
        {
            builder.OpenComponent<VisitCancelSection>(18);
            builder.AddComponentParameter(19, "Detail", d);
            builder.AddComponentParameter(20, "Centre", Centre);
            builder.AddComponentParameter(21, "Open", true);
            builder.AddComponentParameter(22, "OpenChanged", EventCallback.Factory.Create<bool>(this, FormOpenChanged));
            builder.AddComponentParameter(23, "OnChanged", written);
            builder.AddComponentParameter(24, "OnStale", stale);
            builder.CloseComponent();
        }

        // VisitToCheck jumps by section name. For example, "att" focuses this body's "-att" head
        // on VisitAttendance.
        builder.OpenComponent<VisitToCheck>(25);
        builder.AddComponentParameter(26, "Detail", d);
        builder.AddComponentParameter(27, "OnJump", EventCallback.Factory.Create<string>(this, JumpAsync));
        builder.CloseComponent();

        // The attendance and times forms take the place of VisitMyAttendance. While any other form
        // is open, none of the three renders.
        if (_form == VisitStart.Attendance)
        {
            builder.OpenComponent<VisitCheckForm>(28);
            builder.AddComponentParameter(29, "Detail", d);
            builder.AddComponentParameter(30, "OnChanged", written);
            builder.AddComponentParameter(31, "OnBack", back);
            builder.CloseComponent();
        }
        else if (_form == VisitStart.RecordTimes)
        {
            builder.OpenComponent<VisitTimesForm>(32);
            builder.AddComponentParameter(33, "Detail", d);
            builder.AddComponentParameter(34, "OnChanged", written);
            builder.AddComponentParameter(35, "OnBack", back);
            builder.CloseComponent();
        }
        else if (_form == default)
        {
            builder.OpenComponent<VisitMyAttendance>(36);
            builder.AddComponentParameter(37, "Detail", d);
            builder.AddComponentParameter(38, "OnStart", start);
            builder.CloseComponent();
        }

        builder.OpenComponent<VisitAttendance>(39);
        builder.AddComponentParameter(40, "Detail", d);
        // The anchor JumpAsync aims at for "att".
        builder.AddComponentParameter(41, "HeadId", HeadId("att"));
        builder.CloseComponent();

        builder.OpenComponent<VisitTaps>(43);
        builder.AddComponentParameter(44, "Detail", d);
        builder.CloseComponent();

        builder.OpenComponent<VisitTravel>(46);
        builder.AddComponentParameter(47, "Detail", d);
        builder.CloseComponent();

        builder.OpenComponent<VisitSharedShift>(49);
        builder.AddComponentParameter(50, "Detail", d);
        builder.AddComponentParameter(51, "FocusClientId", FocusClientId);
        builder.AddComponentParameter(52, "OnSlide", OnSlide);
        builder.AddComponentParameter(53, "OnChanged", written);
        builder.AddComponentParameter(54, "OnStale", stale);
        builder.CloseComponent();

        // Only a group shift not seen as a client shows the group section. Its changes go through
        // GroupChangedAsync rather than the shared written callback.
        if (d.Group is not null && !d.AsClient)
        {
            builder.OpenComponent<VisitGroupSection>(55);
            builder.AddComponentParameter(56, "Detail", d);
            builder.AddComponentParameter(57, "OnChanged", EventCallback.Factory.Create<ApptShiftDetailDto>(this, GroupChangedAsync));
            builder.AddComponentParameter(58, "OnSlide", OnSlide);
            builder.CloseComponent();
        }

        builder.OpenComponent<VisitDecision>(59);
        builder.AddComponentParameter(60, "Detail", d);
        builder.AddComponentParameter(61, "Centre", Centre);
        builder.AddComponentParameter(62, "Review", _review);
        // The "oc" anchor is also where LandAsync sends focus when the shift can be decided.
        builder.AddComponentParameter(63, "HeadId", HeadId("oc"));
        builder.CloseComponent();

        // Mileage renders in one of two places: here when DetailMileage.Decides(d), otherwise
        // after VisitPayCharge. Each place has its own sequence numbers, and neither renders while
        // the review chooses no mileage.
        if (DetailMileage.Decides(d) && !_noKm)
        {
            builder.OpenComponent<VisitMileage>(64);
            builder.AddComponentParameter(65, "Detail", d);
            builder.AddComponentParameter(66, "Centre", Centre);
            builder.AddComponentParameter(67, "Saving", _kmSaving);
            builder.AddComponentParameter(68, "OnChanged", written);
            builder.AddComponentParameter(69, "OnStale", stale);
            builder.CloseComponent();
        }

        builder.OpenComponent<VisitRoutines>(70);
        builder.AddComponentParameter(71, "Detail", d);
        builder.AddComponentParameter(72, "Centre", Centre);
        builder.CloseComponent();

        builder.OpenComponent<VisitFeedback>(74);
        builder.AddComponentParameter(75, "Detail", d);
        // Feedback changes go to the stale path, so the caller rereads the shift instead of
        // receiving a fresh detail.
        builder.AddComponentParameter(76, "OnChanged", stale);
        builder.CloseComponent();

        builder.OpenComponent<VisitDoneHold>(78);
        builder.AddComponentParameter(79, "Detail", d);
        builder.AddComponentParameter(80, "Centre", Centre);
        builder.AddComponentParameter(81, "OnChanged", written);
        builder.AddComponentParameter(82, "OnStale", stale);
        // A section that loses focus hands it to LandAsync.
        builder.AddComponentParameter(83, "OnLost", land);
        builder.CloseComponent();

        builder.OpenComponent<VisitPayCharge>(85);
        builder.AddComponentParameter(86, "Detail", d);
        builder.CloseComponent();

        if (!DetailMileage.Decides(d) && !_noKm)
        {
            builder.OpenComponent<VisitMileage>(87);
            builder.AddComponentParameter(88, "Detail", d);
            builder.AddComponentParameter(89, "Centre", Centre);
            builder.AddComponentParameter(90, "Saving", _kmSaving);
            builder.AddComponentParameter(91, "OnChanged", written);
            builder.AddComponentParameter(92, "OnStale", stale);
            builder.CloseComponent();
        }

        builder.OpenComponent<VisitEvidence>(93);
        builder.AddComponentParameter(94, "Detail", d);
        builder.CloseComponent();

        builder.OpenComponent<VisitPoolCar>(96);
        builder.AddComponentParameter(97, "Detail", d);
        builder.AddComponentParameter(98, "Centre", Centre);
        // The open state is held here, so opening a form or completing a write can close the pool
        // car.
        builder.AddComponentParameter(99, "Open", _carOpen);
        builder.AddComponentParameter(100, "OpenChanged", EventCallback.Factory.Create<bool>(this, CarOpenChanged));
        builder.AddComponentParameter(101, "OnChanged", written);
        builder.AddComponentParameter(102, "OnStale", stale);
        builder.AddComponentParameter(103, "OnLost", land);
        builder.CloseComponent();

        builder.OpenComponent<VisitTaxis>(105);
        builder.AddComponentParameter(106, "Detail", d);
        builder.CloseComponent();

        builder.OpenComponent<VisitExpenses>(108);
        builder.AddComponentParameter(109, "Detail", d);
        builder.AddComponentParameter(110, "StartNow", _expenseNow);
        builder.AddComponentParameter(111, "OnChanged", written);
        builder.CloseComponent();

        builder.OpenComponent<VisitPayQueries>(113);
        builder.AddComponentParameter(114, "Detail", d);
        builder.AddComponentParameter(115, "OnChanged", written);
        builder.CloseComponent();

        builder.OpenComponent<VisitAppointment>(117);
        builder.AddComponentParameter(118, "Detail", d);
        builder.AddComponentParameter(119, "Centre", Centre);
        builder.AddComponentParameter(120, "OnSlide", OnSlide);
        builder.CloseComponent();

        builder.OpenComponent<VisitHistory>(122);
        builder.AddComponentParameter(123, "Detail", d);
        builder.CloseComponent();

        // These forms render below the history. Values not listed, including Cancel, Attendance
        // and RecordTimes, add nothing here.
        switch (_form)
        {
            case VisitStart.Remove:
                builder.OpenComponent<VisitRemoveForm>(124);
                builder.AddComponentParameter(125, "Detail", d);
                builder.AddComponentParameter(126, "Centre", Centre);
                builder.AddComponentParameter(127, "OnChanged", written);
                builder.AddComponentParameter(128, "OnGone", EventCallback.Factory.Create(this, GoneAsync));
                builder.AddComponentParameter(129, "OnStale", stale);
                builder.AddComponentParameter(130, "OnBack", back);
                builder.CloseComponent();
                break;
            case VisitStart.AddNote:
                builder.OpenComponent<VisitNoteForm>(131);
                builder.AddComponentParameter(132, "Detail", d);
                builder.AddComponentParameter(133, "OnChanged", written);
                builder.AddComponentParameter(134, "OnBack", back);
                builder.CloseComponent();
                break;
            case VisitStart.BehindFence:
                builder.OpenComponent<VisitFenceForm>(135);
                builder.AddComponentParameter(136, "Detail", d);
                builder.AddComponentParameter(137, "Centre", Centre);
                builder.AddComponentParameter(138, "OnChanged", written);
                builder.AddComponentParameter(139, "OnStale", stale);
                builder.AddComponentParameter(140, "OnBack", back);
                builder.CloseComponent();
                break;
            case VisitStart.ChangePlace:
                builder.OpenComponent<VisitPlaceForm>(141);
                builder.AddComponentParameter(142, "Detail", d);
                builder.AddComponentParameter(143, "Centre", Centre);
                builder.AddComponentParameter(144, "OnChanged", written);
                builder.AddComponentParameter(145, "OnStale", stale);
                builder.AddComponentParameter(146, "OnBack", back);
                builder.CloseComponent();
                break;
            case VisitStart.NotGoneAhead:
            case VisitStart.CorrectTimes:
                builder.OpenComponent<VisitOnTheDayForm>(147);
                builder.AddComponentParameter(148, "Detail", d);
                // One form serves two actions; Times is true only for CorrectTimes.
                builder.AddComponentParameter(149, "Times", _form == VisitStart.CorrectTimes);
                builder.AddComponentParameter(150, "OnChanged", written);
                builder.AddComponentParameter(151, "OnStale", stale);
                builder.AddComponentParameter(152, "OnBack", back);
                builder.CloseComponent();
                break;
        }

        // Closes the sections container; the foot follows it inside the outer element.
        builder.CloseElement();

        // The foot of actions shows only while no form is open.
        if (_form == default)
        {
            builder.OpenComponent<VisitFoot>(153);
            builder.AddComponentParameter(154, "Detail", d);
            builder.AddComponentParameter(155, "KmSaving", _kmSaving);
            builder.AddComponentParameter(156, "Centre", Centre);
            builder.AddComponentParameter(157, "Review", _review);
            builder.AddComponentParameter(158, "NoteField", NoteField);
            builder.AddComponentParameter(159, "OnChanged", written);
            builder.AddComponentParameter(160, "OnStale", stale);
            builder.AddComponentParameter(161, "OnSlide", OnSlide);
            builder.AddComponentParameter(162, "OnReview", OnReview);
            builder.AddComponentParameter(163, "OnFindCover", OnFindCover);
            builder.AddComponentParameter(164, "OnStart", start);
            // Tells the foot which of its actions matches the opened form.
            builder.AddComponentParameter(165, "FocusOn", _focusOn);
            builder.AddComponentParameter(166, "OnLost", land);
            builder.AddComponentParameter(167, "DrawsAnswer", DrawsAnswer);
            builder.AddComponentParameter(168, "OnGone", EventCallback.Factory.Create(this, GoneAsync));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; }
    [Parameter] public ApptCentreDto Centre { get; set; }
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }

    /// <summary>The action to open once the shift is in hand, taken once.</summary>
    [Parameter] public VisitStart OpenOn { get; set; }

    /// <summary>
    /// Passed only to VisitSharedShift.
    /// </summary>
    [Parameter] public int? FocusClientId { get; set; }

    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>A request for review; its write, spinner and failure are the caller's.</summary>
    [Parameter] public EventCallback<RosterReviewRequest> OnReview { get; set; }

    /// <summary>The foot's answer to a shortfall: the caller opens the search for cover.</summary>
    [Parameter] public EventCallback<string> OnFindCover { get; set; }

    /// <summary>A write that came back stale: the caller rereads the shift.</summary>
    [Parameter] public EventCallback OnReread { get; set; }

    /// <summary>The shift has left: the caller removes it from its own list or tiles.</summary>
    [Parameter] public EventCallback OnGone { get; set; }

    /// <summary>Where focus goes when the body has no control of its own to land on.</summary>
    [Parameter] public EventCallback OnLost { get; set; }

    /// <summary>
    /// Passed only to the foot.
    /// </summary>
    [Parameter] public bool DrawsAnswer { get; set; }

    /// <summary>The window this body lives in; its closing ends the note's editor tracking.</summary>
    [CascadingParameter] public WindowLifetime Lifetime { get; set; }

    /// <summary>
    /// Does nothing without Detail, so OpenOn is not taken until the first detail arrives.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Detail is not { } d) return;

        // A different shift clears the open form, the pool car and the expense start.
        if (_card is null || !DetailWords.SameVisit(_card, d.Card))
        {
            _form = VisitStart.None;
            _carOpen = false;
            _expenseNow = false;
        }
        // Stored every time, so the next comparison uses the latest card even for the same shift.
        _card = d.Card;

        // A change in what the shift holds resets the note and the review's prefill.
        var key = d.Card.Key + "|" + d.Card.State + "|" + d.Card.AwaitsReview + "|" + d.CanDecide;
        // The same shift can still produce a new key. For example, CanDecide turning from False to
        // True changes the key's last part, clearing the note and prefilling the review again.
        if (key != _seen)
        {
            _seen = key;
            _note = null;
            // The cut is the proposed one, or else the last of CutChoices, or else null. For
            // example, no proposal with choices 09:00 and 10:00 gives 10:00.
            _review.Reset(DetailReview.Prefill(d), d.ProposedCut ?? (d.CutChoices.Count > 0 ? d.CutChoices[^1] : default(DateTime?)));
        }

        // Set before TakeOpenOn, so a requested action that the shift does not allow is dropped
        // rather than retried on later parameter sets.
        if (_openOnTaken) return;
        _openOnTaken = true;
        TakeOpenOn(OpenOn, d);
    }

    /// <summary>
    /// Opens the action the body was asked for once it has hold of the shift, where the server lets it:
    /// its own form, the pool car or a new expense.
    /// </summary>
    private void TakeOpenOn(VisitStart start, ApptShiftDetailDto d)
    {
        // Each guarded case matches only when the action exists and has no Why. If no guard holds,
        // the switch ends and nothing opens.
        var a = d.Actions;
        switch (start)
        {
            case VisitStart.Cancel when a?.Cancel is { Why: null }:
            case VisitStart.Remove when a?.Remove is { Why: null }:
            case VisitStart.AddNote when a?.AddNote is { Why: null }:
            case VisitStart.BehindFence when a?.EditBehindFence is { Why: null }:
            case VisitStart.ChangePlace when a?.ChangePlace is { Why: null }:
            case VisitStart.NotGoneAhead when a?.NotGoneAhead is { Why: null }:
            case VisitStart.CorrectTimes when a?.CorrectTimes is { Why: null }:
                _form = start;
                _focusOn = FootActOf(start);
                return;
            // Attendance checks no action, only that the shift is not viewed as a client.
            // FootActOf gives it no focus target.
            case VisitStart.Attendance when !d.AsClient:
                _form = start;
                return;
            // Both the free action and the viewer's right to assign cars are needed; a null Centre
            // counts as no right.
            case VisitStart.PoolCar when a?.AssignCar is { Why: null } && (Centre?.Viewer.CanAssignCars ?? false):
                _carOpen = true;
                return;
            // Needs CanCreate true and no CreateWhy on the expenses block; a null block matches
            // nothing.
            case VisitStart.Expense when d.Expenses is { CanCreate: true, CreateWhy: null }:
                _expenseNow = true;
                return;
        }
    }

    /// <summary>The head a section's jump aims at: one anchor per section, unique to this body.</summary>
    private string HeadId(string section) => $"{_uid}-{section}";

    /// <summary>
    /// Moves focus to a section head through shell.js. JS errors and a broken connection are
    /// swallowed, so a failed jump leaves focus where it was.
    /// </summary>
    private async Task JumpAsync(string section)
    {
        try { await (await ModuleAsync("shell.js")).InvokeVoidAsync("focusById", HeadId(section)); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Where the focus goes after a section lost its own: the decision's head when the shift can be
    /// decided, else the caller's <see cref="OnLost" />, else the first control in the body.
    /// </summary>
    private async Task LandAsync()
    {
        // Checked in this order: the decision head first, then the caller, then the first
        // focusable control under _root.
        if (Detail is { CanDecide: true })
        {
            await JumpAsync("oc");
            return;
        }

        if (OnLost.HasDelegate)
        {
            await OnLost.InvokeAsync();
            return;
        }

        // Passes the root element and the FirstControl selector to focusFirst, with errors
        // swallowed as in JumpAsync.
        try { await (await ModuleAsync("roster-drawer.js")).InvokeVoidAsync("focusFirst", _root, FirstControl); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Called from the foot and VisitMyAttendance. It closes the pool car but leaves _expenseNow as
    /// it was.
    /// </summary>
    private void OpenForm(VisitStart start)
    {
        _form = start;
        _carOpen = false;
        _focusOn = FootActOf(start);
    }

    /// <summary>
    /// Attendance, RecordTimes, PoolCar, Expense and anything unlisted map to null, leaving the
    /// foot no action to focus.
    /// </summary>
    private static DetailFootAct? FootActOf(VisitStart start) => start switch
    {
        VisitStart.Cancel => DetailFootAct.Cancel,
        VisitStart.Remove => DetailFootAct.Remove,
        VisitStart.AddNote => DetailFootAct.AddNote,
        VisitStart.BehindFence => DetailFootAct.FenceEdit,
        VisitStart.ChangePlace => DetailFootAct.ChangePlace,
        VisitStart.NotGoneAhead => DetailFootAct.NotGoneAhead,
        VisitStart.CorrectTimes => DetailFootAct.CorrectTimes,
        _ => null
    };

    /// <summary>
    /// Only closing is acted on; opening needs no change because _form is already Cancel.
    /// </summary>
    private void FormOpenChanged(bool open)
    {
        if (!open) _form = VisitStart.None;
    }

    /// <summary>
    /// Back from any form returns to the foot without telling the caller.
    /// </summary>
    private void CloseForm() => _form = VisitStart.None;
    private void CarOpenChanged(bool open) => _carOpen = open;

    /// <summary>
    /// A write returns the fresh detail: close what was open here and hand it to the caller,
    /// so its list keeps the shift as it now stands.
    /// </summary>
    private async Task WrittenAsync(ApptShiftDetailDto fresh)
    {
        // Local state is reset before the caller is told, so the rerender with the fresh detail
        // shows the foot.
        _form = VisitStart.None;
        _carOpen = false;
        _expenseNow = false;
        await OnChanged.InvokeAsync(fresh);
    }

    /// <summary>
    /// A write that came back stale: the detail in hand is out of date, so the caller rereads it.
    /// </summary>
    private Task StaleAsync() => OnReread.InvokeAsync();

    /// <summary>
    /// The shift has gone: the caller drops it, or, with nowhere to drop it, takes the same detail back.
    /// </summary>
    private async Task GoneAsync()
    {
        // The form closes even if neither callback ends up changing the detail.
        _form = VisitStart.None;
        if (OnGone.HasDelegate)
        {
            await OnGone.InvokeAsync();
            return;
        }

        // With no OnGone handler, the detail in hand goes back through OnChanged so the caller
        // still refreshes.
        if (Detail is { } d) await OnChanged.InvokeAsync(d);
    }

    /// <summary>
    /// Joining or leaving a group: when the section hands back the same detail, the caller rereads too.
    /// </summary>
    private async Task GroupChangedAsync(ApptShiftDetailDto fresh)
    {
        // Compared before WrittenAsync, because the caller's OnChanged may lead it to pass a new
        // Detail.
        var same = ReferenceEquals(fresh, Detail);
        await WrittenAsync(fresh);

        // The same reference means the section brought no new data, so the caller rereads to pick
        // up the group change.
        if (same)
            await OnReread.InvokeAsync();
    }
}
