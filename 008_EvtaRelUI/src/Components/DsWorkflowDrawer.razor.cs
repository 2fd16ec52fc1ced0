/*
 * Renders a modal drawer around a multi-step workflow, with a header, an optional step strip, the
 * caller's body, a footer of step buttons and a discard-confirmation box. Every button and key
 * acts on the bound WfWorkflow and does no work of its own. The drawer subscribes to the
 * workflow's Changed event in OnParametersSet and redraws on each change, and Dispose drops that
 * subscription. On initialization it registers a callback with the editor registry that names the
 * workflow while it is open and dirty. After a render that finds the workflow newly open, it
 * focuses the panel. When a pop-out service is available, it can hand the workflow to a window of
 * its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvtaRel.UI.Components;

public class DsWorkflowDrawer : ComponentBase, IDisposable
{
    /// <summary>
    /// The workflow whose state decides every attribute and button below. It may be null, which
    /// leaves an empty panel.
    /// </summary>
    [Parameter]
    public WfWorkflow Workflow { get; set; }

    /// <summary>
    /// Rendered inside the body area as the workflow's step content.
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// True when this drawer is shown in its own window. It is marked as such
    /// and offers no button to open it in another one.
    /// </summary>
    [Parameter]
    public bool InWindow { get; set; }

    /// <summary>
    /// Used to look up optional services, the pop-out provider and the NavigationManager, which may
    /// not be registered.
    /// </summary>
    [Inject]
    private IServiceProvider Services { get; set; }

    [Inject]
    private EditorRegistry Editors { get; set; }

    /// <summary>
    /// The save status the workflow reports its saves to.
    /// </summary>
    [Inject]
    private SaveStatusState SaveStatus { get; set; }

    /// <summary>
    /// The pop-out window this editor sits in, when it sits in one. Its closing
    /// ends the tracking of this editor.
    /// </summary>
    [CascadingParameter]
    public WindowLifetime Lifetime { get; set; }

    /// <summary>
    /// The sequence numbers are fixed literals so that Blazor's diff can match frames between
    /// renders. A new frame needs its own unused constant, not a computed or reused number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dwrap");
        builder.AddAttribute(2, "data-open", Workflow is { IsOpen: true } ? "1" : "0");
        builder.AddAttribute(3, "data-confirm", Workflow is { IsConfirming: true } ? "1" : "0");
        // A null value leaves the attribute out entirely, so data-windowed appears only inside a
        // window.
        builder.AddAttribute(4, "data-windowed", InWindow ? "1" : null);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "dscrim");
        // Clicking the scrim behind the panel asks the workflow to close, the same request the
        // close button and Escape make.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Workflow?.RequestClose()));
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n\r\n    ");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "drw");
        // Broad takes precedence over Wide, so a workflow with both set gets "2".
        builder.AddAttribute(11, "data-wide",
            Workflow is { Broad: true } ? "2" : Workflow is { Wide: true } ? "1" : "0");
        builder.AddAttribute(12, "role", "dialog");
        builder.AddAttribute(13, "aria-modal", "true");
        builder.AddAttribute(14, "aria-label", Workflow?.Title);
        builder.AddAttribute(15, "data-own-keys", "primary");
        builder.AddAttribute(16, "tabindex", "-1");
        builder.AddAttribute(17, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        // Stopping propagation keeps keys handled here, such as Escape, from also reaching
        // handlers on enclosing elements.
        builder.AddEventStopPropagationAttribute(18, "onkeydown", true);
        // The captured panel is the target of the focus call in OnAfterRenderAsync.
        builder.AddElementReferenceCapture(19, value => _panel = value);

        // The panel element is rendered even without a workflow, so _panel is always captured.
        // Only its contents depend on one.
        if (Workflow is { } wf)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "dhead");

            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "dhead-t");
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "wf-eye");
            builder.AddContent(26, wf.Eyebrow);
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n                    ");
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "dhead-n");
            builder.AddContent(30, wf.Title);
            builder.CloseElement();
            if (!string.IsNullOrEmpty(wf.Subtitle))
            {
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "dhead-s");
                builder.AddContent(33, wf.Subtitle);
                builder.CloseElement();
            }
            builder.CloseElement();

            // A window already holds the workflow, so the pop-out button appears only outside one
            // and only when CanPopOut allows it.
            if (!InWindow && CanPopOut(wf))
            {
                builder.OpenElement(34, "button");
                builder.AddAttribute(35, "class", "dhead-pop");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "title", "Open this in its own window");
                builder.AddAttribute(38, "aria-label", "Open this in its own window");
                // A false bool attribute is omitted, so the button is disabled only while the
                // workflow is busy.
                builder.AddAttribute(39, "disabled", wf.IsBusy);
                builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PopOut(wf)));
                builder.OpenComponent<DsStrokeIcon>(41);
                builder.AddComponentParameter(42, "Kind", "popout");
                builder.AddComponentParameter(43, "Size", "15px");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "class", "dhead-x");
            builder.AddAttribute(46, "type", "button");
            builder.AddAttribute(47, "title", "Close");
            builder.AddAttribute(48, "aria-label", "Close");
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, wf.RequestClose));
            builder.AddMarkupContent(50, "✕");
            builder.CloseElement();
            builder.CloseElement();

            if (wf.ShowRail)
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "wf-stages");
                builder.OpenComponent<DsStageStrip>(53);
                // Stage keys are step numbers written by Key. ValueChanged parses them back, so
                // picking stage "2" calls wf.GoTo(2).
                builder.AddComponentParameter(54, "Stages", Steps(wf));
                builder.AddComponentParameter(55, "Value", Key(wf.Step));
                builder.AddComponentParameter(56, "ValueChanged", EventCallback.Factory.Create<string>(this,
                    key => wf.GoTo(int.Parse(key, CultureInfo.InvariantCulture))));
                builder.AddComponentParameter(57, "AriaLabel", "Steps");
                builder.AddComponentParameter(58, "Flush", true);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "wfbody");
            builder.AddAttribute(61, "data-fill", wf.Fill ? "1" : "0");
            builder.AddContent(62, ChildContent);
            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "dfoot");

            // The failure is read into a local once, so the check and the rendered text use the
            // same value.
            var failure = wf.Failure;
            if (!string.IsNullOrEmpty(failure))
            {
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "derr");
                builder.AddAttribute(67, "role", "alert");
                builder.AddMarkupContent(68, "<span aria-hidden=\"true\">▲</span>");
                builder.OpenElement(69, "span");
                builder.AddContent(70, failure);
                builder.CloseElement();
                builder.CloseElement();
            }

            var notice = wf.Notice;
            if (!string.IsNullOrEmpty(notice))
            {
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "wf-notice");
                builder.AddAttribute(73, "role", "status");
                builder.AddContent(74, notice);
                builder.CloseElement();
            }

            builder.OpenElement(75, "span");
            builder.AddAttribute(76, "class", "wf-frule");
            builder.AddContent(77, wf.Rule);
            builder.CloseElement();
            builder.AddMarkupContent(78, "\r\n                ");

            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "dfoot-row");
            builder.OpenElement(81, "span");
            builder.AddAttribute(82, "class", "dstat");
            builder.AddContent(83, wf.Progress);
            builder.CloseElement();

            // Steps count from 1. On step 1 the left button becomes Cancel and asks to close;
            // after that it goes Back one step.
            if (wf.Step > 1)
            {
                builder.OpenElement(84, "button");
                builder.AddAttribute(85, "type", "button");
                builder.AddAttribute(86, "class", "dcancel");
                builder.AddAttribute(87, "disabled", wf.IsBusy);
                builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, wf.Back));
                builder.AddContent(89, "Back");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(90, "button");
                builder.AddAttribute(91, "type", "button");
                builder.AddAttribute(92, "class", "dcancel");
                builder.AddAttribute(93, "disabled", wf.IsBusy);
                builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, wf.RequestClose));
                builder.AddContent(95, "Cancel");
                builder.CloseElement();
            }

            // On a three-step workflow, only step 3 counts as last. Danger and busy styling and
            // the save face apply there alone.
            var lastStep = wf.Step == wf.TotalSteps;

            builder.OpenElement(96, "button");
            builder.AddAttribute(97, "type", "button");
            builder.AddAttribute(98, "class", "dsave");
            builder.AddAttribute(99, "data-danger", wf.IsDanger && lastStep ? "1" : null);
            builder.AddAttribute(100, "data-busy", wf.IsBusy && lastStep ? "1" : null);
            // The same conditions gate Ctrl/Cmd+Enter in OnKeyDown. A change to one should be
            // matched in the other.
            builder.AddAttribute(101, "disabled", !wf.CanNext || wf.IsBusy);
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, wf.NextAsync));
            // A busy last step shows the save face, driven by IsSavedTick. A busy earlier step
            // shows "Working…" instead of its label.
            if (wf.IsBusy && lastStep)
                builder.AddContent(103, DsSaveButtonFace.Busy(wf.IsSavedTick));
            else
                builder.AddContent(104, wf.IsBusy ? "Working…" : wf.NextLabel);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // The box is built whenever a workflow is present. Here only the wrapper's data-confirm
        // attribute reflects IsConfirming.
        if (Workflow is { } confirm)
        {
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "dconf");
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "dconf-box");
            builder.AddMarkupContent(109, "<span class=\"dconf-t\">Discard changes?</span>\r\n                ");
            builder.OpenElement(110, "span");
            builder.AddAttribute(111, "class", "dconf-s");
            builder.AddContent(112, confirm.DiscardLine);
            builder.CloseElement();
            builder.AddMarkupContent(113, "\r\n                ");
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "dconf-a");
            builder.OpenElement(116, "button");
            builder.AddAttribute(117, "type", "button");
            builder.AddAttribute(118, "class", "dcancel");
            builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, confirm.KeepEditing));
            builder.AddContent(120, "Keep editing");
            builder.CloseElement();
            builder.AddMarkupContent(121, "\r\n                    ");
            builder.OpenElement(122, "button");
            builder.AddAttribute(123, "type", "button");
            builder.AddAttribute(124, "class", "ddiscard");
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, confirm.Discard));
            builder.AddContent(126, "Discard");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Invariant culture keeps the key plain digits, so int.Parse in the stage strip's ValueChanged
    /// reads back the same number.
    /// </summary>
    private static string Key(int step) => step.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// One stage per step; the steps already passed can be gone back to.
    /// </summary>
    private static IReadOnlyList<DsStageStrip.Stage> Steps(WfWorkflow wf) =>
        [.. Enumerable.Range(1, wf.TotalSteps).Select(n => new DsStageStrip.Stage(
            Key(n),
            wf.StepNames[n - 1],
            n < wf.Step,
            null,
            null,
            n < wf.Step ? $"Back to step {n}" : null))];

    /// <summary>
    /// Registers this editor as holding unsaved work while the workflow is open
    /// and dirty, under its title and subtitle.
    /// </summary>
    protected override void OnInitialized()
    {
        // The name callback reads the Workflow property each time it is called, so it follows a
        // replaced workflow and returns null while closed or clean. With no window, default is
        // passed in place of the window's Closed value. The returned handle is disposed in
        // Dispose.
        _tracked = Editors.Track(
            () => Workflow is { IsOpen: true, IsDirty: true }
                ? EditorRegistry.Name(Workflow.Title, Workflow.Subtitle)
                : null,
            Lifetime?.Closed ?? default);
    }

    /// <summary>
    /// The save status is assigned on every parameter pass, even for the same workflow. The
    /// subscription moves only when the instance changes.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Workflow is not null)
            Workflow.SaveStatus = SaveStatus;

        // Passing the same workflow again returns here, so the handler is never added twice.
        if (ReferenceEquals(_subscribed, Workflow))
            return;

        // The old workflow is unsubscribed before the new one is stored, so its later changes no
        // longer redraw this drawer.
        if (_subscribed is not null)
            _subscribed.Changed -= OnChanged;

        _subscribed = Workflow;

        if (_subscribed is not null)
            _subscribed.Changed += OnChanged;
    }

    /// <summary>
    /// InvokeAsync moves the redraw onto the renderer's context, since Changed may be raised from
    /// any thread or continuation.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// The workflow currently holding the OnChanged subscription, kept so it can be unsubscribed on
    /// a swap or in Dispose.
    /// </summary>
    private WfWorkflow _subscribed;

    /// <summary>
    /// Whether opening this record in its own window is on offer: it is open
    /// and not asking for confirmation, something provides
    /// <see cref="IRecordPopout"/>, and there is a body to carry the edit.
    /// </summary>
    private bool CanPopOut(WfWorkflow wf) =>
        wf is { IsOpen: true, IsConfirming: false }
            && Popout is { CanPopOut: true }
            && WorkflowBodies.For(wf.GetType()) is not null;

    /// <summary>
    /// Resolved on each access, and null when no IRecordPopout is registered.
    /// </summary>
    private IRecordPopout Popout => Services.GetService(typeof(IRecordPopout)) as IRecordPopout;

    /// <summary>
    /// The checks from CanPopOut are repeated at click time, because the rendered button may be
    /// older than the current state. Nothing opens if the workflow's own PopOut returns false.
    /// </summary>
    private void PopOut(WfWorkflow wf)
    {
        if (Popout is not { CanPopOut: true } popout ||
            WorkflowBodies.For(wf.GetType()) is not { } body || !wf.PopOut())
            return;

        // The key comes from a static counter that all drawers share. The first pop-out gets 1 and
        // the next gets 2. Interlocked keeps concurrent increments from producing the same key.
        popout.Open(new RecordHandle(
            "workflow",
            Interlocked.Increment(ref s_popped),
            $"{wf.Eyebrow} · {wf.Title}",
            new WorkflowWindowRecord(wf, body, PageHere())));
    }

    private string PageHere()
    {
        // Without a NavigationManager there is no page path to hand to the window, so null is
        // passed.
        if (Services.GetService(typeof(Microsoft.AspNetCore.Components.NavigationManager)) is not Microsoft.AspNetCore.Components.NavigationManager nav)
            return null;

        // ToBaseRelativePath throws before navigation is set up, or when the
        // address lies outside the base; there is no page to name then.
        try { return nav.ToBaseRelativePath(nav.Uri); }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException)
        { return null; }
    }

    /// <summary>
    /// Distinguishes popped-out workflows: their <see cref="RecordHandle"/>
    /// key is a running count.
    /// </summary>
    private static int s_popped;

    /// <summary>
    /// The null checks cover a drawer that is disposed before it subscribed or before anything was
    /// tracked.
    /// </summary>
    public void Dispose()
    {
        if (_subscribed is not null)
            _subscribed.Changed -= OnChanged;

        _tracked?.Dispose();
    }

    private IDisposable _tracked;

    /// <summary>
    /// The drawer's panel. It takes the focus when the drawer opens, so the
    /// drawer's keys reach it; nothing is restored when it closes.
    /// </summary>
    private ElementReference _panel;

    /// <summary>
    /// The open state seen at the last render. Comparing against it limits focusing to the
    /// closed-to-open transition, so later renders while open never pull focus out of the body's
    /// inputs.
    /// </summary>
    private bool _wasOpen;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is applied after rendering, because the element reference exists only once the
        // panel is in the DOM.
        var open = Workflow is { IsOpen: true };

        if (open == _wasOpen)
            return;

        _wasOpen = open;

        // Closing only updates _wasOpen, so focus is not moved anywhere.
        if (!open)
            return;

        try
        {
            // preventScroll keeps the page from jumping to the panel as it takes focus.
            await _panel.FocusAsync(preventScroll: true);
        }
        catch { }
    }

    /// <summary>
    /// The keys the drawer owns; everything else is left alone, so its inputs
    /// type normally. Escape asks to close, and Ctrl/Cmd+Enter takes the next
    /// step, except on the last step of a danger-styled workflow.
    /// </summary>
    private void OnKeyDown(KeyboardEventArgs e)
    {
        // Escape is passed on whatever the workflow's state, including while confirming.
        if (e.Key == "Escape")
        {
            Workflow?.RequestClose();
            return;
        }

        // Plain Enter, and Enter with only Shift or Alt, are ignored.
        if (e.Key != "Enter" || !(e.CtrlKey || e.MetaKey))
            return;

        var wf = Workflow;

        // The next step is not taken while the drawer is closed or the discard box is up.
        if (wf is not { IsOpen: true, IsConfirming: false })
            return;

        // A danger-styled last step is never taken from the keyboard.
        if (wf.IsDanger && wf.Step == wf.TotalSteps)
            return;

        if (!wf.CanNext || wf.IsBusy)
            return;

        // The task is discarded. The workflow reports progress and errors through its own state
        // and the Changed redraws.
        _ = wf.NextAsync();
    }
}
