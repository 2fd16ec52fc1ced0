using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Shell;

namespace EvtaRel.UI.Components;

/// <summary>
/// Side panel for editing a row, gated by a discard-changes prompt whenever the
/// page reports unsaved work.
///
/// Body content passes as Body OR ChildContent: Body replaces the default
/// .dbody wrapper, ChildContent is rendered inside it.
/// </summary>
public class DsDrawer : ComponentBase, IAsyncDisposable
{
    [Parameter] public bool Open { get; set; }

    /// <summary>Closing with unsaved work first asks "discard changes?".</summary>
    [Parameter, EditorRequired] public EventCallback OnClose { get; set; }

    /// <summary>The drawer's heading; also its accessible name.</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;

    /// <summary>A label ABOVE the name.</summary>
    [Parameter] public string? Kicker { get; set; }

    /// <summary>Extra context under the name.</summary>
    [Parameter] public string? Subtitle { get; set; }

    /// <summary>
    /// Tour-anchor key stamped as data-tour on the drawer panel. Null = no anchor.
    /// </summary>
    [Parameter] public string? Tour { get; set; }

    /// <summary>
    /// Inline content appended inside .dhead-t, after the subtitle.
    /// </summary>
    [Parameter] public RenderFragment? HeadExtra { get; set; }

    /// <summary>
    /// Content placed at the start of the head, before .dhead-t.
    /// </summary>
    [Parameter] public RenderFragment? HeadLead { get; set; }

    /// <summary>
    /// Persistent header actions left of the close X.
    /// </summary>
    [Parameter] public RenderFragment? HeadActions { get; set; }

    /// <summary>
    /// ChildContent is rendered inside the default .dbody; Body, when set,
    /// replaces that wrapper entirely.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }
    /// <summary>
    /// When set, BodyClass, Fill and ChildContent are not rendered.
    /// </summary>
    [Parameter] public RenderFragment? Body { get; set; }

    /// <summary>Extra class on the default .dbody.</summary>
    [Parameter] public string? BodyClass { get; set; }

    /// <summary>Marks the default .dbody with data-fill.</summary>
    [Parameter] public bool Fill { get; set; }

    /// <summary>
    /// Replaces the whole default footer.
    /// </summary>
    [Parameter] public RenderFragment? Foot { get; set; }

    /// <summary>Left of the buttons.</summary>
    [Parameter] public RenderFragment? FootLeft { get; set; }

    /// <summary>
    /// Primary label; null = no primary button (read-only panel; the cancel
    /// button then shows CloseLabel).
    /// </summary>
    [Parameter] public string? SaveLabel { get; set; }
    /// <summary>
    /// Replaces SaveLabel on the primary button while Busy.
    /// </summary>
    [Parameter] public string BusyLabel { get; set; } = "Working…";
    [Parameter] public string CancelLabel { get; set; } = "Cancel";
    [Parameter] public string CloseLabel { get; set; } = "Close";

    [Parameter] public bool Busy { get; set; }
    /// <summary>
    /// Disables the primary button and also blocks the Ctrl+Enter shortcut.
    /// </summary>
    [Parameter] public bool CanSave { get; set; } = true;

    /// <summary>Red footer button - for the panels whose primary action is destructive.
    /// Ctrl+Enter does not trigger it.</summary>
    [Parameter] public bool Danger { get; set; }
    [Parameter] public EventCallback OnSave { get; set; }

    /// <summary>Shows the footer with its Close button even without a save label, rule or failure.</summary>
    [Parameter] public bool ShowClose { get; set; }
    [Parameter] public string? DeleteLabel { get; set; }
    [Parameter] public EventCallback OnDelete { get; set; }
    [Parameter] public string? Failure { get; set; }

    /// <summary>A host's quiet advisory (not a failure) shown in the footer.</summary>
    [Parameter] public string? Notice { get; set; }
    /// <summary>
    /// Like Failure, a non-null Rule alone is enough to show the default footer, even without a
    /// save label.
    /// </summary>
    [Parameter] public string? Rule { get; set; }

    /// <summary>
    /// Ignored whenever DirtyWhen is supplied.
    /// </summary>
    [Parameter] public bool Dirty { get; set; }
    [Parameter] public string DirtyLine { get; set; } = "What you changed in this panel is not saved.";

