/*
 * Books a new shift or changes a kept one on an own roster inside a slide-in drawer whose markup
 * is built by hand. When Request changes, OnParametersSetAsync loads the kept shift (when editing)
 * and the booking choices, fills the form fields and takes a fingerprint of them. Each field
 * handler updates one field and asks the API for a fresh cost check, and a sequence counter drops
 * replies that are out of date. Saving sends the same request that Ask builds for checks: a full
 * success goes straight to OnSaved, while a partial one keeps the drawer open with a summary until
 * Close is pressed. Closing after changes made since the fingerprint first shows a discard prompt,
 * and OnAfterRenderAsync moves keyboard focus as the drawer, the prompt and the summary appear.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace EvtaRel.UI.Appointments.Own;

/// <summary>The slide-in drawer in which a shift on an own roster is booked or
/// changed. The cost and the funding are shown before the shift is kept;
/// <c>Request</c> decides whether it is shown.</summary>
public partial class OwnShiftDrawer : ComponentBase, IDisposable
{
    /// <summary>
    /// Told of the drawer's unsaved-change state through the callback registered in OnInitialized;
    /// the handle it returns is released in Dispose.
    /// </summary>
    [Inject] EvtaRel.UI.Services.Editors.EditorRegistry Editors { get; set; } = default!;

    [Inject] Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// A non-null value opens the drawer, and each new value (compared with == in
    /// OnParametersSetAsync) reloads the form from scratch. A set ShiftId means an edit, and Start
    /// and End, when given, place the shift.
    /// </summary>
    [Parameter] public OwnBookSlide? Request { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>
    /// Raised with the save result, either at once or, after a partial save, only once the person
    /// closes the summary.
    /// </summary>
    [Parameter] public EventCallback<OwnShiftSavedDto> OnSaved { get; set; }

    /// <summary>
    /// The Request last loaded. It lets OnParametersSetAsync skip renders that pass the same value,
    /// and it lets awaited loads notice that a newer Request overtook them.
    /// </summary>
    private OwnBookSlide? _for;
    private ElementReference _panel;
    /// <summary>
    /// Whether the previous render was open, so focus goes to the panel once per opening.
    /// </summary>
    private bool _wasOpen;
    private bool _busy;
    /// <summary>
    /// Also applies an edit to the booking's later shifts; the checkbox is offered only when
    /// editing a shift whose detail reports later repeats.
    /// </summary>
    private bool _andLater;
    /// <summary>
    /// Shows the discard prompt; _askedShown holds the prompt state that focus was last moved for.
    /// </summary>
    private bool _asking;
    private bool _askedShown;
    private ElementReference _keepEditing;
    /// <summary>
    /// Bumped by each cost check and each reload; a check's reply is kept only if the counter has
    /// not moved since the check was sent.
    /// </summary>
    private int _seq;
    /// <summary>
    /// 0 means a single shift; other values come from OwnRosterWords.RepeatChoices and are sent as
    /// RepeatEvery only when booking.
    /// </summary>
    private int _repeat;
    private OwnBookChoicesDto? _choices;
    private OwnShiftDetailDto? _detail;
    private OwnBookCheckDto? _check;
    private string? _failure;
    private string? _notes;
    /// <summary>
    /// Result of a save that left some shifts out, held until the summary is closed; while it is
    /// set, saving is blocked and the body is inert.
    /// </summary>
    private OwnShiftSavedDto? _saved;
    private string? _leftOut;
    private ElementReference _close;
    /// <summary>
    /// Set after a partial save so the next render moves focus to that save's Close button.
    /// </summary>
    private bool _focusClose;
    private int _contractorId;
    private int? _typeId;
    private int? _lineId;
    private int? _placeId;
    private DateTime _day;
    private TimeSpan _from;
    private TimeSpan _to;
    /// <summary>
    /// Last day of a repeating booking; it is defaulted when repeats are first picked and sent only
    /// while _repeat is above zero.
    /// </summary>
    private DateTime? _until;
    private IDisposable? _tracked;
    /// <summary>
    /// Fingerprint taken when the form was filled; null while loading or after a partial save,
    /// which makes HoldsTyping false.
    /// </summary>
    private object? _opened;
    /// <summary>
    /// Six hex characters of a new GUID, after a fixed prefix, give each drawer its own ids for
    /// aria-labelledby, so two drawers on one page do not share them.
    /// </summary>
    private readonly string _id = "osd" + Guid.NewGuid().ToString("N").Substring(0, 6);

    private bool IsOpen => Request is not null;

    private string Title => IsEdit ? "Change shift" : "New shift";

    /// <summary>True when the drawer changes a kept shift rather than booking a new one.</summary>
    private bool IsEdit => Request?.ShiftId is not null;

    /// <summary>Saving waits for the choices, a contractor and any save already under way; a
    /// booking already kept is not sent twice.</summary>
    private bool CanSave => !_busy && _choices is not null && _contractorId > 0 && _saved is null;

    /// <summary>The shift starts on the day at the time given.</summary>
    private DateTime Start => _day.Date + _from;

    /// <summary>A finish at or before the start runs into the next day.</summary>
    private DateTime End => _day.Date + _to + (_to <= _from ? TimeSpan.FromDays(1) : TimeSpan.Zero);

    /// <summary>
    /// Its Closed value is passed to Editors.Track; without a cascaded Lifetime, the default of
    /// that type is passed.
    /// </summary>
    [CascadingParameter] public EvtaRel.UI.Services.WindowLifetime? Lifetime { get; set; }

    /// <summary>Every field the person can change, taken together.</summary>
    private object Fingerprint() => (_contractorId, _typeId, _lineId, _placeId, _day, _from, _to,
        (_repeat, _until, _andLater, (_notes ?? "").Trim()));

    /// <summary>
    /// The registered callback returns a description of the edit only while the drawer is open,
    /// loaded and different from its opening fingerprint, and null otherwise. Fingerprint packs the
    /// fields into nested value tuples, which Equals compares field by field. Notes are trimmed and
    /// null becomes empty, so blank or padded notes count as unchanged.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(
        () => (IsOpen && _opened is not null && !_opened.Equals(Fingerprint())
                ? (IsEdit ? "Change a shift on an own roster" : "Book a shift on an own roster") : null),
        Lifetime?.Closed ?? default);

    public void Dispose() => _tracked?.Dispose();

    protected override async Task OnParametersSetAsync()
    {
        // Renders from the parent pass the same Request back; only a different value resets the
        // form, so what has been typed is not wiped.
        if (Request == _for) return;
        _for = Request;
        // Closing leaves the old fields in place; they are reset at the next opening.
        if (Request is null) return;
        // req is captured so that, after each await, a Request that changed in the meantime is
        // detected and the stale result is dropped.
        var req = Request;
        // Everything from the previous opening is cleared before loading, and _seq is bumped so
        // that a cost check still in flight for the old shift is ignored.
        _choices = null; _detail = null; _check = null; _failure = null;
        _busy = false; _andLater = false; _repeat = 0; _until = null; _notes = null; _opened = null;
        _asking = false; _saved = null; _leftOut = null; _seq++;
        try
        {
            if (Request.ShiftId is int id)
            {
                var detail = await Api.GetOwnShiftAsync(id);
                if (req != _for) return;
                _detail = detail;
                // A missing shift stops here with _choices still null, so the body shows no form
                // and Save stays hidden.
                if (_detail is null) { _failure = "That shift is no longer there."; return; }
            }
            // The day whose choices are read: the kept shift's start, else the requested start,
            // else tomorrow at nine.
            var mark = _detail?.Start ?? Request.Start ?? NextNine();
            var choices = await Api.GetOwnBookChoicesAsync(Request.ClientId, mark.Date);
            if (req != _for) return;
            _choices = choices;
            if (_choices is null) { _failure = "You cannot book shifts on this roster."; return; }
            // Example: a Request.Start of 09:00 with no End, or with an End not after the start,
            // gives 11:00.
            var end = _detail?.End ?? (Request.End is { } e && e > mark ? e : mark.AddHours(2));
            _day = mark.Date;
            _from = mark.TimeOfDay;
            _to = end.TimeOfDay;
            // A new booking takes the first contractor; no contractors leaves 0, which CanSave
            // refuses.
            _contractorId = _detail?.ContractorId ?? _choices.Contractors.FirstOrDefault()?.Id ?? 0;
            _typeId = _detail?.ClientShiftTypeId;
            _lineId = _detail?.ServiceLineId ?? _choices.Lines.FirstOrDefault()?.Id;
            // An edit keeps its own place even when that is null; a new booking starts at the
            // roster's home place.
            _placeId = _detail is not null ? _detail.PlaceId : _choices.HomePlaceId;
            _notes = _detail?.Notes;
            // Taken before the times from Request are applied below. An edit opened with a
            // different slot therefore counts as changed from the start, and closing asks before
            // discarding it.
            _opened = Fingerprint();
            if (_detail is not null && Request.Start is { } s && Request.End is { } f)
            {
                // nd keeps the shift's old length from the new start. Example: a kept 09:00–13:00
                // shift requested at 10:30, with an end not after that, gives 14:30; an end after
                // the start is used as given.
                var nd = s + (end - mark);
                _day = s.Date; _from = s.TimeOfDay; _to = (f > s ? f : nd).TimeOfDay;
            }
            // The first cost check for the filled form.
            await CheckAsync();
        }
        catch (Exception x) { if (req == _for) _failure = x.ToUserMessage(); }
    }

    private static DateTime NextNine()
        => DateTime.Today.AddDays(1).AddHours(9);

    /// <summary>
    /// Builds the request for both the cost check and the save, so the cost shown is for what would
    /// be sent. Version is the kept shift's, or 0 for a new one. Repeats are never sent for an
    /// edit, RepeatUntil goes only with a repeat, and notes go trimmed, or null when blank.
    /// </summary>
    private OwnShiftSaveRequest Ask()
    {
        return new OwnShiftSaveRequest
        {
            ClientId = Request!.ClientId,
            ShiftId = Request.ShiftId,
            Version = _detail?.Version ?? 0,
            ContractorId = _contractorId,
            ClientShiftTypeId = _typeId,
            ServiceLineId = _lineId,
            Start = Start,
            End = End,
            PlaceId = _placeId,
            EndPlaceId = _detail?.EndPlaceId,
            Notes = string.IsNullOrWhiteSpace(_notes) ? null : _notes!.Trim(),
            RepeatEvery = IsEdit ? 0 : _repeat,
            RepeatUntil = IsEdit || _repeat == 0 ? null : _until,
            AndLater = _andLater,
        };
    }

    /// <summary>The cost and budget said before the shift is kept.</summary>
    private async Task CheckAsync()
    {
        // Without choices or a contractor there is nothing to price, and the last check shown
        // stays.
        if (_choices is null || _contractorId <= 0) return;
        // Example: two quick changes send checks 5 and 6; if check 5 answers last, its seq no
        // longer equals _seq and its reply is dropped.
        var seq = ++_seq;
        try
        {
            var c = await Api.CheckOwnShiftAsync(Ask());
            if (seq == _seq) _check = c;
        }
        catch (Exception x)
        {
            // Failures are dropped by the same rule, so an old error never replaces a newer state.
            if (seq == _seq) _failure = x.ToUserMessage();
        }
    }

    /// <summary>
    /// The field handlers other than LaterAsync go through here: the old error is cleared and the
    /// cost is checked again.
    /// </summary>
    private Task Changed()
    {
        _failure = null;
        return CheckAsync();
    }

    private Task ContractorAsync(ChangeEventArgs e)
    {
        // A value that does not parse leaves the contractor as it was.
        if (int.TryParse(Convert.ToString(e.Value), out var id)) _contractorId = id;
        return Changed();
    }

    private Task TypeAsync(ChangeEventArgs e)
    {
        // The empty option, or any value that does not parse, clears the type.
        _typeId = int.TryParse(Convert.ToString(e.Value), out var id) ? id : null;
        return Changed();
    }

    private Task LineAsync(ChangeEventArgs e)
    {
        _lineId = int.TryParse(Convert.ToString(e.Value), out var id) ? id : null;
        return Changed();
    }

    private Task PlaceAsync(ChangeEventArgs e)
    {
        // Picking Not said sends an empty value, which clears the place.
        _placeId = int.TryParse(Convert.ToString(e.Value), out var id) ? id : null;
        return Changed();
    }

    /// <summary>Moving the day moves the shift whole, keeping its times.</summary>
    private Task DayAsync(ChangeEventArgs e)
    {
        // Days arrive as yyyy-MM-dd text. A value that does not parse leaves the day unchanged but
        // still starts a new check.
        if (DateTime.TryParseExact(Convert.ToString(e.Value), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var d))
            _day = d;
        return Changed();
    }

    private Task FromAsync(ChangeEventArgs e)
    {
        if (TimeSpan.TryParse(Convert.ToString(e.Value), CultureInfo.InvariantCulture, out var t))
        {
            // the shift the same length from its new start, bending past midnight as
            // dragging it beyond it does
            var span = End - Start;
            // span is taken before _from moves, and End minus Start is never more than 24 hours,
            // so the length carries over. Example: 22:00–06:00 moved to start at 23:00 gives
            // 07:00, still eight hours.
            _from = t;
            _to = (Start + span).TimeOfDay;
        }
        return Changed();
    }

    private Task ToAsync(ChangeEventArgs e)
    {
        // Only the finish moves; a finish at or before the start makes End fall on the next day.
        if (TimeSpan.TryParse(Convert.ToString(e.Value), CultureInfo.InvariantCulture, out var t))
            _to = t;
        return Changed();
    }

    private Task RepeatAsync(ChangeEventArgs e)
    {
        // A value that does not parse means no repeat.
        _repeat = int.TryParse(Convert.ToString(e.Value), out var v) ? v : 0;
        // The end date is filled in only the first time repeats are picked, 84 days after the
        // shift's day. Turning repeats off keeps the date, though Ask stops sending it.
        if (_repeat > 0 && _until is null) _until = _day.AddDays(12 * 7);
        return Changed();
    }

    private Task UntilAsync(ChangeEventArgs e)
    {
        _until = DateTime.TryParseExact(Convert.ToString(e.Value), "yyyy-MM-dd", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var d) ? d : null;
        return Changed();
    }

    private Task LaterAsync(ChangeEventArgs e)
    {
        // Only the checkbox state is kept; no cost check is started here.
        _andLater = e.Value is bool b && b;
        return Task.CompletedTask;
    }

    private async Task SaveAsync()
    {
        // The guard repeats the button's disabled state, so a second click during a save, or after
        // a partial save, does nothing.
        if (!CanSave) return;
        // _busy blocks saving, Cancel, the scrim and Escape while the request runs; finally clears
        // it whatever the outcome.
        _busy = true; _failure = null;
        try
        {
            var r = await Api.SaveOwnShiftAsync(Ask());
            // Skipped counts the shifts that were not kept.
            if (r.Skipped > 0)
            {
                // shifts of the booking that could not be kept; the summary is said before
                // leaving, the shifts that were made shown behind it
                _leftOut = IsEdit ? OwnRosterWords.ChangeLeftOut(r.Skipped)
                    : OwnRosterWords.BookLeftOut(r.Skipped);
                // With the result held, Save is hidden and Close replaces Cancel. Clearing _opened
                // means the leftover fields no longer count as unsaved, and focus moves to Close
                // after the render.
                _saved = r;
                _opened = null;
                _focusClose = true;
                return;
            }
            // A full save hands the result over at once; the drawer does not close itself here.
            await OnSaved.InvokeAsync(r);
        }
        catch (Exception x) { _failure = x.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>Leaves once the shifts said to have failed to save have been read.</summary>
    private async Task FinishAsync()
    {
        // Guards against a second call, such as the scrim and Close both firing.
        if (_saved is null) return;
        var r = _saved;
        // Cleared before the await, so a repeat call made during OnSaved returns at the top.
        _saved = null; _leftOut = null;
        await OnSaved.InvokeAsync(r);
    }

    /// <summary>Whether anything has been changed since the drawer was opened.</summary>
    private bool HoldsTyping
        => _opened is not null && !_opened.Equals(Fingerprint());

    /// <summary>
    /// The order matters. A running save blocks closing, and a partial save ends through
    /// FinishAsync so that OnSaved still fires. An unchanged form closes at once; otherwise the
    /// discard prompt is shown.
    /// </summary>
    private Task RequestCloseAsync()
    {
        if (_busy) return Task.CompletedTask;
        if (_saved is not null) return FinishAsync();
        if (!HoldsTyping) return CloseAsync();
        _asking = true;
        return Task.CompletedTask;
    }

    private Task CloseAsync()
    {
        // The busy check is repeated because Discard reaches this method directly.
        if (_busy) return Task.CompletedTask;
        _asking = false;
        return OnClose.InvokeAsync();
    }

    private void KeepEditing() => _asking = false;

    /// <summary>
    /// Matching the fingerprint to the fields also makes the Editors callback report no unsaved
    /// edit before OnClose runs.
    /// </summary>
    private Task DiscardAsync()
    {
        _opened = Fingerprint(); // leave without asking again
        return CloseAsync();
    }

    private Task KeydownAsync(KeyboardEventArgs e)
    {
        // Escape first dismisses an open prompt; it closes, or asks, only when no prompt is shown.
        if (e.Key != "Escape") return Task.CompletedTask;
        if (_asking)
        {
            KeepEditing();
            return Task.CompletedTask;
        }
        return RequestCloseAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus moves to the panel when the slide-in is opened - not on every render,
        // which would take it back on each later render.
        var open = IsOpen;
        if (open && !_wasOpen)
        {
            try { await _panel.FocusAsync(); } catch { /* panel may be gone */ }
        }
        _wasOpen = open;

        // Set by a partial save and cleared before focusing, so the move happens once.
        if (_focusClose)
        {
            _focusClose = false;
            try { await _close.FocusAsync(); } catch { /* may be gone */ }
        }

        // Focus moves to Keep editing when asked, and back to the panel after.
        if (open && _asking != _askedShown)
        {
            _askedShown = _asking;
            try { await (_asking ? _keepEditing : _panel).FocusAsync(); } catch { /* may be gone */ }
        }
        // Reset while closed, so the next opening starts with no prompt shown.
        if (!open) _askedShown = false;
    }

    /// <summary>
    /// Null becomes an empty string, which matches the value of an empty option.
    /// </summary>
    private static string IdText(int? value) => value?.ToString(CultureInfo.InvariantCulture) ?? "";

    /// <summary>
    /// The wrapper and panel stay in the tree while closed: data-open drives the slide, inert keeps
    /// the hidden panel out of focus and input, and the contents are drawn only while Request is
    /// set. Sequence numbers are fixed per position and distinct across every Build method, as the
    /// render diff needs, so new markup must take unused numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dwrap");
        builder.AddAttribute(2, "data-open", IsOpen ? "1" : "0");
        // data-confirm is what shows the prompt from BuildConfirm, which is drawn whenever the
        // drawer is open.
        builder.AddAttribute(3, "data-confirm", _asking ? "1" : "0");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "dscrim");
        // A click on the scrim asks to close, just as Cancel does.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCloseAsync));
        builder.CloseElement();

        builder.OpenElement(8, "aside");
        builder.AddAttribute(9, "class", "drw");
        builder.AddAttribute(10, "role", "dialog");
        builder.AddAttribute(11, "aria-modal", "true");
        builder.AddAttribute(12, "aria-label", Title);
        builder.AddAttribute(13, "tabindex", "-1");
        builder.AddAttribute(14, "inert", !IsOpen);
        builder.AddAttribute(15, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeydownAsync));
        // _panel receives focus on opening and after the prompt closes.
        builder.AddElementReferenceCapture(16, r => _panel = r);
        if (Request is not null)
        {
            BuildHead(builder);
            BuildBody(builder);
            BuildFoot(builder);
            BuildConfirm(builder);
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildHead(RenderTreeBuilder builder)
    {
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "dhead");
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "dhead-t");
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "dhead-k");
        builder.AddContent(23, IsEdit ? "Change shift" : "New shift");
        builder.CloseElement();
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "dhead-n");
        // A non-empty ClientFirst names whose roster it is; the heading stays generic while the
        // choices load.
        builder.AddContent(27, _choices?.ClientFirst is { Length: > 0 } first ? first + "'s own roster" : "Own roster");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "type", "button");
        builder.AddAttribute(31, "class", "dhead-x");
        builder.AddAttribute(32, "aria-label", "Close");
        builder.AddAttribute(33, "title", "Close");
        builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCloseAsync));
        builder.AddMarkupContent(35, "✕");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "dbody abk");
        // After a partial save the fields are inert, so nothing can be edited under the summary.
        builder.AddAttribute(39, "inert", _saved is not null);
        if (_choices is null)
        {
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "abk-k");
            builder.AddAttribute(42, "role", "status");
            // When loading failed the status is left blank, and the error shows in the foot
            // instead.
            builder.AddContent(43, _failure is null ? "Reading your contractors…" : "");
            builder.CloseElement();
        }
        else if (_choices.Contractors.Count == 0)
        {
            // With no contractors no form is drawn, and BuildFoot hides Save.
            builder.AddMarkupContent(44, "<p class=\"dnote\" data-tone=\"warn\" role=\"note\">"
                + "There are no contractors to book yet. A contractor is booked once their payment information is approved."
                + "</p>");
        }
        else
        {
            BuildWho(builder, _choices);
            BuildWhen(builder);
            BuildWhere(builder, _choices);
            BuildCost(builder);
        }
        builder.CloseElement();
    }

    private void BuildWho(RenderTreeBuilder builder, OwnBookChoicesDto choices)
    {
        builder.OpenElement(45, "section");
        builder.AddAttribute(46, "class", "abk-cd");
        builder.AddAttribute(47, "aria-labelledby", _id + "-who");
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "abk-cdh");
        builder.OpenElement(50, "h3");
        builder.AddAttribute(51, "class", "abk-cdt");
        builder.AddAttribute(52, "id", _id + "-who");
        builder.AddContent(53, "Who and what");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "abk-cdb");

        builder.OpenElement(57, "label");
        builder.AddAttribute(58, "class", "abk-fr");
        builder.AddMarkupContent(59, "<span class=\"abk-k\">Contractor</span>");
        builder.OpenElement(60, "select");
        builder.AddAttribute(61, "class", "abk-in");
        builder.AddAttribute(62, "value", _contractorId);
        builder.AddAttribute(63, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ContractorAsync));
        // A lone contractor was already chosen at opening, so the list is locked.
        builder.AddAttribute(64, "disabled", choices.Contractors.Count == 1);
        foreach (var contractor in choices.Contractors)
        {
            builder.OpenElement(65, "option");
            builder.AddAttribute(66, "value", contractor.Id);
            builder.AddContent(67, contractor.Name);
            builder.AddMarkupContent(68, " · ");
            builder.AddContent(69, contractor.RateWords);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(71, "label");
        builder.AddAttribute(72, "class", "abk-fr");
        builder.AddMarkupContent(73, "<span class=\"abk-k\">What</span>");
        builder.OpenElement(74, "select");
        builder.AddAttribute(75, "class", "abk-in");
        builder.AddAttribute(76, "value", IdText(_typeId));
        builder.AddAttribute(77, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, TypeAsync));
        foreach (var type in choices.Types)
        {
            builder.OpenElement(78, "option");
            builder.AddAttribute(79, "value", IdText(type.Id));
            builder.AddContent(80, type.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // With a single funding line the chooser is left out; OnParametersSetAsync has already
        // picked the first line for a new booking.
        if (choices.Lines.Count > 1)
        {
            builder.OpenElement(81, "label");
            builder.AddAttribute(82, "class", "abk-fr");
            builder.AddMarkupContent(83, "<span class=\"abk-k\">Funding</span>");
            builder.OpenElement(84, "select");
            builder.AddAttribute(85, "class", "abk-in");
            builder.AddAttribute(86, "value", IdText(_lineId));
            builder.AddAttribute(87, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, LineAsync));
            foreach (var line in choices.Lines)
            {
                builder.OpenElement(88, "option");
                builder.AddAttribute(89, "value", line.Id);
                builder.AddContent(90, line.Name);
                builder.AddContent(91, line.Funder is { } funder ? " · " + funder : "");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildWhen(RenderTreeBuilder builder)
    {
        builder.OpenElement(93, "section");
        builder.AddAttribute(94, "class", "abk-cd");
        builder.AddAttribute(95, "aria-labelledby", _id + "-when");
        builder.OpenElement(96, "div");
        builder.AddAttribute(97, "class", "abk-cdh");
        builder.OpenElement(98, "h3");
        builder.AddAttribute(99, "class", "abk-cdt");
        builder.AddAttribute(100, "id", _id + "-when");
        builder.AddContent(101, "When");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(103, "div");
        builder.AddAttribute(104, "class", "abk-cdb");

        builder.OpenElement(105, "label");
        builder.AddAttribute(106, "class", "abk-fr");
        builder.AddMarkupContent(107, "<span class=\"abk-k\">Day</span>");
        builder.OpenComponent<DsDateField<string>>(108);
        builder.AddComponentParameter(109, "Class", "abk-in");
        // The date field works on yyyy-MM-dd text, the same form DayAsync parses.
        builder.AddComponentParameter(110, "Value", _day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddComponentParameter(111, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, DayAsync));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(113, "label");
        builder.AddAttribute(114, "class", "abk-fr");
        builder.AddMarkupContent(115, "<span class=\"abk-k\">Starts</span>");
        builder.OpenElement(116, "input");
        builder.AddAttribute(117, "class", "abk-in");
        builder.AddAttribute(118, "type", "time");
        // A step of 300 seconds offers the time in five-minute steps.
        builder.AddAttribute(119, "step", "300");
        builder.AddAttribute(120, "value", _from.ToString(@"hh\:mm", CultureInfo.InvariantCulture));
        builder.AddAttribute(121, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, FromAsync));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(123, "label");
        builder.AddAttribute(124, "class", "abk-fr");
        builder.AddMarkupContent(125, "<span class=\"abk-k\">Finishes</span>");
        builder.OpenElement(126, "input");
        builder.AddAttribute(127, "class", "abk-in");
        builder.AddAttribute(128, "type", "time");
        builder.AddAttribute(129, "step", "300");
        builder.AddAttribute(130, "value", _to.ToString(@"hh\:mm", CultureInfo.InvariantCulture));
        builder.AddAttribute(131, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToAsync));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(133, "span");
        builder.AddAttribute(134, "class", "abk-k");
        builder.AddAttribute(135, "aria-live", "polite");
        // A live summary of the computed Start and End, so a shift crossing midnight is read out
        // as such.
        builder.AddContent(136, OwnRosterWords.When(Start, End));
        builder.CloseElement();

        // Repeats are offered only for a new booking, which matches Ask sending none for an edit.
        if (!IsEdit)
        {
            builder.OpenElement(137, "label");
            builder.AddAttribute(138, "class", "abk-fr");
            builder.AddMarkupContent(139, "<span class=\"abk-k\">Repeats</span>");
            builder.OpenElement(140, "select");
            builder.AddAttribute(141, "class", "abk-in");
            builder.AddAttribute(142, "value", _repeat);
            builder.AddAttribute(143, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, RepeatAsync));
            foreach (var (every, words) in OwnRosterWords.RepeatChoices)
            {
                builder.OpenElement(144, "option");
                builder.AddAttribute(145, "value", every);
                builder.AddContent(146, words);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            if (_repeat > 0)
            {
                builder.OpenElement(147, "label");
                builder.AddAttribute(148, "class", "abk-fr");
                builder.AddMarkupContent(149, "<span class=\"abk-k\">Until</span>");
                builder.OpenComponent<DsDateField<string>>(150);
                builder.AddComponentParameter(151, "Class", "abk-in");
                builder.AddComponentParameter(152, "Value",
                    _until?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "");
                builder.AddComponentParameter(153, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, UntilAsync));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else if (_detail is { LaterRepeats: > 0 } detail)
        {
            builder.OpenElement(154, "label");
            builder.AddAttribute(155, "class", "abk-fr");
            builder.OpenElement(156, "input");
            builder.AddAttribute(157, "type", "checkbox");
            builder.AddAttribute(158, "checked", _andLater);
            builder.AddAttribute(159, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, LaterAsync));
            builder.CloseElement();
            builder.OpenElement(161, "span");
            builder.AddAttribute(162, "class", "abk-k");
            builder.AddContent(163, "Also change the ");
            builder.AddContent(164, detail.LaterRepeats == 1 ? "later shift" : $"{detail.LaterRepeats} later shifts");
            builder.AddContent(165, " of this booking: moved by the same amount, with this shift's contractor, rate, funding, type, place and notes");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildWhere(RenderTreeBuilder builder, OwnBookChoicesDto choices)
    {
        builder.OpenElement(167, "section");
        builder.AddAttribute(168, "class", "abk-cd");
        builder.AddAttribute(169, "aria-labelledby", _id + "-where");
        builder.OpenElement(170, "div");
        builder.AddAttribute(171, "class", "abk-cdh");
        builder.OpenElement(172, "h3");
        builder.AddAttribute(173, "class", "abk-cdt");
        builder.AddAttribute(174, "id", _id + "-where");
        builder.AddContent(175, "Where and notes");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(177, "div");
        builder.AddAttribute(178, "class", "abk-cdb");

        builder.OpenElement(179, "label");
        builder.AddAttribute(180, "class", "abk-fr");
        builder.AddMarkupContent(181, "<span class=\"abk-k\">Where</span>");
        builder.OpenElement(182, "select");
        builder.AddAttribute(183, "class", "abk-in");
        builder.AddAttribute(184, "value", IdText(_placeId));
        builder.AddAttribute(185, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PlaceAsync));
        builder.OpenElement(186, "option");
        // An empty value attribute, so picking this option sends empty text that PlaceAsync turns
        // into no place.
        builder.AddAttribute(187, "value");
        builder.AddContent(188, "Not said");
        builder.CloseElement();
        foreach (var place in choices.Places)
        {
            builder.OpenElement(189, "option");
            builder.AddAttribute(190, "value", place.Id);
            builder.AddContent(191, place.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(193, "label");
        builder.AddAttribute(194, "class", "abk-fr");
        builder.AddMarkupContent(195, "<span class=\"abk-k\">Notes for the contractor</span>");
        builder.OpenElement(196, "textarea");
        builder.AddAttribute(197, "class", "abk-in");
        builder.AddAttribute(198, "rows", "2");
        builder.AddAttribute(199, "maxlength", 2000);
        builder.AddAttribute(200, "value", BindConverter.FormatValue(_notes));
        // Notes update on every keystroke without a cost check; they still enter the fingerprint,
        // so typed notes bring up the prompt before discarding.
        builder.AddAttribute(201, "oninput", EventCallback.Factory.CreateBinder(this, value => _notes = value, _notes));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<DsGrammar>(203);
        builder.AddComponentParameter(204, "Value", _notes);
        builder.AddComponentParameter(205, "Label", "Notes for the contractor");
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildCost(RenderTreeBuilder builder)
    {
        // Nothing is drawn until a check has come back.
        if (_check is not { } check) return;
        builder.OpenElement(206, "section");
        builder.AddAttribute(207, "class", "abk-cd");
        builder.AddAttribute(208, "aria-labelledby", _id + "-check");
        builder.AddAttribute(209, "aria-live", "polite");
        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "class", "abk-cdh");
        builder.OpenElement(212, "h3");
        builder.AddAttribute(213, "class", "abk-cdt");
        builder.AddAttribute(214, "id", _id + "-check");
        builder.AddContent(215, "Cost");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(217, "div");
        builder.AddAttribute(218, "class", "abk-cdb");
        builder.OpenElement(219, "p");
        builder.AddAttribute(220, "class", "dnote");
        // A null tone leaves the attribute off, so a free shift shows as a plain note and any
        // other as a warning.
        builder.AddAttribute(221, "data-tone", check.Free ? null : "warn");
        builder.AddAttribute(222, "role", "note");
        builder.AddContent(223, check.FreeWords);
        builder.CloseElement();
        builder.OpenElement(225, "span");
        builder.AddAttribute(226, "class", "abk-k");
        builder.AddContent(227, OwnRosterWords.Hours(check.Hours));
        builder.AddMarkupContent(228, " · ");
        builder.AddContent(229, OwnRosterWords.Money(check.Cost));
        builder.CloseElement();
        // The funding note appears only when the check gives funding words, and it warns when the
        // cost is not within the funding.
        if (!string.IsNullOrEmpty(check.FundingWords))
        {
            builder.OpenElement(230, "p");
            builder.AddAttribute(231, "class", "dnote");
            builder.AddAttribute(232, "data-tone", check.WithinFunding ? null : "warn");
            builder.AddAttribute(233, "role", "note");
            builder.AddContent(234, check.FundingWords);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildFoot(RenderTreeBuilder builder)
    {
        builder.OpenElement(236, "div");
        builder.AddAttribute(237, "class", "dfoot");
        if (_failure is { } failure)
        {
            builder.OpenElement(238, "p");
            builder.AddAttribute(239, "class", "dnote");
            builder.AddAttribute(240, "data-tone", "bad");
            builder.AddAttribute(241, "role", "alert");
            builder.AddContent(242, failure);
            builder.CloseElement();
        }
        // The left-out summary sits above the Close button of the partial save.
        if (_leftOut is { } leftOut)
        {
            builder.OpenElement(243, "p");
            builder.AddAttribute(244, "class", "dnote");
            builder.AddAttribute(245, "data-tone", "warn");
            builder.AddAttribute(246, "role", "status");
            builder.AddContent(247, leftOut);
            builder.CloseElement();
        }

        builder.OpenElement(248, "div");
        builder.AddAttribute(249, "class", "dfoot-row");
        // After a partial save, Close calls FinishAsync in place of Cancel's RequestCloseAsync,
        // and OnAfterRenderAsync focuses it through _close.
        if (_saved is not null)
        {
            builder.OpenElement(250, "button");
            builder.AddAttribute(251, "type", "button");
            builder.AddAttribute(252, "class", "dsave");
            builder.AddAttribute(253, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FinishAsync));
            builder.AddElementReferenceCapture(254, r => _close = r);
            builder.AddContent(255, "Close");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(256, "button");
            builder.AddAttribute(257, "type", "button");
            builder.AddAttribute(258, "class", "dcancel");
            // aria-disabled is set while saving, because RequestCloseAsync ignores the click then;
            // otherwise the null leaves it off.
            builder.AddAttribute(259, "aria-disabled", _busy ? "true" : null);
            builder.AddAttribute(260, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCloseAsync));
            builder.AddContent(261, "Cancel");
            builder.CloseElement();
        }
        // Save is hidden after a partial save and when there are no contractors.
        if (_saved is null && _choices?.Contractors is { Count: > 0 })
        {
            builder.OpenElement(262, "button");
            builder.AddAttribute(263, "type", "button");
            builder.AddAttribute(264, "class", "dsave");
            builder.AddAttribute(265, "disabled", !CanSave);
            builder.AddAttribute(266, "aria-disabled", _busy ? "true" : null);
            builder.AddAttribute(267, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            // Example labels: a new booking with a repeat picked reads Book these shifts, while an
            // edit reads Save changes.
            builder.AddContent(268, _busy ? "Saving…" : IsEdit ? "Save changes" : _repeat > 0 ? "Book these shifts" : "Book shift");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The prompt is part of the panel whenever the drawer is open; the wrapper's data-confirm
    /// decides whether it shows.
    /// </summary>
    private void BuildConfirm(RenderTreeBuilder builder)
    {
        builder.OpenElement(270, "div");
        builder.AddAttribute(271, "class", "dconf");
        builder.OpenElement(272, "div");
        builder.AddAttribute(273, "class", "dconf-box");
        builder.AddAttribute(274, "role", "alertdialog");
        builder.AddAttribute(275, "aria-label", "Discard changes?");
        builder.AddMarkupContent(276, "<span class=\"dconf-t\">Discard changes?</span>");
        builder.OpenElement(277, "span");
        builder.AddAttribute(278, "class", "dconf-s");
        // The message differs: an edit leaves the kept shift as it was, and a new booking leaves
        // nothing booked.
        builder.AddContent(279, IsEdit ? "Nothing has been saved. The shift is as it was." : "Nothing has been booked. What you set here has not been saved.");
        builder.CloseElement();

        builder.OpenElement(281, "div");
        builder.AddAttribute(282, "class", "dconf-a");
        builder.OpenElement(283, "button");
        builder.AddAttribute(284, "type", "button");
        builder.AddAttribute(285, "class", "dcancel");
        builder.AddAttribute(286, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, KeepEditing));
        // _keepEditing receives focus when the prompt appears.
        builder.AddElementReferenceCapture(287, r => _keepEditing = r);
        builder.AddContent(288, "Keep editing");
        builder.CloseElement();
        builder.OpenElement(290, "button");
        builder.AddAttribute(291, "type", "button");
        builder.AddAttribute(292, "class", "ddiscard");
        builder.AddAttribute(293, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardAsync));
        builder.AddContent(294, "Discard");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
