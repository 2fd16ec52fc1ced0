using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// A checkbox (`.ds-check`): the platform's own checkbox painted as a box with its tick,
/// a label that is itself the control, and the mixed state a tri-state cascade needs.
/// </summary>
/// <remarks>
/// <para><b>Links:</b></para>
/// <list type="bullet">
///   <item><description>Entities: none</description></item>
///   <item><description>Services: none</description></item>
/// </list>
/// </remarks>
public class DsInputCheckbox : ComponentBase, IAsyncDisposable
{
    [Inject] private IServiceProvider Services { get; set; } = default!;

    private ElementReference _box;
    private IJSObjectReference _check;
    private bool _mixed;

    [Parameter]
    public string Label { get; set; }

    [Parameter]
    public string Id { get; set; }

    [Parameter]
    public bool Checked { get; set; }

    [Parameter]
    public EventCallback<bool> CheckedChanged { get; set; }

    /// <summary>
    /// The mixed state of a selection tree ("some of these"): the box paints a bar and
    /// announces itself mixed.
    /// </summary>
    [Parameter]
    public bool Indeterminate { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    [Parameter]
    public string AriaLabel { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "ds-check");
        // Mixed takes precedence over Checked for the painted state, so a checked box that is also
        // indeterminate shows the bar.
        builder.AddAttribute(2, "data-checked", Indeterminate ? "mixed" : Checked.ToString().ToLowerInvariant());
        builder.AddAttribute(3, "data-disabled", Disabled.ToString().ToLowerInvariant());

        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "type", "checkbox");
        builder.AddAttribute(6, "id", Id);
        builder.AddAttribute(7, "checked", Checked);
        builder.AddAttribute(8, "disabled", Disabled);
        // A null value leaves the attribute off when the box is not mixed.
        builder.AddAttribute(9, "aria-checked", Indeterminate ? "mixed" : null);
        builder.AddAttribute(10, "aria-label", AriaLabel);
        builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(
            this, e => CheckedChanged.InvokeAsync((bool)(e.Value ?? false))));
        builder.AddElementReferenceCapture(12, element => _box = element);
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n");

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "ds-check-box");
        builder.AddAttribute(16, "aria-hidden", "true");
        if (Indeterminate)
        {
            builder.AddMarkupContent(17, "<span class=\"ds-check-bar\"></span>");
        }
        else if (Checked)
        {
            builder.AddContent(18, "✓");
        }
        builder.CloseElement();

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(19, "span");
            builder.AddContent(20, Label);
            builder.CloseElement();
        }

        builder.AddContent(21, ChildContent);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // _mixed remembers that the property was set, so one more call clears it after
        // Indeterminate turns false. Without it, a stale mixed property would stay on the box.
        if (Indeterminate || _mixed)
        {
            // The indeterminate state is a property, not an attribute: it is set on the
            // box through check.js, and cleared again when the cascade resolves to
            // checked or cleared. At prerender there is no script runtime to set it.
            if (Services.GetService(typeof(IJSRuntime)) is not IJSRuntime js) return;
            // The flag is updated before the call. A failed call then leaves the property as it is
            // and does not retry.
            _mixed = Indeterminate;

            try
            {
                _check ??= await js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/EvtaRel.UI/check.js");
                await _check.InvokeVoidAsync("mixed", _box, Indeterminate);
            }
            catch (Exception exception) when (exception
                is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException)
            {
                // No browser to mark, or the circuit has gone: the box stands without
                // the property.
            }
        }
    }

    /// <summary>
    /// Disposing the module can fail after the circuit has gone, so only those failures are
    /// swallowed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_check is not null) await _check.DisposeAsync();
        }
        catch (Exception exception) when (exception
            is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException)
        {
        }
    }
}
