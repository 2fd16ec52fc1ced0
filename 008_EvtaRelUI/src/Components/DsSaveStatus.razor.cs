/*
 * Renders the shared save-status takeover from the injected SaveStatusState: a small chip while
 * the work is minimised, otherwise, while the state is blocking, a layer that may hold a popup
 * with a phase-specific icon, kicker, title, detail line, progress bar and action buttons. It
 * attaches to the state on initialisation and re-renders on each Changed event, marshalled through
 * InvokeAsync. After a render whose phase differs from the last one it acted on, it moves focus,
 * remembering and restoring the page's focus through a JS module as blocking starts and ends, then
 * focusing the layer or the primary button. Escape maps to the same actions as the buttons for
 * Failed, Completed and Running, and disposal unhooks the event, the attachment and the module.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.Services.SaveStatus;

namespace EvtaRel.UI.Components;

public class DsSaveStatus : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private SaveStatusState Status { get; set; } = null!;

    /// <summary>
    /// _layer and _primary are captured during render and used only in OnAfterRenderAsync; _primary
    /// points at whichever action button the current phase rendered.
    /// </summary>
    private ElementReference _layer;
    private ElementReference _primary;
    private IDisposable? _attached;
    /// <summary>
    /// The phase the focus logic last acted on; it starts at the enum's default value, and a
    /// further render in the same phase leaves focus alone.
    /// </summary>
    private SaveStatusPhase _focusedFor;
    /// <summary>
    /// Imported lazily on the first remember or restore call and reused for every later call.
    /// </summary>
    private IJSObjectReference? _module;

    /// <summary>
    /// Shared by KickerOf; public, so the same wording is reachable from outside the class.
    /// </summary>
    public const string NotConfirmedWord = "Not confirmed";

    /// <summary>
    /// How the takeover dresses this phase. The failure split is load-bearing: an abort whose
    /// result nobody saw must not wear the colour of one that certainly didn't happen.
    /// </summary>
    public static string ToneOf(SaveStatusPhase phase, bool notConfirmed) => phase switch
    {
        SaveStatusPhase.Saved or SaveStatusPhase.Completed => "ok",
        SaveStatusPhase.Failed => notConfirmed ? "unsure" : "bad",
        _ => "busy",
    };

    /// <summary>
    /// Running uses the state's job word when there is one, so a JobWord of Export gives the kicker
    /// Export; any phase not named, such as Holding, falls through to Saving.
    /// </summary>
    public static string KickerOf(SaveStatusPhase phase, bool notConfirmed, string? jobWord) => phase switch
    {
        SaveStatusPhase.Saved => "Saved",
        SaveStatusPhase.Failed => notConfirmed ? NotConfirmedWord : "Not saved",
        SaveStatusPhase.Running => jobWord ?? "Running",
        SaveStatusPhase.Completed => "Completed",
        _ => "Saving",
    };

    private string Tone => ToneOf(Status.Phase, Status.NotConfirmed);

    private string Kicker => KickerOf(Status.Phase, Status.NotConfirmed, Status.JobWord);

    private string Line
    {
        get
        {
            // While running with progress text, detail and progress are joined by a middle dot:
            // Detail "Rows" and ProgressText "3 of 10" give "Rows · 3 of 10", and with no detail
            // the progress text stands alone. Otherwise Detail is returned as is, possibly null.
            if (Status.Phase == SaveStatusPhase.Running
                && Status.ProgressText is { Length: > 0 } work)
                return Status.Detail is not { Length: > 0 } d ? work : $"{d} · {work}";
            return Status.Detail;
        }
    }

    protected override void OnInitialized()
    {
        // The attachment handle is kept so DisposeAsync can release it, and the handler subscribed
        // here is removed there.
        _attached = Status.Attach();
        Status.Changed += OnChanged;
    }

    /// <summary>
    /// InvokeAsync dispatches the re-render onto the component's synchronisation context, whichever
    /// thread raises Changed.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {

        // Minimised is checked before IsBlocking, so the chip replaces the layer whatever the
        // blocking flag says, and its Show button hands control back to the state.
        if (Status.Phase == SaveStatusPhase.Minimised)
        {
            // Run on is not run over. The work continues; this is how to find it again.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "ss-chip");
            __builder.AddAttribute(2, "role", "status");
            __builder.AddAttribute(3, "aria-live", "polite");
            __builder.AddMarkupContent(4, "<span class=\"ss-spin\" aria-hidden=\"true\"></span>\r\n        ");
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "ss-chip-t");
            Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2 = __builder;
            int __seq6 = 7;
            // The job prefix and the progress suffix are each added only when present: job Import,
            // title Rows and progress "40%" render "Import: Rows · 40%", while a missing job and
            // empty progress leave the title alone.
            string? __arg0 = Status.JobWord is { } job ? job + ": " : null;

            __builder2.AddContent(__seq6, __arg0);
            __builder.AddContent(8, Status.Title);
            Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3 = __builder;
            int __seq9 = 9;
            string? __arg1 = Status.ProgressText is { Length: > 0 } chip ? " · " + chip : null;

            __builder3.AddContent(__seq9, __arg1);
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\r\n        ");
            __builder.OpenElement(11, "button");
            __builder.AddAttribute(12, "type", "button");
            __builder.AddAttribute(13, "class", "dcancel");
            __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Status.Show));
            __builder.AddContent(15, "Show");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // Outside Minimised, nothing at all renders unless the state reports blocking.
            if (Status.IsBlocking)
            {
                // A veil: one verdict per screen is the rule, and this is its layer. `tabindex` lets
                // the focus wander off the busy button and come home; without a tabstop it can only
                // fall back to <body>, where Esc no longer reaches us at all.
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "ss-layer");
                // data-dim tracks whether the popup is shown, so the layer can be present with or
                // without a visible popup.
                __builder.AddAttribute(18, "data-dim", Status.IsPopupShown ? "1" : "0");
                __builder.AddAttribute(19, "tabindex", "-1");
                __builder.AddAttribute(20, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
                // Default key handling is suppressed in every phase except Failed and Completed,
                // so keys pressed while holding, saving or running do not act on the page; in
                // those two phases keys keep their normal behaviour.
                __builder.AddEventPreventDefaultAttribute(21, "onkeydown", Status.Phase != SaveStatusPhase.Failed && Status.Phase != SaveStatusPhase.Completed);
                __builder.AddElementReferenceCapture(22, __value => {_layer = __value;});
                if (Status.IsPopupShown)
                {
                    // A failure is announced as an alert, other phases as a polite status; passing
                    // null for aria-live leaves that attribute out of the alert's markup.
                    var reports = Status.Phase == SaveStatusPhase.Failed;
                    __builder.OpenElement(23, "div");
                    __builder.AddAttribute(24, "class", "sspop");
                    __builder.AddAttribute(25, "data-phase", Tone);
                    __builder.AddAttribute(26, "role", reports ? "alert" : "status");
                    __builder.AddAttribute(27, "aria-live", reports ? null : "polite");
                    __builder.OpenElement(28, "span");
                    __builder.AddAttribute(29, "class", "sspop-i");
                    __builder.AddAttribute(30, "aria-hidden", "true");
                    // Saved and Completed share the check mark, Failed gets the exclamation mark,
                    // and every other phase a large spinner.
                    switch (Status.Phase)
                    {
                        case SaveStatusPhase.Saved:
                        case SaveStatusPhase.Completed:
                            __builder.AddMarkupContent(31, "<span>✓</span>");
                            break;
                        case SaveStatusPhase.Failed:
                            __builder.AddMarkupContent(32, "<span>!</span>");
                            break;
                        default:
                            __builder.AddMarkupContent(33, "<span class=\"ss-spin ss-spin-lg\"></span>");
                            break;
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(34, "\r\n                ");
                    __builder.OpenElement(35, "span");
                    __builder.AddAttribute(36, "class", "sspop-k");
                    __builder.AddContent(37, Kicker);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(38, "\r\n                ");
                    __builder.OpenElement(39, "span");
                    __builder.AddAttribute(40, "class", "sspop-t");
                    __builder.AddContent(41, Status.Title);
                    __builder.CloseElement();
                    var line = Line;
                    // The detail span is dropped entirely when Line is null or empty.
                    if (line is { Length: > 0 })
                    {
                        __builder.OpenElement(42, "span");
                        __builder.AddAttribute(43, "class", "sspop-s");
                        __builder.AddContent(44, line);
                        __builder.CloseElement();
                    }
                    // The bar shows only in Running with a non-null Progress, read as a fraction:
                    // 0.426 gives aria-valuenow 43 and a width of 42.6%. Invariant culture keeps a
                    // dot as the decimal separator in the CSS value whatever the current culture.
                    if (Status.Phase == SaveStatusPhase.Running && Status.Progress is { } p)
                    {
                        __builder.OpenElement(45, "span");
                        __builder.AddAttribute(46, "class", "sspop-bar");
                        __builder.AddAttribute(47, "role", "progressbar");
                        __builder.AddAttribute(48, "aria-label", Status.Title);
                        __builder.AddAttribute(49, "aria-valuemin", "0");
                        __builder.AddAttribute(50, "aria-valuemax", "100");
                        __builder.AddAttribute(51, "aria-valuenow", (int)Math.Round(p * 100));
                        __builder.OpenElement(52, "span");
                        __builder.AddAttribute(53, "style", $"width:{(p * 100).ToString("0.#", CultureInfo.InvariantCulture)}%");
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    // Each case captures its first button into _primary so the focus step lands on
                    // it; phases without a case here render no action row, and _primary keeps its
                    // last capture.
                    switch (Status.Phase)
                    {
                        case SaveStatusPhase.Failed:
                            __builder.OpenElement(54, "span");
                            __builder.AddAttribute(55, "class", "sspop-a");
                            __builder.OpenElement(56, "button");
                            __builder.AddAttribute(57, "type", "button");
                            __builder.AddAttribute(58, "class", "dsave");
                            __builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Status.BackToForm));
                            __builder.AddElementReferenceCapture(60, __value => {_primary = __value;});
                            __builder.AddContent(61, "Back to the form");
                            __builder.CloseElement();
                            __builder.CloseElement();
                            break;
                        case SaveStatusPhase.Running:
                            __builder.OpenElement(62, "span");
                            __builder.AddAttribute(63, "class", "sspop-a");
                            __builder.OpenElement(64, "button");
                            __builder.AddAttribute(65, "type", "button");
                            __builder.AddAttribute(66, "class", "dcancel");
                            __builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Status.Minimise));
                            __builder.AddElementReferenceCapture(68, __value => {_primary = __value;});
                            __builder.AddContent(69, "Minimise");
                            __builder.CloseElement();
                            __builder.CloseElement();
                            break;
                        case SaveStatusPhase.Completed:
                            __builder.OpenElement(70, "span");
                            __builder.AddAttribute(71, "class", "sspop-a");
                            // With an OpenLabel the primary is an open button carrying that label,
                            // plus a secondary Close; without one, Close alone becomes the
                            // primary.
                            var __typeCaseValue = Status.OpenLabel;
                            if (__typeCaseValue != null)
                            {
                                var label = __typeCaseValue;
                                __builder.OpenElement(72, "button");
                                __builder.AddAttribute(73, "type", "button");
                                __builder.AddAttribute(74, "class", "dsave");
                                __builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Status.Open));
                                __builder.AddElementReferenceCapture(76, __value => {_primary = __value;});
                                __builder.AddContent(77, label);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(78, "\r\n                                ");
                                __builder.OpenElement(79, "button");
                                __builder.AddAttribute(80, "type", "button");
                                __builder.AddAttribute(81, "class", "dcancel");
                                __builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Status.Close));
                                __builder.AddContent(83, "Close");
                                __builder.CloseElement();
                            }
                            else
                            {
                                __builder.OpenElement(84, "button");
                                __builder.AddAttribute(85, "type", "button");
                                __builder.AddAttribute(86, "class", "dsave");
                                __builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Status.Close));
                                __builder.AddElementReferenceCapture(88, __value => {_primary = __value;});
                                __builder.AddContent(89, "Close");
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                            break;
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus moves only on a phase change, so re-renders for progress updates do not pull focus
        // back each time.
        if (Status.Phase == _focusedFor) return;
        var previous = _focusedFor;
        _focusedFor = Status.Phase;

        try
        {
            var holdsFocus = Status.IsBlocking;
            // held is true when the previous phase was one in which the takeover already held the
            // page, meaning anything other than Idle, Minimised, Kept or NotKept.
            var held = previous is not (SaveStatusPhase.Idle or SaveStatusPhase.Minimised
                or SaveStatusPhase.Kept or SaveStatusPhase.NotKept);
            // The form is about to leave the page. Whatever holds the focus now is about to be
            // destroyed with it, and focus that falls off lands on <body>, where a key bound to
            // Save changes would save the *next* form the user opens (see `savestatus.js`). So
            // remember the field, and put it back when we give the page away.
            if (holdsFocus && !held) await FocusModuleCall("remember");
            // Leaving the blocking state hands focus back through restore and skips the per-phase
            // focusing below, since the layer is not rendered once blocking ends.
            if (!holdsFocus && held)
            {
                await FocusModuleCall("restore");
                return;
            }

            switch (Status.Phase)
            {
                case SaveStatusPhase.Holding:
                case SaveStatusPhase.Saving:
                case SaveStatusPhase.Saved:
                    // Inert content marked busy (WAI-ARIA 1.2 §3.2.5): nothing behind us can gain
                    // focus, so `aria-modal` has to come from putting it somewhere it cannot leave.
                    await _layer.FocusAsync(preventScroll: true);
                    break;
                case SaveStatusPhase.Failed:
                case SaveStatusPhase.Running:
                case SaveStatusPhase.Completed:
                    // These phases each render an action button captured as _primary, so that
                    // button takes the focus and Enter acts on it.
                    await _primary.FocusAsync(preventScroll: true);
                    break;
                    // Minimised had its say when it was asked. Nobody asked again.
            }
        }
        catch
        {
            // The takeover closed on us, or there is no interactive session to focus anything.
        }
    }

    private async Task FocusModuleCall(string name)
    {
        // Imported once from the library's static assets and cached in _module, both for later
        // calls and for disposal.
        _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/savestatus.js");
        await _module.InvokeVoidAsync(name);
    }

    private void OnKeyDown(KeyboardEventArgs e)
    {
        // Only Escape is handled; it runs the action of the phase's primary button, except in
        // Completed, where it closes even when an open button is shown.
        if (e.Key != "Escape") return;
        if (Status.Phase == SaveStatusPhase.Failed) Status.BackToForm();
        else if (Status.Phase == SaveStatusPhase.Completed) Status.Close();
        else if (Status.Phase == SaveStatusPhase.Running) Status.Minimise();
        // Holding, Saving, Saved: no key. What began cannot be taken back from a keyboard.
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first stops further Changed events from scheduling renders on a disposed
        // component; the attachment handle from OnInitialized is released next.
        Status.Changed -= OnChanged;
        _attached?.Dispose();
        if (_module is not null)
        {
            // Any exception from disposing the module, such as one from a dropped connection, is
            // swallowed so disposal still completes.
            try { await _module.DisposeAsync(); }
            catch { }
        }
    }
}
