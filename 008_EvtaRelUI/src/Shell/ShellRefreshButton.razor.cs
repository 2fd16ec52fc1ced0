/*
 * Renders a refresh button for a FreshnessTracker and re-renders whenever that tracker raises
 * Changed. Nothing is drawn until the tracker has an Oldest time. After that, Popped picks a wide
 * button with a visible label and stamp; otherwise the component draws an icon button with a
 * CaptionTip. Both versions call RefreshAllAsync on click and are disabled while Refreshing is
 * set.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Shell;

public class ShellRefreshButton : ComponentBase, IDisposable
{
    /// <summary>
    /// The tracker currently subscribed to. It is kept apart from Freshness so that, when the
    /// parameter is swapped, the handler can be removed from the old instance.
    /// </summary>
    FreshnessTracker? _watching;

    [Parameter, EditorRequired]
    public FreshnessTracker Freshness { get; set; } = null!;

    [Parameter] public bool Popped { get; set; }

    [Parameter] public bool TipEnd { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // A null Oldest renders no element at all.
        if (Freshness.Oldest is not DateTime oldest)
        {
            return;
        }

        if (Popped)
        {
            __builder.OpenElement(0, "button");
            __builder.AddAttribute(1, "class", "ds-caption-popout ds-caption-refresh");
            __builder.AddAttribute(2, "type", "button");
            __builder.AddAttribute(3, "disabled", Freshness.Refreshing);
            // Both versions use the same spoken name: "Refresh", then the stamp formatted from the
            // oldest time.
            __builder.AddAttribute(4, "aria-label", "Refresh. " + FreshnessRules.Stamp(oldest) + ".");
            __builder.AddAttribute(5, "title", "Re-query everything on screen. Nothing you have typed or applied is lost. (F5)");
            __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Freshness.RefreshAllAsync()));
            __builder.AddMarkupContent(7, "<span aria-hidden=\"true\">⟳</span>\r\n            ");
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "ds-caption-popout-label");
            __builder.AddContent(10, FreshnessRules.Action(Freshness.Refreshing));
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n            ");
            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "ds-caption-freshtime");
            __builder.AddContent(14, FreshnessRules.Stamp(oldest));
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        __builder.OpenElement(15, "button");
        __builder.AddAttribute(16, "class", "ds-caption-popout ds-caption-icon ds-caption-refresh");
        __builder.AddAttribute(17, "type", "button");
        __builder.AddAttribute(18, "disabled", Freshness.Refreshing);
        __builder.AddAttribute(19, "aria-label", "Refresh. " + FreshnessRules.Stamp(oldest) + ".");
        __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Freshness.RefreshAllAsync()));
        __builder.OpenComponent<DsStrokeIcon>(21);
        __builder.AddComponentParameter(22, "Kind", "refresh");
        __builder.AddComponentParameter(23, "Size", "16");
        __builder.CloseComponent();
        __builder.AddMarkupContent(24, "\r\n            ");
        __builder.OpenComponent<CaptionTip>(25);
        __builder.AddComponentParameter(26, "Button", "refresh");
        __builder.AddComponentParameter(27, "Name", FreshnessRules.Action(Freshness.Refreshing));
        __builder.AddComponentParameter(28, "Line", FreshnessRules.Stamp(oldest));
        __builder.AddComponentParameter(29, "Key", "F5");
        __builder.AddComponentParameter(30, "End", TipEnd);
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Parameters are set on every parent render. The subscription changes only when a
        // different tracker instance arrives, so the handler is never added twice to the same
        // tracker.
        if (ReferenceEquals(_watching, Freshness))
        {
            return;
        }

        if (_watching is not null)
        {
            _watching.Changed -= OnChanged;
        }

        _watching = Freshness;
        _watching.Changed += OnChanged;
    }

    /// <summary>
    /// InvokeAsync runs the re-render on the component's dispatcher, whichever thread raises
    /// Changed.
    /// </summary>
    void OnChanged() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // This is null when the component is disposed before its parameters were ever set.
        if (_watching is not null)
        {
            _watching.Changed -= OnChanged;
        }
    }
}
