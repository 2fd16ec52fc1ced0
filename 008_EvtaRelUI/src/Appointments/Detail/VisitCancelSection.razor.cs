/*
 * Renders the cancel-a-visit form by hand in `BuildRenderTree`. It sends the cancellation down one
 * of three routes: recording the worker off sick, a staff-cannot-come request, or a plain
 * visit-outcome write. Opening the section resets all form state, reads the sick-day preview and
 * asks the API for an outcome preview. Picking an asker or toggling no-notice reruns that preview,
 * and a sequence counter discards replies that a newer request has overtaken. A commit reports
 * back through `OnChanged` on success, `OnStale` when the card is out of date, or
 * `OpenChanged(false)` to close. While a reason is typed, the form registers itself with the
 * `EditorRegistry`.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Services.Editors;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>Cancel a visit — who asked, the notice, the reason, and the cancellation beside it.
/// The rules live behind <see cref="DetailCancel"/> and the API.</summary>
public class VisitCancelSection : ComponentBase, IDisposable
{
    /// <summary>
    /// Required; `Detail.Card` supplies the key, version, start, worker and clients used by every
    /// request below.
    /// </summary>
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = default!;
    [Parameter] public ApptCentreDto? Centre { get; set; }
    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Parameter] public EventCallback OnStale { get; set; }
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Local mirror of `DetailCancel.Asker`; in `AskersFor`, any value other than Client or
    /// Organisation maps to `StaffCannotCome`.
    /// </summary>
    private enum Asker { Client, Organisation, StaffCannotCome }
    private enum Away { Sick, Family, Other }

    /// <summary>The askers the viewer may pick, with their labels.</summary>
    private (Asker, string)[] AskersFor => DetailCancel.Askers(Detail.Actions?.CancelAsAbsence == true, Detail.Card.Clients.Count > 0, Detail.Card.WorkerId is not null).Select(a => a switch
    {
        DetailCancel.Asker.Client => (Asker.Client, "The client or family"),
        DetailCancel.Asker.Organisation => (Asker.Organisation, "The organisation"),
        _ => (Asker.StaffCannotCome, "The staff member cannot come"),
    }).ToArray();

    /// <summary>A role that may record the worker's sickness sees "Sick" first — it records the worker off sick instead of cancelling.</summary>
    private (Away, string)[] AwaysFor => Centre?.Viewer.CanOffSick == true
        ? [(Away.Sick, "Sick"), (Away.Family, "Family"), (Away.Other, "Other")]
        : [(Away.Family, "Family"), (Away.Other, "Other")];

    /// <summary>
    /// Overwritten on each opening with the first entry of `AwaysFor`: Sick when the viewer may
    /// record sickness, otherwise Family.
    /// </summary>
    private Away _away = Away.Other;
    /// <summary>
    /// True only on the staff path with Sick chosen; this switches the commit from a cancellation
    /// to an off-sick record.
    /// </summary>
    private bool SickHere => _who == Asker.StaffCannotCome && _away == Away.Sick;
    /// <summary>
    /// Refocus bookkeeping: dropped on open, told of every render, wanted after a commit that did
    /// not land, and taken after render to decide whether to move focus.
    /// </summary>
    private readonly DetailRefocus _keys = new();

    /// <summary>
    /// Clears the shown problem and tries the sick-day read; that read returns at once unless the
    /// new choice makes `SickHere` true.
    /// </summary>
    private async Task SetAway(Away away)
    {
        _away = away;
        _problem = null;
        await ReadSickTakeAsync();
    }

    // How the sick day falls on the carded shift — read once with no save, so the line that names it is true by the time they send.
    private LeaveFormRules.ShiftTake? _sickTake;

    /// <summary>
    /// Cached once per opening; `OnParametersSetAsync` resets `_sickTake` to null so a reopened
    /// form reads again.
    /// </summary>
    private async Task ReadSickTakeAsync()
    {
        // Skips when not on the sick path, when a take was already read, or when the card has no
        // worker.
        if (!SickHere || _sickTake != null || Detail.Card.WorkerId is not int worker) return;
        try
        {
            var preview = await Api.PreviewOffSickAsync(new ApptOffSickRequest { WorkerId = worker, From = Detail.Card.Start, Key = Detail.Card.Key });
            // Takes the first previewed shift whose key or start matches the card; with no match,
            // or on any failure, `SickLine` is given null.
            _sickTake = preview.Preview?.Shifts.FirstOrDefault(s => s.Key == Detail.Card.Key || s.Start == Detail.Card.Start)?.How;
        }
        catch (Exception) { _sickTake = null; }
    }

    // Held while the reason has text — a tick, or a re-render that lands while they are typing, must not destroy it.
    private bool HoldsTyping => Open && !string.IsNullOrWhiteSpace(_reason);
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The label callback yields a name only while `HoldsTyping`, so the registry sees an editor
    /// only when there is typed text to lose. Without a cascaded lifetime, the default token is
    /// passed.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(() => HoldsTyping ? "Shift cancellation (reason)" : null, Lifetime?.Closed ?? default);
    public void Dispose() => _tracked?.Dispose();
    private IDisposable? _tracked;

    private bool _busy;
    private bool _wasOpen;
    private bool _focusPending;
    private string? _reason;
    private string? _problem;
    private bool _noNotice;
    /// <summary>The API's read of the day — its suggested level and the stage's reading. Never a rule the page keeps.</summary>
    private ApptOutcomePreviewDto? _preview;
    /// <summary>
    /// Starts as Cancelled and may be replaced by the API's suggested outcome in `PreviewAsync`.
    /// </summary>
    private VisitOutcome _notice = VisitOutcome.Cancelled;
    /// <summary>
    /// Bumped by every preview; each reply is kept only if its captured value still equals `_seq`.
    /// </summary>
    private int _seq;
    /// <summary>Who asked for the cancellation.</summary>
    private Asker _who = Asker.Client;
    private ElementReference _reasonBox;
    private ElementReference _commit;

    /// <summary>
    /// `&amp;&amp;` binds tighter than `||`. The sick path alone is enough, since its note is
    /// optional. Otherwise a non-blank reason is needed, plus either the staff path or a preview
    /// without a problem. For example, asker Client with the preview still null gives false.
    /// </summary>
    private bool CanCancel => SickHere
        || (_who == Asker.StaffCannotCome || _preview is { Problem: null }) && !string.IsNullOrWhiteSpace(_reason);

    /// <summary>
    /// Null rather than "false", so Blazor omits `aria-disabled` entirely when not busy.
    /// </summary>
    private string? Busy => _busy ? "true" : null;

    protected override async Task OnParametersSetAsync()
    {
        // Acts only on an open/closed transition, so later parameter sets from the parent do not
        // wipe what is being typed.
        if (Open == _wasOpen) return;
        _wasOpen = Open;
        if (!Open) return;
        // An empty choice list gives the default tuple, whose asker is Client, the enum's first
        // value.
        _who = AskersFor.FirstOrDefault().Item1;
        _away = AwaysFor[0].Item1;
        _notice = VisitOutcome.Cancelled;
        _reason = null;
        _noNotice = false;
        _problem = null;
        _preview = null;
        _sickTake = null;
        // Consumed once by `OnAfterRenderAsync` to put the caret in the reason box.
        _focusPending = true;
        _keys.Drop();
        // The sick read goes first so the off-sick line is ready before the outcome preview
        // returns.
        await ReadSickTakeAsync();
        await PreviewAsync(debounce: false);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!Open) return;
        if (_focusPending)
        {
            _focusPending = false;
            // Focus can throw if the element is not attached yet; that is ignored and the form
            // still works.
            try { await _reasonBox.FocusAsync(); } catch { }
            return;
        }
        // After a failed or refused commit, focus goes to the send button when it can be pressed
        // again, otherwise back to the reason box.
        if (!_keys.Take(_busy)) return;
        try { await (CanCancel ? _commit : _reasonBox).FocusAsync(); } catch { }
    }

    private async Task SetWho(Asker who)
    {
        _who = who;
        _problem = null;
        await ReadSickTakeAsync();
        // The staff-cannot-come route never reads the outcome preview, so none is requested for
        // it.
        if (who != Asker.StaffCannotCome) await PreviewAsync(debounce: false);
    }

    private async Task PreviewAsync(bool debounce)
    {
        var seq = ++_seq;
        // With debounce, a call made within 250 ms bumps `_seq`, and this one then returns without
        // calling the API.
        if (debounce) await Task.Delay(250);
        if (seq != _seq) return;
        try
        {
            ApptOutcomePreviewDto preview = await Api.PreviewVisitOutcomeAsync(Request());
            if (seq != _seq) return;
            // If the API suggests a different cancellation level or NoShow, the form adopts it and
            // previews again. For example, `_notice` Cancelled with suggestion NoShow sets
            // `_notice` to NoShow and sends a second request, so the shown reading matches what
            // will be sent.
            if (preview.Suggested is VisitOutcome suggested && suggested != _notice
                && (OutcomeRules.IsCancellation(suggested) || suggested == VisitOutcome.NoShow))
            {
                _notice = suggested;
                preview = await Api.PreviewVisitOutcomeAsync(Request());
                if (seq != _seq) return;
            }
            _preview = preview;
        }
        catch (Exception e) { if (seq == _seq) _problem = e.ToUserMessage(); }
    }

    /// <summary>
    /// Shared by preview and commit, so both carry the same outcome, notice flag and reason.
    /// Organisation maps to Office, and every other asker maps to Client.
    /// </summary>
    private ApptSetOutcomeRequest Request() => new()
    {
        Key = Detail.Card.Key,
        Version = Detail.Card.Version,
        Outcome = _notice,
        ClientId = DetailCancel.ClientOf(Detail),
        ClientSide = Detail.AsClient,
        CancelledBy = _who == Asker.Organisation ? ApptCancelledBy.Office : ApptCancelledBy.Client,
        Reason = string.IsNullOrWhiteSpace(_reason) ? null : _reason.Trim(),
        NoNotice = _noNotice,
    };

    private async Task CancelVisitAsync()
    {
        // The button's disabled state can lag a render, so both conditions are checked again here.
        if (!CanCancel || _busy) return;
        _busy = true; _problem = null;
        var landed = false;
        try
        {
            ApptWriteResultDto result;
            // Records the worker off sick with the reason as an optional note, then refetches the
            // shift so the parent receives the updated card.
            if (SickHere && Detail.Card.WorkerId is int worker)
            {
                var refused = (await Api.RecordOffSickAsync(new ApptOffSickRequest
                { WorkerId = worker, From = Detail.Card.Start, Key = Detail.Card.Key, Note = string.IsNullOrWhiteSpace(_reason) ? null : _reason.Trim() })).Problem;
                if (refused != null) result = new ApptWriteResultDto { Problem = refused };
                else
                {
                    ApptShiftDetailDto? fresh = null;
                    try { fresh = await Api.GetApptShiftAsync(Detail.Card.Key, null); } catch { }
                    // The refetch failed after the sickness was recorded. Treating that as landed
                    // and stale closes the form and leaves the parent to reload.
                    if (fresh == null)
                    {
                        landed = true;                    // the worker is off whatever the picture said — a stale close refetches anyway
                        _reason = null; await OpenChanged.InvokeAsync(false); await OnStale.InvokeAsync();
                        return;
                    }
                    result = new ApptWriteResultDto { Shift = fresh };
                }
            }
            else if (_who == Asker.StaffCannotCome)
            {
                var cannot = await Api.StaffCannotComeAsync(new ApptCannotComeRequest
                { Key = Detail.Card.Key, Version = Detail.Card.Version,
                  Reason = (_away == Away.Family ? "Family: " : "Other: ") + _reason!.Trim() });
                result = new ApptWriteResultDto { Problem = cannot.Problem, Shift = cannot.Shift };
            }
            else result = await Api.SetVisitOutcomeAsync(Request());
            if (result.Problem is string problem)
            {
                _problem = problem;
                // A stale problem asks the parent to refresh; the `finally` block still clears
                // busy and wants refocus.
                if (DetailWrites.IsStale(problem)) { await OnStale.InvokeAsync(); return; }
            }
            else if (result.Shift is ApptShiftDetailDto landing)
            {
                // Marks success so no refocus is requested, and clears the reason so `HoldsTyping`
                // lets the editor registration go.
                landed = true;
                _reason = null;
                await OnChanged.InvokeAsync(landing);
            }
        }
        catch (Exception e) { _problem = e.ToUserMessage(); }
        finally { _busy = false; if (!landed) _keys.Want(); }
    }

    /// <summary>Back out, typed reason dropped.</summary>
    private Task BackAsync()
    {
        // Ignored while a commit is in flight, so the form cannot close under a pending write.
        if (_busy) return Task.CompletedTask;
        _reason = null;
        return OpenChanged.InvokeAsync(false);
    }

    /// <summary>Escape backs out.</summary>
    private Task KeyAsync(KeyboardEventArgs e) => e.Key == "Escape" ? BackAsync() : Task.CompletedTask;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Called before the open check so every render, open or closed, is reported to the refocus
        // tracker.
        _keys.Drawn(_busy);
        if (!Open) return;

        b.OpenElement(0, "section");
        b.AddAttribute(1, "class", "avd-sec avd-form");
        b.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        // Keeps key presses, Escape included, from reaching handlers outside this section.
        b.AddEventStopPropagationAttribute(3, "onkeydown", true);
        b.AddMarkupContent(4, "<h3 class=\"avd-sh\">Cancel this shift</h3>");

        b.OpenElement(5, "div");
        b.AddAttribute(6, "class", "avd-fm");

        // Who asked
        b.OpenElement(7, "div");
        b.AddAttribute(8, "class", "avd-inl");
        b.AddMarkupContent(9, "<span class=\"avd-k\">Who asked</span>");
        b.OpenComponent<VisitRadios<Asker>>(10);
        b.AddComponentParameter(11, "Class", "avd-pk");
        b.AddComponentParameter(12, "Label", "Who asked");
        b.AddComponentParameter(13, "Choices", AskersFor);
        b.AddComponentParameter(14, "Value", _who);
        b.AddComponentParameter(15, "OnPick", EventCallback.Factory.Create<Asker>(this, SetWho));
        b.CloseComponent();
        b.CloseElement();

        // The staff path asks why they cannot come; other askers see the notice reading instead.
        if (_who == Asker.StaffCannotCome)
        {
            // Why the staff member cannot come
            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "avd-inl");
            b.AddMarkupContent(18, "<span class=\"avd-k\">Why</span>");
            b.OpenComponent<VisitRadios<Away>>(19);
            b.AddComponentParameter(20, "Class", "avd-pk");
            b.AddComponentParameter(21, "Label", "Why they cannot come");
            b.AddComponentParameter(22, "Choices", AwaysFor);
            b.AddComponentParameter(23, "Value", _away);
            b.AddComponentParameter(24, "OnPick", EventCallback.Factory.Create<Away>(this, SetAway));
            b.CloseComponent();
            b.CloseElement();
        }
        else
        {
            // The notice the client gave
            b.OpenElement(25, "div");
            b.AddAttribute(26, "class", "avd-inl");
            b.AddMarkupContent(27, "<span class=\"avd-k\">Notice</span>");
            b.OpenElement(28, "span");
            var read = _preview;
            // Blank until the first preview arrives.
            b.AddContent(29, read != null
                ? ShiftStageRules.NoticeLine(_notice, read.NoticeHours, read.BookedInside, read.BeforeTap, _who == Asker.Organisation, read.NoticeBy)
                : "");
            b.CloseElement();
            b.CloseElement();
        }

        // The reason
        b.OpenElement(30, "label");
        b.AddAttribute(31, "class", "avd-inl");
        b.OpenElement(32, "span");
        b.AddAttribute(33, "class", "avd-k");
        b.AddContent(34, SickHere ? "Note · optional" : "Reason");
        b.CloseElement();
        b.OpenElement(36, "input");
        b.AddAttribute(37, "class", "avd-fin avd-grow");
        b.AddAttribute(38, "maxlength", "500");
        b.AddAttribute(39, "placeholder", SickHere ? "What they said"
            : _who == Asker.StaffCannotCome ? "Why the staff member cannot come"
            : DetailCancel.ReasonHint(_who == Asker.Organisation));
        b.AddAttribute(40, "value", BindConverter.FormatValue(_reason));
        // Typing updates `_reason` only; no preview is requested per keystroke.
        b.AddAttribute(41, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => _reason = value, _reason));
        // Lets Blazor know the input changes `value` itself, so re-renders while typing do not
        // fight the caret.
        b.SetUpdatesAttributeName("value");
        b.AddElementReferenceCapture(42, r => _reasonBox = r);
        b.CloseElement();
        b.CloseElement();

        // What will happen
        if (SickHere)
        {
            b.OpenElement(43, "span");
            b.AddAttribute(44, "class", "avd-k");
            b.AddContent(45, DetailCancel.SickLine(Detail.Card.WorkerName, _sickTake));
            b.CloseElement();
        }
        else if (_who == Asker.StaffCannotCome)
        {
            b.OpenElement(46, "span");
            b.AddAttribute(47, "class", "avd-k");
            b.AddContent(48, DetailCancel.CannotComeLine(Detail.Card.WorkerName));
            b.CloseElement();
        }
        else if (_preview is { Problem: null } shown)
        {
            b.OpenElement(49, "span");
            b.AddAttribute(50, "class", "avd-k");
            b.AddContent(51, DetailCancel.Line(shown, _notice, Detail.Card.IsSeries));
            b.CloseElement();
            // Each linked line comes from the preview and is shown beneath the main line.
            foreach (string linked in shown.Linked)
            {
                b.OpenElement(52, "span");
                b.AddAttribute(53, "class", "avd-k");
                b.AddContent(54, linked);
                b.CloseElement();
            }
        }

        // Preview problems are hidden on the staff path because that route does not depend on the
        // preview.
        if (_who != Asker.StaffCannotCome && _preview?.Problem is string previewProblem)
        {
            b.OpenElement(55, "div");
            b.AddAttribute(56, "class", "avd-problem");
            b.AddAttribute(57, "role", "alert");
            b.AddContent(58, previewProblem);
            b.CloseElement();
        }
        if (_problem is string problem)
        {
            b.OpenElement(59, "div");
            b.AddAttribute(60, "class", "avd-problem");
            b.AddAttribute(61, "role", "alert");
            b.AddContent(62, problem);
            b.CloseElement();
        }
        b.CloseElement();

        // The fact column and the buttons
        b.OpenElement(64, "div");
        b.AddAttribute(65, "class", "avd-facts");

        b.OpenComponent<NoNoticeTick>(66);
        // Shown only off the staff path, and only to viewers who may change the visit or when the
        // card allows cancelling as absence.
        b.AddComponentParameter(67, "Show", _who != Asker.StaffCannotCome
            && (Centre?.Viewer.CanChange == true || Detail.Actions?.CancelAsAbsence == true));
        b.AddComponentParameter(68, "Value", _noNotice);
        // Toggling changes the request, so the preview and suggested level are read again.
        b.AddComponentParameter(69, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _noNotice = value; return PreviewAsync(debounce: false); }));
        b.CloseComponent();

        b.OpenComponent<NotifyNote>(71);
        b.AddComponentParameter(72, "Centre", Centre);
        b.CloseComponent();

        b.OpenElement(74, "button");
        b.AddAttribute(75, "type", "button");
        b.AddAttribute(76, "class", "dcancel");
        b.AddAttribute(77, "aria-disabled", Busy);
        b.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
        b.AddContent(79, "Back");
        b.CloseElement();

        b.OpenElement(81, "button");
        b.AddAttribute(82, "type", "button");
        b.AddAttribute(83, "class", "dsave");
        // Disabled until `CanCancel` holds; `aria-disabled` separately marks an in-flight commit.
        b.AddAttribute(84, "disabled", !CanCancel);
        b.AddAttribute(85, "aria-disabled", Busy);
        b.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelVisitAsync));
        b.AddElementReferenceCapture(87, r => _commit = r);
        // The label names the staff-path action differently because it removes the worker rather
        // than cancelling the shift.
        b.AddContent(88, _who == Asker.StaffCannotCome ? "Take them off" : "Cancel the shift");
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();
    }
}
