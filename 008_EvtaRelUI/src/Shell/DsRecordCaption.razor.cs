using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>The caption a record window wears: the record's tile and title, the funding
/// centre chip beside the title, the connection state, the window's actions and its
/// controls. The whole caption stays grabbable, so a record window moves like any other.
///
/// At run size the caption's fit is measured after the first render by the shell's
/// fitCaption probe.</summary>
public class DsRecordCaption : ComponentBase, IAsyncDisposable
{
    [Inject] private ConnectionScreens Screens { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>The primary line: a record's name, or a funding centre's title.</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;

    /// <summary>The funding centre to chip beside the title. Null or empty hides it.</summary>
    [Parameter] public string? Tenant { get; set; }

    /// <summary>The tile's glyph, named in the icon library.</summary>
    [Parameter] public string? Icon { get; set; } = "money";

    /// <summary>Optional content for the window actions cluster at the caption's trailing
    /// edge.</summary>
    [Parameter] public RenderFragment? Actions { get; set; }

    /// <summary>The window this caption belongs to and controls.</summary>
    [Parameter, EditorRequired] public IWindowHost Window { get; set; } = default!;

    /// <summary>Dock back: puts the record back in the funding centre and closes the
    /// window.</summary>
    [Parameter] public EventCallback OnDock { get; set; }
    [Parameter] public bool ShowDock { get; set; } = true;
    [Parameter] public string DockTitle { get; set; } = "Put this record back in the Funding centre and close this window";

    private ElementReference _caption;
    private IJSObjectReference? _fit;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "ds-caption ds-caption-record");
        // data-folds is written only while the connection screens are on; a null value drops the
        // attribute from the element, so styling keyed on it applies only then.
        __builder.AddAttribute(2, "data-folds", Screens.On ? "drawn" : null);
        // The captured element is what the fit probe measures, so it must be the caption's outer
        // div and must exist before OnAfterRenderAsync runs.
        __builder.AddElementReferenceCapture(3, __value => _caption = __value);
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "ds-caption-tile");
        __builder.OpenComponent<EvtaRel.UI.Components.DsStrokeIcon>(6);
        __builder.AddComponentParameter(7, "Kind", Icon);
        __builder.AddComponentParameter(8, "Size", "14");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n    ");
        __builder.OpenElement(10, "span");
        __builder.AddAttribute(11, "class", "ds-caption-titles");
        __builder.OpenElement(12, "span");
        __builder.AddAttribute(13, "class", "ds-caption-title");
        __builder.AddAttribute(14, "title", Title);
        __builder.AddContent(15, Title);
        __builder.CloseElement();
        // Null and empty both hide the chip, so a blank tenant never leaves an empty chip beside
        // the title.
        if (!string.IsNullOrEmpty(Tenant))
        {
            __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "class", "ds-caption-chip");
            __builder.AddContent(18, Tenant);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\r\n    ");
        __builder.OpenComponent<ConnectionCaption>(20);
        __builder.CloseComponent();
        __builder.AddMarkupContent(21, "\r\n    <span class=\"ds-caption-spacer\"></span>\r\n    ");
        __builder.OpenElement(22, "span");
        __builder.AddAttribute(23, "class", "ds-caption-cluster");
        __builder.AddContent(24, Actions);
        if (ShowDock)
        {
            __builder.OpenElement(25, "button");
            __builder.AddAttribute(26, "class", "ds-caption-dock");
            __builder.AddAttribute(27, "type", "button");
            __builder.AddAttribute(28, "title", DockTitle);
            // The callback is bound to this component, so the parent's OnDock runs and this
            // caption re-renders afterwards; an unset OnDock makes the button do nothing.
            __builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnDock));
            __builder.AddMarkupContent(30, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.8\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M10 20H4v-6\"></path><path d=\"M4 20l8-8\"></path><path d=\"M6 10V6a2 2 0 0 1 2-2h10a2 2 0 0 1 2 2v10a2 2 0 0 1-2 2h-4\"></path></svg>\r\n            ");
            __builder.AddMarkupContent(31, "<span>Dock back</span>");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // The minimise, maximise and close buttons render only when the host reports it can
        // control the window; the actions and dock button render either way.
        if (Window.CanControlWindow)
        {
            // The window controls: minimise, maximise, close, at the caption's trailing edge.
            __builder.OpenElement(32, "span");
            __builder.AddAttribute(33, "class", "ds-caption-buttons");
            __builder.OpenElement(34, "button");
            __builder.AddAttribute(35, "class", "ds-caption-btn");
            __builder.AddAttribute(36, "data-kind", "minimise");
            __builder.AddAttribute(37, "type", "button");
            __builder.AddAttribute(38, "aria-label", "Minimise");
            __builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Window.Minimise));
            __builder.AddContent(40, "─");
            __builder.CloseElement();
            __builder.AddMarkupContent(41, "\r\n            ");
            __builder.OpenElement(42, "button");
            __builder.AddAttribute(43, "class", "ds-caption-btn");
            __builder.AddAttribute(44, "data-kind", "maximise");
            __builder.AddAttribute(45, "type", "button");
            __builder.AddAttribute(46, "aria-label", "Maximise");
            __builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Window.ToggleMaximise));
            __builder.AddContent(48, "◻");
            __builder.CloseElement();
            __builder.AddMarkupContent(49, "\r\n            ");
            __builder.OpenElement(50, "button");
            __builder.AddAttribute(51, "class", "ds-caption-btn");
            __builder.AddAttribute(52, "data-kind", "close");
            __builder.AddAttribute(53, "type", "button");
            __builder.AddAttribute(54, "aria-label", "Close this window");
            __builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Window.Close));
            __builder.AddContent(56, "✕");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The caption fits at run size only, measured once after the first render.
        if (!firstRender || !Screens.On)
        {
            return;
        }
        try
        {
            // The shell module is imported lazily here, so a page that never shows the connection
            // screens never loads it.
            var shell = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
            // The returned handle is kept so DisposeAsync can tear the probe down; if either call
            // fails, _fit stays null and disposal does nothing.
            _fit = await shell.InvokeAsync<IJSObjectReference>("fitCaption", _caption);
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Nothing to release when the probe was never created.
        if (_fit is null)
        {
            return;
        }
        try
        {
            // The probe's own dispose runs before the JS reference is released, because after
            // DisposeAsync the handle can no longer be invoked.
            await _fit.InvokeVoidAsync("dispose");
            await _fit.DisposeAsync();
        }
        catch (Exception exception) when (exception is JSDisconnectedException or JSException)
        {
        }
    }
}
