using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>The foot of the detail page, in two shapes.
///
/// While the visit still waits for a decision it is the note field, Approve (labelled as the one thing
/// it does, with the line beneath it), and Keep the earlier decision when there was one.
///
/// Once decided it is the row of what can be done next. No button is switched off without saying why:
/// an act that cannot run is marked disabled and points, with aria-describedby, at a line beneath the
/// row naming every act that shares its reason.</summary>
public partial class VisitFoot : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public ApptShiftDetailDto? Detail { get; set; }
    [Parameter] public ApptCentreDto? Centre { get; set; }
    [Parameter, EditorRequired] public VisitReviewState? Review { get; set; }
    [Parameter] public RenderFragment? NoteField { get; set; }

    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Parameter] public EventCallback OnStale { get; set; }
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }
    [Parameter] public EventCallback<RosterReviewRequest> OnReview { get; set; }
    [Parameter] public EventCallback<string> OnFindCover { get; set; }
    [Parameter] public EventCallback<VisitStart> OnStart { get; set; }
    [Parameter] public EventCallback OnGone { get; set; }
    [Parameter] public EventCallback OnLost { get; set; }
    [Parameter] public DetailKmSaving? KmSaving { get; set; }

    /// <summary>The version a write is aimed at, after any km correction already saved.</summary>
    private int V(ApptShiftCardDto c) => KmSaving?.VersionOf(c) ?? c.Version;

    [Parameter] public DetailFootAct? FocusOn { get; set; }
    [Parameter] public bool DrawsAnswer { get; set; }

    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The id prefix is per instance, so two foots on one page never share aria ids.
    /// </summary>
    private readonly string _uid = "avdf" + System.Guid.NewGuid().ToString("N")[..8];
    private DetailKeyboard? _keyboard;
    private ElementReference _approve, _keep;
    private readonly Dictionary<DetailFootAct, ElementReference> _buttons = new();
    private ElementReference? _pressed;
    private DetailFootAct? _focusAct;
    private DetailBarAct? _focusBar;
    private ApptShiftCardDto? _wrote;
    private readonly DetailRefocus _keys = new();
    private VisitReviewState? _listening;
    private string? _problem;
    private bool _busy;
    private Held? _held;
    private ApptShiftDetailDto Shown => _held?.On ?? Detail!;

    /// <summary>The foot's acts for the shift shown, as far as the host can carry them out; the
    /// corrections are an overseer's.</summary>
    private IReadOnlyList<DetailFootItem>? Acts => Detail is null ? null : DetailFoot.Acts(Shown,
        new DetailFootReader(OnSlide.HasDelegate, OnReview.HasDelegate, OnFindCover.HasDelegate,
            CanExtend: OnSlide.HasDelegate, CanPutRight: OnStart.HasDelegate && Centre?.Viewer.CanReview == true),
        DetailHold.Cutoff(Centre), Centre?.Now ?? DateTime.Now);
    private bool CanApproveNow => DetailReview.CanApprove(Shown, Review!.Choice, Review.Basis, Review.Cut,
        Review.Told(Shown.Card.Start), Review.CancelReason) && !WaitsForTick;

    /// <summary>A did-not-attend warning holds approval back until the staff tick that they checked the
    /// worker was not there.</summary>
    private bool WaitsForTick => DetailReview.DidNotAttendWarning(Shown, Review!.Choice) != null && !Review.CheckedNotThere;

    private string? Busy => _busy ? "true" : null;

    /// <summary>A decision that closed the question, kept with the words it was made with until the page
    /// draws the answer.</summary>
    private sealed record Held(ApptShiftDetailDto On, DetailFootAct? Act, DetailBarAct? Bar, ApptShiftCardDto Wrote,
        ElementReference? Pressed, string Label, string Line);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Records whether this render happens mid-write, before either shape is built, so the
        // focus logic after the render knows what state the buttons were drawn in.
        _keys.Drawn(_busy);
        if (Shown.CanDecide) BuildDecision(builder);
        else BuildActs(builder);
    }

    private void BuildDecision(RenderTreeBuilder builder)
    {
        string line = _held?.Line ?? (WaitsForTick
            ? "Tick that you have checked they did not attend"
            : DetailReview.ApproveLine(Shown, Review!.Choice, Review.Basis, Review.Cut, Review.Told(Shown.Card.Start), Review.CancelReason));
        string lineId = _uid + "-ap";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "avd-ft");
        builder.AddAttribute(2, "data-page-foot");
        builder.AddContent(3, NoteField);
        builder.AddMarkupContent(4, " ");

        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "type", "button");
        builder.AddAttribute(7, "class", "avd-apbtn");
        // aria-disabled is used rather than disabled so the button stays focusable and its reason
        // stays readable. Clicks still arrive, which is why ApproveAsync checks everything again.
        builder.AddAttribute(8, "aria-disabled", CanApproveNow && !_busy ? null : "true");
        builder.AddAttribute(9, "aria-describedby", line.Length > 0 ? lineId : null);
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApproveAsync));
        builder.AddElementReferenceCapture(11, r => _approve = r);
        builder.AddContent(12, _held?.Label ?? DetailReview.ApproveLabel(Review!.Choice));
        builder.CloseElement();

        if (line.Length > 0)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "avd-aps");
            builder.AddAttribute(15, "id", lineId);
            builder.AddContent(16, line);
            builder.CloseElement();
        }

        if (Shown.CanKeepEarlier)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "avd-fta");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "avd-ftn");
            // With no earlier decision recorded, the sentence reads "It was approved."
            builder.AddContent(21, "It was " + Lower(Shown.EarlierDecision ?? "approved") + ".");
            builder.CloseElement();
            builder.AddMarkupContent(24, " ");
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "class", "dcancel");
            builder.AddAttribute(28, "aria-disabled", Busy);
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, KeepEarlierAsync));
            builder.AddElementReferenceCapture(30, r => _keep = r);
            builder.AddContent(31, "Keep the earlier decision");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (_problem is { } problem)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "avd-problem");
            builder.AddAttribute(34, "role", "alert");
            builder.AddContent(35, problem);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildActs(RenderTreeBuilder builder)
    {
        IReadOnlyList<DetailFootItem>? acts = Acts;
        // With no acts, the whole foot is left out rather than drawing an empty row.
        if (acts == null || acts.Count == 0) return;

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "avd-ft");
        builder.AddAttribute(38, "data-page-foot");

        if (_problem is { } problem)
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "avd-problem");
            builder.AddAttribute(41, "role", "alert");
            builder.AddContent(42, problem);
            builder.CloseElement();
        }

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "avd-fta");
        // The notify note appears only when a restore or put back can actually run.
        if (acts.Any(a => (a.Act is DetailFootAct.RestoreVisit or DetailFootAct.PutBack) && a.Why == null))
        {
            builder.OpenElement(45, "span");
            builder.AddAttribute(46, "class", "avd-ftn");
            builder.OpenComponent<NotifyNote>(47);
            builder.AddComponentParameter(48, "Centre", Centre);
            builder.CloseComponent();
            builder.CloseElement();
        }
        foreach (DetailFootItem item in acts)
        {
            string css = item.Primary ? "dsave"
                : item.Act is DetailFootAct.Remove or DetailFootAct.DeletePending ? "ddelete" : "dcancel";
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "type", "button");
            builder.AddAttribute(51, "class", css);
            builder.AddAttribute(52, "aria-disabled", item.Why == null && !_busy ? null : "true");
            builder.AddAttribute(53, "aria-describedby", item.Why == null ? null : ReasonId(item.Why));
            builder.AddAttribute(54, "title", item.Why);
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAsync(item)));
            // Keyed by act, so a button keeps its element and captured reference when the row
            // gains or loses acts.
            builder.SetKey(item.Act);
            builder.AddElementReferenceCapture(56, r => _buttons[item.Act] = r);
            builder.AddContent(57, item.Label);
            builder.CloseElement();
        }
        builder.CloseElement();

        // One line per distinct reason, listing every act it blocks. Each gated button's
        // aria-describedby points at that shared id.
        foreach (IGrouping<string, DetailFootItem> reason in acts.Where(a => a.Why != null).GroupBy(a => a.Why!))
        {
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "avd-ftw");
            builder.AddAttribute(60, "id", ReasonId(reason.Key));
            builder.AddContent(61, string.Join(", ", reason.Select(a => a.Label)));
            builder.AddContent(62, ": ");
            builder.AddContent(63, reason.Key);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        _keyboard = new DetailKeyboard(Js);
        _focusAct = FocusOn;
        if (FocusOn != null) _keys.Want();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Take decides whether a focus request is due for this render. Most renders bring none.
        if (!_keys.Take(_busy)) return;

        // The act that asked for focus is honoured only if the visit it acted on is the one on the page now.
        bool landed = _wrote == null || DetailWords.SameVisit(_wrote, Detail!.Card);
        ElementReference? pressed = _pressed;
        ElementReference? target = landed ? Target() : null;
        // Every focus request is cleared before awaiting, so one request never moves focus twice.
        _wrote = null;
        _pressed = null;
        _focusAct = null;
        _focusBar = null;
        // Focus moves only while it can still land where the press happened. If the user has moved
        // on, or the write answered a different visit, focus is left alone.
        if (!landed || _keyboard == null || !await _keyboard.LandableAsync(pressed)) return;
        // Nothing sensible is left to focus, for example when the pressed act has gone from the
        // row. The page is told so it can place focus itself.
        if (target is not { } t) { await OnLost.InvokeAsync(); return; }
        // The element may already be gone from the DOM by the time focus is attempted. A failed
        // focus is ignored rather than breaking the render.
        try { await t.FocusAsync(); } catch { }
    }

    private ElementReference? Target()
    {
        if (Shown.CanDecide)
        {
            return DetailLanding.Bar(CanApproveNow, Shown.CanKeepEarlier, _focusBar) switch
            {
                DetailBarAct.Approve => _approve,
                DetailBarAct.KeepEarlier => _keep,
                _ => null
            };
        }
        // An act is found only if its button was drawn and captured in this render.
        if (DetailLanding.Foot(Acts, _focusAct) is { } act && _buttons.TryGetValue(act, out var b)) return b;
        return null;
    }

    protected override void OnParametersSet()
    {
        // A held answer is released once the page draws it, or dropped when the page moves to a
        // different visit. The detail is compared by reference.
        Held? h = _held;
        // The detail is compared by reference, so any new detail object counts as a change, even
        // for the same visit.
        if (h != null && Detail != h.On)
        {
            // A detail that is not the answer and belongs to another visit drops the held words.
            // One for the same visit keeps holding.
            if (DrawsAnswer) Release();
            else if (!DetailWords.SameVisit(h.Wrote, Detail!.Card)) Hand();
        }
        // The page may pass a new review state object. Handlers move to it once, so the old one
        // can no longer redraw this component.
        if (ReferenceEquals(_listening, Review)) return;
        if (_listening != null) _listening.Changed -= Redraw;
        _listening = Review;
        Review!.Changed += Redraw;
    }

    /// <summary>
    /// Changed may be raised outside the renderer's context, so the redraw is marshalled through
    /// InvokeAsync.
    /// </summary>
    private void Redraw() => InvokeAsync(StateHasChanged);
    public void Dispose()
    {
        if (_listening != null) _listening.Changed -= Redraw;
        // Disposal of the keyboard helper is not awaited, because Dispose is synchronous.
        _ = _keyboard?.DisposeAsync();
    }

    /// <summary>Stable per reason, so every gated button naming it can point at its line with
    /// aria-describedby.</summary>
    private string ReasonId(string why) => _uid + "-" + ((uint)why.GetHashCode()).ToString();

    /// <summary>"Approved" → "approved", so the earlier decision reads within a sentence.</summary>
    private static string Lower(string s) => s.Length == 0 ? s : char.ToLowerInvariant(s[0]) + s[1..];

    private Task RunAsync(DetailFootItem a)
    {
        // Gated or busy acts can still be clicked because they use aria-disabled. They are ignored
        // here.
        if (a.Why != null || _busy) return Task.CompletedTask;
        var c = Detail!.Card;
        return a.Act switch
        {
            DetailFootAct.Edit or DetailFootAct.OpenShift => OnSlide.InvokeAsync(new ShiftSlide(c.Key)),
            DetailFootAct.EditVisit => OnSlide.InvokeAsync(new VisitSlide(c.Key, null, VisitStart.None, DetailWords.ClientSide(Detail!))),
            DetailFootAct.Cover => OnFindCover.InvokeAsync(c.Key!),
            DetailFootAct.Review when c.WorkerId is int w => OnReview.InvokeAsync(new RosterReviewRequest(w, c.Start.Date)),
            DetailFootAct.BookVisit or DetailFootAct.AttachVisit
                => OnSlide.InvokeAsync(new BookSlide(new BookSeed { Key = c.Key!, AsClientId = DetailWords.ClientSide(Detail!) })),
            DetailFootAct.Cancel => OnStart.InvokeAsync(VisitStart.Cancel),
            DetailFootAct.ChangePlace => OnStart.InvokeAsync(VisitStart.ChangePlace),
            DetailFootAct.SendToAnother when Detail!.Actions is { SendWorkerId: int worker, SendFrom: DateTime from, SendTo: DateTime until }
                => OnSlide.InvokeAsync(RosterSlides.SendToAnother(worker, from, until, Detail!.Card.Key)),
            DetailFootAct.NotAtHome => OnSlide.InvokeAsync(new ExtendSlide(c.Key!)),
            DetailFootAct.Remove => OnStart.InvokeAsync(VisitStart.Remove),
            DetailFootAct.NotGoneAhead => OnStart.InvokeAsync(VisitStart.NotGoneAhead),
            DetailFootAct.CorrectTimes => OnStart.InvokeAsync(VisitStart.CorrectTimes),
            DetailFootAct.UndoNotGoneAhead => WriteAsync(() => Api.SayShiftNotGoneAheadAsync(new ApptNotGoneAheadRequest { Key = c.Key, Version = V(c), Undo = true }), a.Act),
            DetailFootAct.AddNote => OnStart.InvokeAsync(VisitStart.AddNote),
            DetailFootAct.BehindFence => OnStart.InvokeAsync(VisitStart.BehindFence),
            DetailFootAct.RestoreVisit => WriteAsync(() => Api.RestoreVisitAsync(new ApptRestoreRequest { Key = c.Key, Version = V(c) }), a.Act),
            DetailFootAct.WorkDuringLeave => WriteAsync(() => Api.WorkShiftDuringLeaveAsync(new ApptWorkDuringLeaveRequest { Key = c.Key, Version = V(c) }), a.Act),
            DetailFootAct.PutBack => WriteAsync(() => Api.ClearVisitOutcomeAsync(new ApptClearOutcomeRequest { Key = c.Key, Version = V(c), ClientId = DetailCancel.ClientOf(Detail!), ClientSide = Detail!.AsClient }), a.Act),
            DetailFootAct.Reopen => WriteAsync(() => Api.ReopenVisitAsync(new ApptReopenRequest { Key = c.Key, Version = V(c) }), a.Act),
            DetailFootAct.DeletePending => WriteAsync(() => Api.DeletePendingAsync(new ApptPendingRequest { Key = c.Key, Version = V(c) }), a.Act),
            DetailFootAct.SendNow => WriteAsync(() => Api.SendPendingNowAsync(new ApptPendingRequest { Key = c.Key, Version = V(c) }), a.Act),
            _ => Task.CompletedTask
        };
    }

    /// <summary>Approval is labelled as the one thing it does, and enabled only when it can do it.</summary>
    private Task ApproveAsync()
    {
        // The same gates as CanApproveNow, read from Detail rather than the held copy. The button
        // can be clicked while it shows as disabled.
        if (Review!.Choice is not { } choice || !DetailReview.CanApprove(Detail!, choice, Review.Basis,
                Review.Cut, Review.Told(Detail!.Card.Start), Review.CancelReason) || DetailReview.DidNotAttendWarning(Detail!, choice) is { } missing && !Review.CheckedNotThere) return Task.CompletedTask;
        var c = Detail!.Card;
        return WriteAsync(() => Api.ApproveVisitAsync(new ApptApproveRequest
        {
            Key = c.Key, Version = V(c), Outcome = DetailReview.Outcome(choice),
            Note = Review.Note,
            CutAt = DetailReview.TakesCut(Detail!, choice) ? Review.Cut : null,
            Basis = DetailReview.NeedsBasis(Detail!, choice) ? Review.Basis : null,
            Sick = choice == DetailChoice.Sick,
            ClientCancelled = choice == DetailChoice.ClientCancelled,
            ToldAt = choice == DetailChoice.ClientCancelled ? Review.Told(c.Start) : null,
            CancelReason = choice == DetailChoice.ClientCancelled ? Review.CancelReason?.Trim() : null
        }), bar: DetailBarAct.Approve);
    }

    /// <summary>"Keep the earlier decision": puts the decision made before back in force.</summary>
    private Task KeepEarlierAsync() => WriteAsync(() => Api.KeepEarlierDecisionAsync(new ApptReopenRequest
    {
        Key = Detail!.Card.Key, Version = V(Detail!.Card)
    }), bar: DetailBarAct.KeepEarlier);

    /// <summary>Waits for any correction still on its way first: an approval or a remove on a shift
    /// whose km value has not landed would otherwise save the old value and be refused as stale.</summary>
    /// <param name="bar">The decision button, when the write is its answer; it picks the button focus
    /// returns to.</param>
    private async Task WriteAsync(System.Func<Task<ApptWriteResultDto?>> write, DetailFootAct? act = null, DetailBarAct? bar = null)
    {
        // One write at a time.
        if (_busy) return;
        _busy = true;
        _problem = null;
        // If the km correction failed, nothing else is sent. Otherwise it would go out against a
        // version the server no longer has.
        if (KmSaving is { } saving && !await saving.SettledAsync())
        {
            _problem = "The km did not save, so nothing else was sent. See Mileage.";
            // Clearing busy here lets the user retry once Mileage is fixed.
            _busy = false;
            return;
        }
        ApptShiftCardDto wrote = Detail!.Card;
        // The pressed element is captured before the write, while the buttons still match what was
        // clicked.
        ElementReference? pressed = act is { } a && _buttons.TryGetValue(a, out var b) ? b
            : bar == DetailBarAct.Approve ? _approve
            : bar == DetailBarAct.KeepEarlier ? _keep : null;
        ApptWriteResultDto? result = null;
        try
        {
            result = await write();
            _problem = result.Problem;
        }
        catch (System.Exception e)
        {
            _problem = e.ToUserMessage();
        }
        // A write that settled the decision keeps the decision's words on the page until the answer is
        // drawn; anything else hands focus back at once.
        if (result?.Problem == null && result?.Shift is { CanDecide: false } held)
        {
            _held = new Held(Detail!, act, bar, wrote, pressed,
                DetailReview.ApproveLabel(Review.Choice), DetailReview.ApproveLine(Detail!, Review.Choice,
                    Review.Basis, Review.Cut, Review.Told(Detail!.Card.Start), Review.CancelReason));
        }
        else Back(act, bar, wrote, pressed);
        try
        {
            if (result?.Problem is { } problem)
            {
                // A stale refusal makes the page reload the visit. Other problems stay shown in
                // the alert.
                if (DetailWrites.IsStale(problem)) await OnStale.InvokeAsync();
            }
            else if (result?.Shift is { } shift) await OnChanged.InvokeAsync(shift);
            // Deleting a pending visit removes it, so the screen leaves with it.
            else if (result != null && act == DetailFootAct.DeletePending) await OnGone.InvokeAsync();
        }
        catch (System.Exception e) { _problem = e.ToUserMessage(); }
        // Once the page has taken the answer, the hold ends and focus is asked for again. This
        // render then reflects the new shift.
        _held = null;
        Back(act, bar, wrote, pressed);
    }

    /// <summary>The panel settles again through the read it was sent for.</summary>
    private void Release()
    {
        Held? w = _held;
        if (w == null) return;
        _held = null;
        // Focus returns to the act or bar button that was held, aimed at the card the write was
        // sent for.
        Back(w.Act, w.Bar, w.Wrote, w.Pressed);
    }

    /// <summary>Someone else's read handed the page a different shift while a line was still printed.
    /// The line is held against the card it answers, not against time, so it can never be left standing.</summary>
    private void Hand()
    {
        _held = null;
        // Busy is cleared without requesting focus. The card changed under the line, so there is
        // no press to return to.
        _busy = false;
    }

    private void Back(DetailFootAct? act, DetailBarAct? bar, ApptShiftCardDto wrote, ElementReference? pressed)
    {
        _busy = false;
        _focusAct = act;
        _focusBar = bar;
        _wrote = wrote;
        _pressed = pressed;
        _keys.Want();
    }
}
