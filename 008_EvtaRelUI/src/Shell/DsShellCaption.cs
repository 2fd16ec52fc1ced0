/*
 * Builds a Blazor caption strip by hand with RenderTreeBuilder. Each render decides which pieces
 * appear from the parameters, the injected ConnectionScreens and the IWindowHost. Clicks on the
 * toggle and search buttons go to the parent's callbacks, and clicks on the window buttons go to
 * the window host. After the first render it imports a JS module, passes it the captured root
 * element through fitCaption, and keeps the object that call returns; DisposeAsync calls that
 * object's dispose and then releases it. JS errors and lost connections in either step are
 * swallowed, so the strip still renders without the fitting behaviour.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Shell;

/// <summary>The desktop caption strip: the sidebar toggle, the wordmark, the lead cluster (with the
/// connection caption when connection screens are on), Search, a spacer, the action cluster, then the
/// minimise / maximise / close buttons. Buttons use <c>data-kind</c> to tell them apart.
/// A stroked arrow button collapses and expands the sidebar.</summary>
public class DsShellCaption : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Whether to draw the brand wordmark after the toggle; it is off unless the parent sets it.
    /// </summary>
    [Parameter] public bool ShowWordmark { get; set; }

    /// <summary>Whether to show the search button.</summary>
    [Parameter] public bool ShowSearch { get; set; } = true;

    /// <summary>The search button's label; clicking the button raises <see cref="OnSearch"/>.</summary>
    [Parameter] public string SearchPlaceholder { get; set; } = "Search people, teams, actions";

    /// <summary>
    /// Raised with no arguments when the search button is clicked. Ctrl+K only appears in the
    /// title, the aria-keyshortcuts attribute and the hint text; nothing in this component listens
    /// for the key.
    /// </summary>
    [Parameter] public EventCallback OnSearch { get; set; }
    /// <summary>The action cluster right of the spacer.</summary>
    [Parameter] public RenderFragment? Actions { get; set; }

    /// <summary>The cluster just after the wordmark.</summary>
    [Parameter] public RenderFragment? Lead { get; set; }

    /// <summary>Whether the sidebar rail is expanded. The toggle's arrows and label follow it.</summary>
    [Parameter] public bool RailExpanded { get; set; }

    /// <summary>
    /// The sidebar toggle is drawn only when a delegate is bound here; a parent that leaves this
    /// unset gets no toggle, whatever RailExpanded says.
    /// </summary>
    [Parameter] public EventCallback OnToggleRail { get; set; }

    /// <summary>
    /// Screens.On is read on every render and drives both the data-folds attribute and whether the
    /// lead cluster carries the connection caption.
    /// </summary>
    [Inject] private ConnectionScreens Screens { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    /// <summary>
    /// CanControlWindow gates the whole minimise / maximise / close group; its Minimise,
    /// ToggleMaximise and Close members are bound directly as click handlers.
    /// </summary>
    [Inject] private IWindowHost Window { get; set; } = null!;

    /// <summary>
    /// Set by the element reference capture during rendering, so it can only be used after the
    /// first render; that is why the fit step runs in OnAfterRenderAsync.
    /// </summary>
    private ElementReference _caption;
    /// <summary>
    /// Stays null if the import or the fitCaption call fails, which lets DisposeAsync skip the JS
    /// calls.
    /// </summary>
    private IJSObjectReference? _fit;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position and are never shared, even between
        // branches (21 and 22 for the two arrow shapes), so Blazor's diff can match frames across
        // renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ds-caption");
        // A null attribute value makes Blazor leave the attribute out, so data-folds="drawn"
        // appears only while connection screens are on.
        builder.AddAttribute(2, "data-folds", Screens.On ? "drawn" : null);
        builder.AddElementReferenceCapture(3, value => _caption = value);

        if (OnToggleRail.HasDelegate)
        {
            var toggleLabel = RailExpanded ? "Collapse the sidebar" : "Expand the sidebar";
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "ds-caption-collapse");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "title", toggleLabel);
            builder.AddAttribute(8, "aria-label", toggleLabel);
            // bool.ToString gives "True" or "False"; lowering it yields the "true" or "false" that
            // ARIA expects.
            builder.AddAttribute(9, "aria-expanded", RailExpanded.ToString().ToLowerInvariant());
            // Adapts the parameterless OnToggleRail callback to the MouseEventArgs signature of
            // onclick.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnToggleRail));
            builder.OpenElement(11, "svg");
            builder.AddAttribute(12, "width", "15");
            builder.AddAttribute(13, "height", "15");
            builder.AddAttribute(14, "viewBox", "0 0 16 16");
            builder.AddAttribute(15, "fill", "none");
            builder.AddAttribute(16, "stroke", "currentColor");
            builder.AddAttribute(17, "stroke-width", "1.5");
            builder.AddAttribute(18, "stroke-linecap", "round");
            builder.AddAttribute(19, "stroke-linejoin", "round");
            builder.AddAttribute(20, "aria-hidden", "true");
            // When expanded, both chevrons point left (collapse); when collapsed, both point right
            // (expand).
            if (RailExpanded)
                builder.AddMarkupContent(21, "<path d=\"M7.4 4.4 3.8 8l3.6 3.6\"></path>\r\n                    <path d=\"M12 4.4 8.4 8l3.6 3.6\"></path>");
            else
                builder.AddMarkupContent(22, "<path d=\"M4 4.4 7.6 8 4 11.6\"></path>\r\n                    <path d=\"M8.6 4.4 12.2 8l-3.6 3.6\"></path>");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (ShowWordmark)
            builder.AddMarkupContent(23, "<span class=\"ds-caption-brand\"><b>raldalio</b><i>NEXT</i></span>");

        // With connection screens on, the lead cluster is drawn even when Lead is null, because
        // ConnectionCaption always goes into it, and it gets the extra cx-lead class. With them
        // off, the cluster is drawn only when Lead is set.
        if (Screens.On)
        {
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "ds-caption-cluster cx-lead");
            builder.AddContent(26, Lead);
            builder.OpenComponent<ConnectionCaption>(27);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (Lead != null)
        {
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "ds-caption-cluster");
            builder.AddContent(30, Lead);
            builder.CloseElement();
        }

        if (ShowSearch)
        {
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "class", "ds-caption-search");
            builder.AddAttribute(33, "type", "button");
            // With the default placeholder, the title becomes "Search people, teams, actions
            // (Ctrl+K)".
            builder.AddAttribute(34, "title", SearchPlaceholder + " (Ctrl+K)");
            builder.AddAttribute(35, "aria-keyshortcuts", "Control+K");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearch));
            builder.OpenElement(37, "span");
            builder.OpenComponent<DsStrokeIcon>(38);
            builder.AddComponentParameter(39, "Kind", "search");
            builder.AddComponentParameter(40, "Size", "13");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n            ");
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "ds-caption-search-label");
            builder.AddContent(44, SearchPlaceholder);
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n            ");
            builder.AddMarkupContent(46, "<span class=\"ds-caption-kbd\">Ctrl+K</span>");
            builder.CloseElement();
        }

        // The spacer is emitted on every render, so the action cluster and window buttons always
        // come after it in the markup.
        builder.AddMarkupContent(47, "<span class=\"ds-caption-spacer\"></span>");

        if (Actions != null)
        {
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "ds-caption-cluster");
            builder.AddContent(50, Actions);
            builder.CloseElement();
        }

        if (Window.CanControlWindow)
        {
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "ds-caption-buttons");

            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "class", "ds-caption-btn");
            builder.AddAttribute(55, "data-kind", "minimise");
            builder.AddAttribute(56, "type", "button");
            builder.AddAttribute(57, "aria-label", "Minimise");
            builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Window.Minimise));
            // The visible glyph is just text; styling and tests tell the three buttons apart by
            // data-kind, not by content.
            builder.AddContent(59, "─");
            builder.CloseElement();
            builder.AddMarkupContent(60, "\r\n            ");

            builder.OpenElement(61, "button");
            builder.AddAttribute(62, "class", "ds-caption-btn");
            builder.AddAttribute(63, "data-kind", "maximise");
            builder.AddAttribute(64, "type", "button");
            builder.AddAttribute(65, "aria-label", "Maximise");
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Window.ToggleMaximise));
            builder.AddContent(67, "◻");
            builder.CloseElement();
            builder.AddMarkupContent(68, "\r\n            ");

            builder.OpenElement(69, "button");
            builder.AddAttribute(70, "class", "ds-caption-btn");
            builder.AddAttribute(71, "data-kind", "close");
            builder.AddAttribute(72, "type", "button");
            builder.AddAttribute(73, "aria-label", "Close");
            builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Window.Close));
            builder.AddContent(75, "✕");
            builder.CloseElement();

            builder.CloseElement();
        }

        // Closes the root div opened at sequence 0; every Open call above is paired with a Close
        // call inside its own branch.
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The import and fit happen once; later renders keep the same _fit object.
        if (!firstRender) return;
        try
        {
            // The path points into the static web assets that the EvtaRel.UI library serves under
            // _content.
            var module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
            // Only the object returned by fitCaption is kept; the module reference is not stored.
            _fit = await module.InvokeAsync<IJSObjectReference>("fitCaption", _caption);
        }
        catch (JSException)   { }   // module missing — the caption fit degrades to nothing
        catch (JSDisconnectedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        // Nothing needs releasing when fitting never started or failed.
        if (_fit == null) return;
        // The JS-side dispose must run before DisposeAsync, because once the .NET reference is
        // released it can no longer be invoked.
        try { await _fit.InvokeVoidAsync("dispose"); await _fit.DisposeAsync(); }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException) { }
    }
}