    /// <summary>
    /// Live "unsaved work?" query, asked on demand. Null falls back to Dirty.
    /// </summary>
    [Parameter] public Func<bool>? DirtyWhen { get; set; }

    /// <summary>
    /// Names the surface in the page-global unsaved-edits guard; defaults to Title.
    /// No registry = nothing tracked.
    /// </summary>
    [Parameter] public string? TrackAs { get; set; }

    /// <summary>
    /// Width variant, rendered as data-wide on the panel.
    /// </summary>
    [Parameter] public int Wide { get; set; }

    /// <summary>
    /// Render the drawer in flow instead of the fixed overlay (data-windowed).
    /// </summary>
    [Parameter] public bool Windowed { get; set; }

    [Parameter] public string? Class { get; set; }

    /// <summary>Unmatched attributes land on the drawer panel element.</summary>
    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object>? Extra { get; set; }

    [Inject] private IServiceProvider Services { get; set; } = default!;

    /// <summary>
    /// The enclosing window's lifetime, cascaded when the drawer runs inside a
    /// task window; the unsaved-edits guard ends with it. Null outside one.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    private ElementReference _panel;
    /// <summary>
    /// Reset whenever Open becomes false, so a reopened drawer never starts on the prompt.
    /// </summary>
    private bool _asking;          // "discard changes?" confirmation showing
    private bool _wasOpen;         // catches the closed -> open transition
    private bool _focusPending;    // focus the panel once per open, not on every render
    private IDisposable? _tracked; // the unsaved-edits guard handle
    private DrawerFocus? _focus;   // owns focus capture/restore
    private bool _noScript;        // no JS runtime available

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // A null Class leaves a trailing space, which the browser ignores.
        __builder.AddAttribute(1, "class", "dwrap " + Class);
        __builder.AddAttribute(2, "data-open", Open ? "1" : "0");
        __builder.AddAttribute(3, "data-confirm", _asking ? "1" : "0");
        // Null omits the attribute entirely rather than writing "0".
        __builder.AddAttribute(4, "data-windowed", Windowed ? "1" : null);
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "dscrim");
        __builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCloseAsync));
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\r\n    ");
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "drw");
        // The panel element stays in the DOM while closed so its reference and focus handling
        // survive between opens; only the content is conditional.
        __builder.AddAttribute(11, "data-wide", Wide);
        __builder.AddAttribute(12, "role", "dialog");
        __builder.AddAttribute(13, "aria-modal", "true");
        __builder.AddAttribute(14, "aria-label", Title);
        // Marks that this panel handles its own primary keys, together with the stopped keydown
        // propagation below, so Esc and Ctrl+Enter are not also handled by outer surfaces.
        __builder.AddAttribute(15, "data-own-keys", "primary");
        __builder.AddAttribute(16, "tabindex", "-1");
        __builder.AddAttribute(17, "data-tour", Tour);
        __builder.AddAttribute(18, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        __builder.AddEventStopPropagationAttribute(19, "onkeydown", true);
        // Added after the built-in attributes, so an unmatched attribute with the same name
        // overrides them.
        __builder.AddMultipleAttributes(20, Extra);
        __builder.AddElementReferenceCapture(21, __value => _panel = __value);
        if (Open)
        {
            __builder.OpenElement(22, "div");
            __builder.AddAttribute(23, "class", "dhead");
            __builder.AddContent(24, HeadLead);
            __builder.AddMarkupContent(25, "\r\n                ");
            __builder.OpenElement(26, "span");
            __builder.AddAttribute(27, "class", "dhead-t");
            if (!string.IsNullOrEmpty(Kicker))
            {
                __builder.OpenElement(28, "span");
                __builder.AddAttribute(29, "class", "dhead-k");
                __builder.AddAttribute(30, "data-danger", Danger ? "1" : null);
                __builder.AddContent(31, Kicker);
                __builder.CloseElement();
            }
            __builder.OpenElement(32, "span");
            __builder.AddAttribute(33, "class", "dhead-n");
            __builder.AddContent(34, Title);
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(Subtitle))
            {
                __builder.OpenElement(35, "span");
                __builder.AddAttribute(36, "class", "dhead-s");
                __builder.AddContent(37, Subtitle);
                __builder.CloseElement();
            }
            __builder.AddContent(38, HeadExtra);
            __builder.CloseElement();
            __builder.AddMarkupContent(39, "\r\n                ");
            __builder.AddContent(40, HeadActions);
            __builder.AddMarkupContent(41, "\r\n                ");
            __builder.OpenElement(42, "button");
            __builder.AddAttribute(43, "class", "dhead-x");
            __builder.AddAttribute(44, "type", "button");
            __builder.AddAttribute(45, "title", "Close");
            __builder.AddAttribute(46, "aria-label", "Close");
            __builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCloseAsync));
            __builder.AddMarkupContent(48, "✕");
            __builder.CloseElement();
            __builder.CloseElement();

            if (Body != null)
            {
                __builder.AddContent(49, Body);
            }
            else
            {
                __builder.OpenElement(50, "div");
                __builder.AddAttribute(51, "class", "dbody " + BodyClass);
                __builder.AddAttribute(52, "data-fill", Fill ? "1" : null);
                __builder.AddContent(53, ChildContent);
                __builder.CloseElement();
            }

            if (Foot != null)
            {
                __builder.AddContent(54, Foot);
            }
            else if (SaveLabel != null || Rule != null || Failure != null || FootLeft != null || ShowClose)
            {
                __builder.OpenElement(55, "div");
                __builder.AddAttribute(56, "class", "dfoot");
                if (!string.IsNullOrEmpty(Failure))
                {
                    __builder.OpenElement(57, "div");
                    __builder.AddAttribute(58, "class", "derr");
                    __builder.AddAttribute(59, "role", "alert");
                    __builder.AddMarkupContent(60, "<span aria-hidden=\"true\">▲</span>");
                    __builder.OpenElement(61, "span");
                    __builder.AddContent(62, Failure);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(Notice))
                {
                    __builder.OpenElement(63, "div");
                    __builder.AddAttribute(64, "class", "wf-notice");
                    __builder.AddAttribute(65, "role", "status");
                    __builder.AddContent(66, Notice);
                    __builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(Rule))
                {
                    __builder.OpenElement(67, "span");
                    __builder.AddAttribute(68, "class", "wf-frule");
                    __builder.AddContent(69, Rule);
                    __builder.CloseElement();
                }
                __builder.OpenElement(70, "div");
                __builder.AddAttribute(71, "class", "dfoot-row");
                __builder.AddContent(72, FootLeft);
                if (!string.IsNullOrEmpty(DeleteLabel))
                {
                    __builder.OpenElement(73, "button");
                    __builder.AddAttribute(74, "type", "button");
                    __builder.AddAttribute(75, "class", "ddelete");
                    // Delete and cancel are disabled while Busy so the drawer cannot close or
                    // delete mid-save.
                    __builder.AddAttribute(76, "disabled", Busy);
                    __builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDelete));
                    __builder.AddContent(78, DeleteLabel);
                    __builder.CloseElement();
                }
                __builder.OpenElement(79, "button");
                __builder.AddAttribute(80, "type", "button");
                __builder.AddAttribute(81, "class", "dcancel");
                __builder.AddAttribute(82, "disabled", Busy);
                __builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCloseAsync));
                // A read-only panel (no SaveLabel) shows "Close" instead of "Cancel" on the same
                // button.
                __builder.AddContent(84, SaveLabel is null ? CloseLabel : CancelLabel);
                __builder.CloseElement();
                if (SaveLabel is not null)
                {
                    __builder.OpenElement(85, "button");
                    __builder.AddAttribute(86, "type", "button");
                    __builder.AddAttribute(87, "class", "dsave");
                    __builder.AddAttribute(88, "data-key", "save");
                    __builder.AddAttribute(89, "data-danger", Danger ? "1" : null);
                    __builder.AddAttribute(90, "disabled", !CanSave || Busy);
                    __builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
                    __builder.AddContent(92, Busy ? BusyLabel : SaveLabel);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();

        __builder.AddMarkupContent(93, "\r\n    ");
        // The discard prompt is always rendered and shown by data-confirm on the wrapper, so
        // toggling it needs no DOM insertion.
        __builder.OpenElement(94, "div");
        __builder.AddAttribute(95, "class", "dconf");
        __builder.OpenElement(96, "div");
        __builder.AddAttribute(97, "class", "dconf-box");
        __builder.AddAttribute(98, "role", "alertdialog");
        __builder.AddAttribute(99, "aria-label", "Discard changes?");
        __builder.AddMarkupContent(100, "<span class=\"dconf-t\">Discard changes?</span>\r\n            ");
        __builder.OpenElement(101, "span");
        __builder.AddAttribute(102, "class", "dconf-s");
        __builder.AddContent(103, DirtyLine);
        __builder.CloseElement();
        __builder.AddMarkupContent(104, "\r\n            ");
        __builder.OpenElement(105, "div");
        __builder.AddAttribute(106, "class", "dconf-a");
        __builder.OpenElement(107, "button");
        __builder.AddAttribute(108, "type", "button");
        __builder.AddAttribute(109, "class", "dcancel");
        // Keeps the drawer open with its edits intact; only the prompt is dismissed.
        __builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _asking = false; }));
        __builder.AddContent(111, "Keep editing");
        __builder.CloseElement();
        __builder.AddMarkupContent(112, "\r\n                ");
        __builder.OpenElement(113, "button");
        __builder.AddAttribute(114, "type", "button");
        __builder.AddAttribute(115, "class", "ddiscard");
        __builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardAsync));
        __builder.AddContent(117, "Discard");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Page-global discard guard: the question and the surface name are
        // evaluated on demand, so the registry always sees the CURRENT state.
        // The handle ends with the enclosing window's lifetime, when one cascades.
        if (Services.GetService(typeof(EditorRegistry)) is EditorRegistry editors)
            _tracked = editors.Track(() =>
                Open && IsDirty ? TrackAs ?? Title : null,
                Lifetime?.Closed ?? default);
    }

    protected override void OnParametersSet()
    {
        // Sets focus only on the closed-to-open edge, so re-renders while open don't steal focus
        // from fields.
        if (Open && !_wasOpen) _focusPending = true;
        if (!Open) _asking = false;
        _wasOpen = Open;
    }

    public async ValueTask DisposeAsync()
    {
        // Removes the drawer from the page-global guard so a disposed drawer cannot block
        // navigation.
        _tracked?.Dispose();
        if (_focus is not null) await _focus.DisposeAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // DrawerFocus owns focus capture and restore whenever a JS runtime is
        // available; without one, fall back to focusing the panel once per open.
        if (!_noScript && _focus is null)
        {
            // Resolved through the provider rather than injected, so the drawer still renders
            // where no JS runtime is registered.
            if (Services.GetService(typeof(IJSRuntime)) is IJSRuntime js)
                _focus = new DrawerFocus(js);
            else
                _noScript = true;
        }
        if (_focus is not null)
        {
            // SyncAsync receives every render's Open state and decides itself when to capture and
            // restore, so the fallback flag is cleared to keep it from also firing.
            _focusPending = false;
            await _focus.SyncAsync(Open, _panel);
            return;
        }

        if (!_focusPending) return;
        _focusPending = false;
        // Focus can fail when the element is gone or scripting is unavailable; the drawer stays
        // usable without it.
        try { await _panel.FocusAsync(preventScroll: true); }
        catch (Exception) { }
    }

    private bool IsDirty => DirtyWhen?.Invoke() ?? Dirty;

    private Task RequestCloseAsync()
    {
        // A click or Esc during a save is ignored rather than closing or prompting.
        if (Busy)
            return Task.CompletedTask;
        // With unsaved work the host's OnClose is not called; it only runs after Discard.
        if (IsDirty) { _asking = true; return Task.CompletedTask; }
        return OnClose.InvokeAsync();
    }

    private Task DiscardAsync() { _asking = false; return OnClose.InvokeAsync(); }

    private Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            if (!_asking)
                return RequestCloseAsync();
            // Esc while the prompt is up dismisses only the prompt, the same as "Keep editing".
            _asking = false;
            return Task.CompletedTask;
        }

        // Ctrl+Enter / Cmd+Enter saves. Suppressed while the discard prompt is
        // up, and on the danger variant whose primary action is destructive.
        if (e.Key == "Enter" && (e.CtrlKey || e.MetaKey) && SaveLabel is not null
            && CanSave && !Busy && !_asking && !Danger)
            return OnSave.InvokeAsync();

        return Task.CompletedTask;
    }

}
