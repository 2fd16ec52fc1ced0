/*
 * Renders the reminders dialog over a scrim and keeps it in step with the shared ReminderList: the
 * list's PanelOpen flag drives the data-open and inert attributes, and its Changed event triggers
 * a re-render. The Reminders content is built only once the panel has first been opened, and then
 * stays in the tree. Every way of closing goes through List.SetPanel(false): the scrim, Escape,
 * the dialog's own close, the pop-out and any navigation. After each render the component moves
 * focus into the dialog if it has just opened.
 */
using EvtaRel.UI.Manager;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The slide-out that the titlebar button summons.
///
/// A dialog holding the reminders, drawn on first open and kept drawn after.
/// It closes from its scrim, from Escape, from its own close and on any
/// navigation.
/// </summary>
public class RemindersSlideout : ComponentBase, IDisposable
{
    [Inject] IRecordPopout Popout { get; set; } = null!;
    [Inject] IJSRuntime Js { get; set; } = null!;
    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] ReminderList List { get; set; } = null!;

    /// <summary>
    /// _panel is the captured dialog element that receives focus on opening. _drawn latches true at
    /// the first open. _wasOpen is the open state seen at the previous render, so focus moves only
    /// when that state changes.
    /// </summary>
    ElementReference _panel;
    bool _drawn;
    bool _wasOpen;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dwrap nt-slide rm-slide");
        __builder.AddAttribute(2, "data-open", List.PanelOpen ? "1" : "0");
        // While closed, the whole wrapper is inert, so nothing inside it takes focus or clicks.
        __builder.AddAttribute(3, "inert", !List.PanelOpen);

        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "dscrim");
        // A scrim click closes the panel without sending focus back to the titlebar button.
        __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseAsync(withReturn: false)));
        __builder.CloseElement();

        __builder.AddMarkupContent(7, "\r\n\r\n    ");
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "drw nt-drw");
        __builder.AddAttribute(10, "role", "dialog");
        __builder.AddAttribute(11, "aria-modal", "true");
        __builder.AddAttribute(12, "aria-labelledby", "rm-slide-title");
        __builder.AddAttribute(13, "tabindex", "-1");
        __builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        __builder.AddElementReferenceCapture(15, value => _panel = value);

        if (_drawn)
        {
            __builder.OpenComponent<Reminders>(16);
            __builder.AddComponentParameter(17, "TitleId", "rm-slide-title");
            __builder.AddComponentParameter(18, "OnClose", EventCallback.Factory.Create(this, () => CloseAsync(withReturn: true)));
            __builder.AddComponentParameter(19, "OnPopOut", EventCallback.Factory.Create(this, Popout.CanPopOut ? new Action(PopOut) : null));
            __builder.CloseComponent();
        }

        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        List.Changed += OnChanged;
        Nav.LocationChanged += OnLocationChanged;
    }

    public void Dispose()
    {
        List.Changed -= OnChanged;
        Nav.LocationChanged -= OnLocationChanged;
    }

    void OnChanged() => InvokeAsync(() =>
    {
        // The |= makes _drawn a one-way latch: a later close leaves it true, so the reminders stay
        // drawn after the first open.
        _drawn |= List.PanelOpen;
        StateHasChanged();
    });

    /// <summary>
    /// Any navigation closes the panel. InvokeAsync runs the change on the component's dispatcher,
    /// because the event can arrive from outside it.
    /// </summary>
    void OnLocationChanged(object? sender, LocationChangedEventArgs e) =>
        InvokeAsync(() => List.SetPanel(false));

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render but acts only when PanelOpen has changed since the last one.
        // Opening focuses the dialog; closing does nothing here.
        if (List.PanelOpen == _wasOpen)
        {
            return;
        }

        _wasOpen = List.PanelOpen;
        if (!_wasOpen)
        {
            return;
        }

        try { await _panel.FocusAsync(preventScroll: true); } catch { /* unrendered */ }
    }

    async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            await CloseAsync(withReturn: true);
        }
    }

    void PopOut()
    {
        List.SetPanel(false);
        Popout.OpenPage("/reminders", "Your reminders");
    }

    async Task CloseAsync(bool withReturn)
    {
        // The panel closes first in every case. Only Escape and the dialog's own close then return
        // focus to the titlebar button by its rm-btn id; a failing script call leaves focus where
        // it is.
        List.SetPanel(false);
        if (!withReturn)
        {
            return;
        }

        try
        {
            var module = await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/shell.js");
            await module.InvokeVoidAsync("focusById", "rm-btn");
        }
        catch (JSException)
        {
        }
    }
}
