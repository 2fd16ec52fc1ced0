/*
 * Renders Help in a window of its own. The head shows the current screen's name and, when the host
 * supports it, a keep-on-top toggle; below it sits either the reports list or Help's body, as
 * HelpState says. It re-renders on every HelpState change. When a WindowLifetime is cascaded in,
 * it registers on that lifetime's Closed token so HelpState hears when the window closes.
 */
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Help;

/// <summary>
/// What a Help window shows, and nothing of anywhere else.
///
/// So the app does not need opening to be reminded. It can be kept above
/// the app when the window host offers that.
/// </summary>
public class HelpWindowView : ComponentBase, IDisposable
{
    [Inject] HelpState Help { get; set; } = null!;

    [Parameter, EditorRequired] public IWindowHost Window { get; set; } = null!;
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// This records only what the view last asked the host for, and it starts out false.
    /// </summary>
    bool _onTop;
    CancellationTokenRegistration _closed;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "hlp-window");
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "hlp-window-head");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "ds-caption-chip");
        builder.AddContent(7, Help.Screen);
        builder.CloseElement();

        if (Window.CanStayOnTop)
        {
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "ds-btn-text hlp-ontop");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "aria-pressed", _onTop ? "true" : "false");
            builder.AddAttribute(12, "title", "Keep this window above the app");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleOnTop));
            builder.AddContent(14, _onTop ? "On top" : "Keep on top");
            builder.CloseElement();
        }
        builder.CloseElement();

        if (Help.ReportsShown)
        {
            builder.OpenComponent<HelpReports>(15);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<HelpBody>(16);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        Help.Changed += OnChanged;

        // With no lifetime, nothing is registered. _closed keeps its default value, and disposing
        // a default registration does nothing.
        if (Lifetime is not null)
            _closed = Lifetime.Closed.Register(Help.WindowClosed);
    }

    void OnChanged() => InvokeAsync(StateHasChanged);

    void OnKeyDown(KeyboardEventArgs e)
    {
        // Only "/" without Ctrl or Alt is handled here, which asks Help for its search. Escape
        // does not close the window.
        if (e.Key == "/" && !e.CtrlKey && !e.AltKey)
            Help.WantSearch();
    }

    void ToggleOnTop()
    {
        // The flag flips before the host is told, so false becomes true, StayOnTop(true) is called
        // and the button reads "On top".
        _onTop = !_onTop;
        Window.StayOnTop(_onTop);
    }

    public void Dispose()
    {
        Help.Changed -= OnChanged;
        _closed.Dispose();
    }
}
