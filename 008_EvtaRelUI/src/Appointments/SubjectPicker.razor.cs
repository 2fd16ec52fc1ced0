using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The name on the roster. With a choice it is a trigger that opens a popover; without one it is a
/// plain label, for letting a colleague see whose day this is.
/// No closing button of its own in either mode: in the popover the trigger is the close.
/// </summary>
public class SubjectPicker : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>Set by whoever renders this: true while the popover should be up.</summary>
    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>What stands before the name, spoken: the popover's label and the banner's hidden prefix.</summary>
    [Parameter] public string Label { get; set; } = "Whose roster";

    [Parameter] public string Name { get; set; } = "";
    [Parameter] public string Sub { get; set; } = "";

    /// <summary>
    /// True when there is a genuine choice. Without one there is no picker: this renders a static
    /// banner instead.
    /// </summary>
    [Parameter] public bool CanPick { get; set; }

    /// <summary>The day header's treatment, a markup switch only.</summary>
    [Parameter] public bool Large { get; set; }

    /// <summary>
    /// Pressing the trigger does <i>this</i> instead of opening the popover. When nothing is handed,
    /// the trigger opens the popover.
    /// </summary>
    [Parameter] public EventCallback OnPress { get; set; }

    [Parameter] public RenderFragment ChildContent { get; set; }

    ElementReference _trigger, _menu;
    ShellPopover _dismiss;
    IJSObjectReference _module;
    bool _wasOpen;

    /// <summary>
    /// The popover is shown only when a choice exists and no press handler overrides the trigger;
    /// Open alone is not enough.
    /// </summary>
    bool Popover => Open && CanPick && !OnPress.HasDelegate;

    // Disclosure when talking, an act when walking, and one press either way.
    Task PressAsync() => OnPress.HasDelegate ? OnPress.InvokeAsync() : OpenChanged.InvokeAsync(!Open);
    /// <summary>
    /// For example, a label of "Whose roster", a name of "Ana" and a sub of "Team B" read "Whose
    /// roster: Ana, Team B". An empty sub drops the comma.
    /// </summary>
    string AriaLabel => Label + ": " + Name + (string.IsNullOrEmpty(Sub) ? "" : ", " + Sub);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (CanPick)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "ddb");
            builder.AddAttribute(3, "data-tour", "roster-who");
            // A null value leaves the attribute off, so only the large treatment carries the mark.
            builder.AddAttribute(4, "data-big", Large ? "1" : null);
            builder.AddAttribute(5, "aria-expanded", RosterMarks.Ar(Open));
            builder.AddAttribute(6, "aria-haspopup", "dialog");
            builder.AddAttribute(7, "aria-label", AriaLabel);
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PressAsync));
            builder.AddElementReferenceCapture(9, r => _trigger = r);
            builder.OpenElement(10, "b");
            builder.AddContent(11, Name);
            builder.CloseElement();
            if (!string.IsNullOrEmpty(Sub))
            {
                builder.OpenElement(12, "i");
                builder.AddContent(13, Sub);
                builder.CloseElement();
            }
            builder.AddMarkupContent(14, "<span class=\"chev\" aria-hidden=\"true\">▾</span>");
            builder.CloseElement();

            if (Popover)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "pop");
                builder.AddAttribute(17, "role", "dialog");
                builder.AddAttribute(18, "aria-label", Label);
                builder.AddElementReferenceCapture(19, r => _menu = r);
                builder.AddContent(20, ChildContent);
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "ddb");
            builder.AddAttribute(23, "data-tour", "roster-who");
            builder.AddAttribute(24, "data-static", "1");
            // A static banner keeps the same class and tour mark as the trigger, so the same
            // styling and tour step still find it.
            builder.AddAttribute(25, "data-big", Large ? "1" : null);
            builder.OpenElement(26, "span");
            // This span carries the label as a hidden prefix, giving the plain banner the same
            // spoken text that the trigger's aria-label gives.
            builder.AddAttribute(27, "class", "rsh-sr");
            builder.AddContent(28, Label);
            builder.AddContent(29, ": ");
            builder.CloseElement();
            builder.OpenElement(30, "b");
            builder.AddContent(31, Name);
            builder.CloseElement();
            if (!string.IsNullOrEmpty(Sub))
            {
                builder.OpenElement(32, "i");
                builder.AddContent(33, Sub);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Edges are found against the last rendered state, so focus moves once per opening or
        // closing and never on renders in between.
        var hopened = Popover && !_wasOpen;
        var hclosed = !Popover && _wasOpen;
        // The state is stored before the awaits below, so a render that starts while they run
        // already sees the new state.
        _wasOpen = Popover;
        // Focus moves <i>into</i> the popover when it opens and <i>back to the trigger</i> when this
        // render puts it away.
        if (hopened)
        {
            try
            {
                // The module is imported on the first opening and kept. A closing that comes
                // before any opening has no module, so it skips moving focus back.
                _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-shell.js");
                await _module.InvokeVoidAsync("focusIn", _menu);
            }
            catch (JSException) { }
            catch (JSDisconnectedException) { }
        }
        else if (hclosed && _module is not null)
        {
            try { await _module.InvokeVoidAsync("focusBack", _trigger, null); }
            catch (JSException) { }
            catch (JSDisconnectedException) { }
        }

        // The dismiss helper is created once and then kept in step with the popover on every
        // render. Its outside dismissal always asks to close, and runs through the renderer's
        // dispatcher.
        _dismiss ??= new ShellPopover(
            Js,
            () => OpenChanged.InvokeAsync(false),
            f => InvokeAsync(f));
        await _dismiss.SyncAsync(Popover, _menu, _trigger);
    }

    public async ValueTask DisposeAsync()
    {
        if (_dismiss != null) await _dismiss.DisposeAsync();
        // Disposing the module can fail once the circuit is gone. Only those two JavaScript errors
        // are swallowed here.
        try { if (_module != null) await _module.DisposeAsync(); }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException) { }
    }
}
